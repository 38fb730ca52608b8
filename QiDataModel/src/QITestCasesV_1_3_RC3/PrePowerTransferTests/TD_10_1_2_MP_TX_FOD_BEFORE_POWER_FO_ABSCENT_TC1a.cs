/*
 * Runs and checks a Qi pre-power-transfer FOD test in which the transmitter under test sees the
 * simulated PTU_2 coil and no foreign object. ExecuteTestcase sets up the tester, asks the
 * operator to place the coil, waits for FOD Status and Signal Strength traffic and stores the
 * capture as the first entry of qIvalidationhelpers. ValidateTest then reads that entry, finds the
 * Negotiation phase with FOD Status packets and fills three subtests: negotiation seen, ACK
 * responses, and the sent FOD values. ExecuteTestcase must run before ValidateTest, because the
 * validation reads only what execution stored.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3.PrePowerTransferTests
{
    public class TD_10_1_2_MP_TX_FOD_BEFORE_POWER_FO_ABSCENT_TC1a : iTestCase
    {
        /// <summary>
        /// Tester communication object, taken from the shared QI_TesterCommCfg factory in the
        /// constructor; every tester call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets; ExecuteTestcase adds at most one entry per run, and ValidateTest
        /// reads only index 0.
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

        public TD_10_1_2_MP_TX_FOD_BEFORE_POWER_FO_ABSCENT_TC1a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Returns false on every path; the verdict is written into testCase.TestResultObject
        /// instead.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // Unselected test cases do nothing and keep their current result.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // Runs only for a Power_Transmitter profile whose potentialPower, cast to int, is
                // at least 7; anything else is marked NA below.
                if ((int)ModuleHelper.potentialPower >= 7 && QIHelper._dutProfile == DutProfile.Power_Transmitter)
                {
                    // Start_Service is paired with the Stop_Service call after the dialog, so the
                    // service is stopped whether or not the operator clicks OK.
                    ObjComm.Start_Service(testCase.TestId.ToString(),null, false, 95);
                    ObjComm.objTester.ClearPrevTestCase();
                    // The coil, Q factor and resonance settings are made before
                    // StartTestCase_V_1_3, so the tester starts with them in place; ValidateTest
                    // reads the same coil's values back through objhelper.
                    ObjComm.objTester.CoilSelection(CoilType.Simulated_PTx_PTU_2, true);
                    ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                    ObjComm.objTester.ConfigureResonanse_Freq(true, 2);
                    ObjComm.StartTestCase_V_1_3(2, CoilType.Simulated_PTx_PTU_2);
                    DialogResult dpResult;
                    dpResult = FWAppObj.FWHost.ShowMessage("Place the TPR#MP1B coil on the BSUT and click Ok ", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                                             MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);

                    // Messages are only captured and stored after OK; otherwise
                    // qIvalidationhelpers stays empty and ValidateTest reports that capture
                    // failed.
                    if (dpResult == DialogResult.OK)
                    {
                        // Blocks until the status messages from AddStatusMsgs are seen or the wait
                        // ends, then the collected messages are wrapped for validation.
                        ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Reference_Coil_PRU6));
                        
                    }
                    ObjComm.Stop_Service(testCase.TestId.ToString(),null, false);

                }
                else
                {
                    testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                    testObj.TestResultObject.UpdateTestDesc(string.Format("This testcase is only applicable EPP Power Transmitter Products having a Potential Load Power of 15W or higher "), -1);

                }

            }
            return bRetVal;
        }

        /// <summary>
        /// Validates only in automatic mode; in manual mode the stored result is left as it is.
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
                else if (testCase.TestResultObject.TestResult != TestResult.NA)
                {
                    this.testCase.TestResultObject.UpdateTestResult(TestResult.TEST_ERROR);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);

                }

            }
            return bRetVal;
        }


        /// <summary>
        /// Builds three subtests and adds them to qITest; any exception is logged, and subtests
        /// added before it stay in the result.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult qi_first = new QITestResult("TD_10_1_2 : Verify Negotiation Phase", 1);
                QITestResult qi_second = new QITestResult("TD_10_1_2 : Verify Response of both FOD status packets", 2);
                QITestResult qi_third = new QITestResult("TD_10_1_2 : Verify FOD packets", 3);
                // Q factor and resonant frequency of the simulated coil, read back so the expected
                // FOD values can be derived from them.
                double curr_Qfactor = ObjComm.objhelper.updateCoilQFactor(CoilType.Simulated_PTx_PTU_2);
                double curr_Resfreq = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.Simulated_PTx_PTU_2);
                // Looks first for a full-config Negotiation phase with a FOD Status of FODType
                // value 1, and if none is found retries with value 0.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_FullConfig, MsgType.FODStatus, 1, MsgDecodedEnum.FODType_0_1, true);
               if (qIPhaseControl == null)
                    qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_FullConfig, MsgType.FODStatus, 0, MsgDecodedEnum.FODType_0_1, true);
                if (qIPhaseControl != null)
                {
                    // Subtest 1 passes as soon as such a phase exists, timed at that phase's first
                    // message.
                    ModuleHelper.Map_TestResult_Index_Timing(qi_first, qIPhaseControl.qIMsgs.First().GlobalPktIndex, qIPhaseControl.qIMsgs.First().dStartTime, qIPhaseControl.qIMsgs.First().dStartTime);
                    qi_first.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qi_first);
                    List<QIMsg> filterMsgs = new List<QIMsg>();
                    // Takes the last FOD Status message of each FODType (0 and 1) in the phase;
                    // both must be present for the per-packet checks to run.
                    QIMsg qIMsg0 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FODType_0_1, 0, -1);
                    QIMsg qIMsg1 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FODType_0_1, 1, -1);
                    if (qIMsg0 != null)
                        filterMsgs.Add(qIMsg0);
                    if (qIMsg1 != null)
                        filterMsgs.Add(qIMsg1);
                    if (filterMsgs.Count >= 2)
                    {
                        // Each pass overwrites the results of subtests 2 and 3, so the outcome of
                        // the later message in filterMsgs is the one kept.
                        foreach (QIMsg iMsg in filterMsgs)
                        {
                            string fodType = "FOD";
                            QIProtocolTimeParams TimeParams = new QIProtocolTimeParams();
                            QIMsgElement qiMsgElement1 = ObjComm.objhelper.GetQIdecodedElement(iMsg.iMsgElements, MsgDecodedEnum.FODType_0_1);

                            if (qiMsgElement1?.DecodedVal == 0)
                            {
                                // Expected Q factor is 10% above the coil's value, rounded by
                                // nearestNumberToDouble; for example, a Q factor of 50 gives 55,
                                // and 54 to 56 is accepted.
                                int dExpFODQFactor = ObjComm.objhelper.nearestNumberToDouble((curr_Qfactor + (curr_Qfactor * 10 / 100)));
                                fodType = "FOD/QF";
                                QIMsgElement qiMsgElement = ObjComm.objhelper.GetQIdecodedElement(iMsg.iMsgElements, MsgDecodedEnum.QFactor);

                                if (qiMsgElement?.DecodedVal < (dExpFODQFactor - 1) || qiMsgElement?.DecodedVal > (dExpFODQFactor + 1))
                                    qi_third.UpdateTestResult(TestResult.TEST_ERROR);
                                else
                                    qi_third.UpdateTestResult(TestResult.PASS);
                                 qi_third.UpdateTestDesc(string.Format("Tester set FOD/QF value to " + (qiMsgElement?.DecodedVal).Value.ToString("#0.##")), -1);
                            }
                            else if (qiMsgElement1?.DecodedVal == 1)
                            {
                                // Expected resonant frequency is 2% below the coil's value; for
                                // example, 100 gives 98, so 97 to 99 passes.
                                int dExpFODResFreq = ObjComm.objhelper.nearestNumberToDouble((curr_Resfreq - (curr_Resfreq * 2 / 100)));
                                fodType = "FOD/RF";
                                QIMsgElement qiMsgElement = ObjComm.objhelper.GetQIdecodedElement(iMsg.iMsgElements, MsgDecodedEnum.ResonantFrequency);
                                if (qiMsgElement?.DecodedVal < (dExpFODResFreq - 1) || qiMsgElement?.DecodedVal > (dExpFODResFreq + 1))
                                    qi_third.UpdateTestResult(TestResult.TEST_ERROR);
                                else
                                    qi_third.UpdateTestResult(TestResult.PASS);
                                ModuleHelper.Map_TestResult_Index_Timing(qi_third, iMsg.GlobalPktIndex, iMsg.dStartTime, iMsg.dStartTime); ;
                                qi_third.UpdateTestDesc(string.Format("Tester set FOD/RF value to " + (qiMsgElement?.DecodedVal).Value.ToString("#0.##")), -1);
                            }

                           // The response is searched for in the whole capture rather than only in
                           // the negotiation phase; an ACK passes and any other response fails.
                           QIMsg obsFODStatusMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, iMsg, MsgDecodedEnum.NAK_REASON_CODE);
                            if (obsFODStatusMsg != null)
                            {
                                ModuleHelper.Map_TestResult_Index_Timing(qi_second, obsFODStatusMsg.GlobalPktIndex, obsFODStatusMsg.dStartTime, obsFODStatusMsg.dStartTime);

                                if (obsFODStatusMsg.msgType == MsgType.ACK)
                                {
                                    qi_second.UpdateTestResult(TestResult.PASS);
                                    qi_second.UpdateTestDesc(string.Format(fodType + " packet observed at " + ModuleHelper.FormatTime(iMsg.dStartTime, Units.MS) + ", Its response is " + obsFODStatusMsg.msgType.ToString()), -1);
                                }
                                else
                                {
                                    qi_second.UpdateTestResult(TestResult.FAIL);
                                    qi_second.UpdateTestDesc(string.Format(fodType + " packet observed at " + ModuleHelper.FormatTime(iMsg.dStartTime, Units.MS) + ", Its response is " + obsFODStatusMsg.msgType.ToString()), -1);
                                }
                            }
                            else
                            {
                                qi_second.UpdateTestResult(TestResult.TEST_ERROR);
                                qi_second.UpdateTestDesc("No response observed for " + fodType + " packet at " + ModuleHelper.FormatTime(iMsg.dStartTime, Units.MS), -1);
                            }
                        }
                    }
                    else
                    {
                        // Fewer than two FOD Status packets is a setup error, not a DUT failure.
                        qi_second.UpdateTestDesc("Number of FOD status packets observed " + filterMsgs.Count.ToString(), -1);
                        qi_second.UpdateTestResult(TestResult.TEST_ERROR);
                    }
                    // Subtests 2 and 3 are added whenever the negotiation phase was found, even if
                    // the loop never set their results.
                    qITest.AddTest(qi_second);
                    qITest.AddTest(qi_third);

                }
                else
                {
                    qi_first.UpdateTestDesc("Power transmitter does not give response to FOD packets, Verify the setup and rerun.", -1);
                    qi_first.UpdateTestResult(TestResult.FAIL);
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
        /// Lists the packets that waitforvalidMsgs watches for, together with the operator hints
        /// shown while each is pending or received; here there are two, FOD Status and Signal
        /// Strength.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.FODStatus, false, 1);
            statusMessageElement1.strReceivedExpData = "Tester sent FOD data packet.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to send FOD data packet, please adjust the coil";
            statusMessageElements.Add(statusMessageElement1);
            StatusMessageElement statusMessageElement2 = new StatusMessageElement(MsgType.SignalStrength, false, 2);
            statusMessageElement2.strReceivedExpData = "Tester established Communication with BSUT.";
            statusMessageElement2.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement2);


            return new StatusMessage(statusMessageElements, 2);
        }
    }
}
