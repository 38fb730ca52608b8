/*
 * Runs one scripted test on the tester shared through QI_TesterCommCfg.GetTesterCommCfgObject and
 * keeps the captured messages. ExecuteTestcase starts a service keyed by the test id. If the test
 * is selected, it selects the PTx_Small coil, starts test sequence 16, starts induction power,
 * pings, waits for messages and appends them to qIvalidationhelpers. It then stops the service for
 * the same id regardless of selection.
 */
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_1_PTX_AUT_TIM_002 : QITestCases.iTestCase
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

        public TD_1_1_1_PTX_AUT_TIM_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// testCase is null until set from outside, and both TestId and TestResultObject are read
        /// from it, so assign it before calling; ret_val is not modified, so false comes back
        /// either way.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret_val = false;

            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.objTester.CoilSelection(CoilType.PTx_Small);
                ObjComm.StartTestCase_V_1_3(16, CoilType.PTx_Small,
                    TeldeVio.SectionID.TestSequenceSection, false, true);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.StartInductionPower, CoilType.PRU_DiskCoilType1_SPP);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.PingPowerSignalInCOMARM, CoilType.PTx_Small);
                // Waits using 30, the ten-minute delay, the current update count and the
                // element-free status message from AddStatusMsgs; the following Getupdatedmsgs
                // call runs only once this has returned.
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
        /// Produces a StatusMessage with an empty element list and a count of 1; each call
        /// allocates a new one.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> list = new List<StatusMessageElement>();
            return new StatusMessage(list, 1);
        }
    }
}
