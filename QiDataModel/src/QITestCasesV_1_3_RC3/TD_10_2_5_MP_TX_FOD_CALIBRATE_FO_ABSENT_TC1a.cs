/*
 * Drives a calibration test with no foreign object on a TYPE3 coil and grades it from the captured
 * packets. ExecuteTestcase starts the stream service, configures the tester and SRQ settings,
 * waits for messages and stores them as one validation helper. It then always turns SRQ off and
 * stops the service. ValidateTest reads that helper and checks, in order, that a calibrate phase
 * exists and that an RP/2 packet in it got an ACK. It also checks that the SRQ/en packet in the
 * preceding FOD verification phase got a response, and that the time between those two responses
 * is within t_Calibrate.
 */
using System;
using System.Linq;
using TeldeVio;
using System.Collections.Generic;
using AppFrameWork;
using System.Windows.Forms;
using System.Net.Sockets;
using TelroTra;
using Newtonsoft.Json;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_5_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1a : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_10_2_5_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bResult = false;
            // Started before the selection check, so the service is started and stopped even when
            // the case is not selected.
            ObjComm.Start_Service(this.testCase.TestId, null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                CoilType enCoilType = CoilType.TYPE3;
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(enCoilType, true);
                ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                ObjComm.objTester.SetPotentialPower((byte)QIHelper.PotentialPowerValue);
                // Both SRQ options are switched on with the shared potential power value and
                // switched off again after the if block, whichever path is taken.
                ObjComm.objTester.ConfigSRQMP(true, (byte)QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQGP(true, (byte)QIHelper.PotentialPowerValue);
                QIHelper.IsFODTestEnabled = false;
                // Call start Endtoend Test
                ObjComm.StartTestCase_V_1_3(5, CoilType.TYPE3, SectionID.SECTION_3_11, true);
                FWAppObj.FWHost.ShowMessage("Place the coil along with 1.5mm spacer on the BSUT and click ok", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Waits with limits 60 and 300 and no status prompt. The captured messages become
                // the single helper that ValidateTest reads at index 0.
                ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, null);
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, enCoilType));
            }
            // Call Stop Service.
            ObjComm.objTester.ConfigSRQMP(false, (byte)QIHelper.PotentialPowerValue);
            ObjComm.objTester.ConfigSRQGP(false, (byte)QIHelper.PotentialPowerValue);
            // Stops under the same name that Start_Service used.
            ObjComm.Stop_Service(this.testCase.TestId);
            return bResult;
        }
        /// <summary>
        /// In manual mode, nothing is graded and the result is left unchanged. Otherwise, an empty
        /// helper list, meaning the selected branch of ExecuteTestcase did not run, gives
        /// NOT_EXECUTED.
        /// </summary>
        public bool ValidateTest()
        {
            bool breturn = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    breturn = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the object's current overall result back through UpdateTestResult
                    // after the sub-results have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return breturn;
        }
        /// <summary>
        /// Fills qITest with up to four sub-results and always returns false. Missing data gives
        /// NOT_EXECUTED rather than FAIL. An exception from any lookup is logged, and sub-results
        /// added before it remain.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool breturn = false;
            try
            {
                // Sub-results are created up front, numbered 1 to 4, but are added to qITest only
                // on the paths that reach them.
                QITestResult qIT_CalibratePhase = new QITestResult("TD_10_2_5 : Verify Calibration Phase", 1);
                QITestResult qIResponsebackTo_SRQ = new QITestResult("TD_10_2_5 : Verify SRQ/en data packet", 2);
                QITestResult qIAck_RPP = new QITestResult("TD_10_2_5 : Verify RP/2 data packet", 3);
                QITestResult qIT_CalibratePhaseTime = new QITestResult("TD_10_2_5 : Measure T_calibrate", 4);

                // Without a calibrate phase, only sub-result 1 is added, as NOT_EXECUTED, and
                // nothing else is checked.
                QIPhaseControl qIphaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_Type_Calibrate, 0, 0, MsgType.NONE);
                if (qIphaseControl != null)
                {
                    //Map index of packets for identification in graph
                    ModuleHelper.Map_TestResult_Index_Timing(qIT_CalibratePhase, qIphaseControl.qIMsgs.First().GlobalPktIndex, qIphaseControl.qIMsgs.First().dStartTime, qIphaseControl.qIMsgs.First().dStartTime);
                    qIT_CalibratePhase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIT_CalibratePhase);
                    QIMsg RP2 = null;
                    QIMsg response = null;
                    QIMsg response_SRQ = null;

                    // ack should come for reconfigure or calibrate
                    QIMsg qIMsg = ObjComm.objhelper.GetExpectedQIMessage(qIphaseControl.qIMsgs, MsgType.ReceivedPower, MsgDecodedEnum.ID_0x7c, 2);
                    if (qIMsg != null)
                    {
                        List<QIMsg> Similarmsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIphaseControl.qIMsgs, MsgType.ReceivedPower);
                        foreach (QIMsg item in Similarmsgs)
                        {
                            QIMsgElement e = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, (MsgDecodedEnum.ID_0x7c));
                            // The first RP/2 packet whose response is an ACK is used. An RP/2
                            // answered by anything else is skipped, and the search goes on.
                            if (e.DecodedVal == 2)
                            {
                                RP2 = ObjComm.objhelper.GetQImessageResponse(qIphaseControl.qIMsgs, item, MsgDecodedEnum.ID_0x7c_TX);
                                if (RP2 != null && RP2.msgType == MsgType.ACK)
                                {
                                    response = RP2;
                                    break;
                                }
                            }
                        }
                        // Validate the response for the packet
                        if (response != null)
                        {
                            qIAck_RPP.UpdateTestResult(TestResult.PASS);
                            qIAck_RPP.UpdateTestDesc("Response generated for RP/2 data packet at " + ModuleHelper.FormatTime(response.dStartTime) + " is " + response.msgType.ToString());
                            //Map index of packets for identification in graph
                            ModuleHelper.Map_TestResult_Index_Timing(qIAck_RPP, response.GlobalPktIndex, response.dStartTime, response.dStartTime);
                            qITest.AddTest(qIAck_RPP);
                        }
                        else
                        {
                            // RP/2 packets were present, but none was answered with an ACK.
                            qIAck_RPP.UpdateTestResult(TestResult.NOT_EXECUTED);
                            qIAck_RPP.UpdateTestDesc("No ACK response is generated for RP/2 data packet ");
                            qITest.AddTest(qIAck_RPP);
                        }
                    }
                    else
                    {
                        qIAck_RPP.UpdateTestDesc("Tester unable to send RP/2 data packet, Verify the setup and rerun");
                        qIAck_RPP.UpdateTestResult(TestResult.NOT_EXECUTED);
                        qITest.AddTest(qIAck_RPP);
                    }

                    //Validate time taken for entering into calibrate phase

                    //Get the Fod Verification phase
                    QIPhaseControl previousphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_Type_FOD_Verification, qIphaseControl.index);
                    // Get the Last SRQen packet as response
                    if (previousphase != null)
                    {
                        QIMsg srqendatapkt = ObjComm.objhelper.GetExpectedQIMessage(previousphase.qIMsgs, MsgType.SRQen, MsgDecodedEnum.ID_0x40, 0);
                        if (srqendatapkt != null)
                        {
                            response_SRQ = ObjComm.objhelper.GetQImessageResponse(previousphase.qIMsgs, srqendatapkt, MsgDecodedEnum.ID_0x7c_TX);
                            if (response_SRQ != null)
                            {
                                // Any response other than ACK fails sub-result 2, but it is still
                                // kept in response_SRQ and used for the timing check.
                                if (response_SRQ.msgType == MsgType.ACK)
                                    qIResponsebackTo_SRQ.UpdateTestResult(TestResult.PASS);
                                else
                                    qIResponsebackTo_SRQ.UpdateTestResult(TestResult.FAIL);
                                //Map index of packets for identification in graph
                                ModuleHelper.Map_TestResult_Index_Timing(qIResponsebackTo_SRQ, response_SRQ.GlobalPktIndex, response_SRQ.dStartTime, response_SRQ.dStartTime);
                                qIResponsebackTo_SRQ.UpdateTestDesc("Response generated for SRQ/en data packet at " + ModuleHelper.FormatTime(response_SRQ.dStartTime) + " is " + response_SRQ.msgType.ToString());
                                qITest.AddTest(qIResponsebackTo_SRQ);
                            }
                            else
                            {
                                qIResponsebackTo_SRQ.UpdateTestResult(TestResult.NOT_EXECUTED);
                                qIResponsebackTo_SRQ.UpdateTestDesc("No response generated for SRQ/en data packet");
                                qITest.AddTest(qIResponsebackTo_SRQ);

                            }

                        }
                        else
                        {
                            qIResponsebackTo_SRQ.UpdateTestDesc("Tester unable to send SRQ/en data packet, Verify the setup and rerun");
                            qIResponsebackTo_SRQ.UpdateTestResult(TestResult.NOT_EXECUTED);
                            qITest.AddTest(qIResponsebackTo_SRQ);
                        }

                        QIProtocolTimeParams TimeParams = new QIProtocolTimeParams();
                        double dTimediff = 0;
                        // T_calibrate runs from the end of the SRQ/en response to the end of the
                        // RP/2 ACK and fails only when strictly above t_Calibrate. If the SRQ
                        // response ended at 1.20 and the ACK at 1.65, the measured 0.45 passes
                        // whenever t_Calibrate is at least 0.45.
                        if (response != null && response_SRQ != null)
                        {
                            dTimediff = response.dStopTime - response_SRQ.dStopTime;
                            if (dTimediff > TimeParams.t_Calibrate)
                                qIT_CalibratePhaseTime.UpdateTestResult(TestResult.FAIL);
                            else
                                qIT_CalibratePhaseTime.UpdateTestResult(TestResult.PASS);
                            qIT_CalibratePhaseTime.UpdateTestDesc("Measured T_calibrate is " + ModuleHelper.FormatTime(dTimediff));
                            qITest.AddTest(qIT_CalibratePhaseTime);
                        }
                        else
                        {
                            qIT_CalibratePhaseTime.UpdateTestResult(TestResult.NOT_EXECUTED);
                            qIT_CalibratePhaseTime.UpdateTestDesc("Unable to measure T_calibrate");
                            qITest.AddTest(qIT_CalibratePhaseTime);
                        }

                    }
                    else
                    {
                        qIResponsebackTo_SRQ.UpdateTestDesc("Tester unable to send SRQ/en data packet, Verify the setup and rerun");
                        qIResponsebackTo_SRQ.UpdateTestResult(TestResult.NOT_EXECUTED);
                        qITest.AddTest(qIResponsebackTo_SRQ);
                    }
                }
                else
                {
                    qIT_CalibratePhase.UpdateTestDesc("BSUT couldnot enter into Calibration phase, Verify the setup and rerun");
                    qIT_CalibratePhase.UpdateTestResult(TestResult.NOT_EXECUTED);
                    qITest.AddTest(qIT_CalibratePhase);
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "-> ValidateTest()" + ex); }
            //Done collecting results
            return breturn;
        }
    }

}
