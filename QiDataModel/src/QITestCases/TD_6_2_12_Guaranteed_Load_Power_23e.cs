/*
 * Runs and checks a Qi guaranteed-load-power test case. The tester regulates Vr to 5 V, then steps
 * its load through 16, 8 and 5 ohms, and the test checks that control error packets stay within
 * -1..+1 around each step. ExecuteTestcase prompts the operator and captures messages into
 * qIvalidationhelpers. ValidateTest then passes the first capture to ValidateSubtest5, which
 * scores numbered subtests into the test result object. GetAppropiatePhasepackets narrows the
 * capture to one Guaranteed_Power_Transfer phase. GetGarenteedpowerCEpakets and
 * Getindexofmsgaftertime choose the packets at which the rectified voltage is sampled.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCases
{
    internal class TD_6_2_12_Guaranteed_Load_Power_23e : iTestCase
    {
        /// <summary>
        /// Tester communication object shared by every step: starting and stopping the service,
        /// operator prompts, message capture, and the objhelper and measurement list used during
        /// validation.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One entry is added per executed capture; ValidateTest reads only index 0, so a list
        /// still holding an earlier run's entry would be validated against that earlier data.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_6_2_12_Guaranteed_Load_Power_23e()
        {
            // The configuration object comes from the factory, called with false, rather than
            // being built here; the list starts empty so ValidateTest can tell "not executed" from
            // "executed".
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            _qivalidation = new List<QIvalidationhelper>();
        }

        public TestCaseDetails testCase { get => testObj; set => testObj = value; }

        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        /// <summary>
        /// Capture is skipped when the test is not selected, but the service is still started and
        /// stopped. Nothing is added to qIvalidationhelpers in that case, and ValidateTest then
        /// reports UNABLE_TO_TEST.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Test case number 12 is started with no coil. The operator is then told to adjust
                // the full power test coil and to confirm Done after a 500 wait. The prompt comes
                // before the wait for messages so the coil is in place before capture begins.
                ObjComm.StartTestCase_V_1_3(12, CoilType.NONE);
                ObjComm.Pol_UserInteractions(TestAction.Adjust, CoilType.FullPowerTestCoil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Done);
                // Blocks until the expected status messages from AddStatusMsgs_E are seen or the
                // five-minute timing parameter runs out. The 60 and update-count arguments are
                // passed through to the helper.
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_E());
                // Wraps everything captured into a single helper with no subtest or coil tag; this
                // is the object ValidateSubtest5 receives.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.NONE));

            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            return result;
        }
        /// <summary>
        /// Validation is skipped entirely in manual mode, so the result object keeps whatever state
        /// it already had.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    ValidateSubtest5(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                    testCase.TestResultObject.UpdateTestDesc($"Could not capture complete messages, Verify the setup and rerun");
                }

            }

            return result;
        }
        /// <summary>
        /// Builds nine numbered subtests: 1 regulation start, 2–4 the 16/8/5 ohm load switches, 5
        /// Vr measurement, 6 CE before 16 ohms, 7 CE between 16 and 8, 8 CE between 8 and 5, and 9
        /// CE after 5 ohms. They are added to testobj in the order 1, 2, 3, 4, 6, 7, 8, 5, 9, not
        /// in number order. Subtest 5 is added only when a run of ten CE packets after 5 ohms is
        /// found. An early failure adds only subtest 1, or only subtest 9.
        /// </summary>
        public bool ValidateSubtest5(QITestResult testobj,QIvalidationhelper QiPktData)
        {
            bool result = false;
            QITestResult qT_2_1_checkstart = new QITestResult("TD 6_2_12_23(e) : Establish Communication with BSUT and Regulate Vr(5V) ", 1);

            QITestResult teq_2_1_Connectiontest = new QITestResult("TD 6_2_12_23(e) : Set TPR to 16ohms Load ", 2);
            QITestResult teq_2_1_Connectiontest1 = new QITestResult("TD 6_2_12_23(e) : Set TPR to 8ohms Load", 3);
            QITestResult teq_2_1_Connectiontest2 = new QITestResult("TD 6_2_12_23(e) : Set TPR to 5ohms Load", 4);
            QITestResult teq_2_1_Connectiontest4 = new QITestResult("TD 6_2_12_23(e) : Measure rectified voltage Vr", 5);
            QITestResult teq_2_1_Connectiontest3 = new QITestResult("TD 6_2_12_23(e) : Verify control error packets", 6);
            QITestResult teq_2_2_Connectiontest3 = new QITestResult("TD 6_2_12_23(e) : Verify control error packets", 7);
            QITestResult teq_2_2_Connectiontest2 = new QITestResult("TD 6_2_12_23(e) : Verify control error packets", 8);
            QITestResult teq_2_2_Connectiontest_5ohms = new QITestResult("TD 6_2_12_23(e) : Verify control error packets after applying 5 ohms Load", 9);
            // The helper checks that the BSUT reached power transfer at Vr 5 V, with arguments 5
            // and 2. If that fails, only subtest 1 is reported, as UNABLE_TO_TEST, and nothing
            // after it is evaluated.
            if(m_ObjComm.objhelper.ValidateBSUT_PTC( qT_2_1_checkstart,QiPktData.QIPhaseControl, 5, 2))
            {
                testobj.AddTest(qT_2_1_checkstart);
                // Narrows the capture to the guaranteed power phase that follows the 5 ohm load
                // assertion. An empty result means no such phase was found, which is reported on
                // subtest 9.
                List<iMsg> qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 5, 120);
                if (qigarenteedpowermsgs.Count > 0)
                {
                    List<QIMsg> qimsgg = new List<QIMsg>();
                    // Splits the window in two. The QI packets are used for control error checks,
                    // and the FW_Assert messages record the load switches that GetloadMessage
                    // searches. Both lists only hold messages inside the phase window, so a load
                    // switch outside it counts as not applied.
                    foreach (iMsg item in qigarenteedpowermsgs)
                        if (item.msgCategory == MsgCategory.QI)
                            qimsgg.Add((QIMsg)item);
                    List<AssersionMsg> _LoadAppliedmsgs = qigarenteedpowermsgs.FindAll(x => (x.msgCategory == MsgCategory.FW_Assert)).Cast<AssersionMsg>().ToList();
                    // Finds the 16 ohm resistance load assertion; -1 is passed as the last
                    // argument because 16 ohms is the first step. A null here makes subtests 2, 6
                    // and 7 UNABLE_TO_TEST, and it also makes subtest 8 unable unless 8 ohms is
                    // found independently.
                    AssersionMsg asr16ohms = m_ObjComm.objhelper.GetloadMessage(_LoadAppliedmsgs, 16, EloadMode.RESISTANCE, -1);
                    if (asr16ohms != null)
                    {
                        teq_2_1_Connectiontest.UpdateTestResult(TestResult.PASS);
                        teq_2_1_Connectiontest.UpdateTestDesc($"TPR_1E Switched its load to 16ohms at: {ModuleHelper.FormatTime(asr16ohms.dStartTime, Units.SECS)}");
                        ModuleHelper.Map_TestResult_Index_Timing(teq_2_1_Connectiontest, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStopTime);
                        // Each found load step also records a "Load Resistance" measurement keyed
                        // by the assertion start time, so three measurements are added when all
                        // steps are found.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", (asr16ohms.dStartTime).ToString(), "16", Measurement_Unit.ohms, "None"));

                    }
                    else
                    {
                        teq_2_1_Connectiontest.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                        teq_2_1_Connectiontest.UpdateTestDesc($"TPR_1E could not switched its load to 16ohms.verify setup and re-run.");

                    }

                    testobj.AddTest(teq_2_1_Connectiontest);

                    if (asr16ohms != null)
                    {
                        // Only control error packets that start before the 16 ohm switch count
                        // toward subtest 6.
                        List<TeldeVio.QIMsg> QIMSGCE2 = qimsgg.FindAll(x => (x.msgType == MsgType.ControlError && x.dStartTime < asr16ohms.dStartTime));


                        // Asks the helper for a run of ten consecutive CE packets whose values are
                        // all in {-1, 0, 1}. A null result and a result shorter than ten are both
                        // reported as UNABLE_TO_TEST, but with different descriptions.
                        List<QIMsg> CEMsgsbefore16 = m_ObjComm.objhelper.GetMaxConsitiveCEVal(QIMSGCE2, 10, new List<double>() { -1, 0, 1 });
                        if (CEMsgsbefore16 != null)
                        {
                            if (CEMsgsbefore16.Count >= 10)
                            {
                                teq_2_1_Connectiontest3.UpdateTestDesc($"Sequence of Control Error packets with -1, 0, +1 sent before {asr16ohms.MsgDesc}");
                                teq_2_1_Connectiontest3.UpdateTestResult(TestResult.PASS);
                                // On a pass, the subtest is linked to the span from the first to
                                // the last packet of the run.
                                ModuleHelper.Map_TestResult_Index_Timing(teq_2_1_Connectiontest3, CEMsgsbefore16.First().GlobalPktIndex, CEMsgsbefore16.First().dStartTime, CEMsgsbefore16.Last().dStopTime);

                            }
                            else
                            {
                                teq_2_1_Connectiontest3.UpdateTestDesc($"Control Error packets with -1, 0, +1 count before {asr16ohms.MsgDesc} load is less than 10");
                                teq_2_1_Connectiontest3.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                                // With no qualifying run, the subtest is linked to the 16 ohm
                                // assertion itself, with a zero-length span from its start time to
                                // its start time.
                                ModuleHelper.Map_TestResult_Index_Timing(teq_2_1_Connectiontest3, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStartTime);

                            }
                        }
                        else
                        {
                            teq_2_1_Connectiontest3.UpdateTestDesc($"10 Control Error packets with -1, 0, +1  was not found before {asr16ohms.MsgDesc}");
                            teq_2_1_Connectiontest3.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                            ModuleHelper.Map_TestResult_Index_Timing(teq_2_1_Connectiontest3, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStartTime);
                        }



                    }
                    else
                    {
                        teq_2_1_Connectiontest3.UpdateTestDesc($"Load 16ohms was not applied");
                        teq_2_1_Connectiontest3.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                    }


                    AssersionMsg asr8ohms = m_ObjComm.objhelper.GetloadMessage(_LoadAppliedmsgs, 8, EloadMode.RESISTANCE, 16);
                    if (asr8ohms != null)
                    {
                        teq_2_1_Connectiontest1.UpdateTestResult(TestResult.PASS);
                        teq_2_1_Connectiontest1.UpdateTestDesc($"TPR_1E Switched its load to 8ohms at:{ModuleHelper.FormatTime(asr8ohms.dStartTime, Units.SECS)}");
                        ModuleHelper.Map_TestResult_Index_Timing(teq_2_1_Connectiontest1, asr8ohms.GlobalPktIndex, asr8ohms.dStartTime, asr8ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", (asr8ohms.dStartTime).ToString(), "8", Measurement_Unit.ohms, "None"));

                    }
                    else
                    {
                        teq_2_1_Connectiontest1.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                        teq_2_1_Connectiontest1.UpdateTestDesc($"TPR_1E could not switched its load to 8ohms.verify setup and re-run.");

                    }

                    testobj.AddTest(teq_2_1_Connectiontest1);

                    if (asr16ohms != null)
                    {
                        if (asr8ohms != null)
                        {
                            // Subtest 7 needs both bounding load assertions. The helper judges the
                            // CE packets between the 16 and 8 ohm switches and sets the result
                            // itself.
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(teq_2_2_Connectiontest3, qimsgg, asr16ohms, asr8ohms);
                        }
                        else
                        {
                            teq_2_2_Connectiontest3.UpdateTestDesc($"Load 8ohms was not applied");
                            teq_2_2_Connectiontest3.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                        }
                    }
                    else
                    {
                        teq_2_2_Connectiontest3.UpdateTestDesc($"Load 16ohms was not applied");
                        teq_2_2_Connectiontest3.UpdateTestResult(TestResult.UNABLE_TO_TEST);

                    }


                    AssersionMsg asr5ohms = m_ObjComm.objhelper.GetloadMessage(_LoadAppliedmsgs, 5, EloadMode.RESISTANCE, 8);
                    if (asr5ohms != null)
                    {
                        teq_2_1_Connectiontest2.UpdateTestResult(TestResult.PASS);
                        teq_2_1_Connectiontest2.UpdateTestDesc($"TPR_1E Switched its load to 5ohms at:{ModuleHelper.FormatTime(asr5ohms.dStartTime, Units.SECS)}");
                        ModuleHelper.Map_TestResult_Index_Timing(teq_2_1_Connectiontest2, asr5ohms.GlobalPktIndex, asr5ohms.dStartTime, asr5ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", (asr5ohms.dStartTime).ToString(), "5", Measurement_Unit.ohms, "None"));

                    }
                    else
                    {
                        teq_2_1_Connectiontest2.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                        teq_2_1_Connectiontest2.UpdateTestDesc($"TPR_1E could not switched its load to 5ohms.verify setup and re-run.");

                    }

                    testobj.AddTest(teq_2_1_Connectiontest2);

                    if (asr8ohms != null)
                    {
                        if (asr5ohms != null)
                        {
                            // Same check as subtest 7, but between the 8 and 5 ohm switches,
                            // written into subtest 8.
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(teq_2_2_Connectiontest2, qimsgg, asr8ohms, asr5ohms);
                        }
                        else
                        {
                            teq_2_2_Connectiontest2.UpdateTestDesc($"Load 5ohms was not applied");
                            teq_2_2_Connectiontest2.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                        }
                    }
                    else
                    {
                        teq_2_2_Connectiontest2.UpdateTestDesc($"Load 8ohms was not applied");
                        teq_2_2_Connectiontest2.UpdateTestResult(TestResult.UNABLE_TO_TEST);

                    }

                    testobj.AddTest(teq_2_1_Connectiontest3);
                    testobj.AddTest(teq_2_2_Connectiontest3);

                    testobj.AddTest(teq_2_2_Connectiontest2);
                    double dmeasuredVoltagecmpValue = 0;
                    if (asr5ohms != null)
                    {
                        // Takes the QI packets that start after the 5 ohm switch and before the
                        // last window message stops, and keeps only the control error packets. At
                        // least ten are needed before a consecutive run is even searched for.
                        List<QIMsg> QIMSG5ohmsCE = qigarenteedpowermsgs.FindAll(x => (x.msgCategory == MsgCategory.QI && x.dStartTime > asr5ohms.dStartTime &&
                                                                                x.dStartTime < qigarenteedpowermsgs.Last().dStopTime)).Cast<QIMsg>().ToList().FindAll(x => x.msgType == MsgType.ControlError);
                        if (QIMSG5ohmsCE.Count >= 10)
                        {
                            // Any missing piece here fails subtest 9: fewer than ten CE packets, a
                            // null run, or a run shorter than ten. Unlike the earlier steps, these
                            // cases are FAIL, not UNABLE_TO_TEST.
                            List<QIMsg> CEMsgs5ohmsafter = m_ObjComm.objhelper.GetMaxConsitiveCEVal(QIMSG5ohmsCE, 10, new List<double>() { -1, 0, 1 });
                            if (CEMsgs5ohmsafter != null)
                            {
                                if (CEMsgs5ohmsafter.Count >= 10)
                                {
                                    ModuleHelper.Map_TestResult_Index_Timing(teq_2_2_Connectiontest_5ohms, CEMsgs5ohmsafter.Last().GlobalPktIndex, CEMsgs5ohmsafter.First().dStartTime, CEMsgs5ohmsafter.Last().dStopTime);
                                    teq_2_2_Connectiontest_5ohms.UpdateTestDesc($"Tester sent Sequence of Control Error packets with -1, 0, +1  sent after applying 5ohms");
                                    teq_2_2_Connectiontest_5ohms.UpdateTestResult(TestResult.PASS);
                                    // Check the Voltage
                                    List<QIMsg> qIMsgsperiod = GetGarenteedpowerCEpakets(qigarenteedpowermsgs,
                                       Getindexofmsgaftertime(qigarenteedpowermsgs, CEMsgs5ohmsafter.Last().dStartTime));
                                    QIMsg validpacket = null;
                                    int j = 0;
                                    for (; j < qIMsgsperiod.Count; j++)
                                    {
                                        // For each candidate packet, an averaged real-time value
                                        // is read with arguments 2 and 0.02, at a time 0.1 after
                                        // the packet stops. The first packet giving a value from
                                        // 4.9 to 5.1 inclusive passes. For example, readings of
                                        // 4.85 then 5.03 pass on the second packet; readings that
                                        // stay at 4.85 leave validpacket null.
                                        dmeasuredVoltagecmpValue = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qIMsgsperiod[j].dStopTime + 0.1, 0.02);
                                        if (dmeasuredVoltagecmpValue >= 4.9 && dmeasuredVoltagecmpValue <= 5.1)
                                        {
                                            validpacket = qIMsgsperiod[j];
                                            break;
                                        }
                                    }
                                    // If there are no candidate packets, subtest 5 is added with
                                    // no result or description set here.
                                    if (qIMsgsperiod?.Count > 0)
                                    {
                                        if (validpacket == null)
                                        {
                                            // After the loop the variable holds the last reading.
                                            // A nonzero last reading means the voltage was seen
                                            // but never in range, so FAIL is recorded together
                                            // with that value. A reading of exactly 0 is treated
                                            // as no measurement, so UNABLE_TO_TEST.
                                            if (dmeasuredVoltagecmpValue != 0)
                                            {
                                                teq_2_1_Connectiontest4.UpdateTestResult(TestResult.FAIL);
                                                teq_2_1_Connectiontest4.UpdateTestDesc($"TPR Could not regulate Rectified voltage Vr to 5V, Measured regulated Voltage is {ModuleHelper.FormatVolt(dmeasuredVoltagecmpValue, Units.VOLTS)} Limits [4.9V ~ 5.1V]");
                                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (qIMsgsperiod.Last().dStartTime).ToString(), (dmeasuredVoltagecmpValue).ToString(), Measurement_Unit.Volt, "None"));
                                            }
                                            else
                                            {
                                                teq_2_1_Connectiontest4.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                                                teq_2_1_Connectiontest4.UpdateTestDesc($"Tester unable to measure rectified");
                                            }
                                        }
                                        else
                                        {
                                            teq_2_1_Connectiontest4.UpdateTestResult(TestResult.PASS);
                                            // The pass description reports the time the voltage
                                            // was sampled, which is the packet stop time plus 0.1,
                                            // not the packet's own start time.
                                            teq_2_1_Connectiontest4.UpdateTestDesc($"TPR regulated Rectified voltage Vr to 5V, Measured regulated Voltage is {ModuleHelper.FormatVolt(dmeasuredVoltagecmpValue, Units.VOLTS)} Limits [4.9V ~ 5.1V], Measured time is: {ModuleHelper.FormatTime(validpacket.dStopTime + 0.1, Units.SECS)}");
                                            ModuleHelper.Map_TestResult_Index_Timing(teq_2_1_Connectiontest4, validpacket.GlobalPktIndex, validpacket.dStartTime, validpacket.dStopTime);
                                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (validpacket.dStartTime).ToString(), (dmeasuredVoltagecmpValue).ToString(), Measurement_Unit.Volt, "None"));
                                        }
                                    }

                                    testobj.AddTest(teq_2_1_Connectiontest4);
                                }
                                else
                                {
                                    teq_2_2_Connectiontest_5ohms.UpdateTestDesc($"Measured Load voltage UL does not comply with the CTS specified values, Limits[4.9V ~ 5.1V]");
                                    teq_2_2_Connectiontest_5ohms.UpdateTestResult(TestResult.FAIL);
                                }
                            }

                            else
                            {
                                teq_2_2_Connectiontest_5ohms.UpdateTestDesc($"Measured Load voltage UL does not comply with the CTS specified values, Limits[4.9V ~ 5.1V]");
                                teq_2_2_Connectiontest_5ohms.UpdateTestResult(TestResult.FAIL);
                            }
                        }

                        else
                        {
                            teq_2_2_Connectiontest_5ohms.UpdateTestDesc($"Measured Load voltage UL does not comply with the CTS specified values, Limits[4.9V ~ 5.1V]");
                            teq_2_2_Connectiontest_5ohms.UpdateTestResult(TestResult.FAIL);
                        }
                    }

                    else
                    {
                        teq_2_2_Connectiontest_5ohms.UpdateTestDesc($"Tester failed to apply 5ohms");
                        teq_2_2_Connectiontest_5ohms.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                    }

                    testobj.AddTest(teq_2_2_Connectiontest_5ohms);

                }
                else
                {
                    // An empty phase window is reported on subtest 9 only, and subtests 2 through
                    // 8 are not added to the result.
                    teq_2_2_Connectiontest_5ohms.UpdateTestDesc($"BSUT removed power signal before applying 5 ohms load");
                    teq_2_2_Connectiontest_5ohms.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                    testobj.AddTest(teq_2_2_Connectiontest_5ohms);
                }



            }
            else
            {
                qT_2_1_checkstart.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                qT_2_1_checkstart.UpdateTestDesc($"Tester could not establish communication with BSUT with Vr= 5V ");
                testobj.AddTest(qT_2_1_checkstart);
            }
            

            return result;

        }
        /// <summary>
        /// Collects, from istartind to the end of msgs, the QI control error packets whose decoded
        /// ControlError_Level is -1, 0 or +1. The level is read as a two's-complement byte, so a
        /// raw 0xFF counts as -1. Packets without that decoded element are skipped. If istartind
        /// equals the count, the result is empty.
        /// </summary>
        public List<QIMsg> GetGarenteedpowerCEpakets(List<iMsg> msgs, int istartind )
        {
            List<QIMsg> res = new List<QIMsg>();
            try
            {
                for (int i = istartind; i < msgs.Count; i++)
                {
                    QIMsg qIMsg = null;
                    if (msgs[i].msgCategory == MsgCategory.QI)
                    {
                        qIMsg = (QIMsg)msgs[i];
                        if (qIMsg.msgType == MsgType.ControlError)
                        {
                            {
                                QIMsgElement qIMsgElementVal_Type = m_ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.ControlError_Level);
                                if (qIMsgElementVal_Type != null)
                                {
                                    int cevalue = QIHelper.ConvertTwosComplementByteToInteger((byte)qIMsgElementVal_Type.ParamValue);
                                    if (cevalue==0||cevalue == 1|| cevalue == -1)
                                    {
                                        res.Add(qIMsg);
                                    }

                                }
                            }
                        }
                    }

                }

            }
            catch (Exception)
            {
            }
            return res;
        }
        /// <summary>
        /// Returns the index of the first message whose start time is at or after dtime, or
        /// msgs.Count if none qualifies. An empty list gives 0. For example, start times 1.0, 2.0,
        /// 3.0 with dtime 2.5 give 2, and with dtime 4.0 give 3.
        /// </summary>
        public int Getindexofmsgaftertime(List<iMsg> msgs, double dtime)
        {
            int indx = 0;
            if (msgs.Count > 0)
            {
                bool bfound = false;
                for (int i = 0; i < msgs.Count; i++)
                {
                    if (msgs[i].dStartTime >= dtime)
                    {
                        indx = i;
                        bfound = true;
                        break;
                    }
                }
                if (!bfound)
                    indx = msgs.Count;
            }
            return indx;
        }
        /// <summary>
        /// Finds the resistance load assertion for Endload, passing -1 as the last argument. It
        /// then takes the first Guaranteed_Power_Transfer phase that contains a QI packet with a
        /// global index above that assertion's index. It returns every captured message, of any
        /// category, whose global index lies between that phase's first and last packet indices,
        /// inclusive. For example, a phase spanning indices 120 to 480 yields all messages from 120
        /// through 480 in allmgs order.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            List<iMsg> msg = new List<iMsg>();
            int istmsgind = 0;

            int iendmsgind = 0;



            // Without the Endload assertion, the method returns an empty list and the caller
            // treats the phase as missing.
            AssersionMsg assStartmsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.RESISTANCE, -1);

            if (assStartmsg != null)
            {


                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Guaranteed_Power_Transfer)
                    {
                        QIMsg qIMsg = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        // find index of start pkt
                        if (qIMsg != null)
                        {
                            istmsgind = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                            iendmsgind = QiPktData.QIPhaseControl[i].qIMsgs.Last().GlobalPktIndex;
                            break;
                        }
                    }
                }
                // A start or end index of 0 is treated the same as not found, so a phase beginning
                // at global index 0 produces an empty window.
                if (istmsgind > 0 && iendmsgind > 0)
                {
                    for (int i = 0; i < QiPktData.allmgs.Count; i++)
                    {
                        if (QiPktData.allmgs[i].GlobalPktIndex >= istmsgind &&
                            QiPktData.allmgs[i].GlobalPktIndex <= iendmsgind)
                            msg.Add(QiPktData.allmgs[i]);
                    }
                }


            }


            return msg;

        }

        public StatusMessage AddStatusMsgs_E()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            // Only this element has a "not received" text, which prompts the operator to adjust
            // the coil while communication is not yet established. It is also the only element
            // created with the boolean set to false.
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.ControlError, false, 1);
            statusMessageElement.strReceivedExpData = "Tester established Communication with BSUT.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement);

            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.Assertion, true, 2);
            // The assertion elements carry their expected load in ohms. These values must match
            // the 16, 8 and 5 ohm steps that ValidateSubtest5 later searches for.
            statusMessageElement1.EloadinOhms = 16;
            statusMessageElement1.strReceivedExpData = "Tester draws Load of 16 ohms.";
            statusMessageElements.Add(statusMessageElement1);


            StatusMessageElement statusMessageElement2 = new StatusMessageElement(MsgType.Assertion, true, 3);
            statusMessageElement2.EloadinOhms = 8;
            statusMessageElement2.strReceivedExpData = "Tester draws Load of 8 ohms.";
            statusMessageElements.Add(statusMessageElement2);

            StatusMessageElement statusMessageElement3 = new StatusMessageElement(MsgType.Assertion, true, 4);
            statusMessageElement3.EloadinOhms = 5;
            statusMessageElement3.strReceivedExpData = "Tester draws Load of 5 ohms.";
            statusMessageElements.Add(statusMessageElement3);



            StatusMessage statusMessage = new StatusMessage(statusMessageElements, 4);
            return statusMessage;
        }
    }
}
