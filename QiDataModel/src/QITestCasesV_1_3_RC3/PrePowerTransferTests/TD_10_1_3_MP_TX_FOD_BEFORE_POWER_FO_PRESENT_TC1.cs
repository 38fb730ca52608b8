/*
 * Runs and checks the Qi pre-power-transfer FOD test in which a foreign object sits with the
 * reference PRU6 coil, so the transmitter is expected to reject the FOD data and stop power.
 * ExecuteTestcase enables FOD testing, configures the coil, asks the operator to position the coil
 * and object, starts the tester and stores one capture in qIvalidationhelpers. ValidateTest reads
 * that capture, finds the Negotiation phase with FOD Status packets, checks the responses and FOD
 * values, and, when a NAK is seen, times how long the transmitter takes to end power transfer.
 * ExecuteTestcase must run first, since validation uses only its stored capture.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3.PrePowerTransferTests
{
    public class TD_10_1_3_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC1 : iTestCase
    {
        /// <summary>
        /// Tester communication object from the shared QI_TesterCommCfg factory; every setup and
        /// helper call goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds at most one capture per run; ValidateTest uses only the first entry.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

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

        public List<QIvalidationhelper> qIvalidationhelpers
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

        public TD_10_1_3_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Returns false on every path; results are recorded on testCase.TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // Applies to Power_Transmitter and AccessoryPlusPower profiles; other profiles are
            // marked NA without touching the tester.
            if (QIHelper._dutProfile == DutProfile.Power_Transmitter || QIHelper._dutProfile == DutProfile.AccessoryPlusPower)
            {
                // The service is started before the selection check, so an unselected case still
                // starts and then stops the service without sending anything.
                ObjComm.Start_Service(testCase.TestId.ToString(),null, false, 95);
                if (testCase.TestResultObject.m_IsSelected == true)
                {
                    // Sets the shared QIHelper flag for FOD testing; this class does not reset it.
                    QIHelper.IsFODTestEnabled = true;
                    ObjComm.objTester.ClearPrevTestCase();
                    CoilType _coil1 = CoilType.Reference_Coil_PRU6;
                    ObjComm.objTester.CoilSelection(_coil1, true);
                    // Unlike the foreign-object-absent case, the resonance setting is passed false
                    // and the Q factor setting true, with the same numbers 2 and 10.
                    ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                    DialogResult dpResult = FWAppObj.FWHost.ShowMessage("Place TPR#1F along with FO#4 , FOposition = Offset min " + Environment.NewLine + " Change Postion TPR with FO#4 (FOposition = FOposition + 1mm), until BSUT enters into Negotiation Phase", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                                                 MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);


                    // Here the operator positions the coil and object first, and the tester is
                    // started only after OK; without OK nothing is captured and validation reports
                    // TEST_ERROR.
                    if (dpResult == DialogResult.OK)
                    {
                        ObjComm.StartTestCase_V_1_3(3, _coil1);
                        // Set after StartTestCase_V_1_3 so it applies to the test that has just
                        // started, before the message wait begins.
                        ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 300, true, 0);
                        ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, _coil1));
                    }
                }
                ObjComm.Stop_Service(testCase.TestId.ToString(),null, false);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc(string.Format("This testcase is only applicable to EPP & EPP5 Power Transmitter Products"), -1);
            }
            return bRetVal;
        }
        /// <summary>
        /// Runs only in automatic mode; with no stored capture it records TEST_ERROR.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRetVal = ValidateTest(this.testCase.TestResultObject, qIvalidationhelpers[0]);
                    this.testCase.TestResultObject.UpdateTestResult(this.testCase.TestResultObject.TestResult);
                }
                else
                {
                    this.testCase.TestResultObject.UpdateTestResult(TestResult.TEST_ERROR);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);

                }

            }
            return bRetVal;
        }


        /// <summary>
        /// Fills up to three subtests: FOD responses, power-removal timing and FOD values.
        /// Exceptions are logged, and subtests already added remain.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult qi_first = new QITestResult("TD 10_1_3 : Verify the Response of FOD packets", 1);
                QITestResult qi_second = new QITestResult("TD 10_1_3 : Verify the Timing for Removal of Power signal", 2);
                QITestResult qi_third = new QITestResult("TD_10_1_3 : Verify FOD packets", 3);
                double curr_Qfactor = ObjComm.objhelper.updateCoilQFactor(CoilType.Reference_Coil_PRU6);
                double curr_Resfreq = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.Reference_Coil_PRU6);
                // Same phase lookup as the absent case, tried with FODType 1 and then 0, but with
                // the last argument false.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_FullConfig, MsgType.FODStatus, 1, MsgDecodedEnum.FODType_0_1, false);
                if (qIPhaseControl == null)
                    qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_FullConfig, MsgType.FODStatus, 0, MsgDecodedEnum.FODType_0_1, false);
                
                if (qIPhaseControl != null)
                {
                    List<QIMsg> filterMsgs = new List<QIMsg>();
                    // Keeps the last FOD Status message of each FODType present in the phase;
                    // unlike the absent case, one message is enough to run the loop.
                    QIMsg qIMsg0 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FODType_0_1, 0, -1);
                    QIMsg qIMsg1 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FODType_0_1, 1, -1);
                    if (qIMsg0 != null)
                        filterMsgs.Add(qIMsg0);
                    if (qIMsg1 != null)
                        filterMsgs.Add(qIMsg1);
                    foreach (QIMsg iMsg in filterMsgs)
                    {
                        string fodType = "FOD";
                        QIProtocolTimeParams TimeParams = new QIProtocolTimeParams();
                        QIMsgElement qiMsgElement1 = ObjComm.objhelper.GetQIdecodedElement(iMsg.iMsgElements, MsgDecodedEnum.FODType_0_1);

                        if (qiMsgElement1?.DecodedVal == 0)
                        {
                            // Expected Q factor is 10% below the coil's value; for example, a Q
                            // factor of 50 gives 45, so 44 to 46 is accepted.
                            int dExpFODQFactor = ObjComm.objhelper.nearestNumberToDouble((curr_Qfactor - (curr_Qfactor * 10 / 100)));
                            fodType = "FOD/QF";
                            QIMsgElement qiMsgElement = ObjComm.objhelper.GetQIdecodedElement(iMsg.iMsgElements, MsgDecodedEnum.QFactor);

                            if (qiMsgElement?.DecodedVal < (dExpFODQFactor - 1) || qiMsgElement?.DecodedVal > (dExpFODQFactor + 1))
                                qi_third.UpdateTestResult(TestResult.TEST_ERROR);
                            else
                                qi_third.UpdateTestResult(TestResult.PASS);
                            // If the QFactor element is missing, the description shows no
                            // value.
                            qi_third.UpdateTestDesc(String.Format("Tester set FOD/QF value to " + qiMsgElement?.DecodedVal.ToString("#0.##")), -1);
                        }
                        else if (qiMsgElement1?.DecodedVal == 1)
                        {
                            // Expected resonant frequency is 2% above the coil's value; for
                            // example, 100 gives 102, so 101 to 103 passes.
                            int dExpFODResFreq = ObjComm.objhelper.nearestNumberToDouble((curr_Resfreq + (curr_Resfreq * 2 / 100)));
                            fodType = "FOD/RF";
                            QIMsgElement qiMsgElement = ObjComm.objhelper.GetQIdecodedElement(iMsg.iMsgElements, MsgDecodedEnum.ResonantFrequency);
                            if (qiMsgElement?.DecodedVal < (dExpFODResFreq - 1) || qiMsgElement?.DecodedVal > (dExpFODResFreq + 1))
                                qi_third.UpdateTestResult(TestResult.TEST_ERROR);
                            else
                                qi_third.UpdateTestResult(TestResult.PASS);
                            qi_third.UpdateTestDesc(String.Format("Tester set FOD/RF value to " + qiMsgElement?.DecodedVal.ToString("#0.##")), -1);
                        }

                        // The response is searched for only within the negotiation phase's
                        // messages.
                        QIMsg obsFODStatusMsg = ObjComm.objhelper.GetQImessageResponse(qIPhaseControl.qIMsgs, iMsg, MsgDecodedEnum.NAK_REASON_CODE);
                        if (obsFODStatusMsg != null)
                        {
                            
                            // A NAK ends the loop: subtest 1 passes and the power-removal timing
                            // is checked. An ACK also passes subtest 1 but lets the loop go on to
                            // the next FOD message.
                            if (obsFODStatusMsg.msgType == MsgType.NAK)
                            {
                                qi_first.UpdateTestResult(TestResult.PASS);
                                qi_first.UpdateTestDesc(string.Format("Received Response for " + fodType + " packet at " + ModuleHelper.FormatTime(iMsg.dStartTime, Units.MS) + " is " + obsFODStatusMsg.msgType.ToString()), -1);
                               ModuleHelper.Map_TestResult_Index_Timing(qi_first, obsFODStatusMsg.GlobalPktIndex, obsFODStatusMsg.dStartTime, obsFODStatusMsg.dStartTime);
                                // Looks for the Power Transfer phase that follows the negotiation
                                // phase by index, then for its EndPowerTransfer packet; if either
                                // is missing, the result is TEST_ERROR.
                                QIPhaseControl qIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, qIPhaseControl.index, 0, MsgType.RPP_EX);
                                QIMsg qPacket = qIPhase != null ? ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase, MsgType.EndPowerTransfer, 1) : null;
                                 if(qPacket != null)
                                {
                                    // Removal time is the EndPowerTransfer start minus the NAK's
                                    // stop, in the capture's time units; for example, a stop at
                                    // 1000 and a start at 1004 gives 4, which passes the limit of
                                    // 5.
                                    double removaltime = qPacket.dStartTime - obsFODStatusMsg.dStopTime;
                                    if(removaltime <= 5)
                                        qi_second.UpdateTestResult(TestResult.PASS);
                                    else
                                        qi_second.UpdateTestResult(TestResult.FAIL);
                                    ModuleHelper.Map_TestResult_Index_Timing(qi_second, obsFODStatusMsg.GlobalPktIndex, qPacket.dStartTime, obsFODStatusMsg.dStopTime);
                                    qi_second.UpdateTestDesc(string.Format("BSUT removed the power signal at " +ModuleHelper.FormatTime(qPacket.dStartTime,Units.MS)+ " after receiving NAK Response with Tremoval : "+ ModuleHelper.FormatTime(removaltime, Units.MS)), -1);
                                }
                                else
                                {
                                    qi_second.UpdateTestResult(TestResult.TEST_ERROR);
                                    qi_second.UpdateTestDesc(string.Format("BSUT unable to remove the power signal"), -1);
                                }
                                // Subtest 2 is added only on this NAK path, so runs that see only
                                // ACKs report subtests 1 and 3.
                                qITest.AddTest(qi_second);
                                break;
                            }
                            else if (obsFODStatusMsg.msgType == MsgType.ACK)
                            {
                                qi_first.UpdateTestResult(TestResult.PASS);
                                qi_first.UpdateTestDesc(string.Format("Received Response for " + fodType + " packet at " + ModuleHelper.FormatTime(iMsg.dStartTime, Units.MS) + " is " + obsFODStatusMsg.msgType.ToString()), -1);
                            }
                            else
                            {
                                qi_first.UpdateTestResult(TestResult.TEST_ERROR);
                                qi_first.UpdateTestDesc(string.Format("Received Response for " + fodType + " packet at " + ModuleHelper.FormatTime(iMsg.dStartTime, Units.MS) + " is " + obsFODStatusMsg.msgType.ToString()), -1);
                            }
                        }
                        else
                        {
                            qi_first.UpdateTestResult(TestResult.TEST_ERROR);
                            qi_first.UpdateTestDesc("No response for " + fodType + " packet at " + ModuleHelper.FormatTime(iMsg.dStartTime, Units.MS), -1);
                        }
                    }
                    // If filterMsgs was empty the loop did not run, and subtest 1 is added without
                    // a result having been set here.
                    qITest.AddTest(qi_first);
                    qITest.AddTest(qi_third);
                }
                else
                {
                    qi_first.UpdateTestResult(TestResult.TEST_ERROR);
                    qi_first.UpdateTestDesc("BSUT could not able to enter into Negotiation Phase with FOD packets, Verify the setup and rerun", -1);
                    qITest.AddTest(qi_first);
                }
                
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "-> ValidateTest()" + ex?.ToString());
            }
            return bRetVal;
        }

        /// <summary>
        /// Waits for a single packet type, FOD Status, with a count of 1, because the transmitter
        /// is expected to stop after rejecting it.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.FODStatus, false, 1);
            statusMessageElement1.strReceivedExpData = "Tester sent FOD data packet.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to send FOD data packet, please adjust the coil";
            statusMessageElements.Add(statusMessageElement1);


            return new StatusMessage(statusMessageElements, 1);
        }
    }
}
