/*
 * Runs a charging capture and grades it. When the case is selected, ExecuteTestcase opens a
 * capture under the TestId, starts the tester with the Val5V coil, posts the add-coil and
 * start-evaluation actions, waits on one control-error status step, and stores the captured
 * messages as a helper entry before closing the capture. ValidateTest maps a skip to Skipped and
 * an empty helper list to Incomplete. Otherwise ValidateSubtest1 looks for the power-transfer
 * phase in the first stored run and reports up to two sub-results.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Charging test: checks that power transfer is reached and that TPR_1A regulates Vr to 4.2 V.
    /// </summary>
    public class TD_5_4_5_Test_27 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_5_4_5_Test_27()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool ret = false;

            // When the case is unselected nothing is stored, so ValidateTest later reports it as
            // Incomplete.
            if (testCase.TestResultObject.m_IsSelected)
            {
                m_ObjComm.Start_Service(testCase.TestId, null, false, 95);
                m_ObjComm.StartTestCase(35, 1, CoilType.Val5V, false, true, true);
                m_ObjComm.Pol_UserInteractions(TestAction.ClickButton_AddCoil, CoilType.Val5V, true, true);
                m_ObjComm.Pol_UserInteractions(TestAction.ClickButton_StartEval, CoilType.Val5V, true, true);
                // Waits on the single control-error step from AddStatusMsgs, using the 3-minute
                // delay and an update count of 0.
                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._3_MinutesDelay, 0, AddStatusMsgs());

                if (ModuleHelper.IsSkip_testCase == true)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_RUN);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);

                }

                // The entry is stored even after a skip, so the helper list is non-empty and
                // ValidateTest reaches its NotRun-to-Skipped branch.
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Val5V));
                m_ObjComm.Stop_Service(testCase.TestId, null, false);

            }
            return ret;
        }

        public bool ValidateTest()
        {
            bool ret = false;
            try
            {
                QITestResult qiResult = testCase.TestResultObject;

                // An empty list means no run was stored, and that case becomes Incomplete even if
                // the result was NotRun.
                if (qIvalidationhelpers.Count > 0 )
                {
                    if (qiResult.TestResult == TestResult.NOT_RUN)
                        qiResult.TestResult = TestResult.SKIPPED;
                    else
                        ValidateSubtest1(qiResult);
                }
                else
                {
                    qiResult.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run",-1);

                }


            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);

            }
            return ret;
        }

        /// <summary>
        /// Reads the first stored run directly and relies on ValidateTest having already checked
        /// that the list is non-empty.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool ret = false;
            try
            {
                QITestResult subResult1 = new QITestResult("5.4.5: Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 1);
                QITestResult subResult2 = new QITestResult("5.4.5: Verify Power transfer or charging indication is active while TPR_1A is regulating ", 2);

                // Searches the first stored run for a power-transfer phase, with ReceivedPower as
                // the expected message. This lookup alone decides which of the two branches below
                // runs.
                var powTransferPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 5, MsgType.ReceivedPower);

                if (powTransferPhase != null)
                {
                    // Check 2 passes as soon as the power-transfer phase exists. It is added after
                    // check 1 so that the report keeps its numbered order.
                    subResult2.UpdateTestResult(TestResult.PASS);
                    subResult2.UpdateTestDesc("Power transfer phase is active", -1);
                    // The 4.2 V target and the argument 2 are passed to ValidateBSUT_PTC. How the
                    // argument 2 bounds the check is decided inside that helper.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(subResult1, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2, false) == true)
                    {
                        subResult1.UpdateTestResult(TestResult.PASS);
                        testobj.AddTest(subResult1);

                    }
                    else
                    {
                        subResult1.UpdateTestResult(TestResult.FAIL);
                        testobj.AddTest(subResult1);

                    }
                    testobj.AddTest(subResult2);
                }
                else
                {
                    // Without power transfer, only check 1 is reported, as Incomplete; check 2 is
                    // left out.
                    subResult1.UpdateTestResult(TestResult.INCOMPLETE);
                    subResult1.UpdateTestDesc("Tester could not enter into power transfer phase,Verify the setup and re-run.",-1);
                    testobj.AddTest(subResult1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are handled here, so the catch in ValidateTest never sees them, and a
                // sub-result not yet added stays out of the report.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);

            }
            return ret;
        }

        /// <summary>
        /// Sets up one control-error status step; its received text tells the user that charging is
        /// being monitored.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusmsgs = new List<StatusMessageElement>();
            StatusMessageElement stsmsObj1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.MsgDecoded_QIVersion);
            stsmsObj1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stsmsObj1.strReceivedExpData = "Tester established Communication with BSUT, Monitor Charging in progress";

            statusmsgs.Add(stsmsObj1);
            return new StatusMessage(statusmsgs, 1);
        }
    }
}
