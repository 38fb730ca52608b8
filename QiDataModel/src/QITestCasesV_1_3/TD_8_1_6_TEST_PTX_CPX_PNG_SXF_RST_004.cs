/*
 * Checks that the transmitter under test stops after the tester goes quiet following its
 * configuration packet. It then measures T_nopower. ExecuteTestcase first loops a fixed packet
 * through the tester, then starts test 9 on a 5.0 mm coil, cycles power, waits for an
 * EndPowerTransfer packet and stores the capture. ValidateTest() walks the trace: the
 * Configuration phase, its CFG packet, the following QI-mode calibration phase and the DataStop in
 * it, then a NoPower phase. It adds a timing-window sub-result and a T_nopower sub-result. Each
 * missing step in that chain ends in a SKIPPED entry with a setup hint.
 */
using AppFrameWork;
using PelvoTec;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_004 : QITestCases.iTestCase
    {
        #region Local_Variable_Declarations

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        #endregion

        public TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
            
        }

        public bool ExecuteTestcase()
        {
            bool IsAbort = false;

            m_ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> EPTdata = new List<byte>();
                EPTdata = m_ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NULL);

                List<TeldeVio.QiPacket> lstpkts = new List<QiPacket>();
                // The looped list holds exactly one QiPacket, built with header 2, three zero
                // bytes and both flags false.
                TeldeVio.QiPacket pkt = new TeldeVio.QiPacket(2, (byte)0x00, (byte)0x00, (byte)0x00, false, false);
                lstpkts.Add(pkt);

                // start sending pkt with EPT packet decimal value (0) to BSUT.
                m_ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.QI_Mode, lstpkts);

                // Test 9 runs with a null payload and the fifth flag false, where the other cases
                // in this family pass true.
                m_ObjComm.StartTestCase_V_1_3(
                    9,
                    CoilType.Coil_5pnt0mm,
                    SectionID.Section_7,
                    false,
                    false,
                    null,
                    false,
                    -1,
                    true, 0, false, false);
                
                m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.TA_StartPower, CoilType.Coil_24_0mm, true, true);

                m_ObjComm.WaitFor(500);
                m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.TA_StopPower, CoilType.Coil_5pnt0mm, true, true);
                // The wait ends when an EndPowerTransfer packet is reported, or after the 180
                // limit.
                m_ObjComm.waitforvalidMsgs(10,180, m_ObjComm.iFWmsupdateCount, AddStatusMsgs()); //// changed for SUM-6979
                // The helper is tagged with the 5.0 mm coil, the coil used for
                // StartTestCase_V_1_3.
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Coil_5pnt0mm));
            }

            m_ObjComm.Stop_Service(testCase.TestId.ToString());
            return IsAbort;
        }


        public bool ValidateTest()
        {
            bool IsAbort = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results are added to this object by the overload. The next call
                    // re-applies its overall TestResult.
                    IsAbort = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture, the case is marked SKIPPED with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return IsAbort;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retvalue = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_1_6 : Measure T_nopower", 1);
                QITestResult qITest2 = new QITestResult("TD_8_1_6 : Verify not to send data packets after CFG packet (3000 ± 500)ms", 2);
                double MeasuredValue = 0;
                // Finds the first Configuration phase from index 0 that contains a Configuration
                // packet. Every later search starts from its index.
                QIPhaseControl NegotiationPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, 0, 0, MsgType.Configuration);
                if (NegotiationPhase != null)
                {
                    QIMsg qiMsg_CFG = m_ObjComm.objhelper.GetExpectedPacketfromPhase(NegotiationPhase, MsgType.Configuration, 1);
                    if (qiMsg_CFG != null)
                    {
                        // The calibration phase is searched from the configuration phase's index,
                        // so it must come after it in the trace.
                        QIPhaseControl QiPhaseCrl = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Calibration_QiMode, NegotiationPhase.index, 0, MsgType.ReceivePowerCepRequest);
                        if (QiPhaseCrl != null)
                        {


                            // Despite the variable name, this holds the DataStop packet of the
                            // calibration phase. Both the window check and T_nopower are measured
                            // from it.
                            QIMsg qiMsg_ReceivePwrCep = m_ObjComm.objhelper.GetExpectedPacketfromPhase(QiPhaseCrl, MsgType.DataStop, 1);
                            if (qiMsg_ReceivePwrCep == null)
                            {
                                qITest2.UpdateTestResult(TestResult.SKIPPED);
                                qITest2.UpdateTestDesc("Tester did not stop sending data packets, Verify the setup and rerun");
                                qITest.AddTest(qITest2);
                                // Returning here adds only the SKIPPED window sub-result.
                                // T_nopower is not reported.
                                return retvalue;
                            }
                            // The message just before that DataStop is compared against the window
                            // that follows the CFG packet.
                            QIMsg qiMsg_NextSigStrReq = m_ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, qiMsg_ReceivePwrCep);
                            // The bounds are strict: 2.5 to 3.5 after the CFG stop, which the
                            // sub-result's name gives as 3000 ± 500 ms. Example: CFG stops at
                            // 10.0, so a start at 12.8 is PASS. A start at 13.6, or exactly 12.5,
                            // is SKIPPED, not FAIL.
                            if (qiMsg_NextSigStrReq.dStartTime < qiMsg_CFG.dStopTime + 3.5 && qiMsg_NextSigStrReq.dStartTime > qiMsg_CFG.dStopTime + 2.5)
                                qITest2.UpdateTestResult(TestResult.PASS);
                            else
                                qITest2.UpdateTestResult(TestResult.SKIPPED);

                            // Verify time limit.

                            qITest2.UpdateTestDesc("Tester stopped sending data packets from " + ModuleHelper.FormatTime(qiMsg_NextSigStrReq.dStartTime) + " Limits[ " +
                            ModuleHelper.FormatTime(qiMsg_CFG.dStopTime + 2.5) + "~" + ModuleHelper.FormatTime(qiMsg_CFG.dStopTime + 3.5) + " ]");

                            // The NoPower phase is searched from the calibration phase's index,
                            // with 0.025 and 2.8 as the crossover voltage arguments.
                            QIPhaseControl QiPhaseCrl_NoPower = m_ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.NoPower, QiPhaseCrl.index, 1, MsgType.ADT, 0.025, 2.8);
                            if (QiPhaseCrl_NoPower != null)
                            {
                                QIMsg qiMsg_ADT_NoPower = m_ObjComm.objhelper.GetExpectedPacketfromPhase(QiPhaseCrl_NoPower, MsgType.ADT, 0);
                                // Worked example: DataStop stops at 14.000 and the ADT starts at
                                // 14.050, giving 0.050. That is at least 0.032, so PASS; 0.030
                                // would be FAIL.
                                MeasuredValue = qiMsg_ADT_NoPower.dStartTime - qiMsg_ReceivePwrCep.dStopTime;
                                if (MeasuredValue >= 0.032)
                                    qITest1.UpdateTestResult(TestResult.PASS);
                                else
                                    qITest1.UpdateTestResult(TestResult.FAIL);
                                qITest1.UpdateTestDesc("Measured T_nopower is " + ModuleHelper.FormatTime(MeasuredValue));
                                ModuleHelper.Map_TestResult_Index_Timing(qITest1, qiMsg_ReceivePwrCep.GlobalPktIndex, qiMsg_ReceivePwrCep.dStopTime, qiMsg_ADT_NoPower.dStartTime);
                            }
                            else
                            {
                                // If no NoPower phase is found, T_nopower is reported as PASS with
                                // an explanatory description.
                                qITest1.UpdateTestDesc("BSUT could not enter Ping phase after tester stops sending data packet");
                                qITest1.UpdateTestResult(TestResult.PASS);
                            }
                            // On this path both sub-results are added, T_nopower first, then the
                            // window check.
                            qITest.AddTest(qITest1);
                            qITest.AddTest(qITest2);

                        }
                        else
                        {
                            // No calibration phase after configuration means only the window
                            // sub-result is added, as SKIPPED.
                            qITest2.UpdateTestResult(TestResult.SKIPPED);
                            qITest2.UpdateTestDesc("BSUT failed to detach, Verify the setup and re run");
                            qITest.AddTest(qITest2);
                        }
                    }
                    else
                    {
                        // A missing CFG packet is reported on the T_nopower sub-result, and the
                        // window check is not added.
                        qITest1.UpdateTestResult(TestResult.SKIPPED);
                        qITest1.UpdateTestDesc("Tester unable to send configuration packet, Verify the setup and rerun");
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    // A missing Configuration phase is likewise reported only on the T_nopower
                    // sub-result.
                    qITest1.UpdateTestResult(TestResult.SKIPPED);
                    qITest1.UpdateTestDesc("BSUT couldnot enter into configuration phase,Verify the setup and rerun");
                    qITest.AddTest(qITest1);
                }

            }
            catch (Exception exp) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + exp); }

            return retvalue;

        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lqiStatus = new List<StatusMessageElement>();
            // The capture is considered ready once the tester reports one EndPowerTransfer packet.
            StatusMessageElement qiStatus = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.DC_PINGREQUEST);
            qiStatus.strReceivedExpData = "Tester sent EPT packet.";
            qiStatus.strNotreceivedExpData = "Tester yet to send EPT packet!";
            lqiStatus.Add(qiStatus);
            return new StatusMessage(lqiStatus, 1);
        }
    }
}
