/*
 * Runs a Qi test case on the primary coil that combines an automated regulation check with an
 * operator's judgement. ExecuteTestcase runs sequence 6 with place and remove actions, waits, and
 * stores the capture tagged Test_30. ValidateTest hands the first capture to ValidateSubtest1.
 * Once a power transfer phase is found, the regulation result comes from ValidateBSUT_PTC, and the
 * charging indication result comes from a PASS/FAIL dialog the operator answers.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.CodeDom;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_6_Multiple_Devices : iTestCase
    {
        private TestCaseDetails testObj = null;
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

        private QI_TesterCommCfg m_ObjComm = null;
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

        /// <summary>
        /// Appended once per selected run; only index 0 is validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        public TD_5_3_6_Multiple_Devices()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            this._qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Does nothing unless the test is selected, which leaves the list empty so ValidateTest
        /// reports NotDesignated. The wait passes 120 as its second argument, where the sibling
        /// test cases pass 180.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool _BoolResult = false;

            if (this.testCase.TestResultObject.m_IsSelected == true)
            {
                ObjComm.Start_Service(testCase.TestId.ToString());

                ObjComm.StartTestCase_V_1_3(6, CoilType.PRIMARY);

                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.PRIMARY);
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PRIMARY);
                ObjComm.waitforvalidMsgs(10, 120);
                // Read after the wait and before Stop_Service.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_30, CoilType.PRIMARY));
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }

            return _BoolResult;
        }

        public bool ValidateTest()
        {
            bool _boolresult = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult mainTest = testCase.TestResultObject;
                    ValidateSubtest1(mainTest);

                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NotDesignated);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString()+" ValidateTest()" + ex);
            }

            return _boolresult;
        }

        /// <summary>
        /// Adds up to two sub-results: regulation and the operator's charging verdict. If no power
        /// transfer phase is found, only the regulation sub-result is added, marked NotDesignated,
        /// and no dialog is shown.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool _boolresult = false;
            try
            {
                QITestResult VerifyBSUT_PTC = new QITestResult("TD_5_3_6 :  Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V) with TPR_1A (first)", 1);
                QITestResult VerifyBSUT_PTC2 = new QITestResult("TD_5_3_6 :  Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V) with TPR_1A (second)", 2);
                QITestResult VerifyCharging = new QITestResult("TD_5_3_6 :  Verify charging in progress indication from BSUT", 3);

                // The trailing 0 and 15 are passed through to objhelper. A null result is reported
                // as failing to reach power transfer.
                var powertranfer = this.m_ObjComm.objhelper.GetExpectedQIphase(this.qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase,0, 15);

                if (powertranfer != null)
                {
                    powertranfer = this.m_ObjComm.objhelper.GetPreviousQIPhase(this.qIvalidationhelpers[0].QIPhaseControl, Phase_Type.SetupPhase, powertranfer.index);


                    // ValidateBSUT_PTC also receives the sub-result object, but its bool return
                    // alone decides PASS or FAIL.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(VerifyBSUT_PTC, this.qIvalidationhelpers[0].QIPhaseControl, 4.2, 2, false))
                        VerifyBSUT_PTC.UpdateTestResult(TestResult.PASS);
                    else
                        VerifyBSUT_PTC.UpdateTestResult(TestResult.FAIL);

                    testobj.AddTest(VerifyBSUT_PTC);

                    // The dialog appears only after a power transfer phase is found, and the
                    // operator's answer is the only source for VerifyCharging.
                    WebUIMessageReply chargingReply = FWAppObj.FWHost.ShowMessage("Verify charging in progress indication from BSUT, then confirm fail / pass.", null,
                                                             ModuleHelper.AppName, new List<string> { "PASS", "FAIL" });
                    TestResult chargingResult;
                    // The choices PASS and FAIL match TestResult names exactly, so either one
                    // parses. A null or any other reply makes TryParse fail and leaves
                    // chargingResult at default(TestResult).
                    Enum.TryParse<TestResult>(chargingReply.SelectedComboBoxValue, out chargingResult);
                    // Assigned directly through the property rather than through UpdateTestResult.
                    VerifyCharging.TestResult = chargingResult;

                    // Any result other than PASS, including one from a failed parse, gets the not
                    // observed description.
                    if (VerifyCharging.TestResult == TestResult.PASS)
                        VerifyCharging.UpdateTestDesc("Charging indication is observed");
                    else
                        VerifyCharging.UpdateTestDesc("Charging indication is not observed");

                    testobj.AddTest(VerifyCharging);


                }
                else
                {
                    VerifyBSUT_PTC.UpdateTestResult(TestResult.NotDesignated);
                    VerifyBSUT_PTC.UpdateTestDesc("Tester could not enter into power transfer phase , verify the setup and re-run.");
                    testobj.AddTest(VerifyBSUT_PTC);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString()+" ValidateTest()" + ex);
            }

            return _boolresult;
        }

    }
}
