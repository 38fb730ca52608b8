/*
 * Runs two parts of a frequency-modulation test, but only when QIHelper._dutProfile is Bpp_mode;
 * any other profile is marked NA without starting the service. The coil type is picked from
 * ModuleHelper.potentialPower. Each selected part restarts test case 4 with its part number, waits
 * for messages, and appends a snapshot tagged with that part's subtest. Parts 1 and 2 share the
 * service session opened before them.
 */
namespace QiDataModel.QITestCases
{
    using System.Windows.Forms;
    using AppFrameWork;
    using TeldeVio;
    using System;
    using System.Collections.Generic;

    public class TD_5_2_2_Frequency_Modulation : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Snapshots are in part order, so if only part 2 runs, its snapshot is at index 0. The
        /// subtest tag, not the position, identifies the part.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public TD_5_2_2_Frequency_Modulation()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool isPassed = false;
            if (QIHelper._dutProfile == DutProfile.Bpp_mode)
            {
                ObjComm.Start_Service(testObj.TestId, null, false, 95);
                CoilType gpp = CoilType.BPP;
                // The enum is compared as an int. Example: a value of 5 keeps BPP, and 7 switches
                // to xBPP. Both parts use the same choice.
                if ((int)ModuleHelper.potentialPower > 6)
                    gpp = CoilType.xBPP;
                // Needs at least two entries. With fewer, the service still starts and stops but
                // neither part runs.
                if (testCase.TestResultObject.TestList.Count > 1)
                {
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)  // Part1
                    {
                        ObjComm.StartTestCase(4, 1, gpp, false, true);
                        ObjComm.Pol_UserInteractions(TestAction.START_TEST, CoilType.NONE, true);
                        ObjComm.Pol_UserInteractions(TestAction.USER_ACTIONS, gpp, true);
                        // The return values of USER_ACTIONS and this wait are not checked, so a
                        // snapshot is stored even if the expected messages never arrived.
                        ObjComm.waitforvalidMsgs(10, 300);
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_COM_MOD_TC1, gpp));
                    }
                    if (testCase.TestResultObject.TestList[1].m_IsSelected)   // Part2
                    {
                        ObjComm.StartTestCase(4, 2, gpp, false, true);
                        ObjComm.Pol_UserInteractions(TestAction.START_TEST, CoilType.NONE, true);
                        ObjComm.Pol_UserInteractions(TestAction.USER_ACTIONS, gpp, true);
                        ObjComm.waitforvalidMsgs(10, 300);
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_COM_MOD_TC2, gpp));
                    }
                }
                ObjComm.Stop_Service(testObj.TestId, null, false);

            }
            else
            {
                // Only the overall TestResultObject is set to NA. The individual TestList entries
                // are left as they were.
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }
            return isPassed;
        }
        public bool ValidateTest()
        {
            bool isPassed = false;
            try
            {

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "TD_5_2_2_Frequency_Modulation-> ValidateTest()" + ex);
            }
            return isPassed;
        }
    }
}
