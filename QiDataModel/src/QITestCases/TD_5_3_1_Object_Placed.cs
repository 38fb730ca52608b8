/*
 * Runs one Qi test case on the primary coil in two stages. ExecuteTestcase drives the tester
 * through a place-then-remove sequence and stores the captured messages as a QIvalidationhelper,
 * and ValidateTest later judges them. ExecuteTestcase must run first, because an empty helper list
 * makes ValidateTest mark the result NotDesignated. ValidateSubtest1 walks back from the power
 * transfer phase to the identification and setup phases and checks that identification comes
 * within 0.5 s of object detection. Outcomes are written into TestResultObject, and every method
 * returns false on every path.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.CodeDom;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_1_Object_Placed : iTestCase
    {
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest runs, since both read
        /// TestResultObject and TestId from it with no null check.
        /// </summary>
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

        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject; its objhelper supplies the phase and
        /// packet lookups used during validation.
        /// </summary>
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
        /// Each selected run of ExecuteTestcase appends one helper, but validation reads only index
        /// 0, so the first capture is the one judged.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        public TD_5_3_1_Object_Placed()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            this._qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Does nothing unless the test is selected, which leaves the helper list empty. The
        /// messages are read after the wait and before Stop_Service, while the service is still
        /// running.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool _BoolResult = false;

            if (this.testCase.TestResultObject.m_IsSelected == true)
            {
                ObjComm.Start_Service(testCase.TestId.ToString());
                ObjComm.StartTestCase_V_1_3(1, CoilType.PRIMARY);
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.PRIMARY);
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PRIMARY);
                // added this delay to collect more msgs for TD 5.3.1
                ObjComm.waitforvalidMsgs(10, 180);
                // Tags the capture with Test_26 and the primary coil; ValidateSubtest1 reads its
                // QIPhaseControl.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_26, CoilType.PRIMARY));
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
                // Exceptions are logged, not rethrown, so the main result keeps whatever state it
                // had before the failure.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + " ValidateTest()" + ex);
            }

            return _boolresult;
        }

        /// <summary>
        /// Takes the power transfer phase, then the identification phase before it, then the setup
        /// phase before that, and reads one packet from each of the last two; the same variable
        /// holds each phase in turn.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool _boolresult = false;
            try
            {
                // create local qitest result

                //Verify Tindication = Tidentified − Tobjectdetected ≤ 0.5 s
                QITestResult verifyBSUt_Tindication = new QITestResult("TD_5_3_1 : Verify BSUT indication Timing", 1);

                // Get idenitifcation
                QIMsg ObjectDetectedMsg = null;
                QIMsg IdentifiationMsg = null;


                // stop at object is detected msg read and decrement twice
                // 2 before power transfer
                var powertranfer = this.m_ObjComm.objhelper.GetExpectedQIphase(this.qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase);

                // With no power transfer phase the sub-result is marked NotDesignated.
                if (powertranfer != null)
                {
                    //previous qi phase is if
                    powertranfer = this.m_ObjComm.objhelper.GetPreviousQIPhase(this.qIvalidationhelpers[0].QIPhaseControl, Phase_Type.IdentificationPhase, powertranfer.index);
                    // If any phase or packet lookup here or below yields null, the next
                    // dereference throws, the catch logs it, and no sub-result is added.
                    IdentifiationMsg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(powertranfer, MsgType.Identification);


                    // 1 before
                    powertranfer = this.m_ObjComm.objhelper.GetPreviousQIPhase(this.qIvalidationhelpers[0].QIPhaseControl, Phase_Type.SetupPhase, powertranfer.index);
                    ObjectDetectedMsg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(powertranfer, MsgType.ObjectdetectedPacked);

                    // Example: object detected at 2.10 s and identification at 2.45 s give 0.35 s,
                    // a PASS; identification at 2.70 s gives 0.60 s, a FAIL.
                    double _Tindication = IdentifiationMsg.dStartTime - ObjectDetectedMsg.dStartTime;

                    // The limit is inclusive, so exactly 0.5 s passes.
                    if (_Tindication <= 0.5)
                        verifyBSUt_Tindication.UpdateTestResult(TestResult.PASS);
                    else
                        verifyBSUt_Tindication.UpdateTestResult(TestResult.FAIL);

                    verifyBSUt_Tindication.UpdateTestDesc("BSUT measured Tindication : "
                        + ModuleHelper.FormatTime(_Tindication, Units.SECONDS) + " Tobjectdetected :  "
                        + ModuleHelper.FormatTime(ObjectDetectedMsg.dStartTime, Units.SECONDS) + " Tidentified : "
                        + ModuleHelper.FormatTime(IdentifiationMsg.dStartTime, Units.SECONDS));
                    testobj.AddTest(verifyBSUt_Tindication);
                }
                else
                {
                    verifyBSUt_Tindication.UpdateTestResult(TestResult.NotDesignated);
                    verifyBSUt_Tindication.UpdateTestDesc("Tester could not enter into power transfer phase , verify the setup and re-run.");
                    testobj.AddTest(verifyBSUt_Tindication);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + "-> ValidateTest()" + ex);
            }

            return _boolresult;
        }
    }
}
