/*
 * Runs and scores a guaranteed-load-power test case. ExecuteTestcase drives the tester through a
 * capture on the primary coil and stores the captured messages as one validation helper, which
 * ValidateTest scores later. Scoring follows a load sequence of 16, 8 and 3.5 ohms found in
 * firmware assertion messages, checks control error packets around each switch, and then measures
 * rectified voltage against 4.12 to 4.28 V after the last switch. The qIvalidationhelpers list is
 * the state shared between the two phases, so ExecuteTestcase must run before ValidateTest has
 * anything to score.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCases
{
    class TD_6_2_7_Guaranteed_Load_Power_23a : iTestCase
    {
        #region Variables
        /// <summary>
        /// Test definition supplied by the caller; ExecuteTestcase reads its TestId and selection
        /// flag and ValidateTest writes into its TestResultObject, so it must be set before either
        /// runs.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// Tester communication object; the capture calls, the packet helper (objhelper) and the
        /// measurement list used in this class are all reached through it.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {           
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Captured message sets, one added per ExecuteTestcase run that reached the capture;
        /// ValidateTest reads only the first entry.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion 

        #region constructor
        public TD_6_2_7_Guaranteed_Load_Power_23a()
        {
            // Takes the configuration object from the static GetTesterCommCfgObject factory; the
            // list starts empty so ValidateTest can tell whether a capture was stored.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Execute Testcase
        public bool ExecuteTestcase()
        {
            bool isSuccess = false;
            // Start_Service and Stop_Service get the same test id, and the stop call runs even
            // when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Capture sequence: start test case 7 on the primary coil, inject a phase, wait
                // 500, restore default phase settings, then hand waitforvalidMsgs 60, the
                // five-minute timing parameter, the firmware update count and the expected status
                // list from AddStatusMsgs_A.
                ObjComm.StartTestCase_V_1_3(7, CoilType.PRIMARY, SectionID.ReceivedPowerLevelReadings);
                ObjComm.Pol_UserInteractions(TestAction.InjectPhase, CoilType.PRIMARY);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.DefaultPhaseSettings, CoilType.PRIMARY);
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_A());
                // Whatever Getupdatedmsgs returns after the wait is stored unconditionally, so a
                // short capture still yields a helper; GetAppropiatePhasepackets decides later
                // whether its content is usable.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return isSuccess;
        }
        #endregion

        #region Validate Testcase
        public bool ValidateTest()
        {
            bool isSuccess = false;
            // In manual mode nothing is scored here and the result object is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidateSubtest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current TestResult back into UpdateTestResult
                    // after ValidateSubtest1 has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase never stored a capture, for example
                    // because the test was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.Indeterminate);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }
            return isSuccess;
        }
        #endregion

        #region ValidationHelpers
        /// <summary>
        /// Builds nine numbered sub-results and fills them from one captured message set. Each
        /// stage is gated on the one before: ctest1 must pass the power transfer check before
        /// anything else is scored, and load switches are searched in the order 16, 8, 3.5 ohms,
        /// each lookup given the previous load. Missing preconditions produce Indeterminate with a
        /// reason; this method sets FAIL directly only for the control error run after 3.5 ohms and
        /// for the voltage limit.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool isSuccess = false;

            #region Sub tests
            // ctest6 to ctest8 share one title and differ only by number; ctest5 is the voltage
            // measurement but is scored last, after ctest9 finds its control error run.
            QITestResult ctest1 = new QITestResult("TD 6_2_7_23(a) : Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V) ", 1);
            QITestResult ctest2 = new QITestResult("TD 6_2_7_23(a) : Set TPR to 16ohms_Load ", 2);
            QITestResult ctest3 = new QITestResult("TD 6_2_7_23(a) : Set TPR to 8ohms Load", 3);
            QITestResult ctest4 = new QITestResult("TD 6_2_7_23(a) : Set TPR to 3.5ohms Load", 4);
            QITestResult ctest5 = new QITestResult("TD 6_2_7_23(a) : Measure rectified voltage Vr", 5);
            QITestResult ctest6 = new QITestResult("TD 6_2_7_23(a) : Verify control error packets", 6);
            QITestResult ctest7 = new QITestResult("TD 6_2_7_23(a) : Verify control error packets", 7);
            QITestResult ctest8 = new QITestResult("TD 6_2_7_23(a) : Verify control error packets", 8);
            QITestResult ctest9 = new QITestResult("TD 6_2_7_23(a) : Verify control error packets after applying 3.5 ohms Load", 9);
            #endregion
            // The helper gets the phase control list with 4.2 and 2; only a true result lets the
            // load sequence be examined, otherwise ctest1 alone is added.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(ctest1, QiPktData.QIPhaseControl, 4.2, 2, false))
            {
                testobj.AddTest(ctest1);
                // Restricts every later search to the modulated phase that contains the 3.5 ohm
                // switch; an empty result goes to the branch reporting power removed before 3.5
                // ohms.
                List<iMsg> qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 3.5, 120d);
                if (qigarenteedpowermsgs.Count > 0)
                {
                    List<QIMsg> allQIMsgs = new List<QIMsg>();
                    // Only QI packets are kept for the control error searches; assertion messages
                    // are split out separately below.
                    foreach(iMsg msg in qigarenteedpowermsgs)
                    {
                        if (msg.msgCategory== MsgCategory.QI_V_1_3_Packet)
                        {
                            allQIMsgs.Add(msg as QIMsg);
                        }
                    }
                    // Relies on every FW_Assert message being an AssersionMsg, since Cast throws
                    // InvalidCastException otherwise.
                    List<AssersionMsg> AssMsgs = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.FW_Assert).Cast<AssersionMsg>().ToList();
                    // -1 is passed as the previous load for the first step; the 8 and 3.5 ohm
                    // lookups below pass 16 and 8, chaining each switch to the one before it.
                    AssersionMsg asr16ohms = m_ObjComm.objhelper.GetloadMessage(AssMsgs, 16, EloadMode.ConstantImpedance, -1);
                    if (asr16ohms != null)
                    {
                        ctest2.UpdateTestResult(TestResult.PASS);
                        ctest2.UpdateTestDesc("TPR_1A Switched its load to 16ohms at: " + ModuleHelper.FormatTime(asr16ohms.dStartTime, Units.MSEC), -1);
                        ModuleHelper.Map_TestResult_Index_Timing(ctest2, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStopTime);
                        // Each found load switch is also logged to the tester object's measurement
                        // list, keyed by its start time as text.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr16ohms.dStartTime.ToString(), "16", Measurement_Unit.Ohm, "None"));
                    }
                    else
                    {
                        ctest2.UpdateTestResult(TestResult.Indeterminate);
                        ctest2.UpdateTestDesc("TPR_1A could not switched its load to 16ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(ctest2);

                    if (asr16ohms != null)
                    {
                        // Only control error packets that start strictly before the 16 ohm switch
                        // feed the consecutive-value search.
                        List<QIMsg> QICE = allQIMsgs.FindAll(x => x.msgType == MsgType.ControlError && x.dStartTime < asr16ohms.dStartTime);
                        // Asks for a run of 10 consecutive packets whose values are -1, 0 or +1; a
                        // non-null list shorter than 10 is reported separately from null below.
                        List<QIMsg> CEwith_consitive_ones = m_ObjComm.objhelper.GetMaxConsitiveCEVal(QICE, 10, new List<Double>() { -1, 0, 1 });
                        if (CEwith_consitive_ones != null)
                        {
                            if (CEwith_consitive_ones.Count >= 10)
                            {
                                ctest6.UpdateTestDesc("Sequence of Control Error packets with -1, 0, +1 sent before " + asr16ohms.MsgDesc, -1);
                                ctest6.UpdateTestResult(TestResult.PASS);
                                // Timing spans the run from the first packet's start to the last
                                // packet's stop.
                                ModuleHelper.Map_TestResult_Index_Timing(ctest6, CEwith_consitive_ones.First().GlobalPktIndex, CEwith_consitive_ones.First().dStartTime, CEwith_consitive_ones.Last().dStopTime);
                            }
                            else
                            {
                                ctest6.UpdateTestDesc("Control Error packets with -1, 0, +1 count before " + asr16ohms.MsgDesc +" load is less than 10", -1);
                                ctest6.UpdateTestResult(TestResult.Indeterminate);
                                // Without a full run, the timing marker collapses to a zero-width
                                // point at the 16 ohm switch start time.
                                ModuleHelper.Map_TestResult_Index_Timing(ctest6, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStartTime);
                            }
                        }
                        else
                        {
                            ctest6.UpdateTestDesc("10 Control Error packets with -1, 0, +1 was not found before " + asr16ohms.MsgDesc, -1);
                            ctest6.UpdateTestResult(TestResult.Indeterminate);
                            ModuleHelper.Map_TestResult_Index_Timing(ctest6, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStartTime);
                        }
                    }
                    else
                    {
                        // ctest6 is still added further down on this path, carrying this
                        // Indeterminate reason.
                        ctest6.UpdateTestDesc("Load 16ohms was not applied",-1);
                        ctest6.UpdateTestResult(TestResult.Indeterminate);
                    }
                 

                    //Tester sets TPR_1A load to 8 ohms

                    AssersionMsg asr8ohms = m_ObjComm.objhelper.GetloadMessage(AssMsgs, 8, EloadMode.ConstantImpedance, 16);
                    // Found only when the helper matches an 8 ohm switch following the 16 ohm
                    // load.
                    if (asr8ohms != null)
                    {
                        ctest3.UpdateTestResult(TestResult.PASS);
                        ctest3.UpdateTestDesc("TPR_1A Switched its load to 8ohms at:" + ModuleHelper.FormatTime(asr8ohms.dStartTime, Units.MSEC), -1);
                        ModuleHelper.Map_TestResult_Index_Timing(ctest3, asr8ohms.GlobalPktIndex, asr8ohms.dStartTime, asr8ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr8ohms.dStartTime.ToString(), "8", Measurement_Unit.Ohm, "None"));
                    }
                    else
                    {
                        ctest3.UpdateTestResult(TestResult.Indeterminate);
                        ctest3.UpdateTestDesc("TPR_1A could not switched its load to 8ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(ctest3);
                    // ctest7 needs both the 16 and 8 ohm switches; the helper scores control error
                    // packets between them, and a missing endpoint names the first missing load in
                    // sequence order.
                    if (asr16ohms != null)
                    {
                        if (asr8ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(ctest7, allQIMsgs, asr16ohms, asr8ohms);
                        }
                        else
                        {
                            ctest7.UpdateTestDesc("Load 8ohms was not applied", -1);
                            ctest7.UpdateTestResult(TestResult.Indeterminate);
                        }
                    }
                    else
                    {
                        ctest7.UpdateTestDesc("Load 16ohms was not applied",-1);
                        ctest7.UpdateTestResult(TestResult.Indeterminate);
                    }
                    
 
                    // Tester sets TPR_1A load to 3.5 ohms
                    AssersionMsg asr35ohms = m_ObjComm.objhelper.GetloadMessage(AssMsgs, 3.5, EloadMode.ConstantImpedance, 8);
                    // Found only when the helper matches a 3.5 ohm switch following the 8 ohm
                    // load.
                    if (asr35ohms != null)
                    {
                        ctest4.UpdateTestResult(TestResult.PASS);
                        ctest4.UpdateTestDesc("TPR_1A Switched its load to 3.5ohms at:" + ModuleHelper.FormatTime(asr35ohms.dStartTime, Units.MSEC), -1);
                        ModuleHelper.Map_TestResult_Index_Timing(ctest4, asr35ohms.GlobalPktIndex, asr35ohms.dStartTime, asr35ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr35ohms.dStartTime.ToString(), "3.5", Measurement_Unit.Ohm, "None"));
                    }
                    else
                    {
                        ctest4.UpdateTestResult(TestResult.Indeterminate);
                        ctest4.UpdateTestDesc("TPR_1A could not switched its load to 3.5ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(ctest4);

                    // ctest8 follows the same rule as ctest7 for the 8 to 3.5 ohm step.
                    if (asr8ohms != null)
                    {
                        if (asr35ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(ctest8, allQIMsgs, asr8ohms, asr35ohms);
                        }
                        else
                        {
                            ctest8.UpdateTestDesc("Load 3.5ohms was not applied",-1);
                            ctest8.UpdateTestResult(TestResult.Indeterminate);
                        }
                    }
                    else
                    {
                        ctest8.UpdateTestDesc("Load 8ohms was not applied",-1);
                        ctest8.UpdateTestResult(TestResult.Indeterminate);
                    }

                    // ctest6 to ctest8 are added only now, so the result order is 1, 2, 3, 4, 6,
                    // 7, 8, then 5 when measured, then 9.
                    testobj.AddTest(ctest6);
                    testobj.AddTest(ctest7);
                    testobj.AddTest(ctest8);
                    // actemp keeps the last reading taken, so when no reading is in range the FAIL
                    // text reports the final packet's reading; 0 leads to Indeterminate instead.
                    double actemp = 0;
                    if (asr35ohms != null)
                    {
                        // Control error packets that start after the 3.5 ohm switch and before the
                        // stop time of the last message in the window.
                        var Newlst = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.QI_V_1_3_Packet && x.dStartTime > asr35ohms.dStartTime && x.dStartTime < qigarenteedpowermsgs.Last().dStopTime)
                                                                .Cast <QIMsg>().ToList().FindAll(x => x.msgType == MsgType.ControlError);
                        // Fewer than 10 such packets fails ctest9 before any run search.
                        if (Newlst.Count >= 10)
                        {
                            List<QIMsg> CEwith_consitive_ones1 = m_ObjComm.objhelper.GetMaxConsitiveCEVal(Newlst, 10, new List<Double>() { -1, 0, 1 });
                            if (CEwith_consitive_ones1 != null)
                            {
                                if (CEwith_consitive_ones1.Count >= 10)
                                {
                                    // Unlike ctest6, the marker index here is the last packet of
                                    // the run, while timing still spans first start to last stop.
                                    ModuleHelper.Map_TestResult_Index_Timing(ctest9, CEwith_consitive_ones1.Last().GlobalPktIndex, CEwith_consitive_ones1.First().dStartTime, CEwith_consitive_ones1.Last().dStopTime);
                                    ctest9.UpdateTestDesc("Tester sent Sequence of Control Error packets with -1, 0, +1 sent after applying 3.5ohms", -1);
                                    ctest9.UpdateTestResult(TestResult.PASS);

                                    // Voltage is sampled only from packets at or after the run's
                                    // last packet: Getindexofmsgaftertime finds the first message
                                    // starting at that time, and GetGarenteedpowerCEpakets keeps
                                    // control error packets valued -1, 0 or +1 from there.
                                    List<QIMsg> Newmsgs = GetGarenteedpowerCEpakets(qigarenteedpowermsgs, Getindexofmsgaftertime(qigarenteedpowermsgs,CEwith_consitive_ones1.Last().dStartTime));
                                    QIMsg correctmessage = null;
                                    for (int i= 0; i < Newmsgs.Count;i++)
                                    {
                                        // Each packet is sampled through GetAverageValue with 2,
                                        // its stop time plus 0.1, and 0.02; the first reading
                                        // within 4.12 to 4.28 (4.2 ± 0.08) is accepted. Example:
                                        // readings 4.10, 4.30, 4.15 stop at the third and PASS
                                        // with 4.15; readings 4.10 and 4.30 alone leave
                                        // correctmessage null and FAIL reporting 4.30.
                                        actemp = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Newmsgs[i].dStopTime + 0.1, 0.02);
                                        if (actemp >= 4.12 && actemp <= 4.28)
                                        {
                                            correctmessage = Newmsgs[i];
                                            break;
                                        }
                                    }
                                    // With no candidate packets ctest5 gets no result update here
                                    // but is still added below.
                                    if (Newmsgs?.Count > 0)
                                    {
                                        if (correctmessage == null)
                                        {
                                            // A nonzero last reading means a measurement was taken
                                            // but none was in range.
                                            if (actemp != 0)
                                            {
                                                ctest5.UpdateTestResult(TestResult.FAIL);
                                                ctest5.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 4.2V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(actemp, Units.MSEC) + " Limits [4.12V ~ 4.28V]", -1);
                                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", Newmsgs.Last().dStartTime.ToString(), actemp.ToString(), Measurement_Unit.Volt, "None"));

                                            }
                                            else
                                            {
                                                ctest5.UpdateTestResult(TestResult.Indeterminate);
                                                ctest5.UpdateTestDesc("Tester unable to measure rectified voltage", -1);
                                            }
                                        }
                                        else
                                        {
                                            ctest5.UpdateTestResult(TestResult.PASS);
                                            // The reported time is the same stop time plus 0.1
                                            // used for sampling.
                                            ctest5.UpdateTestDesc("TPR regulated Rectified voltage Vr to 4.2V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(actemp, Units.MSEC) + " Limits [4.12V ~ 4.28V], Measured time is: " + ModuleHelper.FormatTime(correctmessage.dStopTime + 0.1, Units.MSEC), -1);
                                            ModuleHelper.Map_TestResult_Index_Timing(ctest5, correctmessage.GlobalPktIndex, correctmessage.dStartTime, correctmessage.dStopTime);
                                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", correctmessage.dStartTime.ToString(), actemp.ToString(), Measurement_Unit.Volt, "None"));
                                        }
                                    }
                                    // ctest5 is added only on this path, so when no run is found
                                    // after 3.5 ohms it is left out of the results.
                                    testobj.AddTest(ctest5);
                                }
                                else
                                {
                                    // This branch, the null-run branch and the too-few-packets
                                    // branch all report the same FAIL text.
                                    ctest9.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[4.12V ~ 4.28V]", -1);
                                    ctest9.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                ctest9.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[4.12V ~ 4.28V]", -1);
                                ctest9.UpdateTestResult(TestResult.FAIL);
                            }
                        }
                        else
                        {
                            ctest9.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[4.12V ~ 4.28V]", -1);
                            ctest9.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        // The 3.5 ohm switch was not found in the window's assertion messages.
                        ctest9.UpdateTestDesc("Tester failed to apply 3.5ohms", -1);
                        ctest9.UpdateTestResult(TestResult.Indeterminate);
                    }
                    testobj.AddTest(ctest9);
                }
                else
                {
                    // Reached when GetAppropiatePhasepackets returned nothing; only ctest1 and
                    // ctest9 are added on this path.
                    ctest9.UpdateTestDesc("BSUT removed power signal before applying 3.5 ohms load", -1);
                    ctest9.UpdateTestResult(TestResult.Indeterminate);
                    testobj.AddTest(ctest9);
                }
            }
            else
            {
                // Only ctest1 is added when the power transfer check does not pass.
                ctest1.UpdateTestResult(TestResult.Indeterminate);
                ctest1.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 4.2V ", -1);
                testobj.AddTest(ctest1);
            }
            // The outcome is carried by the sub-results in testobj; the returned flag is not set
            // in this method.
            return isSuccess;
        }

        /// <summary>
        /// Collects control error packets from istartind to the end of msgs whose decoded value is
        /// -1, 0 or +1. The value byte is read as two's complement, so 0xFF counts as -1 and 0x02
        /// as 2, which is dropped. Any exception ends the scan and the packets found so far are
        /// returned; a start index equal to msgs.Count gives an empty list.
        /// </summary>
        public List<QIMsg> GetGarenteedpowerCEpakets(List<iMsg> msgs, int istartind)
        {
            List<QIMsg> qIMsgs = new List<QIMsg>();
            try
            {
                for (int i = istartind; i < msgs.Count; i++)
                {
                    QIMsg ceqipkt = null;
                    if (msgs[i].msgCategory == MsgCategory.QI_V_1_3_Packet )
                    {
                        ceqipkt = (QIMsg)msgs[i];
                        if (ceqipkt.msgType == MsgType.ControlError)
                        {
                            // Packets whose control error element cannot be decoded are skipped.
                            QIMsgElement ele = m_ObjComm.objhelper.GetQIdecodedElement(ceqipkt.iMsgElements, MsgDecodedEnum.ControlError);
                            if (ele != null)
                            {
                                int iceval = QIHelper.ConvertTwosComplementByteToInteger((byte)ele.ParamValue);
                                if (iceval == 0 ||  iceval==1 || iceval == -1 )
                                {
                                    qIMsgs.Add(ceqipkt);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return qIMsgs;
        }

        /// <summary>
        /// Returns the index of the first message, in list order, whose start time is at or after
        /// dtime; msgs.Count when none qualifies and 0 for an empty list. Example: start times 1.0,
        /// 2.0, 3.0 with dtime 2.0 give 1, and with dtime 5.0 give 3.
        /// </summary>
        public int Getindexofmsgaftertime(List<iMsg> msgs, double dtime)
        {
            int istartind = 0;
            if (msgs.Count > 0)
            {
                bool inindexfound = false;
                for (int i = 0; i < msgs.Count; i++)
                {
                     if(msgs[i].dStartTime >=dtime)
                    {
                        istartind = i;
                        inindexfound = true;
                        break;
                     }
                }
                if (!inindexfound)
                {
                    istartind = msgs.Count;
                }
            }
            return istartind;
        }

        /// <summary>
        /// Finds the switch to Endload among the capture's assertion messages, then the first
        /// modulated phase holding a packet whose global index is past that switch, and returns
        /// every message in allmgs whose global index lies between that phase's first and last
        /// packet indices, inclusive. Example: a phase spanning indices 480 to 900 selects all
        /// messages indexed 480 to 900. No switch or no such phase gives an empty list.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            List<iMsg> garanteedmsgs = new List<iMsg>();
            int iStartGlobIndex = 0;
            int iStopGlobalIndex = 0;
            AssersionMsg assStartmsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.ConstantImpedance, -1);
            
            if (assStartmsg != null)
            {
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.ModulatedPhase)
                    {
                        // Finding a packet past the switch only selects the phase; the bounds come
                        // from the phase's whole packet list.
                        QIMsg CEAfterGauranteedpower = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex> assStartmsg.GlobalPktIndex);
                        if (CEAfterGauranteedpower != null)
                        {
                            iStartGlobIndex = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                            iStopGlobalIndex = QiPktData.QIPhaseControl[i].qIMsgs.Last().GlobalPktIndex;
                            break;
                        }
                    }
                }
                // A bound of 0 counts as not found, so a phase whose first packet has global index
                // 0 yields an empty list.
                if (iStartGlobIndex > 0 && iStopGlobalIndex > 0)
                {
                    for (int j = 0; j < QiPktData.allmgs.Count; j++)
                    {
                        if (QiPktData.allmgs[j].GlobalPktIndex >= iStartGlobIndex && QiPktData.allmgs[j].GlobalPktIndex <= iStopGlobalIndex)
                        {
                            garanteedmsgs.Add(QiPktData.allmgs[j]);
                        }
                    }
                }
            }
            return garanteedmsgs;
        }

        /// <summary>
        /// Builds the four expected status entries passed to waitforvalidMsgs during capture: a
        /// control error packet numbered 1, then entries 2 to 4 of the same cast message type
        /// carrying loads of 16, 8 and 3.5 ohms, in the order ValidateSubtest1 searches for the
        /// switches.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> StatusMsgsE = new List<StatusMessageElement>();
            StatusMessageElement SMsgE = new StatusMessageElement(MsgType.ControlError, false, 1,MsgDecodedEnum.DefaultPacket);
            SMsgE.strReceivedExpData = "Tester established Communication with BSUT.";
            // Only this first entry sets a not-received text.
            SMsgE.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMsgsE.Add(SMsgE);
            StatusMessageElement SMsgE1 = new StatusMessageElement((MsgType)0xFFC, true, 2, MsgDecodedEnum.DefaultPacket);
            SMsgE1.EloadinOhms = 16;
            SMsgE1.strReceivedExpData = "Tester draws Load of 16 ohms.";
            StatusMsgsE.Add(SMsgE1);
            StatusMessageElement SMsgE2 = new StatusMessageElement((MsgType)0xFFC, true, 3,MsgDecodedEnum.DefaultPacket);
            SMsgE2.EloadinOhms = 8;
            SMsgE2.strReceivedExpData = "Tester draws Load of 8 ohms.";
            StatusMsgsE.Add(SMsgE2);
            StatusMessageElement SMsgE3 = new StatusMessageElement((MsgType)0xFFC, true, 4, MsgDecodedEnum.DefaultPacket);
            SMsgE3.EloadinOhms = 3.5;
            SMsgE3.strReceivedExpData = "Tester draws Load of 3.5 ohms";
            StatusMsgsE.Add(SMsgE3);
            return new StatusMessage(StatusMsgsE, 4);
        }
        #endregion 
    }
}
