/*
 * Checks that a base station under test goes through calibration on coil PTU_COIL_12 with FOD mode
 * off. ExecuteTestcase configures the tester, runs the protocol, waits for messages and stores the
 * capture in a QIvalidationhelper. ValidateTest searches that capture for the calibration phase
 * and for the packets the code labels RP/2, inside that phase, and SRQ/en, in the power-control
 * hold-off phase before it. It checks the responses to both packets and grades the time between
 * those responses as T_calibrate, adding each check as a numbered sub-result.
 */
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TelroTra;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_5_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1:QiDataModel.QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_10_2_5_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retStatus = false;
            // The service starts before the selection check and stops after it. An unselected case
            // therefore still opens and closes a capture, adds no helper, and ValidateTest reports
            // WARNING for it.
            ObjComm.Start_Service(testCase.TestId.ToString(), null,false,95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                CoilType ctype = CoilType.PTU_COIL_12;
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(ctype, true);
                ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                TeldeVio.QIHelper.IsFODTestEnabled = false;

                ObjComm.StartTestCase_V_1_3(5, CoilType.PTU_COIL_12, SectionID.FUNCTIONAL_AND_FOD_SECTION, true, false, null, false, -1, false, 0,false,false,-1);
                AppFrameWork.FWAppObj.FWHost.ShowMessage("Place the coil on the BSUT and click ok",ModuleHelper.AppName,MessageBoxButtons.OK, MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1,MessageBoxOptions.DefaultDesktopOnly);
                // Waits using the tester's current framework message count; the captured messages
                // are then stored for ValidateTest.
                ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, null);
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, ctype));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null,false);
            return retStatus;
        }
        /// <summary>
        /// Does nothing in manual mode, leaving the result untouched; otherwise only the first
        /// captured helper is examined.
        /// </summary>
        public bool ValidateTest()
        {
            bool retStatus = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-submits the result object's current TestResult through UpdateTestResult
                    // once the sub-results have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return retStatus;
        }
        /// <summary>
        /// Returns retStatus, which stays false; the outcome lives in up to four sub-results added
        /// to qITest. Without a calibration phase only sub-result 1 is added, as WARNING. Without a
        /// preceding hold-off phase, sub-result 4 (T_calibrate) is never added.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retStatus = false;
            try
            {
                QITestResult callibrationTest = new QITestResult("TD_10_2_5 : Verify calibration Phase", 1);
                QITestResult srqtest = new QITestResult("TD_10_2_5 : Verify SRQ/en data packet", 2);
                QITestResult rptest = new QITestResult("TD_10_2_5 : Verify RP/2 data packet", 3);
                QITestResult testRes = new QITestResult("TD_10_2_5 : Measure T_calibrate", 4);
                QIPhaseControl qIPhasecal = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CALIBRATION_Phase, 0, 0, MsgType.SEND_PROPRIETARY_MESSAGE);
                if (qIPhasecal != null)
                {
                    // Calibration passes just because the phase exists; it is mapped to the first
                    // message's index and start time.
                    ModuleHelper.Map_TestResult_Index_Timing(callibrationTest, qIPhasecal.qIMsgs.First().GlobalPktIndex, qIPhasecal.qIMsgs.First().dStartTime,qIPhasecal.qIMsgs.First().dStartTime);
                    callibrationTest.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(callibrationTest);

                    QIMsg msg = null;
                    QIMsg msg1 = null;
                    QIMsg msgRes = null;
                    // This is only a presence check for a ReceivedPower packet whose BCHChecksum
                    // element decodes to 2. The loop below picks the first such packet whose
                    // response is an ACK.
                    QIMsg msg_2 = ObjComm.objhelper.GetExpectedQIMessage(qIPhasecal.qIMsgs, MsgType.ReceivedPower, MsgDecodedEnum.BCHChecksum, 2);
                    if (msg_2 != null)
                    {
                        List<QIMsg> qISends = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhasecal.qIMsgs, MsgType.ReceivedPower);
                        foreach (QIMsg qIMsg in qISends)
                        {
                            QIMsgElement msgElement = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.BCHChecksum);
                            // A ReceivedPower packet without that element yields null here, and
                            // the access throws into the outer catch.
                            if (msgElement.DecodedVal == 2)
                            {
                                msg = ObjComm.objhelper.GetQImessageResponse(qIPhasecal.qIMsgs, qIMsg, MsgDecodedEnum.MsgType);
                                if (msg != null && msg.msgType == MsgType.ACKNOLODGE)
                                {
                                    msgRes = msg;
                                    break;
                                }
                            }
                        }

                        // A value-2 packet whose responses were all non-ACK gives a WARNING, not a
                        // FAIL.
                        if (msgRes != null)
                        {
                            rptest.UpdateTestResult(TestResult.PASS);
                            rptest.UpdateTestDesc("Response generated for RP/2 data packet at " + ModuleHelper.FormatTime(msgRes.dStartTime, Units.S) + " is " + msgRes.msgType);
                            ModuleHelper.Map_TestResult_Index_Timing(rptest, msgRes.GlobalPktIndex, msgRes.dStartTime, msgRes.dStartTime);
                            qITest.AddTest(rptest);
                        }
                        else
                        {
                            rptest.UpdateTestResult(TestResult.WARNING);
                            rptest.UpdateTestDesc("No ACK response is generated for RP/2 data packet ");
                            qITest.AddTest(rptest);
                        }
                    }
                    else
                    {
                        rptest.UpdateTestDesc("Tester unable to send RP/2 data packet, Verify the setup and rerun");
                        rptest.UpdateTestResult(TestResult.WARNING);
                        qITest.AddTest(rptest);
                    }

                    // The hold-off phase is searched before the calibration phase's index, so it
                    // is the phase leading into calibration.
                    QIPhaseControl preqIPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Control_Hold_off_Phase, qIPhasecal.index);
                    if (preqIPhase != null)
                    {
                        // SRQ/en is taken as the PROPOSED_IRPs packet whose PhaseType element
                        // decodes to 0.
                        QIMsg msg_ = ObjComm.objhelper.GetExpectedQIMessage(preqIPhase.qIMsgs, MsgType.PROPOSED_IRPs, MsgDecodedEnum.PhaseType, 0);
                        if (msg_ != null)
                        {
                            msg1 = ObjComm.objhelper.GetQImessageResponse(preqIPhase.qIMsgs, msg_, MsgDecodedEnum.MsgType);
                            if (msg1 != null)
                            {
                                // Any non-ACK response fails; a missing response is only a
                                // warning.
                                if (msg1.msgType == MsgType.ACKNOLODGE)
                                    srqtest.UpdateTestResult(TestResult.PASS);
                                else
                                    srqtest.UpdateTestResult(TestResult.FAIL);
                                ModuleHelper.Map_TestResult_Index_Timing(srqtest, msg1.GlobalPktIndex, msg1.dStartTime, msg1.dStartTime);
                                srqtest.UpdateTestDesc("Response generated for SRQ/en data packet at " + ModuleHelper.FormatTime(msg1.dStartTime, Units.S) + " is " + msg1.msgType);
                                qITest.AddTest(srqtest);
                            }
                            else
                            {
                                srqtest.UpdateTestResult(TestResult.WARNING);
                                srqtest.UpdateTestDesc("No response generated for SRQ/en data packet");
                                qITest.AddTest(srqtest);
                            }
                        }
                        else
                        {
                            srqtest.UpdateTestDesc("Tester unable to send SRQ/en data packet, Verify the setup and rerun");
                            srqtest.UpdateTestResult(TestResult.WARNING);
                            qITest.AddTest(srqtest);
                        }
                        QIProtocolTimeParams qIProtocolTimeParams = new QIProtocolTimeParams();
                        double dtimerval = 0;
                        if (msg1 != null && msgRes != null)
                        {
                            // T_calibrate runs from the end of the SRQ/en response to the end of
                            // the RP/2 ACK. Example: stop times 1.20 and 1.45 give 0.25, which
                            // passes when the t_Calibrate limit of a new QIProtocolTimeParams is
                            // at least 0.25.
                            dtimerval = msgRes.dStopTime - msg1.dStopTime;
                            if (dtimerval > qIProtocolTimeParams.t_Calibrate)
                                testRes.UpdateTestResult(TestResult.FAIL);
                            else
                                testRes.UpdateTestResult(TestResult.PASS);
                            ModuleHelper.Map_TestResult_Index_Timing(testRes, msg1.GlobalPktIndex, msgRes.dStopTime, msg1.dStopTime);
                            testRes.UpdateTestDesc("Measured T_calibrate is " + ModuleHelper.FormatTime(dtimerval, Units.S));
                            qITest.AddTest(testRes);
                        }
                        else
                        {
                            testRes.UpdateTestResult(TestResult.WARNING);
                            testRes.UpdateTestDesc("Unable to measure T_calibrate");
                            qITest.AddTest(testRes);
                        }
                    }
                    else
                    {
                        // No hold-off phase was found: SRQ/en is reported as WARNING and no
                        // T_calibrate sub-result is added.
                        srqtest.UpdateTestDesc("Tester unable to send SRQ/en data packet, Verify the setup and rerun");
                        srqtest.UpdateTestResult(TestResult.WARNING);
                        qITest.AddTest(srqtest);
                    }
                }
                else
                {
                    callibrationTest.UpdateTestDesc("BSUT couldnot enter into Calibration phase, Verify the setup and rerun");
                    callibrationTest.UpdateTestResult(TestResult.WARNING);
                    qITest.AddTest(callibrationTest);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; sub-results added so far stay, later ones are
                // missing, and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + "-> ValidateTest()" + ex);
            }
            return retStatus;
        }
    }
}
