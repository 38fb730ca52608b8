/*
 * Checks that a transmitter with NFC object protection answers an extended capability request
 * after a burst of end-power-transfer packets. ExecuteTestcase first asks the operator whether the
 * PTx supports that protection. A "No" records PASS with a note and skips the capture. A "Yes" on
 * a selected test starts the tester for section 8.3.12, waits up to the one-minute delay for the
 * EPT, GRQ and XCAP messages listed by AddStatusMsgs, and stores the capture. ValidateTest,
 * outside manual mode, grades only the first stored capture through a chain of sub-results, where
 * each step runs only if the earlier one passed. finalEPTPhase separately returns the first phase
 * that holds ten or more ptxnfc end-power-transfer messages.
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
    public class TD_8_3_36_PTX_CPX_NEG_S09_NFC_011 : iTestCase
    {

        #region Variables
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion


        #region Properties

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion

        #region constructor
        public TD_8_3_36_PTX_CPX_NEG_S09_NFC_011()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region QiValidation methods

        public bool ExecuteTestcase()
        {
            bool bTestCaseResult = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            // The question is asked before the selection check, so the operator answers it even
            // for an unselected test; an unselected test then captures nothing.
            DialogResult result = FWAppObj.FWHost.ShowMessage("Does PTx supports NFC object protection ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
            if (result == DialogResult.Yes)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.StartTestCase_V_1_3(2, CoilType.Mutual, SectionID.Sect_8_3_12, true, true,
                       null, false, -1, true, 0, false,
                       false, -1);
                    ObjComm.Pol_UserInteractions(TestAction.TestSupport_3, CoilType.Single);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.TestSupport_2, CoilType.Single);
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Mutual));
                }
            }
            else
            {
                // On "No", no capture is made and qIvalidationhelpers stays empty. ValidateTest
                // then finds Count 0 and a PASS result, and leaves both the result and this note
                // unchanged.
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to PTx's supports NFC object protection");
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bTestCaseResult;
        }
        public bool ValidateTest()
        {
            bool bTestCaseResult = false;
            if (!ModuleHelper.IsManualMode)
            {
                // Only the first helper, index 0, is graded; in this class ExecuteTestcase adds at
                // most one.
                if (qIvalidationhelpers.Count > 0)
                {
                    bTestCaseResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The result object's own current TestResult is passed back in after the
                    // sub-tests have been added to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testObj.TestResultObject.TestResult != TestResult.PASS)
                {
                    // This branch is reached when there is no capture and the result is not
                    // already PASS from the "No" answer. An example is a selected test whose
                    // capture never got stored.
                    testCase.TestResultObject.UpdateTestResult(TestResult.AccTestError);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return bTestCaseResult;
        }


        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Sub-results carry indices 0 to 6. Each is added to qITest only when its step is
            // reached, so a failure early in the chain leaves the later checks out of the report.
            bool bTestCaseResult = false;
            try
            {
                QITestResult qITest1, qITest2, qITest3, qITest4, qITest5, qITest6, qITest7;
                qITest1 = new QITestResult("TD_8_3_36 : Send sequence of 10 EPT/ptxnfc data packets before SIG data packet", 0);
                qITest2 = new QITestResult("TD_8_3_36 : Replace GRQ/CAP with GRQ/XCAP", 1);
                qITest3 = new QITestResult("TD_8_3_36 : Verify Response for GRQ/XCAP", 2);
                qITest4 = new QITestResult("TD_8_3_36 : Verify Reserved bits in XCAP", 3);
                qITest5 = new QITestResult("TD_8_3_36 : Verify TPS in XCAP", 4);
                qITest6 = new QITestResult("TD_8_3_36 : Verify TDE in XCAP", 5);
                qITest7 = new QITestResult("TD_8_3_36 : Verify TDS in XCAP", 6);


                //QI PHase 2
                var ptxnfcpkts = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer);

                // All EndPowerTransfer messages are counted, whatever their EPT code. For example,
                // 12 gives PASS timed at the first one, and 7 gives AccTestError. With none at
                // all, qITest1 is left as constructed, and the gate below decides.
                if (ptxnfcpkts.Count > 0)
                {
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


                // Everything after this point depends on the EPT burst having passed; otherwise
                // the final else records the failure on qITest1.
                if (qITest1.TestResult == TestResult.PASS)
                {
                    //QiExtdPhase 1
                    //GET CAP FED Packet
                    QIMsg grqcap = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.GRPMSG && x.iMsgElements[0].ParamValue == (int)GRQ.CAP);

                    // Any GRQ/CAP in the capture fails qITest2, with its packet index and timing
                    // mapped. Only the absence of GRQ/CAP leads on to the search for GRQ/XCAP.
                    if (grqcap == null)
                    {

                        QIMsg grqxcap = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.GRPMSG && x.iMsgElements[0].ParamValue == (int)GRQ.XCAP);
                        if (grqxcap != null)
                        {
                            qITest2.UpdateTestResult(TestResult.PASS);
                            qITest2.UpdateTestDesc("GRQ/CAP is replaced with GRQ/XCAP");
                            qITest.AddTest(qITest2);


                            //Response for GRQ/XCAP
                            qITest3.UpdateTestDesc("Tester sent GRQ/XCAP packet at " + ModuleHelper.FormatTime(grqxcap.dStartTime, Units.MS));

                            // The helper searches the same capture for the reply to this
                            // particular GRQ/XCAP, decoded as XCAP; null means nothing was
                            // matched.
                            QIMsg qIRxMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, grqxcap, MsgDecodedEnum.DecodedXCAP);

                            if (qIRxMsg != null)
                            {
                                // A reply of any other type is marked NOT_EXECUTED, and the four
                                // XCAP field checks are skipped.
                                if (qIRxMsg.msgType == MsgType.XCAP)
                                {

                                    qITest3.UpdateTestResult(TestResult.PASS);
                                    qITest3.UpdateTestDesc("Response received for GRQ/XCAP packet is XCAP at " + ModuleHelper.FormatTime(qIRxMsg.dStartTime, Units.MS));

                                    //Verify Reserved bits in XCAP
                                    ObjComm.objhelper.VerifyImsgElementValueForSpecificByte(qITest4, qIRxMsg, 0, MsgDecodedEnum.FwGeneric);
                                    qITest.AddTest(qITest4);


                                    //Verify TPS -> value should be 1
                                    ObjComm.objhelper.VerifyXCAP(qITest5, qIRxMsg, 1);
                                    qITest.AddTest(qITest5);

                                    //Verify TDE -> value should be 1
                                    ObjComm.objhelper.VerifyXCAP(qITest6, qIRxMsg, 1);
                                    qITest.AddTest(qITest6);

                                    //Verify TDS -> value should be 0
                                    ObjComm.objhelper.VerifyXCAP(qITest7, qIRxMsg, 0);
                                    qITest.AddTest(qITest7);



                                }
                                else
                                {
                                    qITest3.UpdateTestResult(TestResult.NOT_EXECUTED);
                                    qITest3.UpdateTestDesc("XCAP Response is not received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(grqxcap.dStartTime, Units.MS));
                                }


                                // Index and timing come from the reply itself, whether or not it
                                // was an XCAP.
                                ModuleHelper.Map_TestResult_Index_Timing(qITest3, qIRxMsg.GlobalPktIndex, qIRxMsg.dStartTime, qIRxMsg.dStopTime);
                                qITest.AddTest(qITest3);

                            }
                            else
                            {
                                qITest3.UpdateTestResult(TestResult.AccTestError);
                                qITest3.UpdateTestDesc("No Response received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(grqxcap.dStartTime, Units.MS));
                                // With no reply, the GRQ/XCAP request supplies the index and
                                // timing instead.
                                ModuleHelper.Map_TestResult_Index_Timing(qITest3, grqxcap.GlobalPktIndex, grqxcap.dStartTime, grqxcap.dStopTime);
                                qITest.AddTest(qITest3);
                            }

                        }
                        else
                        {
                            // A capture with neither GRQ/CAP nor GRQ/XCAP records the failure on
                            // qITest3; qITest2 is never added.
                            qITest3.UpdateTestResult(TestResult.AccTestError);
                            qITest3.UpdateTestDesc("Tester failed to send GRQ/XCAP packet");
                            qITest.AddTest(qITest3);
                        }

                    }
                    else
                    {
                        qITest2.UpdateTestResult(TestResult.AccTestError);
                        qITest2.UpdateTestDesc("GRQ/CAP is observed at " + ModuleHelper.FormatTime(grqcap.dStartTime, Units.MS));


                        ModuleHelper.Map_TestResult_Index_Timing(qITest2, grqcap.GlobalPktIndex, grqcap.dStartTime, grqcap.dStopTime);
                        qITest.AddTest(qITest2);
                    }
                }
                else
                {
                    qITest1.UpdateTestDesc("Tester failed to send sequence of 10 EPT/ptxnfc packets");
                    qITest1.UpdateTestResult(TestResult.AccTestError);
                    qITest.AddTest(qITest1);
                }


            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and swallowed, so sub-results added
                // before it stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);



            }

            return bTestCaseResult;
        }


        public StatusMessage AddStatusMsgs()
        {
            // The three expected elements, EPT, GRQ and XCAP, are passed 1, 2 and 3 in turn, each
            // with its received and not-yet-received texts. The status message is then built with
            // a count of 3.
            List<StatusMessageElement> lstExpmsgs = new List<StatusMessageElement>();
            //QI PHase 2
            StatusMessageElement ePT = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.DecodedXCAP);
            ePT.strReceivedExpData = "Tester sent EPT/ptxnfc packet.";
            ePT.strNotreceivedExpData = "Tester yet to send EPT/ptxnfc packet!";
            lstExpmsgs.Add(ePT);

            //QiExtdPhase 
            StatusMessageElement eGRQcap = new StatusMessageElement(MsgType.GRPMSG, false, 2, MsgDecodedEnum.DecodedXCAP);
            eGRQcap.strReceivedExpData = "Tester sent GRQ/xcap packet.";
            eGRQcap.strNotreceivedExpData = "Tester yet to send GRQ/xcap packet!";
            lstExpmsgs.Add(eGRQcap);


            StatusMessageElement eXCAP = new StatusMessageElement(MsgType.XCAP, false, 3, MsgDecodedEnum.DecodedXCAP);
            eXCAP.strReceivedExpData = "BSUT sent XCAP packet.";
            eXCAP.strNotreceivedExpData = "BSUT yet to send XCAP packet!";
            lstExpmsgs.Add(eXCAP);

            StatusMessage objStatusMessage = new StatusMessage(lstExpmsgs, 3);
            return objStatusMessage;
        }

        /// <summary>
        /// Phases are checked in list order, and the first with at least ten EPT messages whose
        /// first element is ept_ptxnfc is returned. For example, phases with 4, 11 and 15 such
        /// messages return the second. An empty list, or one with no such phase, returns null.
        /// </summary>
        public QIPhaseControl finalEPTPhase(List<QIPhaseControl> qIPhaseControls)
        {
            QIPhaseControl qiPhaseControls = null;

            foreach (QIPhaseControl qIPhase in qIPhaseControls)
            {
                if (qIPhase.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer && x.iMsgElements[0]?.ParamValue == (int)EPT.ept_ptxnfc).Count >= 10)
                {
                    qiPhaseControls = qIPhase;
                    break;
                }

            }


            return qiPhaseControls;

        }
        #endregion

    }
}
