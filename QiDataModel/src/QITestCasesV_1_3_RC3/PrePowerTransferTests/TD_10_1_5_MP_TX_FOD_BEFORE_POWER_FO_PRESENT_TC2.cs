/*
 * Runs a foreign-object detection check before power transfer for MP or EPP transmitters.
 * ExecuteTestcase sets up the tester for coil 1F and asks the operator to position the receiver
 * and foreign object. It then captures messages and stores them as one QIvalidationhelper.
 * ValidateTest passes only the first stored capture to its overload, which finds the negotiation
 * phase with FOD packets, checks each packet value against the coil's Q factor or resonance
 * frequency, classifies the response, and times power removal after a NAK. State passes between
 * the two steps through qIvalidationhelpers, ObjComm and testCase, so ExecuteTestcase must run
 * first for anything to be checked.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3.PrePowerTransferTests
{
    /// <summary>
    /// Same checks as TD 10.1.4 but with coil 1F for MP or EPP profiles, and without the potential
    /// power and SRQ setup.
    /// </summary>
    public class TD_10_1_5_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC2 : iTestCase
    {
        #region AbstractMethods
        /// <summary>
        /// Tester connection used by every step. The constructor fills it, and the ObjComm setter
        /// can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// Backing field for testCase; it stays null until assigned, and both ExecuteTestcase and
        /// ValidateTest dereference it, so it must be set before either runs.
        /// </summary>
        private TestCaseDetails testObj = null;

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set
            { _qivalidation = value; }
        }
        /// <summary>
        /// Holds the captures. ExecuteTestcase appends at most one per run and ValidateTest reads
        /// only entry 0, so a second run without clearing leaves the first capture as the one
        /// validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_10_1_5_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC2()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starting with an empty list lets ValidateTest reach its Inconclusive branch instead
            // of failing when nothing was captured.
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            // returnVal is never changed, so the method always returns false; the verdict is kept
            // in the test result object.
            bool returnVal = false;
            // The profile is checked before selection, so Start_Service and Stop_Service run even
            // when the case is not selected; an unsupported profile is marked Pass as not
            // applicable.
            if (QIHelper._dutProfile.Equals(DutProfile.Tx_Profile_MP) || QIHelper._dutProfile.Equals(DutProfile.Tx_Profile_EPP))
            {
                ObjComm.Start_Service(testCase.TestId.ToString());
                if (testCase.TestResultObject.m_IsSelected)
                {
                    QIHelper.IsFODTestEnabled = false;
                    ObjComm.objTester.ClearPrevTestCase();
                    // coilType feeds CoilSelection, StartTestCase_V_1_3 and the stored capture,
                    // but the validation overload reads Coil_1F values directly, so a different
                    // coil here needs the same change there.
                    CoilType coilType = CoilType.Coil_1F;
                    ObjComm.objTester.CoilSelection(coilType, true);
                    ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                    // The overload later reads this coil's Q factor and resonance frequency back
                    // through objhelper to build the expected FOD values.
                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);

                    // The operator moves the receiver with FO#4 in 1 mm steps until negotiation
                    // starts; pressing anything other than OK leaves nothing to validate.
                    DialogResult triggerCommand = FWAppObj.FWHost.ShowMessage("Place TPR#1F along with FO#4 , FOposition = Offset min " + System.Environment.NewLine + "Change Postion TPR with FO#4 (FOposition = FOposition + 1mm), until BSUT enters into Negotiation Phase", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                    // Only DialogResult.OK starts capture; any other answer leaves
                    // qIvalidationhelpers unchanged.
                    if (triggerCommand == DialogResult.OK)
                    {
                        ObjComm.StartTestCase_V_1_3(5, coilType, SectionID.S10, true, false, null, false, -1, false, 0, false, false, -1);
                        // The received power offset is configured after the test case starts,
                        // whereas TC1a configures its offsets through a multi-range call.
                        ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 300, true, 0);
                        // Blocks until the condition from AddStatusMsgs is met, starting from the
                        // count in iFWmsupdateCount.
                        ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        // The capture is stored with ComplianceSubtestEnum.NONE and the coil it
                        // was taken with.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
                    }
                }
                // Pairs with Start_Service: it runs for any MP or EPP profile, whether or not the
                // case was selected or the operator pressed OK.
                ObjComm.Stop_Service((testCase.TestId.ToString()));
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("This testcase is only applicable to EPP & EPP5 Power Transmitter Products");
            }
            return returnVal;
        }

        /// <summary>
        /// In manual mode nothing is checked and false is returned, leaving the result as
        /// ExecuteTestcase set it.
        /// </summary>
        public bool ValidateTest()
        {
            bool returnVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {//first val obj
                    // The case's own result object is passed in, so sub-results from the overload
                    // attach to it directly.
                    returnVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Calls UpdateTestResult with the value it already holds, after the overload
                    // has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Unlike TC1a, an empty capture always becomes Inconclusive, even when the
                    // not-applicable path set Pass.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return returnVal;
        }

        #endregion AbstractMethods
        /// <summary>
        /// Attaches up to three sub-results to qITest: response (id 1), removal timing (id 2) and
        /// FOD values (id 3). The boolean is never set, so it always returns false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool returnVal = false;

            try
            {

                QITestResult lQItest = new QITestResult("TD 10_1_5 : Verify the Response of FOD packets",1);
                QITestResult sQItest = new QITestResult("TD 10_1_5 : Verify the Timing for Removal of Power signal", 2);
                QITestResult kQItest = new QITestResult("TD_10_1_5 : Verify FOD packets", 3);
                // Read here rather than in the loop, so both FOD branches compare against the same
                // coil values.
                double QF = ObjComm.objhelper.updateCoilQFactor(CoilType.Coil_1F);
                double RF = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.Coil_1F);
                // Prefers a negotiation phase containing an FOD packet at index 1 and falls back
                // to index 0.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.FODStatus, 1, MsgDecodedEnum.DEC_FOD_PARAM);
                if (qIPhaseControl == null)
                    qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.FODStatus, 0, MsgDecodedEnum.DEC_FOD_PARAM);
                if (qIPhaseControl != null)
                {
                    // Order is index 0 then index 1. If neither packet is found, the loop does
                    // nothing and lQItest and kQItest are still added with no result set by this
                    // method.
                    List<QIMsg> lstqIMsg = new List<QIMsg>();
                    QIMsg FodIndex0 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.DEC_FOD_PARAM, 0);
                    QIMsg FodIndex1 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.DEC_FOD_PARAM, 1);

                    if (FodIndex0 != null)
                        lstqIMsg.Add(FodIndex0);
                    if (FodIndex1 != null)
                        lstqIMsg.Add(FodIndex1);
                    // Every iteration updates the same lQItest and kQItest objects, so a second
                    // FOD packet writes over the outcome of the first.
                    foreach (QIMsg FOD in lstqIMsg)
                    {

                        string Paramtype = "FOD";

                        QIProtocolTimeParams startandStopTime = new QIProtocolTimeParams();
                        // The decoded FOD parameter picks the QF or RF branch. Any other value
                        // updates neither branch, yet the response below is still checked.
                        QIMsgElement FODParam = ObjComm.objhelper.GetQIdecodedElement(FOD.iMsgElements, MsgDecodedEnum.DEC_FOD_PARAM);
                        if (FODParam != null && FODParam.DecodedVal == (int)FODTypeEnum.QF)
                        {
                            // QF minus 10% rounded, ±1; for example, QF 30 gives 27, so 26 to 28
                            // passes. A null value passes the comparison and the description
                            // shows no value.
                            int QFValue = ObjComm.objhelper.nearestNumberToDouble(QF - (QF * 10.0 / 100.0));
                            Paramtype = "FOD/QF";
                            // Both branches read the DEC_QF_VAL element; only the expected value
                            // differs.
                            QIMsgElement ParamValue = ObjComm.objhelper.GetQIdecodedElement(FOD.iMsgElements, MsgDecodedEnum.DEC_QF_VAL);
                            if (ParamValue?.DecodedVal < (double)(QFValue - 1) || ParamValue?.DecodedVal > (double)(QFValue + 1))
                                kQItest.UpdateTestResult(TestResult.INCONCLUSIVE);
                            else
                                kQItest.UpdateTestResult(TestResult.PASS);
                            kQItest.UpdateTestDesc("Tester set FOD/QF value to " + ParamValue?.DecodedVal.ToString("#0.##"));
                        }
                        else if (FODParam != null && FODParam.DecodedVal == (int)FODTypeEnum.RF)
                        {
                            // RF plus 2% rounded, ±1; for example, RF 150 gives 153, so 152 to 154
                            // passes.
                            int RFValue = ObjComm.objhelper.nearestNumberToDouble(RF + (RF * 2.0 / 100.0));
                            Paramtype = "FOD/RF";
                            QIMsgElement ParamValue = ObjComm.objhelper.GetQIdecodedElement(FOD.iMsgElements, MsgDecodedEnum.DEC_QF_VAL);
                            if (ParamValue?.DecodedVal < (double)(RFValue - 1) || ParamValue?.DecodedVal > (double)(RFValue + 1))
                                kQItest.UpdateTestResult(TestResult.INCONCLUSIVE);
                            else
                                kQItest.UpdateTestResult(TestResult.PASS);
                            kQItest.UpdateTestDesc("Tester set FOD/RF value to " + ParamValue?.DecodedVal.ToString("#0.##"));
                        }
                        // Looks up the packet answering this FOD packet within the same phase,
                        // decoded for its response code.
                        QIMsg pMsg = ObjComm.objhelper.GetQImessageResponse(qIPhaseControl.qIMsgs, FOD, MsgDecodedEnum.DEC_RE_ERR_CODE);
                        if (pMsg != null)
                        {
                            if (pMsg.msgType == MsgType.NAK)
                            {
                                lQItest.UpdateTestResult(TestResult.PASS);
                                lQItest.UpdateTestDesc("Received Response for " + Paramtype + " packet at " + ModuleHelper.FormatTime(FOD.dStartTime) + " is " + pMsg.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(lQItest, pMsg.GlobalPktIndex, pMsg.dStartTime, pMsg.dStartTime);
                                // The negotiation phase's index is used to find the power transfer
                                // phase that comes after it.
                                QIPhaseControl qphaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, qIPhaseControl.index, 0, MsgType.DEC_RE_ERR_CODE);
                                // If no power transfer phase is found, powerTransferPkt is null
                                // and the timing result becomes Inconclusive.
                                QIMsg powerTransferPkt = qphaseControl != null ? ObjComm.objhelper.GetExpectedPacketfromPhase(qphaseControl, MsgType.EPT5, 1) : null;
                                if (powerTransferPkt != null)
                                {
                                    // Tremoval measured from the end of the NAK; 5.0 or less
                                    // passes. Without a matched packet the timing result is
                                    // Inconclusive.
                                    double powerremoveTime = powerTransferPkt.dStartTime - pMsg.dStopTime;
                                    if (powerremoveTime <= 5.0)
                                        sQItest.UpdateTestResult(TestResult.PASS);
                                    else
                                        sQItest.UpdateTestResult(TestResult.FAIL);
                                    sQItest.UpdateTestDesc("BSUT removed the power signal at " + ModuleHelper.FormatTime(powerTransferPkt.dStartTime) + " after receiving NAK Response with Tremoval : " + ModuleHelper.FormatTime(powerremoveTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(sQItest, pMsg.GlobalPktIndex, powerTransferPkt.dStartTime, pMsg.dStopTime);
                                    // sQItest is added only on a NAK, so a run that sees only ACK
                                    // responses has no timing sub-result.
                                    qITest.AddTest(sQItest);
                                }
                                else
                                {
                                    sQItest.UpdateTestResult(TestResult.INCONCLUSIVE);
                                    sQItest.UpdateTestDesc("BSUT unable to remove the power signal");
                                    qITest.AddTest(sQItest);
                                }
                                // Stops at the first NAK, so no later FOD packet is evaluated.
                                break;
                            }
                            else if (pMsg.msgType == MsgType.ACK)
                            {
                                // An ACK also passes, but the loop continues with the next FOD
                                // packet.
                                lQItest.UpdateTestResult(TestResult.PASS);
                                lQItest.UpdateTestDesc("Received Response for " + Paramtype + " packet at " + ModuleHelper.FormatTime(FOD.dStartTime) + " is " + pMsg.msgType.ToString());

                            }
                            else
                            {
                                // Any other response type is Inconclusive, and the loop goes on.
                                lQItest.UpdateTestResult(TestResult.INCONCLUSIVE);
                                lQItest.UpdateTestDesc("Received Response for " + Paramtype + " packet at " + ModuleHelper.FormatTime(FOD.dStartTime) + " is " + pMsg.msgType.ToString());
                            }
                        }
                        else
                        {
                            // No response packet found for this FOD packet gives Inconclusive.
                            lQItest.UpdateTestResult(TestResult.INCONCLUSIVE);
                            lQItest.UpdateTestDesc("No response for " + Paramtype + " packet at " + ModuleHelper.FormatTime(FOD.dStartTime));
                        }
                    }

                    // If an exception happens earlier, these results are not added and only the
                    // log entry remains.
                    qITest.AddTest(lQItest);
                    qITest.AddTest(kQItest);
                }
                else
                {
                    // Without a matching negotiation phase, only the response sub-result is added;
                    // the timing and value results are dropped.
                    lQItest.UpdateTestResult(TestResult.INCONCLUSIVE);
                    lQItest.UpdateTestDesc("BSUT could not able to enter into Negotiation Phase with FOD packets, Verify the setup and rerun");
                    qITest.AddTest(lQItest);
                }

            }
            catch (Exception ex)
            {
                // The exception is written to the release log with the test id; no result is set
                // here.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.RELEASE, testCase.TestId + "-> ValidateTest()" + ex);
            }
            return returnVal;
        }

        /// <summary>
        /// Builds the wait condition used by ExecuteTestcase: a single element expecting an FOD
        /// status packet with a decoded response code.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();
            StatusMessageElement statusMsgElement_1 = new StatusMessageElement(MsgType.FODStatus, false, 1, MsgDecodedEnum.DEC_RE_ERR_CODE);
            // The first text is shown once the FOD packet is seen, the second while it is still
            // missing.
            statusMsgElement_1.strReceivedExpData = "Tester sent FOD data packet.";
            statusMsgElement_1.strNotreceivedExpData = "Tester yet to send FOD data packet, please adjust the coil";
            statusMsgElements.Add(statusMsgElement_1);
            StatusMessage statusMessage = new StatusMessage(statusMsgElements, 1);
            return statusMessage;
        }
    }
}
