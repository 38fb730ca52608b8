/*
 * Implements one test case for the engine's reflection-driven run. ExecuteTestcase drives the
 * tester through coil setup and message capture and stores the captured messages as one
 * QIvalidationhelper. ValidateTest later reads that helper to build a chain of sub-results. The
 * chain covers 5V regulation in the power transfer phase, a 500mA load step, control error packets
 * before Request_PP_TX, 40 control errors up to PP_SET and 10V regulation, a 1000mA load step, and
 * an 820-ohm step with checks that the load voltage stays below 20V and 16V. When a step's message
 * is missing it records SKIPPED with a setup hint, and the steps nested under it are not added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;
using QiDataModel.Quavilor_PPDE_V1_1;

namespace QiDataModel.Quavilor_PPDE_V1_1
{
    /// <summary>
    /// TD_6_2 : Power Transfer Phase: OVP during PP.This verifies that the PTx is capable of reducing its power when the PRx requests it. This test will  use a worst case PRx that will never recover once PTx steps back Vrect.
    /// </summary>
    class TD_6_2_PTX_POW_OVP_PP_1 : iTestCase
    {
        /// <summary>
        /// The constructor fills this, but the engine replaces it through ObjComm before calling
        /// ExecuteTestcase, so the shared engine object is the one used.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// Get Or Set Test Case Details
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        /// <summary>
        /// Get Or Set Object Instance to communicate with tester.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Set by the engine through testCase before execution; both ExecuteTestcase and
        /// ValidateTest depend on it being non-null.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one capture and ValidateTest reads only index 0, so on a reused
        /// instance the first capture stays the one validated.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        #region Constructor
        /// <summary>
        ///  Initializing all required variables
        /// </summary>
        public TD_6_2_PTX_POW_OVP_PP_1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Executing Test Case TD_6_2_PTX_POW_OVP_PP
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool retVal = false;

            // Start_Service and the Stop_Service call at the end bracket the capture; when the
            // result object is not selected, the service still starts and stops but no capture is
            // stored.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The tester is set up for the POW_OVP_PP section on the H2 coil before any coil
                // interaction.
                ObjComm.startTestCaseQuavilorPpdeV110(1, CoilType.H2, SectionID_PPDE_1_0.POW_OVP_PP, true, true, true);

                ObjComm.Pol_UserInteractions(TestAction.SETCOIL_ION_STANDBY, CoilType.STD, true, true);

                //Wait atleast for 0.5Sec to avoid loss of communication.
                ObjComm.WaitFor(500, null);

                // Move to H2 coil
                ObjComm.Pol_UserInteractions(TestAction.REMOVECOIL_ION_STANDBY, CoilType.H2, true, true);

                // SP-7 - verify message for the messages of interest.
                ObjComm.waitforvalidMsgs(60, 600, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Snapshot of the messages gathered while waiting, tagged with no compliance
                // subtest and the H2 coil.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.H2));
                
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return retVal;
        }

        /// <summary>
        /// Validates the collected messages and records the result.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool retVal = false;
            // In manual mode nothing is validated and the result object keeps what execution left
            // in it.
            if (!ModuleHelper.IsManualMode)
            {
                // Requires ExecuteTestcase to have stored a capture first; with an empty list,
                // index 0 throws, and since this overload has no catch, the engine's handler logs
                // it.
                ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult); //Update readme file only final result at last sub result
            }
            return retVal;

        }
        /// <summary>
        /// This is where you do the messaging validation and record it to your TestResult module.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper QiPktData)
        {
            bool result = false;
            try
            {
                //Sub Test Cases
                QITestResult TestResult_TPR_Regulated_5V = new QITestResult("TD_6_2 : Regulate to 5V", 1);
                QITestResult TestResult_ILoad_SwitchTo500mA = new QITestResult("TD_6_2 : Switch load current to 500mA", 2);
                QITestResult TestResult_RCP_10Count = new QITestResult("TD_6_2 : Verify 10 consequent control error packets", 3);
                QITestResult TestResult_Verify_RequestPP = new QITestResult("TD_6_2 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                QITestResult TestResult_VerifyPP_TXMsg = new QITestResult("TD 6_2 : Verify PP_TX", 13);
                QITestResult TestResult_Verify40RCPE = new QITestResult("TD_6_2 : Verify 40 consequent control error packets", 5);
                QITestResult TestResult_Verify_PPSet = new QITestResult("TD_6_2 : Verify PP_SET(0x28 0x06 0x2C)", 6);
                QITestResult TestResult_Regulate_10V = new QITestResult("TD_6_2 : Regulate to 10V", 7);
                QITestResult TestResult_Switch_Load_Toohm_1000 = new QITestResult("TD_6_2 : Switch load to 1000mA", 8);
                QITestResult TestResult_Regulated_Vol_Not_Crossed20 = new QITestResult("TD_6_2 : Verify 10 consequent control error packets", 9);
                QITestResult TestResult_Switch_Load_Toohm820 = new QITestResult("TD_6_2 : Switch load to 820 ohm", 10);
                QITestResult TestResult_Regulated_Voltage_StaysAt16 = new QITestResult("TD 6_2 : Measured Load Voltage through out the recording", 11);
                QITestResult TestResult_TPR_Regulated_10V = new QITestResult("TD 6_2 : Verify Load Voltage ", 12);

                // Picks the power transfer phase that contains SPEC_PROPRIETARY_56 messages; every
                // later message search runs inside qIPhase_CE.qIMsgs.
                QIPhaseControl qIPhase_CE = ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.PHASE_POWER_TRANSFER, 0, 50, MsgType.SPEC_PROPRIETARY_56);

                //****************************** Verify TPR regulates Power device C/D Voltage to 5V ***************************************
                if (qIPhase_CE != null)
                {
                    ///Verify TPR Regulates rectifier voltage to 5V
                    ObjComm.objhelper.validateVR(TestResult_TPR_Regulated_5V, qIPhase_CE.qIMsgs, 5.0, 5, true);
                    qITest.AddTest(TestResult_TPR_Regulated_5V);
                }
                else
                {
                    TestResult_TPR_Regulated_5V.UpdateTestDesc("Tester failed to send PP_SET in Power Transfer phase, Verify the setup and rerun.");
                    TestResult_TPR_Regulated_5V.UpdateTestResult(TestResult.SKIPPED);
                    qITest.AddTest(TestResult_TPR_Regulated_5V);
                }

                //***************************  Switch Load to 500mA, TPR sends RCPE **********************************
                if (TestResult_TPR_Regulated_5V.TestResult == TestResult.PASS)
                {
                    // The exact value is tried first, then a 490 to 510 mA band; for example, an
                    // assertion at 495 mA is found only by the second call.
                    AssersionMsg asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(QiPktData.FWassersionMsgs, 500);
                    if (asr500mA == null)
                        asr500mA = ObjComm.objhelper.GetloadMessageIn_mA(QiPktData.FWassersionMsgs, 490, 510);
                    if (asr500mA != null)
                    {
                        //Update subtestCase
                        TestResult_ILoad_SwitchTo500mA.UpdateTestResult(TestResult.PASS);
                        TestResult_ILoad_SwitchTo500mA.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime));

                        //For debug updates
                        ModuleHelper.Map_TestResult_Index_Timing(TestResult_ILoad_SwitchTo500mA, asr500mA.GlobalPktIndex, asr500mA.dStartTime, asr500mA.dStopTime);
                        qITest.AddTest(TestResult_ILoad_SwitchTo500mA);

                        ///Retrieve PP_REQ Time
                        QIMsg Prop28 = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.SPEC_PROPRIETARY_56, MsgDecodedEnum.PROP28_REQUEST_PPTX, 12);
                        // Without Request_PP_TX there is no end time for the first window, so only
                        // its SKIPPED result is added.
                        if (Prop28 != null)
                        {
                            // Counts control error packets whose start falls between the 500mA
                            // assertion start and the Request_PP_TX start, both inclusive; with
                            // starts of 10.0 and 12.5, packets starting at 10.0 through 12.5 are
                            // counted.
                            List<QIMsg> RCPECount500 = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= asr500mA.dStartTime && x.dStartTime <= Prop28.dStartTime
                                                            && x.msgType == MsgType.ControlError);

                            // The count is a total over the window, not a checked run. Fewer than
                            // 10 records SKIPPED rather than FAIL, and the flow continues to the
                            // Request_PP_TX result either way.
                            if (RCPECount500.Count >= 10)
                            {
                                TestResult_RCP_10Count.UpdateTestResult(TestResult.PASS);
                                TestResult_RCP_10Count.UpdateTestDesc("Tester sent 10 consequent control error packets");

                                //For debug updates
                                ModuleHelper.Map_TestResult_Index_Timing(TestResult_RCP_10Count,
                                                                                                RCPECount500.First().GlobalPktIndex,
                                                                                                RCPECount500.First().dStartTime,
                                                                                                RCPECount500.Last().dStopTime);
                                qITest.AddTest(TestResult_RCP_10Count);
                            }
                            else
                            {
                                TestResult_RCP_10Count.UpdateTestResult(TestResult.SKIPPED);
                                TestResult_RCP_10Count.UpdateTestDesc("Tester failed to send 10 consequent control error packets");
                                qITest.AddTest(TestResult_RCP_10Count);
                            }
                            // Request_PP_TX passes simply because it was found.
                            TestResult_Verify_RequestPP.UpdateTestResult(TestResult.PASS);
                            TestResult_Verify_RequestPP.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop28.dStartTime));

                            //For debug updates
                            ModuleHelper.Map_TestResult_Index_Timing(TestResult_Verify_RequestPP, Prop28.GlobalPktIndex, Prop28.dStartTime, Prop28.dStopTime);
                            qITest.AddTest(TestResult_Verify_RequestPP);

                            QIMsg PropPPTX = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.SPEC_PROPRIETARY_FF02, MsgDecodedEnum.PROP18_PPTX, -1);
                            ///Retrieve PP_SET Time
                            QIMsg Prop28062C = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.SPEC_PROPRIETARY_56, MsgDecodedEnum.PROP28_REQUEST_PPTX, 6);

                            if (Prop28062C != null )
                            {
                                // The second window runs from the Request_PP_TX start to the
                                // PP_SET start and needs 40 or more control error packets; fewer
                                // records SKIPPED.
                                List<QIMsg> RCPECount1000 = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= Prop28.dStartTime && x.dStartTime <= Prop28062C.dStartTime
                                                        && x.msgType == MsgType.ControlError);
                                if (RCPECount1000.Count >= 40)
                                {
                                    TestResult_Verify40RCPE.UpdateTestResult(TestResult.PASS);
                                    TestResult_Verify40RCPE.UpdateTestDesc("Tester sent 40 consecutive control error packets");

                                    //For debug updates
                                    ModuleHelper.Map_TestResult_Index_Timing(TestResult_Verify40RCPE,
                                                                                                    RCPECount1000.First().GlobalPktIndex,
                                                                                                    RCPECount1000.First().dStartTime,
                                                                                                    RCPECount1000.Last().dStopTime);
                                    qITest.AddTest(TestResult_Verify40RCPE);
                                }
                                else
                                {
                                    TestResult_Verify40RCPE.UpdateTestResult(TestResult.SKIPPED);
                                    TestResult_Verify40RCPE.UpdateTestDesc("Tester failed to send 40 consecutive control error packets");
                                    qITest.AddTest(TestResult_Verify40RCPE);
                                }

                                //// Validate PP_SET
                                TestResult_Verify_PPSet.UpdateTestResult(TestResult.PASS);
                                TestResult_Verify_PPSet.UpdateTestDesc("Tester sent PP_SET at " + ModuleHelper.FormatTime(Prop28062C.dStartTime));

                                //For debug updates
                                ModuleHelper.Map_TestResult_Index_Timing(TestResult_Verify_PPSet, Prop28062C.GlobalPktIndex, Prop28062C.dStartTime, Prop28062C.dStopTime);
                                qITest.AddTest(TestResult_Verify_PPSet);

                                /// Verify Power Device D.C Voltage
                                ObjComm.objhelper.validateVR(TestResult_Regulate_10V, qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= Prop28062C.dStartTime
                                && x.dStartTime <= qIPhase_CE.qIMsgs.Last().dStartTime), 10, 5, true);
                                qITest.AddTest(TestResult_Regulate_10V);
                            }
                            else
                            {
                                TestResult_Verify_PPSet.UpdateTestResult(TestResult.SKIPPED);
                                TestResult_Verify_PPSet.UpdateTestDesc("Tester failed to send PP_SET, verify the setup and rerun.");
                                qITest.AddTest(TestResult_Verify_PPSet);
                            }

                            //***************************  Switch Load to 1000mA, TPR sends RCPE **********************************
                            AssersionMsg asr1000mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(QiPktData.FWassersionMsgs, 1000);
                            if (asr1000mA == null)
                                asr1000mA = ObjComm.objhelper.GetloadMessageIn_mA(QiPktData.FWassersionMsgs, 980, 1020);
                            if (asr1000mA != null)
                            {
                                //Update subtestcase
                                TestResult_Switch_Load_Toohm_1000.UpdateTestResult(TestResult.PASS);
                                TestResult_Switch_Load_Toohm_1000.UpdateTestDesc("Tester applied 1000mA load current at " + ModuleHelper.FormatTime(asr1000mA.dStartTime));

                                //For debug updates
                                ModuleHelper.Map_TestResult_Index_Timing(TestResult_Switch_Load_Toohm_1000, asr1000mA.GlobalPktIndex, asr1000mA.dStartTime, asr1000mA.dStopTime);
                                qITest.AddTest(TestResult_Switch_Load_Toohm_1000);
                            }
                            else
                            {
                                TestResult_Switch_Load_Toohm_1000.UpdateTestResult(TestResult.SKIPPED);
                                TestResult_Switch_Load_Toohm_1000.UpdateTestDesc("Tester failed to apply 1000mA load current, Verify the setup and rerun.");
                                qITest.AddTest(TestResult_Switch_Load_Toohm_1000);
                            }

                            //***************************  Switch Load to 820 ohm, Verify OVP does not occurs **********************************
                            AssersionMsg asr820 = ObjComm.objhelper.Get_ExactloadMessageIn_mA(QiPktData.FWassersionMsgs, 820, EloadMode.RESISTANCE);
                            if (asr820 != null)
                            {
                                ///Verify RCPE has steps -1, 0 and 1
                                List<QIMsg> RCPEVals = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= asr1000mA?.dStartTime
                                                     && x.dStartTime <= asr820.dStartTime
                                                     && x.msgType == MsgType.ControlError);

                                //Check if its 10 Count RCPE earlier
                                if (RCPEVals.Count >= 10)
                                {
                                    // Keeps packets whose first element decodes as
                                    // PACKET_RX_CONTROL_IGNORED with value -1, 0 or 1; a null
                                    // first element drops the packet through the null-conditional.
                                    // Matches are counted anywhere in the window, so 12 packets
                                    // with 9 matches give SKIPPED.
                                    List<QIMsg> CheckRCPE10Count = RCPEVals.FindAll(x => (x.iMsgElements[0]?.msgDecoded == MsgDecodedEnum.PACKET_RX_CONTROL_IGNORED
                                    && (x.iMsgElements[0].DecodedVal == 0 || x.iMsgElements[0].DecodedVal == -1 || x.iMsgElements[0].DecodedVal == 1)));
                                    if (CheckRCPE10Count.Count >= 10)
                                    {
                                        TestResult_Regulated_Vol_Not_Crossed20.UpdateTestResult(TestResult.PASS);
                                        TestResult_Regulated_Vol_Not_Crossed20.UpdateTestDesc("Tester sent 10 consequent control error packets with [-1, 0, 1]");

                                        // The recorded timing spans the whole window, not just the
                                        // matching packets.
                                        ModuleHelper.Map_TestResult_Index_Timing(TestResult_Regulated_Vol_Not_Crossed20,
                                                                                                                        RCPEVals.First().GlobalPktIndex,
                                                                                                                        RCPEVals.First().dStartTime,
                                                                                                                        RCPEVals.Last().dStopTime);
                                        qITest.AddTest(TestResult_Regulated_Vol_Not_Crossed20);
                                    }
                                    else
                                    {
                                        TestResult_Regulated_Vol_Not_Crossed20.UpdateTestResult(TestResult.SKIPPED);
                                        TestResult_Regulated_Vol_Not_Crossed20.UpdateTestDesc("Tester failed to send 10 consequent control error packets");
                                        qITest.AddTest(TestResult_Regulated_Vol_Not_Crossed20);
                                    }
                                }
                                else
                                {
                                    TestResult_Regulated_Vol_Not_Crossed20.UpdateTestResult(TestResult.SKIPPED);
                                    TestResult_Regulated_Vol_Not_Crossed20.UpdateTestDesc("Tester failed to send 10 consequent control error packets");
                                    qITest.AddTest(TestResult_Regulated_Vol_Not_Crossed20);
                                }


                                //Update subtestcase
                                TestResult_Switch_Load_Toohm820.UpdateTestResult(TestResult.PASS);
                                TestResult_Switch_Load_Toohm820.UpdateTestDesc("Tester applied 820 ohm load at " + ModuleHelper.FormatTime(asr820.dStartTime));

                                //For debug updates
                                ModuleHelper.Map_TestResult_Index_Timing(TestResult_Switch_Load_Toohm820, asr820.GlobalPktIndex,
                                                                                asr820.dStartTime, asr820.dStopTime);
                                qITest.AddTest(TestResult_Switch_Load_Toohm820);

                                // Record RV-LOAD Msmt in IP file
                                foreach (QIMsg itr in qIPhase_CE.qIMsgs)
                                {
                                    double RegulatedVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)RT_DATA_TYPES.RT_DATA_LOAD_VOLTAGE, itr.dStartTime);
                                    if (RegulatedVoltage >= 20.0)
                                    {
                                        TestResult_Regulated_Voltage_StaysAt16.UpdateTestResult(TestResult.FAIL);
                                        TestResult_Regulated_Voltage_StaysAt16.UpdateTestDesc("TPR regulated Rectified voltage Vr to [20V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(RegulatedVoltage) + " at " + ModuleHelper.FormatTime(itr.dStartTime));

                                        ModuleHelper.Map_TestResult_Index_Timing(TestResult_Regulated_Voltage_StaysAt16,
                                                                                   itr.GlobalPktIndex,
                                                                                   itr.dStartTime,
                                                                                   itr.dStopTime);
                                        break;
                                    }
                                    else
                                    {
                                        TestResult_Regulated_Voltage_StaysAt16.UpdateTestResult(TestResult.PASS);
                                    }
                                }
                                // The description is set here only for a final PASS, because the
                                // FAIL branch already wrote its own.
                                if (TestResult_Regulated_Voltage_StaysAt16.TestResult == TestResult.PASS)
                                    TestResult_Regulated_Voltage_StaysAt16.UpdateTestDesc("Load voltage haven't crossed 20V through out the recording");
                                qITest.AddTest(TestResult_Regulated_Voltage_StaysAt16);

                                // Only control error packets starting more than 0.5 after the
                                // 820-ohm assertion are checked, so packets in that first 0.5 are
                                // ignored.
                                List<QIMsg> msgVRP7count = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime > (asr820.dStartTime + 0.5)
                                                                                            && x.msgType == MsgType.ControlError);
                                // Each packet's load voltage is averaged with the 0.1 argument.
                                // Readings of 15.8, 15.9 and 16.2 give PASS, PASS, then FAIL at
                                // the third and stop. With no packets, the result stays as
                                // constructed.
                                for (int i = 0; i < msgVRP7count?.Count; i++)
                                {
                                    double dLoadValue = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)RT_DATA_TYPES.RT_DATA_LOAD_VOLTAGE,
                                                                                                      msgVRP7count[i].dStartTime, 0.1);
                                    if (dLoadValue < 16)
                                    {
                                        TestResult_TPR_Regulated_10V.UpdateTestResult(TestResult.PASS);
                                    }
                                    else
                                    {
                                        TestResult_TPR_Regulated_10V.UpdateTestResult(TestResult.FAIL);
                                        TestResult_TPR_Regulated_10V.UpdateTestDesc("TPR regulated Rectified voltage Vr to [16V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dLoadValue) + "Measured at " + ModuleHelper.FormatTime(msgVRP7count[i].dStartTime));
                                        break;
                                    }
                                }
                                if (TestResult_TPR_Regulated_10V.TestResult == TestResult.PASS)
                                    TestResult_TPR_Regulated_10V.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [16V]");
                                qITest.AddTest(TestResult_TPR_Regulated_10V);
                            }
                            else
                            {
                                TestResult_Switch_Load_Toohm820.UpdateTestResult(TestResult.SKIPPED);
                                TestResult_Switch_Load_Toohm820.UpdateTestDesc("Tester failed to apply 820 ohm load, Verify the setup and rerun.");
                                qITest.AddTest(TestResult_Switch_Load_Toohm820);
                            }
                        }
                        else
                        {
                            // Only the earlier 5V and 500mA results plus this SKIPPED entry end up
                            // in the report.
                            TestResult_Verify_RequestPP.UpdateTestResult(TestResult.SKIPPED);
                            TestResult_Verify_RequestPP.UpdateTestDesc("Tester failed to send Request_PP_TX, verify the setup and rerun.");
                            qITest.AddTest(TestResult_Verify_RequestPP);
                        }
                    }
                    else
                    {
                        // A missing 500mA step ends validation with this SKIPPED entry after the
                        // 5V result.
                        TestResult_ILoad_SwitchTo500mA.UpdateTestResult(TestResult.SKIPPED);
                        TestResult_ILoad_SwitchTo500mA.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.");
                        qITest.AddTest(TestResult_ILoad_SwitchTo500mA);
                    }
                }
            }
            catch (Exception ex)
            {
                // Sub-results added before the exception stay in qITest; the rest are simply
                // absent.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_LOG, testCase.TestId + " --> ValidateTest()" + (ex == null ? null : ex.ToString()));
            }

            return result;
        }

        /// <summary>
        /// To Add Message Information for status message displaying in message and status window.
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the expectations that waitforvalidMsgs in ExecuteTestcase watches for during
            // capture.
            List<StatusMessageElement> statusMsgList = new List<StatusMessageElement>();

            ///Check For Ping/SRQ from PTx
            StatusMessageElement smseSRQ = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.SS_NEGOTIATION);
            // These two strings are the texts shown depending on whether the control error packet
            // with SS_NEGOTIATION has been seen.
            smseSRQ.strReceivedExpData = "Tester established Communication with BSUT.";
            smseSRQ.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            statusMsgList.Add(smseSRQ);

            ///Verify the 820 ohm load is drawn
            StatusMessageElement smseLoadLevel = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 2, MsgDecodedEnum.SS_NEGOTIATION);
            smseLoadLevel.EloadinOhms = 820;
            smseLoadLevel.strReceivedExpData = "Tester draws Load of 820 ohms.";

            statusMsgList.Add(smseLoadLevel);

            return new StatusMessage(statusMsgList, 3); // Used 3 as TestCase is based on Second status message mentioned in the above list.
        }
        #endregion
    }
}
