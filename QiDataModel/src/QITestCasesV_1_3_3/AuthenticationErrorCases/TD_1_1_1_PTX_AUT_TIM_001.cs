/*
 * Runs one scripted test on the tester shared through QI_TesterCommCfg.GetTesterCommCfgObject and
 * stores what it captures. ExecuteTestcase opens a service for the test id. Only for a selected
 * test does it choose the PTx_Small coil, start test sequence 15, start induction power, ping,
 * wait for messages and append them to qIvalidationhelpers. The service is closed with the same id
 * in both cases.
 */
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_1_PTX_AUT_TIM_001 : QITestCases.iTestCase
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

        public TD_1_1_1_PTX_AUT_TIM_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Needs testCase to be assigned first, because it is null after construction and its
        /// TestId and TestResultObject are read here; ret_val stays false, so the return value is
        /// always false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret_val = false;

            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.objTester.CoilSelection(CoilType.PTx_Small);
                ObjComm.StartTestCase_V_1_3(15, CoilType.PTx_Small,
                    TeldeVio.SectionID.TestSequenceSection, false, true);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.StartInductionPower, CoilType.PRU_DiskCoilType1_SPP);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.PingPowerSignalInCOMARM, CoilType.PTx_Small);
                // Passes 30, the ten-minute delay, the current update count and the empty status
                // message from AddStatusMsgs; Getupdatedmsgs is called only after this wait
                // returns.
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
        /// Creates a StatusMessage with no elements and a count of 1; a new instance is built per
        /// call.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> list = new List<StatusMessageElement>();
            return new StatusMessage(list, 1);
        }
    }
}
