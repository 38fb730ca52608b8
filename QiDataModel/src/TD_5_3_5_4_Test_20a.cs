/*
 * Runs and judges one wireless-power compliance case. ExecuteTestcase drives the tester through
 * the shared QI_TesterCommCfg into power transfer. It then either waits for valid messages or, in
 * manual mode, asks the operator to measure on a scope, and stores the captured packets as a
 * QIvalidationhelper. ValidateTest has to run after it because it reads that stored list, and it
 * passes the first entry to ValidateSubtest1. That method walks the negotiation,
 * identification-and-configuration and power-transfer phases and records pass, fail or not-tested
 * substeps. Its core check finds a Control Error +60 packet framed by 0-valued ones and samples
 * the rectifier voltage channel at fixed offsets after it.
 */
using System;
using System.Collections.Generic;
#pragma warning disable CS0219
#pragma warning disable CS0618
#pragma warning disable CS0612
using System.Linq;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel
{
    namespace QITestCases
    {
        public class TD_5_3_5_4_Test_20a : iTestCase
        {           
            /// <summary>
            /// Tester communication object, replaced in the constructor by the one
            /// GetTesterCommCfgObject returns; every service start and stop, interaction, wait and
            /// packet lookup below goes through it.
            /// </summary>
            private QI_TesterCommCfg m_ObjComm = null;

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
            /// Must be set before ExecuteTestcase runs: both execution and validation read testObj
            /// and its TestResultObject without a null check, for TestId, the selection flag and
            /// the result the substeps are added to.
            /// </summary>
            private TestCaseDetails testObj = null;
            public TestCaseDetails testCase
            {
                set
                {
                    testObj = value;
                }
                get
                {
                    return testObj;
                }
            }

            /// <summary>
            /// ExecuteTestcase appends one entry per selected run; ValidateTest only looks at index
            /// 0 and treats an empty list as nothing captured.
            /// </summary>
            private List<QIvalidationhelper> _qivalidation = null;

            public List<QIvalidationhelper> qIvalidationhelpers
            {
                get { return _qivalidation; }
                set { _qivalidation = value; }
            }

            public TD_5_3_5_4_Test_20a()
            {
                m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
                _qivalidation = new List<QIvalidationhelper>();
            }

            /// <summary>
            /// Starts and stops the service for TestId on every call, but only a selected case
            /// drives the tester and captures packets.
            /// </summary>
            public bool ExecuteTestcase()
            {
                bool status = false;
                m_ObjComm.Start_Service(testObj.TestId);
                // CoilX tags the captured helper and the step back, while the Parallel_next
                // interaction uses CoilType.Common.
                CoilType CoilA = CoilType.CoilX;
                ComplianceSubtestEnum subtestparam = ComplianceSubtestEnum.NONE; ;

                if (testCase.TestResultObject.m_IsSelected)
                {
                    string message1 = "Monitor Picoscope application and measure from Control Error Value +60 to next Control Error packet .," + Environment.NewLine +
                        "Update Measured values.";

                    // Starts the scripted tester sequence on CoilX, steps the parallel control
                    // forward on the common coil and, after WaitFor(500), back on CoilX.
                    m_ObjComm.StartTestCase(24, 1, CoilA, false, true, true);
                    m_ObjComm.Pol_UserInteractions(TestAction.Parallel_next, CoilType.Common);
                    m_ObjComm.WaitFor(500);
                    m_ObjComm.Pol_UserInteractions(TestAction.Parallel_previous, CoilA);

                    // In manual mode the operator measures the +60 step on the scope and confirms
                    // a dialog; otherwise the code waits on the tester's messages.
                    if (ModuleHelper.IsManualMode)
                    {
                        AppFrameWork.FWAppObj.FWHost.ShowMessage(message1, testObj.TestCaseEnum.ToString(),
                        MessageBoxButtons.OK,
                    MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.DefaultDesktopOnly,
                    true);
                    }
                    else
                    {
                        // Waits using the five-minute delay parameter and the status watch from
                        // AddStatusMsgs20a, which reports whether the tester has entered power
                        // transfer.
                        m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._5_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs20a());
                    }

                    // Checked after the wait. A SKIPPED result set here is turned into NA by
                    // ValidateTest instead of being validated.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }


                    // Packets are stored even for a skipped run, so ValidateTest sees a non-empty
                    // list and takes the SKIPPED branch rather than the not-tested one.
                    qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), subtestparam, CoilA));
                }

                // Runs whether or not the case was selected, pairing the Start_Service call at the
                // top.
                m_ObjComm.Stop_Service(testObj.TestId);
                return status;
            }
            public bool ValidateTest()
            {
                bool status = false;
                try
                {
                    // The list is only filled for a selected, executed case, so an empty list
                    // reports the case as not tested.
                    if (qIvalidationhelpers.Count > 0)
                    {
                        QITestResult m_ObjTestResult = testCase.TestResultObject;
                        // Only the first captured run is checked; any later entries are ignored.
                        if (m_ObjTestResult.TestResult == TestResult.SKIPPED)
                            m_ObjTestResult.TestResult = TestResult.NA;
                        else
                            ValidateSubtest1(m_ObjTestResult, qIvalidationhelpers[0]);
                    }
                    else
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.eNotTested);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the helpers is logged with the test id and swallowed,
                    // which leaves whatever substeps were already added to the result.
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Debug_UI, testCase.TestId + " -> ValidateTest()" + ex);
                }
                return status;
            }
            
            //BSUT command: [1.a] Verify that Tstart = 15 ms, during identification, configuration phase and during enter power transfer phase
            public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QipktData)
            {
                bool status = false;
                // All twelve substeps are created up front with ordinals 1 to 12. They are added
                // to testobj only along the branches below, so a run reports just the substeps its
                // path reached.
                QITestResult substep1 = new QITestResult("TD 5_3_5_4_#20(a)(1.a) : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
                QITestResult substep2 = new QITestResult("TD 5_3_5_4_#20(a)(1.b) : Verify Signal strength packet", 2);
                QITestResult substep3 = new QITestResult("TD 5_3_5_4_#20(a)(1.c) : Verify Identification packet", 3);
                QITestResult substep4 = new QITestResult("TD 5_3_5_4_#20(a)(1.d) : Verify Power control hold off Packet", 4);
                QITestResult substep5 = new QITestResult("TD 5_3_5_4_#20(a)(1.e) : Verify Configuration Packet", 5);
                QITestResult substep6 = new QITestResult("TD 5_3_5_4_#20(a)(1.f) : Verify Tstart = 15ms", 6);
                QITestResult substep7 = new QITestResult("TD 5_3_5_4_#20(a)(3) : Measure rectified voltage V1", 7);
                QITestResult substep8 = new QITestResult("TD 5_3_5_4_#20(a)(3) : Measure rectified voltage V2", 8);
                QITestResult substep9 = new QITestResult("TD 5_3_5_4_#20(a)(3) : Measure rectified voltage V3", 9);
                QITestResult substep10 = new QITestResult("TD 5_3_5_4_#20(a)(3) : Measure rectified voltage Vmin", 10);
                QITestResult substep11 = new QITestResult("TD 5_3_5_4_#20(a)(3) : Measure rectified voltage Vmax", 11);
                QITestResult substep12 = new QITestResult("TD 5_3_5_4_#20(a)(3) : Verify CE +60 packet", 12);

                // These stay null unless a lookup below assigns them.
                QIMsg rectified_msg = null;
                QIMsg idpkt_msg = null;
                QIMsg pch_pkt_msg = null;
                QIMsg config_pkt_msg = null;


                // Finds the power-transfer phase holding a Control Error packet with value 60.
                // Every other phase is located relative to this one, so if none exists the run is
                // reported as never reaching power transfer.
                QIPhaseControl PTphaseObj = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(QipktData.QIPhaseControl, Phase_Type.PTphase, MsgType.ControlError, 60, MsgDecodedEnum.ControlError_Value, false);
                if (PTphaseObj != null)
                {
                    // The negotiation phase preceding that power-transfer phase by index; its
                    // Signal Strength packet is what substep2 looks for.
                    QIPhaseControl Negophase_idx = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Negophase, PTphaseObj.index);
                    rectified_msg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Negophase_idx, MsgType.SignalStrength);
                    // Checks the link against the 7.0 V rectified-voltage target named in substep1
                    // and writes the verdict into substep1; only a true return lets the remaining
                    // substeps run.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(substep1, QipktData.QIPhaseControl, 7.0, 2, false))
                    {
                        testobj.AddTest(substep1);
                        // Substep2 passes on the packet's presence alone; its content is not
                        // examined here.
                        if (rectified_msg != null)
                            substep2.UpdateTestResult(TestResult.PASS);
                        else
                        {
                            substep2.UpdateTestResult(TestResult.eNotTested);
                            substep2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                        }
                        testobj.AddTest(substep2);

                        // Searched from the negotiation phase's index, so the
                        // identification-and-configuration phase found is the one after that
                        // negotiation.
                        QIPhaseControl IdentificationAndConfigurationPhase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.IdentificationAndConfigurationPhase, Negophase_idx.index);
                        // Packets the tester must have sent in that phase. The helper writes its
                        // Tstart verdict, with 15 passed as the expected value, into substep6.
                        List<MsgType> ExpectedTesterPackets = new List<MsgType>() { MsgType.Identification, MsgType.PowerControlHoldOff, MsgType.Confimationpacket };
                        if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(substep6, IdentificationAndConfigurationPhase, ExpectedTesterPackets, 15, false))
                        {
                            // Substeps 3 to 5 are evaluated and added only when the phase check
                            // passes; substep6 is added either way just after.
                            idpkt_msg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(IdentificationAndConfigurationPhase, MsgType.Identification);
                            config_pkt_msg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(IdentificationAndConfigurationPhase, MsgType.Confimationpacket);
                            pch_pkt_msg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(IdentificationAndConfigurationPhase, MsgType.PowerControlHoldOff);
                            m_ObjComm.objhelper.VerifyIdentificationPacket(substep3, idpkt_msg, 0, -1, -1, 0);
                            m_ObjComm.objhelper.VerifyConfigurationPacket(substep5, config_pkt_msg);
                            m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(substep4, pch_pkt_msg);
                            testobj.AddTest(substep3);
                            testobj.AddTest(substep4);
                            testobj.AddTest(substep5);

                        }
                        testobj.AddTest(substep6);
                        
                        // The search looks for a lone +60 step: a +60 Control Error whose previous
                        // and next Control Error packets both carry 0. cep0_msg ends up as that
                        // following 0 packet.
                        QIMsg cep60_msg = null;
                        QIMsg cep0_msg = null;
                        // Stops one short of the end because qIMsgs[i + 1] is read inside. With 5
                        // messages, i runs 0 to 3, so index 4 is the last one read.
                        for (int i = 0; i < PTphaseObj.qIMsgs.Count - 1; i++)
                        {
                            if (PTphaseObj.qIMsgs[i].msgType == MsgType.ControlError)
                            {
                                QIMsgElement ErrorVal = m_ObjComm.objhelper.GetQIdecodedElement(PTphaseObj.qIMsgs[i].iMsgElements, MsgDecodedEnum.ControlError_Value);
                                if (ErrorVal != null && ErrorVal.ParamValue == 60)
                                {
                                    // The Control Error before the candidate, searched backwards
                                    // from the candidate's iMsgInd.
                                    QIMsg shifted_pkt1 = m_ObjComm.objhelper.GetPrevQImessage(PTphaseObj.qIMsgs, false, MsgType.ControlError, MsgCategory.middle, 0, PTphaseObj.qIMsgs[i].iMsgInd);
                                    // The message right after the candidate. The candidate is
                                    // dropped if that message is source capabilities, EPP_EPT or
                                    // EPP_APT, or equals the RectifiedPower value.
                                    QIMsg shifted_pkt2 = m_ObjComm.objhelper.GetImmediateQImsg(PTphaseObj.qIMsgs, PTphaseObj.qIMsgs[i], false, MsgDecodedEnum.Link_OL_FOD);
                                    if (shifted_pkt2.msgType != MsgType.SourceCapabilities && (int)shifted_pkt2.msgType != (int)MsgDecodedEnum.RectifiedPower && shifted_pkt2.msgType != MsgType.EPP_EPT && (int)shifted_pkt2.msgType != (int)MsgType.EPP_APT)
                                    {
                                        // Searches forward for the next Control Error starting at
                                        // the message after the candidate.
                                        QIMsg shifted_pkt3 = m_ObjComm.objhelper.GetNextQImessage(PTphaseObj.qIMsgs, false, MsgType.ControlError, MsgCategory.middle, 0, PTphaseObj.qIMsgs[i + 1].iMsgInd);
                                        if (shifted_pkt1 != null && shifted_pkt3 != null)
                                        {
                                            // Both neighbours must read 0. The first candidate
                                            // that qualifies is kept and the loop stops there.
                                            if (m_ObjComm.objhelper.VerifyControlErrorExpectedValue(shifted_pkt1, 0) && m_ObjComm.objhelper.VerifyControlErrorExpectedValue(shifted_pkt3, 0))
                                            {
                                                cep0_msg = shifted_pkt3;
                                                cep60_msg = PTphaseObj.qIMsgs[i];
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if(cep60_msg != null)
                        {
                            // time1 and time2 are checked and reported as the Vmin and Vmax
                            // voltages, and time1_2 and time2_2 as their timestamps. As out
                            // arguments, their initial values are overwritten by the call.
                            double time1 = 0, time2 = 0, time1_2 = cep60_msg.dStopTime, time2_2 = cep60_msg.dStopTime;
                            // Vr at CE60+50msec
                            double _value1 = 0.0;
                            // Vr at CE60+123msec
                            double _value2 = 0.0;
                            // Vr at CE60+223msec
                            double _value3 = 0.0;

                            // Each value is taken at a fixed offset after the +60 packet ends.
                            // With dStopTime 2.000 s, the samples fall at 2.050, 2.123 and 2.223
                            // s.
                            _value1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)IOChannel.Vrectifier, (cep60_msg.dStopTime + 0.050), 0.002);
                            _value2 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)IOChannel.Vrectifier, (cep60_msg.dStopTime + 0.123), 0.002);
                            _value3 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)IOChannel.Vrectifier, (cep60_msg.dStopTime + 0.223), 0.002);

                            // The span starts at +0.050 s, the V1 point, and with 0.073 added
                            // reaches +0.123 s, the V2 point. Vmin and Vmax therefore come from
                            // between V1 and V2.
                            AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)IOChannel.Vrectifier, (cep60_msg.dStopTime + 0.050), 0.073, out time1, out time2, out time1_2, out time2_2);
                            substep12.UpdateTestResult(TestResult.PASS);
                            // Both descriptions report the voltage averaged from each packet's
                            // start time, not from the stop time used for V1 to V3.
                            substep12.UpdateTestDesc("Control error packet with value +60 is measured at : " + ModuleHelper.FormatTime(cep60_msg.dStartTime) + " measured value is " + ModuleHelper.FormatVolt(AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)IOChannel.Vrectifier, cep60_msg.dStartTime, 0.050)));
                            substep12.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(cep0_msg.dStartTime) + " measured value is " + ModuleHelper.FormatVolt(AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)IOChannel.Vrectifier, cep0_msg.dStartTime, 0.050)));
                            // Verify that V1 is between [6.86,7.14]
                            if (_value1 < (7.0 - 2 * 0.07) || _value1 > (7.0 + 2 * 0.07))
                                substep7.UpdateTestResult(TestResult.FAIL);
                            else
                                substep7.UpdateTestResult(TestResult.PASS);
                            // Verify that V2 is between [7.2,9.0]
                            if (_value2 < (7.2) || _value2 > (9))
                                substep8.UpdateTestResult(TestResult.FAIL);
                            else
                                substep8.UpdateTestResult(TestResult.PASS);
                            // Verify that V3 is between +/- 2%V2]
                            if (_value3 < (_value2 - 0.02 * (_value2)) || _value3 > (_value2 + 0.02 * (_value2)))
                                substep9.UpdateTestResult(TestResult.FAIL);
                            else
                                substep9.UpdateTestResult(TestResult.PASS);
                            // Verify that Vmin is between [V1-2%(V1); V2]
                            if (time1 < (_value1 - 2 * (_value1) / 100) || time1 > (_value2))
                                substep10.UpdateTestResult(TestResult.FAIL);
                            else
                                substep10.UpdateTestResult(TestResult.PASS);
                            // Verify that Vmax is between [V2; V2+(V2-V1)/4]
                            if (time2 < (_value2) || time2 > (_value2 + (_value2 - _value1) / 4))
                                substep11.UpdateTestResult(TestResult.FAIL);
                            else
                                substep11.UpdateTestResult(TestResult.PASS);

                            // The V1 limits are fixed text matching 7.0 ± 0.14. The other printed
                            // limits are recomputed from the measurements: V1 = 7.0 and V2 = 8.0
                            // give V3 in 7.84 to 8.16, Vmin in 6.86 to 8.0 and Vmax in 8.0 to
                            // 8.25.
                            substep7.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(_value1) + " at " + (cep60_msg.dStopTime + 0.050).ToString("##.####") + "S , Limits: [6.86V ~ 7.14V]");
                            substep8.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(_value2) + " at " + (cep60_msg.dStopTime + 0.123).ToString("##.####") + "S , Limits: [7.2V ~ 9.0V]");
                            substep9.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(_value3) + " at " + (cep60_msg.dStopTime + 0.223).ToString("##.####") + "S , Limits: [" + (_value2 - 0.02 * (_value2)).ToString("##.####") + "V ~ " + (_value2 + 0.02 * (_value2)).ToString("##.####") + "V]");
                            substep10.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(time1) + " at " + (time1_2).ToString("##.####") + "S , Limits: [" + (_value1 - 2 * (_value1) / 100).ToString("##.####") + "V ~ " + (_value2).ToString("##.####") + "V]");
                            substep11.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(time2) + " at " + (time2_2).ToString("##.####") + "S , Limits: [" + (_value2).ToString("##.####") + "V ~ " + (_value2 + (_value2 - _value1) / 4).ToString("##.####") + "V]");

                            // Links each voltage substep to the +60 packet's global index and to
                            // the instant it was measured, with start and end set to the same
                            // time.
                            ModuleHelper.Map_TestResult_Index_Timing(substep7, cep60_msg.GlobalPktIndex, (cep60_msg.dStopTime + 0.050), (cep60_msg.dStopTime + 0.050));
                            ModuleHelper.Map_TestResult_Index_Timing(substep8, cep60_msg.GlobalPktIndex, (cep60_msg.dStopTime + 0.123), (cep60_msg.dStopTime + 0.123));
                            ModuleHelper.Map_TestResult_Index_Timing(substep9, cep60_msg.GlobalPktIndex, (cep60_msg.dStopTime + 0.223), (cep60_msg.dStopTime + 0.223));
                            ModuleHelper.Map_TestResult_Index_Timing(substep10, cep60_msg.GlobalPktIndex, (time1_2), (time1_2));
                            ModuleHelper.Map_TestResult_Index_Timing(substep11, cep60_msg.GlobalPktIndex, (time2_2), (time2_2));

                            // Substeps 7 to 11 are added on this path.
                            testobj.AddTest(substep7);
                            testobj.AddTest(substep8);
                            testobj.AddTest(substep9);
                            testobj.AddTest(substep10);
                            testobj.AddTest(substep11);
                        }
                        else
                        {
                            // No qualifying lone +60 packet was found in the power-transfer phase,
                            // so substep12 is reported as not tested.
                            substep12.UpdateTestResult(TestResult.eNotTested);
                            substep12.UpdateTestDesc("Tester could send Control Error Message with Control Error value +60.", -1);
                            testobj.AddTest(substep12);
                        }
                    }
                    else
                    {
                        // If the helper returned false but left substep1 at NA, a not-tested
                        // reason is filled in; a verdict the helper did set is kept as is.
                        if (substep1.TestResult == TestResult.NA)
                        {
                            substep1.UpdateTestResult(TestResult.eNotTested);
                            substep1.UpdateTestDesc("Could not found expected message in PTphase, Verify setup and re-run again.", -1);
                        }
                        testobj.AddTest(substep1);
                    }
                }
                else
                {
                    // Without a power-transfer phase holding a +60 Control Error, none of the
                    // later phases can be located, so only substep1 is reported.
                    substep1.UpdateTestResult(TestResult.eNotTested);
                    substep1.UpdateTestDesc("Tester could not establish connection to power transfer phase,Verify setup and re-run again.", -1);
                    testobj.AddTest(substep1);
                }

                return status;
            }

            /// <summary>
            /// Builds the status watch that ExecuteTestcase passes to waitforvalidMsgs in automatic
            /// mode. It holds a single element keyed on Control Error with Link_OL_FOD, plus the
            /// texts shown when that packet has or has not been seen.
            /// </summary>
            public StatusMessage AddStatusMsgs20a()
            {
                List<StatusMessageElement> TransitionErrors_exit_PTphase = new List<StatusMessageElement>();
                StatusMessageElement Test_EnterPower = new StatusMessageElement(MsgType.ControlError, false, 3, MsgDecodedEnum.Link_OL_FOD);
                Test_EnterPower.strReceivedExpData = "Tester entered Power Transfer Phase";
                Test_EnterPower.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
                TransitionErrors_exit_PTphase.Add(Test_EnterPower);

                // The one-element list goes into a new StatusMessage on each call, so each wait
                // gets its own object.
                return new StatusMessage(TransitionErrors_exit_PTphase, 4);
            }
        }
    }
}
