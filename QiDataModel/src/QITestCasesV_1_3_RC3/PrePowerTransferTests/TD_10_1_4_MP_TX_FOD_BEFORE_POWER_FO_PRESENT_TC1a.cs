/*
 * Runs a pre-power-transfer FOD case for a transmitter with the MP profile and then grades the
 * traffic it captured. ExecuteTestcase sets up the tester on coil FO_4 and asks the operator to
 * place the receiver and the foreign object. It then captures messages until the FOD status packet
 * is seen and stores them as a QIvalidationhelper in the shared list. The parameterless
 * ValidateTest takes the first stored helper and passes it to the two-argument overload, which
 * finds the Negotiation phase with FOD packets and fills three numbered subtests. ExecuteTestcase
 * must run first, or validation sees an empty list.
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
    public class TD_10_1_4_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC1a : iTestCase
    {
        #region AbstractMethods
        /// <summary>
        /// Tester connection, obtained once in the constructor and shared by execution and
        /// validation.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// Backing field for testCase; the non-applicable branch writes to it directly, which
        /// reaches the same object.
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
        /// Filled by ExecuteTestcase and read by ValidateTest; starts empty, so validation before
        /// execution takes the no-capture branch.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_10_1_4_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC1a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool returnVal = false;
         
            // An unselected test does nothing here, and its result is left as it was.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The run happens only when both hold: the potential power, truncated to int, is
                // at least 7, and the DUT profile is Tx_Profile_MP. Any other case falls to the
                // PASS branch below.
                if ((int)ModuleHelper.potentialPower >= 7 && QIHelper._dutProfile.Equals(DutProfile.Tx_Profile_MP))
                {
                    ObjComm.Start_Service(testCase.TestId.ToString());
                    QIHelper.IsFODTestEnabled = false;
                    // Clears the previous test case before the coil and the resonance and Q
                    // settings are applied, so they start from a cleared state.
                    ObjComm.objTester.ClearPrevTestCase();
                    // The same coil is used for selection, for the capture and for the QF/RF
                    // reference values read during validation.
                    CoilType coilType = CoilType.Coil_FO_4;
                    ObjComm.objTester.CoilSelection(coilType, true);
                    ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);

                    // Only an OK result leads to configuration and capture. Any other result skips
                    // them, but the service is still stopped and SRQ is reset afterwards.
                    DialogResult triggerCommand = FWAppObj.FWHost.ShowMessage("Place TPR#MP1B along with FO#4 , FOposition = Offset min " + System.Environment.NewLine + "Change Postion TPR with FO#4 (FOposition = FOposition + 1mm), until BSUT enters into Negotiation Phase", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                    if (triggerCommand == DialogResult.OK)
                    {
                        ObjComm.objTester.SetPotentialPower(5);
                        ObjComm.objTester.ConfigSRQMP(true, 5);
                        ObjComm.objTester.ConfigSRQGP(true, 5);
                        // Settings made before this call (potential power, SRQ) and those made
                        // after it (rP multi-range offset, full load resistance) both come before
                        // the wait for messages.
                        ObjComm.StartTestCase_V_1_3(4, coilType, SectionID.S10, true, false, null, false, -1, false, 0, false, false, -1);
                        ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 300, 500, 750 }, new List<double> { 0.0, -1, -1 });
                        ObjComm.objTester.FullLoadResistance(true, 28800);
                        // Blocks until the capture meets the status message built by
                        // AddStatusMsgs, which names the FOD status packet expected and the
                        // operator prompts for when it is missing.
                        ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        // The helper keeps the captured messages with subtest NONE and the same
                        // coil; ValidateTest reads only index 0 of this list.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
                    }
                    // Runs after the prompt whatever its result, so the service started above is
                    // always stopped and SRQ MP/GP are switched off.
                    ObjComm.Stop_Service((testCase.TestId.ToString()));
                    ObjComm.objTester.ConfigSRQMP(false, 15);
                    ObjComm.objTester.ConfigSRQGP(false, 15);
                }
               
                else
                {
                    // Products that are not in scope are marked PASS here. Because the helper list
                    // stays empty, ValidateTest then keeps this PASS instead of turning it into
                    // INCONCLUSIVE.
                    testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                    testObj.TestResultObject.UpdateTestDesc("This testcase is only applicable EPP Power Transmitter Products having a Potential Load Power of 15W or higher ");
                }
            }
            return returnVal;
        }

        public bool ValidateTest()
        {
            bool returnVal = false;
            // In manual mode nothing is validated and the result stays as execution left it.
            if (!ModuleHelper.IsManualMode)
            {
                if ((qIvalidationhelpers.Count > 0))
                {//first val obj

                    // Only the first captured helper is graded, even if more entries exist.
                    returnVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
              
                else
                {
                    // With no capture, a PASS from the non-applicable branch survives; any other
                    // state becomes INCONCLUSIVE.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                    }
                }
            }
            return returnVal;
        }

        #endregion AbstractMethods
        /// <summary>
        /// Builds three subtests numbered 1 to 3 and adds them to qITest as the evidence allows.
        /// Exceptions are logged and swallowed, so subtests added before a failure stay in place.
        /// </summary>
        public bool ValidateTest(QITestResult qITest ,QIvalidationhelper qIvalidationhelper )
        {
            bool returnVal = false;
           
            try
            {

                // Subtest 1 grades the response to each FOD packet, subtest 2 the power removal
                // timing after a NAK, and subtest 3 the FOD value carried in the packet.
                QITestResult lQItest = new QITestResult("TD 10_1_4 : Verify the Response of FOD packets",1);
                QITestResult sQItest = new QITestResult("TD 10_1_4 : Verify the Timing for Removal of Power signal", 2);
                QITestResult kQItest = new QITestResult("TD_10_1_4 : Verify FOD packets", 3);
              
                // Reference QF and RF come from the helper for coil FO_4 and set the expected
                // values in the FOD checks below.
                double QF = ObjComm.objhelper.updateCoilQFactor(CoilType.Coil_FO_4);
                double RF = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.Coil_FO_4);
                // First looks for a Negotiation phase whose FOD status match uses 1. If none is
                // found, the lookup is repeated with 0.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.FODStatus, 1, MsgDecodedEnum.DEC_FOD_PARAM);
                if (qIPhaseControl == null)
                    qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.FODStatus, 0, MsgDecodedEnum.DEC_FOD_PARAM);

                if (qIPhaseControl != null)
                {
                    List<QIMsg> lstqIMsg = new List<QIMsg>();
                    // Takes the last FOD status message for each of the two index arguments. Any
                    // that is present is graded, in the order 0 then 1.
                    QIMsg FodIndex0 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.DEC_FOD_PARAM, 0);
                    QIMsg FodIndex1 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.DEC_FOD_PARAM, 1);

                    if (FodIndex0 != null)
                        lstqIMsg.Add(FodIndex0);
                    if (FodIndex1 != null)
                        lstqIMsg.Add(FodIndex1);
                    // Subtests 1 and 3 are overwritten on each pass, so the last message graded
                    // decides them. A NAK stops the loop early.
                    foreach (QIMsg FOD in lstqIMsg)
                    {
                        string Paramtype = "FOD";
                        QIProtocolTimeParams startandStopTime = new QIProtocolTimeParams();
                        QIMsgElement FODParam = ObjComm.objhelper.GetQIdecodedElement(FOD.iMsgElements, MsgDecodedEnum.DEC_FOD_PARAM);
                        if (FODParam != null && FODParam.DecodedVal == (int)FODTypeEnum.QF) //QF = 0
                        {
                            // The expected QF is 10% below the reference, rounded: a QF of 50
                            // gives 45, so a value from 44 to 46 passes and anything else is
                            // INCONCLUSIVE.
                            int QFValue = ObjComm.objhelper.nearestNumberToDouble(QF - (QF * 10.0 / 100.0));
                            Paramtype = "FOD/QF";
                            QIMsgElement ParamValue = ObjComm.objhelper.GetQIdecodedElement(FOD.iMsgElements, MsgDecodedEnum.DEC_QF_VAL);
                            // A missing value element makes both comparisons false and counts as
                            // Pass, and the description line after it shows no value.
                            if (ParamValue?.DecodedVal < (double)(QFValue - 1) || ParamValue?.DecodedVal > (double)(QFValue + 1))
                                kQItest.UpdateTestResult(TestResult.INCONCLUSIVE);//11
                            else
                                kQItest.UpdateTestResult(TestResult.PASS);//4
                            kQItest.UpdateTestDesc("Tester set FOD/QF value to " + ParamValue?.DecodedVal.ToString("#0.##"));
                        }
                        else if (FODParam != null && FODParam.DecodedVal == (int)FODTypeEnum.RF) //RF= 1
                        {
                            // The expected RF is 2% above the reference, rounded: an RF of 100
                            // gives 102, so a value from 101 to 103 passes. The value is read from
                            // the same QF value element as in the QF branch.
                            int RFValue = ObjComm.objhelper.nearestNumberToDouble(RF + (RF * 2.0 / 100.0));
                            Paramtype = "FOD/RF";
                            QIMsgElement ParamValue = ObjComm.objhelper.GetQIdecodedElement(FOD.iMsgElements, MsgDecodedEnum.DEC_QF_VAL);

                            if (ParamValue?.DecodedVal < (double)(RFValue - 1) || ParamValue?.DecodedVal > (double)(RFValue + 1))
                                kQItest.UpdateTestResult(TestResult.INCONCLUSIVE);//11
                            else
                                kQItest.UpdateTestResult(TestResult.PASS);//4
                            kQItest.UpdateTestDesc("Tester set FOD/RF value to " +  ParamValue?.DecodedVal.ToString("#0.##"));

                        }

                        // Looks up the reply to this FOD packet by its error-code decoding; a null
                        // reply means no response was captured.
                        QIMsg pMsg = ObjComm.objhelper.GetQImessageResponse(qIPhaseControl.qIMsgs, FOD, MsgDecodedEnum.DEC_RE_ERR_CODE);
                        if (pMsg != null)
                        {
                            // A NAK passes subtest 1 and triggers the power removal check that
                            // follows.
                            if (pMsg.msgType == MsgType.NAK)
                            {
                                lQItest.UpdateTestResult(TestResult.PASS);//4
                                lQItest.UpdateTestDesc("Received Response for " + Paramtype + " packet at " + ModuleHelper.FormatTime(FOD.dStartTime) + " is " + pMsg.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(lQItest, pMsg.GlobalPktIndex, pMsg.dStartTime, pMsg.dStartTime);
                                // Looks up the Power Transfer phase tied to the matched
                                // Negotiation phase's index, then takes its EPT5 packet. A missing
                                // phase gives a null packet.
                                QIPhaseControl qphaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, qIPhaseControl.index, 0, MsgType.DEC_RE_ERR_CODE);
                                QIMsg powerTransferPkt = qphaseControl != null ? ObjComm.objhelper.GetExpectedPacketfromPhase(qphaseControl, MsgType.EPT5, 1) : null;
                                if (powerTransferPkt != null)
                                {
                                    // Tremoval runs from the end of the NAK to the start of the
                                    // matched packet; up to 5.0 passes. Without a matched packet
                                    // the timing result is Inconclusive.
                                    double powerremoveTime = powerTransferPkt.dStartTime - pMsg.dStopTime;
                                    if (powerremoveTime <= 5.0)
                                        sQItest.UpdateTestResult(TestResult.PASS);//4
                                    else
                                        sQItest.UpdateTestResult(TestResult.FAIL);//0
                                    ModuleHelper.Map_TestResult_Index_Timing(sQItest, pMsg.GlobalPktIndex, powerTransferPkt.dStartTime, pMsg.dStopTime);
                                    sQItest.UpdateTestDesc("BSUT removed the power signal at " + ModuleHelper.FormatTime(powerTransferPkt.dStartTime) + " after receiving NAK Response with Tremoval : " + ModuleHelper.FormatTime(powerremoveTime));
                                }
                                else
                                {
                                    sQItest.UpdateTestResult(TestResult.INCONCLUSIVE);
                                    sQItest.UpdateTestDesc("BSUT unable to remove the power signal");
                                }
                                // Subtest 2 is added only on this NAK path, ahead of subtests 1
                                // and 3. The break leaves any later FOD message ungraded.
                                qITest.AddTest(sQItest);
                                break;
                            }
                            else if (pMsg.msgType == MsgType.ACK)
                            {
                                // An ACK also passes subtest 1, but the loop goes on to the next
                                // FOD message.
                                lQItest.UpdateTestResult(TestResult.PASS);//4 
                                lQItest.UpdateTestDesc("Received Response for " + Paramtype + " packet at " + ModuleHelper.FormatTime(FOD.dStartTime) + " is " + pMsg.msgType.ToString());
                            }
                            else
                            {
                                lQItest.UpdateTestResult(TestResult.INCONCLUSIVE);//11 
                                lQItest.UpdateTestDesc("Received Response for " + Paramtype + "packet at " + ModuleHelper.FormatTime(FOD.dStartTime) + " is " + pMsg.msgType.ToString());
                            }
                        }
                        else
                        {
                            // No reply makes subtest 1 INCONCLUSIVE, and the loop continues.
                            lQItest.UpdateTestResult(TestResult.INCONCLUSIVE);//11              
                            lQItest.UpdateTestDesc("No response for " + Paramtype + " packet at " + ModuleHelper.FormatTime(FOD.dStartTime));
                        }
                    }

                    // If neither FOD message was found, subtests 1 and 3 are added without having
                    // been updated.
                    qITest.AddTest(lQItest);
                    qITest.AddTest(kQItest);
                }
                else
                {
                    // Without a qualifying Negotiation phase, only subtest 1 is added, as
                    // INCONCLUSIVE.
                    lQItest.UpdateTestResult(TestResult.INCONCLUSIVE);//11
                    lQItest.UpdateTestDesc("BSUT could not able to enter into Negotiation Phase with FOD packets, Verify the setup and rerun");
                    qITest.AddTest(lQItest);
                }
               
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.RELEASE, testCase.TestId + "-> ValidateTest()" + ex);
            }
            return returnVal;
        }

        /// <summary>
        /// Builds the wait condition for ExecuteTestcase: one element for a FOD status packet with
        /// error-code decoding, plus the texts shown when it has or has not been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();
            StatusMessageElement statusMsgElement_1 = new StatusMessageElement(MsgType.FODStatus, false, 1, MsgDecodedEnum.DEC_RE_ERR_CODE); 
            statusMsgElement_1.strReceivedExpData = "Tester sent FOD data packet.";
            statusMsgElement_1.strNotreceivedExpData = "Tester yet to send FOD data packet, please adjust the coil";
            statusMsgElements.Add(statusMsgElement_1);
            StatusMessage statusMessage = new StatusMessage(statusMsgElements, 1);
            return statusMessage;
        }
    }
}
