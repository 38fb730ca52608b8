/*
 * Runs and grades an NFC object-protection session in which a reference tag sits on the BSUT.
 * ExecuteTestcase asks the operator whether the PTx supports the feature, drives a tester session,
 * and stores the captured messages as one validation helper. ValidateTest then passes the first
 * helper to the overload, which records the EPT count, the GRQ request and the XCAP reply as
 * numbered sub-results in the shared test result object. AddStatusMsgs supplies the
 * expected-message list that the capture wait tracks. testCase must be assigned before
 * ExecuteTestcase, because both dialog paths read it.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_3.NFC
{
    /// <summary>
    /// Same flow as TD_8_3_36, but with an NFC-A reference tag placed on the BSUT, and the XCAP
    /// must report TDS as 1.
    /// </summary>
    public class TD_8_3_37_PTX_CPX_NEG_S09_NFC_012 : iTestCase
    {

        #region Variables
        /// <summary>
        /// Obtained once in the constructor; every tester, helper and timing call goes through this
        /// object.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase with at most one helper per run; ValidateTest reads index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion


        #region Properties

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion

        #region constructor
        public TD_8_3_37_PTX_CPX_NEG_S09_NFC_012()
        {
            // testCase is left null here, so it must be set before ExecuteTestcase or
            // ValidateTest.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region QiValidation methods

        public bool ExecuteTestcase()
        {
            bool bTestCaseResult = false;
            // The service starts before the dialog, so the Stop_Service call near the end pairs
            // with it on both answers.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // A "No" answer records the case as passed without running the hardware.
            DialogResult result = FWAppObj.FWHost.ShowMessage("Does PTx supports NFC object protection and GRQ/XCAP data packet ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
            if (result == DialogResult.Yes)
            {
                // With "Yes" but an unselected case, no helper is added, so ValidateTest takes its
                // else-if branch and writes AccTestError unless the result is already PASS.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // Same start arguments as TD_8_3_36: mode 2, mutual coil, section 8.3.12.
                    ObjComm.StartTestCase_V_1_3(2, CoilType.Mutual, SectionID.Sect_8_3_12, true, true,
                       null, false, -1, true, 0, false,
                       false, -1);
                    ObjComm.Pol_UserInteractions(TestAction.TestSupport_3, CoilType.Single);
                    ObjComm.WaitFor(500);
                    // This blocks until the operator confirms that the coil and the NFC-A
                    // reference tag are placed, so the tag is present before the mutual-coil
                    // interaction starts.
                    FWAppObj.FWHost.ShowMessage("Place the Coil along with NFC-A Reference Tag centered with coil on BSUT and click ok", ModuleHelper.AppName);
                    // Uses the mutual coil here, unlike TD_8_3_36, which passes CoilType.Single at
                    // this step.
                    ObjComm.Pol_UserInteractions(TestAction.TestSupport_2, CoilType.Mutual, false);
                    // Returns after 10 valid messages or one minute, whichever comes first,
                    // tracking the three elements from AddStatusMsgs.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // The snapshot taken after the wait is tagged NONE and Mutual for validation.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Mutual));
                }
            }
            else
            {
                // This PASS is what the else-if in ValidateTest later keeps.
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to PTx's supports NFC object protection and GRQ/XCAP data packet");
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Never changed above, so the method always returns false.
            return bTestCaseResult;
        }
        /// <summary>
        /// Always returns false; the outcome is written to the test result object.
        /// </summary>
        public bool ValidateTest()
        {
            bool bTestCaseResult = false;
            // In manual mode nothing is written here, leaving whatever ExecuteTestcase recorded.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload also always returns false, so this assignment keeps
                    // bTestCaseResult false.
                    bTestCaseResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testObj.TestResultObject.TestResult != TestResult.PASS)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.AccTestError);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return bTestCaseResult;
        }

        /// <summary>
        /// Each check is gated on the one before it; see the EPT, GRQ and XCAP steps below.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Never set to true, so the overload returns false on every path, including after an
            // exception.
            bool bTestCaseResult = false;
            try
            {
                QITestResult qITest1, qITest2, qITest3, qITest4, qITest5, qITest6, qITest7;
                // The second argument is the sub-result index, 0 to 6, in report order.
                qITest1 = new QITestResult("TD_8_3_37 : Send sequence of 10 EPT/ptxnfc data packets before SIG data packet", 0);
                qITest2 = new QITestResult("TD_8_3_37 : Replace GRQ/CAP with GRQ/XCAP", 1);
                qITest3 = new QITestResult("TD_8_3_37 : Verify Response for GRQ/XCAP", 2);
                qITest4 = new QITestResult("TD_8_3_37 : Verify Reserved bits in XCAP", 3);
                qITest5 = new QITestResult("TD_8_3_37 : Verify TPS in XCAP", 4);
                qITest6 = new QITestResult("TD_8_3_37 : Verify TDE in XCAP", 5);
                qITest7 = new QITestResult("TD_8_3_37 : Verify TDS in XCAP", 6);


                //QI PHase 2
                var ptxnfcpkts = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer);

                if (ptxnfcpkts.Count > 0)
                {
                    // For example, 9 EPT packets give AccTestError and 12 give PASS, with 12 in
                    // the text and the first packet's start time.
                    if (ptxnfcpkts.Count >= 10)
                    {
                        qITest1.UpdateTestResult(TestResult.PASS);
                        qITest1.UpdateTestDesc($"Tester sent {ptxnfcpkts.Count} EPT/ptxnfc packets before SS packet at " + ModuleHelper.FormatTime(ptxnfcpkts.First().dStartTime, Units.MS));
                        qITest.AddTest(qITest1);
                    }
                    else
                    {
                        qITest1.UpdateTestResult(TestResult.AccTestError);
                        qITest1.UpdateTestDesc("Tester failed to send 10 EPT/ptxnfc packets before SS packet");
                        qITest.AddTest(qITest1);
                    }
                }


                // If there are no EPT packets, qITest1 is only set and added in the else branch;
                // when the count was below 10, it is added twice.
                if (qITest1.TestResult == TestResult.PASS)
                {
                    //QiExtdPhase 1
                    //GET CAP FED Packet
                    QIMsg grqcap = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.GRPMSG && x.iMsgElements[0].ParamValue == (int)GRQ.CAP);

                    // Find returns null when no GRPMSG carries CAP; a GRPMSG with no elements
                    // makes the lookup throw, and the catch below handles it.
                    if (grqcap == null)
                    {

                        // Only the first GRQ/XCAP in capture order is used.
                        QIMsg grqxcap = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.GRPMSG && x.iMsgElements[0].ParamValue == (int)GRQ.XCAP);
                        if (grqxcap != null)
                        {
                            qITest2.UpdateTestResult(TestResult.PASS);
                            qITest2.UpdateTestDesc("GRQ/CAP is replaced with GRQ/XCAP");
                            qITest.AddTest(qITest2);


                            //Response for GRQ/XCAP
                            qITest3.UpdateTestDesc("Tester sent GRQ/XCAP packet at " + ModuleHelper.FormatTime(grqxcap.dStartTime, Units.MS));

                            // Looks up the message that answers grqxcap, decoded as XCAP; null
                            // means nothing answered.
                            QIMsg qIRxMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, grqxcap, MsgDecodedEnum.DecodedXCAP);

                            if (qIRxMsg != null)
                            {
                                // Any other message type counts as a reply that is not XCAP and is
                                // handled in the else branch.
                                if (qIRxMsg.msgType == MsgType.XCAP)
                                {

                                    qITest3.UpdateTestResult(TestResult.PASS);
                                    qITest3.UpdateTestDesc("Response received for GRQ/XCAP packet is XCAP at " + ModuleHelper.FormatTime(qIRxMsg.dStartTime, Units.MS));

                                    //Verify Reserved bits in XCAP
                                    ObjComm.objhelper.VerifyImsgElementValueForSpecificByte(qITest4, qIRxMsg, 0, MsgDecodedEnum.FwGeneric);
                                    // Sub-results 4 to 7 are added only on this path, in index
                                    // order.
                                    qITest.AddTest(qITest4);


                                    //Verify TPS -> value should be 1
                                    ObjComm.objhelper.VerifyXCAP(qITest5, qIRxMsg, 1);
                                    // The third argument is the expected field value.
                                    qITest.AddTest(qITest5);

                                    //Verify TDE -> value should be 1
                                    ObjComm.objhelper.VerifyXCAP(qITest6, qIRxMsg, 1);
                                    qITest.AddTest(qITest6);

                                    //Verify TDS -> value should be 1
                                    ObjComm.objhelper.VerifyXCAP(qITest7, qIRxMsg, 1);
                                    // TDS is expected to be 1 here, against 0 in TD_8_3_36.
                                    qITest.AddTest(qITest7);
                                }
                                else
                                {
                                    // A non-XCAP reply skips the field checks and is marked
                                    // NotExecuted.
                                    qITest3.UpdateTestResult(TestResult.NOT_EXECUTED);
                                    // The time shown is the request's start, since the reply is
                                    // not XCAP.
                                    qITest3.UpdateTestDesc("XCAP Response is not received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(grqxcap.dStartTime, Units.MS));
                                }


                                // qIRxMsg is non-null on this path, so timing can map to the reply
                                // packet.
                                ModuleHelper.Map_TestResult_Index_Timing(qITest3, qIRxMsg.GlobalPktIndex, qIRxMsg.dStartTime, qIRxMsg.dStopTime);
                                qITest.AddTest(qITest3);

                            }
                            else
                            {
                                // No reply: timing maps to the GRQ/XCAP request packet instead.
                                qITest3.UpdateTestResult(TestResult.AccTestError);
                                qITest3.UpdateTestDesc("No Response received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(grqxcap.dStartTime, Units.MS));
                                ModuleHelper.Map_TestResult_Index_Timing(qITest3, grqxcap.GlobalPktIndex, grqxcap.dStartTime, grqxcap.dStopTime);
                                qITest.AddTest(qITest3);
                            }

                        }
                        else
                        {
                            // Neither GRQ/CAP nor GRQ/XCAP was found in the capture.
                            qITest3.UpdateTestResult(TestResult.AccTestError);
                            qITest3.UpdateTestDesc("Tester failed to send GRQ/XCAP packet");
                            qITest.AddTest(qITest3);
                        }

                    }
                    else
                    {
                        // A GRQ/CAP anywhere in the capture fails the replacement, and sub-results
                        // 3 to 7 are not added.
                        qITest2.UpdateTestResult(TestResult.AccTestError);
                        qITest2.UpdateTestDesc("GRQ/CAP is observed at " + ModuleHelper.FormatTime(grqcap.dStartTime, Units.MS));


                        // Links the sub-result to the offending GRQ/CAP packet's index and timing.
                        ModuleHelper.Map_TestResult_Index_Timing(qITest2, grqcap.GlobalPktIndex, grqcap.dStartTime, grqcap.dStopTime);
                        qITest.AddTest(qITest2);
                    }
                }
                else
                {
                    // Reached for zero EPT packets and for fewer than 10.
                    qITest1.UpdateTestDesc("Tester failed to send sequence of 10 EPT/ptxnfc packets");
                    qITest1.UpdateTestResult(TestResult.AccTestError);
                    qITest.AddTest(qITest1);
                }


            }
            catch (Exception ex)
            {
                // The exception is logged with the test id; sub-results added before the throw
                // stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);



            }

            // False on every path.
            return bTestCaseResult;
        }

        

        public StatusMessage AddStatusMsgs()
        {
            // Elements are added with sequence numbers 1 to 3, all with the same false flag and
            // DecodedXCAP decoding.
            List<StatusMessageElement> lstExpmsgs = new List<StatusMessageElement>();

            //QI PHase 2
            StatusMessageElement ePT = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.DecodedXCAP);
            // These two texts are the received and not-yet-received status strings for this
            // element.
            ePT.strReceivedExpData = "Tester sent EPT/ptxnfc packet.";
            ePT.strNotreceivedExpData = "Tester yet to send EPT/ptxnfc packet!";
            lstExpmsgs.Add(ePT);

            //QiExtdPhase 
            StatusMessageElement eGRQcap = new StatusMessageElement(MsgType.GRPMSG, false, 2, MsgDecodedEnum.DecodedXCAP);
            eGRQcap.strReceivedExpData = "Tester sent GRQ/xcap packet.";
            eGRQcap.strNotreceivedExpData = "Tester yet to send GRQ/xcap packet!";
            lstExpmsgs.Add(eGRQcap);


            // The third element expects the BSUT's XCAP reply rather than a tester packet.
            StatusMessageElement eXCAP = new StatusMessageElement(MsgType.XCAP, false, 3, MsgDecodedEnum.DecodedXCAP);
            eXCAP.strReceivedExpData = "BSUT sent XCAP packet.";
            eXCAP.strNotreceivedExpData = "BSUT yet to send XCAP packet!";
            lstExpmsgs.Add(eXCAP);

            // The expected count of 3 matches the EPT, GRQ and XCAP elements listed above.
            StatusMessage objStatusMessage = new StatusMessage(lstExpmsgs, 3);
            // A new StatusMessage is built on each call.
            return objStatusMessage;
        }

        /// <summary>
        /// Returns null when no phase holds 10 or more ept_ptxnfc packets.
        /// </summary>
        public QIPhaseControl finalEPTPhase(List<QIPhaseControl> qIPhaseControls)
        {
            QIPhaseControl qiPhaseControls = null;

            // A null list makes the foreach throw; an empty list returns null.
            foreach (QIPhaseControl qIPhase in qIPhaseControls)
            {
                // The ?. operator makes a null first element compare unequal, so that packet is
                // not counted.
                if (qIPhase.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer && x.iMsgElements[0]?.ParamValue == (int)EPT.ept_ptxnfc).Count >= 10)
                {
                    qiPhaseControls = qIPhase;
                    // The break keeps the first qualifying phase in list order, not the one with
                    // the most packets.
                    break;
                }

            }


            return qiPhaseControls;

        }
        #endregion

    }

}
