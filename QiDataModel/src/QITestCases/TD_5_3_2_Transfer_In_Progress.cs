/*
 * Runs a Qi test case on the primary coil that checks that the BSUT reaches a power transfer phase
 * and passes the ValidateBSUT_PTC regulation check. ExecuteTestcase runs sequence 2 with place and
 * remove actions, waits, and stores the capture tagged Test_27. ValidateTest then validates only
 * the first stored capture. A capture with no power transfer phase is recorded as FAIL, not
 * NotDesignated.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.CodeDom;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_2_Transfer_In_Progress:iTestCase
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
        /// Field initializers run before the constructor body, so the list created here replaces
        /// the null initializer of _qivalidation even though the field is declared below.
        /// </summary>
        public TD_5_3_2_Transfer_In_Progress()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            this._qivalidation = new List<QIvalidationhelper>();
        }

        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Does nothing when the test is not selected, which leaves the helper list empty so
        /// ValidateTest reports NotDesignated.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool _BoolResult = false;
            if (this.testCase.TestResultObject.m_IsSelected == true)
            {
                ObjComm.Start_Service(testCase.TestId.ToString());
                // STEP 4 - Lock power to Vr(4.2-5.7V) using TPR_1A
                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY);
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.PRIMARY);

                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PRIMARY);

                //  addedd this delay to get Tcomplete and other msgs
                ObjComm.waitforvalidMsgs(10, 180);
                // Read after the wait and before Stop_Service. Each selected run appends another
                // helper, but only index 0 is validated.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_27, CoilType.PRIMARY));
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }

            return _BoolResult;
        }

        public bool ValidateTest()
        {
            bool _boolresult = false;
            try
            {

                QITestResult mainTest = testCase.TestResultObject;
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidateSubtest1(mainTest);
                }
                else
                {
                    mainTest.UpdateTestResult(TestResult.NotDesignated);
                    mainTest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with a fixed tag, not the TestId, and are not rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.5: ValidateTest()" + ex);
            }

            return _boolresult;
        }

        /// <summary>
        /// Builds two sub-results. verifyPowertransfer passes on the presence of a power transfer
        /// phase alone, and verifyBSUT_PTC takes its verdict from ValidateBSUT_PTC.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool _boolresult = false;
            try
            {
                ////Verify Power transfer or charging indication is active while TPR_1A is regulating

                QITestResult verifyBSUT_PTC = new QITestResult("5.4.5.4(1): Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 1);

                QITestResult verifyPowertransfer = new QITestResult("5.4.5.4(2): Verify Power transfer or charging indication is active while TPR_1A is regulating ", 2);

                // get power transfer phase
                var powertranfer = this.m_ObjComm.objhelper.GetExpectedQIphase(this.qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase);

                if (powertranfer != null)
                {
                    verifyPowertransfer.UpdateTestResult(TestResult.PASS);
                    verifyPowertransfer.UpdateTestDesc("Power transfer phase is active");

                    // The sub-result object is passed in, so ValidateBSUT_PTC can write into it,
                    // but its bool return alone sets PASS or FAIL. The 4.2 matches the 4.2 V in
                    // the sub-result name.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(verifyBSUT_PTC, this.qIvalidationhelpers[0].QIPhaseControl, 4.2, 2, false))
                    {
                        verifyBSUT_PTC.UpdateTestResult(TestResult.PASS);
                        testobj.AddTest(verifyBSUT_PTC);
                    }
                    else
                    {
                        verifyBSUT_PTC.UpdateTestResult(TestResult.FAIL);
                        testobj.AddTest(verifyBSUT_PTC);
                    }


                    // Added after verifyBSUT_PTC, so the two sub-results appear in that order.
                    testobj.AddTest(verifyPowertransfer);
                }
                else
                {
                    // Without a power transfer phase only verifyBSUT_PTC is added, as FAIL, and
                    // verifyPowertransfer is not recorded.
                    verifyBSUT_PTC.UpdateTestResult(TestResult.FAIL);
                    verifyBSUT_PTC.UpdateTestDesc("Tester could not enter into power transfer phase,Verify the setup and re-run.");
                    testobj.AddTest(verifyBSUT_PTC);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.5: ValidateTest()" + ex);
            }

            return _boolresult;
        }

    }
}
