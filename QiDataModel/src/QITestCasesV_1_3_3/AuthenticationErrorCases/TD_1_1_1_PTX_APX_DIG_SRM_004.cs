/*
 * Runs one scripted test on the tester shared through QI_TesterCommCfg.GetTesterCommCfgObject and
 * keeps the captured messages. ExecuteTestcase starts a service for the test id. When the test is
 * selected, it picks the PTx_Small coil, starts test sequence 14, starts induction power, waits,
 * pings, waits for messages and adds them to qIvalidationhelpers. The service is stopped for the
 * same id whether or not the test was selected.
 */
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_1_PTX_APX_DIG_SRM_004 : QITestCases.iTestCase
    {
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }

        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }

        public List <QIvalidationhelper > qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_1_1_1_PTX_APX_DIG_SRM_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// testCase starts null and must be assigned before this runs, since TestId and
        /// TestResultObject are read from it; ret_val is never set, so false is returned in every
        /// case.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret_val = false;

            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.objTester.CoilSelection(CoilType.PTx_Small);
                ObjComm.StartTestCase_V_1_3(14, CoilType.PTx_Small,
                    TeldeVio.SectionID.TestSequenceSection, false, true);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.StartInductionPower, CoilType.PRU_DiskCoilType1_SPP);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.PingPowerSignalInCOMARM, CoilType.PTx_Small);
                // The empty StatusMessage from AddStatusMsgs goes in with 30, the ten-minute delay
                // and the current update count; the messages appended next are read only after
                // this wait ends.
                ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTx_Small));

            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return ret_val;
        }
        public bool ValidateTest()
        {
            return false;
        }
        /// <summary>
        /// Returns a StatusMessage with an empty element list and a count of 1, built fresh on each
        /// call.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> list = new List<StatusMessageElement>();
            return new StatusMessage(list, 1);
        }
    }
}
