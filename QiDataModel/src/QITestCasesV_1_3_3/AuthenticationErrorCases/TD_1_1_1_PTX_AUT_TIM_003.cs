/*
 * Runs one scripted test on the tester shared through QI_TesterCommCfg.GetTesterCommCfgObject and
 * collects what it receives. ExecuteTestcase starts a service for the test id. For a selected
 * test, it picks the PTx_Small coil, starts test sequence 17, starts induction power, pings, waits
 * for messages and adds them to qIvalidationhelpers. The service for that id is stopped in every
 * case.
 */
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_1_PTX_AUT_TIM_003 : QITestCases.iTestCase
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

        public TD_1_1_1_PTX_AUT_TIM_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Assign testCase before calling, as it is null after construction and this method reads
        /// its TestId and TestResultObject; ret_val is left at false, so the method returns false
        /// whether or not the test ran.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret_val = false;

            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.objTester.CoilSelection(CoilType.PTx_Small);
                ObjComm.StartTestCase_V_1_3(17, CoilType.PTx_Small,
                    TeldeVio.SectionID.TestSequenceSection, false, true);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.StartInductionPower, CoilType.PRU_DiskCoilType1_SPP);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.PingPowerSignalInCOMARM, CoilType.PTx_Small);
                // Called with 30, the ten-minute delay, the current update count and the empty
                // status message from AddStatusMsgs; the messages stored on the next line are
                // fetched only after this wait.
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
        /// Returns a new StatusMessage holding no elements and a count of 1 each time it is called.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> list = new List<StatusMessageElement>();
            return new StatusMessage(list, 1);
        }
    }
}
