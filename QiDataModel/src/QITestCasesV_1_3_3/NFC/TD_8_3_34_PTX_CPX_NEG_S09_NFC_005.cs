/*
 * Runs and judges one NFC object-protection check against the BSUT. ExecuteTestcase first asks the
 * operator whether the PTx supports NFC object protection and GRQ/xcap. On No it records a
 * not-applicable PASS. On Yes, for a selected case, it drives the tester, has the coil placed with
 * an NFC-F reference tag, waits for the messages listed by AddStatusMsgs and stores the capture in
 * qIvalidationhelpers. ValidateTest then checks that capture step by step: no GRQ/CAP, a GRQ/XCAP
 * request, an XCAP reply, and the reply's reserved, TPS, TDE and TDS fields. ExecuteTestcase must
 * run before ValidateTest, and testCase must be set before either.
 */
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_3.NFC
{
    public class TD_8_3_34_PTX_CPX_NEG_S09_NFC_005 : iTestCase
    {
        /// <summary>
        /// Tester link fetched in the constructor. Execution steps and the objhelper lookups used
        /// during validation all go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest is called, because both read
        /// TestId and TestResultObject from it without a null check.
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
        /// ExecuteTestcase appends one capture for each selected, applicable run, and ValidateTest
        /// reads only index 0. An empty list means nothing was captured.
        /// </summary>
        private System.Collections.Generic.List<QIvalidationhelper> _qivalidation = null;
        public System.Collections.Generic.List<QIvalidationhelper> qIvalidationhelpers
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
        /// <summary>
        /// The list starts empty rather than null, so the Count check in ValidateTest works even
        /// when execution captured nothing.
        /// </summary>
        public TD_8_3_34_PTX_CPX_NEG_S09_NFC_005()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new System.Collections.Generic.List<QIvalidationhelper>();
        }
        /// <summary>
        /// Stop_Service is reached on both answers, so the service started at the top is closed
        /// either way. A Yes answer on an unselected case captures nothing, and ValidateTest later
        /// turns that into NOT_EXECUTED.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            var m = AppFrameWork.FWAppObj.FWHost.ShowMessage("Does PTx supports NFC object protection and GRQ/xcap data packet ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            if (m == DialogResult.Yes)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // Opens the case on the FatMaxRx coil in the NFC section before the frequency
                    // is set and the operator is prompted.
                    ObjComm.StartTestCase_V_1_3(1, CoilType.FatMaxRx, SectionID.NFC, true, true, null, false, default);

                    // The frequency is set for the mutualKitTx coil, and the 500 ms pause
                    // separates this from the placement prompt.
                    ObjComm.Pol_UserInteractions(TestAction.SetRequiredFrequency, CoilType.mutualKitTx, true, true);
                    ObjComm.WaitFor(500);
                    AppFrameWork.FWAppObj.FWHost.ShowMessage("Place the Coil along with NFC-F Reference Tag centered with coil on BSUT and click ok", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                    // The PTU timer starts only after the operator confirms that the coil and the
                    // NFC-F tag are in place.
                    ObjComm.Pol_UserInteractions(TestAction.StartPTUTimer, CoilType.FatMaxRx, false, true);
                    // Waits for the messages from AddStatusMsgs, with the two-minute delay as its
                    // limit. The capture on the next line is stored unconditionally, so validation
                    // has to cope with a partial capture.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.FatMaxRx));
                }
            }
            else
            {
                // A No answer is stored as PASS. ValidateTest leaves a PASS alone when no capture
                // exists, so this outcome survives validation.
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to PTx's supports NFC object protection and GRQ/xcap packet");
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return result;
        }
        /// <summary>
        /// Does nothing in manual mode. With a capture, it validates the first one into the case's
        /// own result object and then re-applies that object's TestResult. Without one, any result
        /// other than PASS becomes NOT_EXECUTED. For example, if Yes is answered but the case is
        /// unselected, the list is empty and the result becomes NOT_EXECUTED.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testObj.TestResultObject.TestResult != TestResult.PASS)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }

            return result;
        }
        /// <summary>
        /// Checks run as a chain, and each link adds its sub-result to qITest. When a link fails,
        /// it adds its own result and the chain stops, so the later sub-results are never added. An
        /// exception is only logged, and the sub-results already added stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;

            try
            {
                QITestResult qITestResult1 = new QITestResult("TD_8_3_34 : Replace GRQ/CAP with GRQ/XCAP", 0);
                QITestResult qITestResult2 = new QITestResult("TD_8_3_34 : Verify Response for GRQ/XCAP", 1);
                QITestResult qITestResult3 = new QITestResult("TD_8_3_34 : Verify Reserved bits in XCAP", 2);
                QITestResult qITestResult4 = new QITestResult("TD_8_3_34 : Verify TPS in XCAP", 3);
                QITestResult qITestResult5 = new QITestResult("TD_8_3_34 : Verify TDE in XCAP", 4);
                QITestResult qITestResult6 = new QITestResult("TD_8_3_34 : Verify TDS in XCAP", 5);
            
                // Matches on the first element's ParamValue. A 49 match is reported as GRQ/CAP
                // observed, so a null result is the passing case.
                QIMsg qIMsg1 = qIvalidationhelper.qIMsgs.Find((x) => x.msgType == MsgType.Complex_Apply && x.iMsgElements[0].ParamValue == 49);
                if (qIMsg1 == null)
                {
                    qITestResult1.UpdateTestResult(TestResult.PASS);
                    qITestResult1.UpdateTestDesc("GRQ/CAP is replaced with GRQ/XCAP");
                    qITest.AddTest(qITestResult1);

                    // Takes the first Complex_Apply whose first element is 50. Its start time
                    // appears in result 2's description whatever the outcome.
                    QIMsg qIMsg2 = qIvalidationhelper.qIMsgs.Find((x) => x.msgType == MsgType.Complex_Apply && x.iMsgElements[0].ParamValue == 50);
                    if (qIMsg2 != null)
                    {
                        qITestResult2.UpdateTestDesc("Tester sent GRQ/XCAP packet at " + ModuleHelper.FormatTime(qIMsg2.dStartTime));
                        QIMsg qIMsg3 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsg2, MsgDecodedEnum.ObjectProtection_Response);
                        if (qIMsg3 != null)
                        {
                            // A reply of any other type fails result 2. It is still mapped to that
                            // reply's packet index and timing below.
                            if (qIMsg3.msgType == MsgType.Object_Protection_XCAP)
                            {
                                qITestResult2.UpdateTestResult(TestResult.PASS);
                                qITestResult2.UpdateTestDesc("Response received for GRQ/XCAP packet is XCAP at " + ModuleHelper.FormatTime(qIMsg3.dStartTime));
                                
                                // On this path results 3 to 6 are added before result 2.
                                ObjComm.objhelper.VerifyImsgElementValueForSpecificByte(qITestResult3, qIMsg3, 0, MsgDecodedEnum.Reserved);
                                qITest.AddTest(qITestResult3);
                                // TPS passes 1 in the second value position. TDE and TDS below
                                // each move their expected value one position further, with -1 in
                                // the positions before it.
                                ObjComm.objhelper.VerifyXCAP(qITestResult4, qIMsg3, -1, 1);
                                qITest.AddTest(qITestResult4);
                                // WTS sets the expectation for TDE and TDS. If it is present and
                                // equal to 1, both expect 1. If it is missing or holds any other
                                // value, both expect 0.
                                QIMsgElement eleWTS = ObjComm.objhelper.GetQIdecodedElement(qIMsg3.iMsgElements, MsgDecodedEnum.xcap_WTS);
                                if (eleWTS != null && eleWTS.ParamValue == 1)
                                {
                                    ObjComm.objhelper.VerifyXCAP(qITestResult5, qIMsg3, -1, -1, 1);
                                    qITest.AddTest(qITestResult5);
                                    ObjComm.objhelper.VerifyXCAP(qITestResult6, qIMsg3, -1, -1, -1,1);
                                    qITest.AddTest(qITestResult6);
                                }
                                else
                                {
                                    ObjComm.objhelper.VerifyXCAP(qITestResult5, qIMsg3, -1, -1, 0);
                                    qITest.AddTest(qITestResult5);
                                    ObjComm.objhelper.VerifyXCAP(qITestResult6, qIMsg3, -1, -1, -1,0);
                                    qITest.AddTest(qITestResult6);
                                }
                            }
                            else
                            {
                                qITestResult2.UpdateTestResult(TestResult.FAIL);
                                qITestResult2.UpdateTestDesc("XCAP Response is not received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(qIMsg2.dStartTime));
                            }
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult2, qIMsg3.GlobalPktIndex, qIMsg3.dStartTime, qIMsg3.dStopTime);
                            qITest.AddTest(qITestResult2);
                        }
                        else
                        {
                            // When no reply is found the result is NOT_EXECUTED rather than FAIL.
                            // It is mapped to the request packet, since there is no reply packet.
                            qITestResult2.UpdateTestResult(TestResult.NOT_EXECUTED);
                            qITestResult2.UpdateTestDesc("No Response received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(qIMsg2.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult2, qIMsg2.GlobalPktIndex, qIMsg2.dStartTime, qIMsg2.dStopTime);
                            qITest.AddTest(qITestResult2);
                        }
                    }
                    else
                    {
                        // No packet exists here, so no index or timing is mapped.
                        qITestResult2.UpdateTestResult(TestResult.NOT_EXECUTED);
                        qITestResult2.UpdateTestDesc("Tester failed to send GRQ/XCAP packet");
                        qITest.AddTest(qITestResult2);
                    }
                }
                else
                {
                    // When GRQ/CAP is found, result 1 is tied to that packet and no further
                    // sub-results are added.
                    qITestResult1.UpdateTestResult(TestResult.NOT_EXECUTED);
                    qITestResult1.UpdateTestDesc("GRQ/CAP is observed at " + ModuleHelper.FormatTime(qIMsg1.dStartTime));
                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult1, qIMsg1.GlobalPktIndex, qIMsg1.dStartTime, qIMsg1.dStopTime);
                    qITest.AddTest(qITestResult1);
                }

            }
            catch (System.Exception ex)
            {

                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppDebug, testCase.TestId + " --> ValidateTest()" + ex); ;
            }
            return result;
        }
        /// <summary>
        /// Lists two awaited messages: the tester's Complex_Apply, numbered 1, and the BSUT's
        /// Object_Protection_XCAP, numbered 2. Both are paired with ObjectProtection_Response and
        /// carry texts for the seen and still-awaited states. The list is wrapped with the value 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            System.Collections.Generic.List<StatusMessageElement> lStatusMsgs = new System.Collections.Generic.List<StatusMessageElement>();

            StatusMessageElement statusMessage1 = new StatusMessageElement(MsgType.Complex_Apply, false, 1, MsgDecodedEnum.ObjectProtection_Response);
            statusMessage1.strReceivedExpData = "Tester sent GRQ/xcap packet.";
            statusMessage1.strNotreceivedExpData = "Tester yet to send GRQ/xcap packet!";
            lStatusMsgs.Add(statusMessage1);

            StatusMessageElement statusMessage2 = new StatusMessageElement(MsgType.Object_Protection_XCAP, false, 2, MsgDecodedEnum.ObjectProtection_Response);
            statusMessage2.strReceivedExpData = "BSUT sent XCAP packet.";
            statusMessage2.strNotreceivedExpData = "BSUT yet to send XCAP packet!";
            lStatusMsgs.Add(statusMessage2);

            return new StatusMessage(lStatusMsgs, 2);
        }
    }
}
