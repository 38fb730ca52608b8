/*
 * Runs one scripted test on the tester shared through QI_TesterCommCfg.GetTesterCommCfgObject and
 * keeps what it captures. ExecuteTestcase starts a service for the test id. Only if the test is
 * selected does it choose the PTx_Small coil, start test sequence 8, start induction power, ping,
 * wait for messages and append them to qIvalidationhelpers. The service is stopped for the same id
 * either way.
 */
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_1_PTX_APX_CRT_IRE_001 : QITestCases.iTestCase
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

        public List<QIvalidationhelper> qIvalidationhelpers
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

        public TD_1_1_1_PTX_APX_CRT_IRE_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// testCase is null until assigned, and this method reads its TestId and TestResultObject,
        /// so it must be set first; ret_val is never changed, so the result is false whether or not
        /// the test ran.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret_val = false;

            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.objTester.CoilSelection(CoilType.PTx_Small);
                ObjComm.StartTestCase_V_1_3(8, CoilType.PTx_Small,
                    TeldeVio.SectionID.TestSequenceSection, false, true);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.StartInductionPower, CoilType.PRU_DiskCoilType1_SPP);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.PingPowerSignalInCOMARM, CoilType.PTx_Small);
                // Waits for valid messages using 30, the ten-minute delay, the current update
                // count and the empty status message from AddStatusMsgs; Getupdatedmsgs on the
                // next line is read only after this returns.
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
        /// Builds a StatusMessage with no elements and a count of 1; each call makes a new one.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> list = new List<StatusMessageElement>();
            return new StatusMessage(list, 1);
        }
    }
}
