/*
 * Drives one test run on the tester and grades the traffic it captures: the tester switches its
 * load through 64, 32, 16 and 10 ohms while the base station must keep the rectified voltage near
 * 4.2 V. ExecuteTestcase must run first: it starts the run, waits for the expected status messages
 * and appends the captured messages to qIvalidationhelpers. ValidateTest then passes the first
 * capture to ValidateSubtest3. That method cuts the capture down to one phase-3 window with
 * GetAppropiatePhasepackets, finds each load-apply assertion and checks the control-error packets
 * around it. It then samples the rectified voltage after the 10-ohm step, using
 * GetGarenteedpowerCEpakets and Getindexofmsgaftertime. All tester calls, packet helpers and the
 * measurement list go through the shared m_ObjComm.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.Linq;

namespace QiDataModel.QITestCases
{
    /// <summary>Data model for test 6.2.9_GuaranteedLoadPower_23c</summary>
    internal class TD_6_2_9_Guaranteed_Load_Power_23c : iTestCase
    {
        /// <summary>
        /// Communication config taken in the constructor; tester commands, the objhelper packet
        /// checks and the m_MeasurementObj list that every load and voltage reading is appended to
        /// are all reached through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// Must be set before ExecuteTestcase or ValidateTest is called, since both dereference
        /// TestId or TestResultObject without a null check.
        /// </summary>
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// ExecuteTestcase appends one capture per selected run, and ValidateTest grades only
        /// element 0, so a second run on the same instance adds a capture that is never graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_6_2_9_Guaranteed_Load_Power_23c()
        {
            // Both members are filled here, so the list is never null unless a caller replaces it
            // through the property.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bIsSuccess = false;
            // Service start here and stop below are keyed by the test id and run even when the
            // test is not selected, so each call is bracketed by a start and a stop.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(9, CoilType.WPC, SectionID.Section5);
                ObjComm.Pol_UserInteractions(TestAction.ApplyLoad, CoilType.PTC);
                // Delay for regulation
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Remove_Load, CoilType.WPC);

                //Wait Till minimum time elapese for test case to complete and messages to update
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_C());
                // Snapshot of the messages taken only after waitforvalidMsgs returns; it is tagged
                // with no compliance subtest and the WPC coil.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,CoilType.WPC));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Pass or fail is written into the result objects during validation; this flag is
            // never set, so the method returns false.
            return bIsSuccess;
        }

        public bool ValidateTest()
        {
            bool bIsSucces = false;
            // In manual mode nothing is graded here and the result object is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded; its rows are added to TestResultObject
                    // before the object's own aggregate result is passed back through
                    // UpdateTestResult.
                    ValidateSubtest3(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list means ExecuteTestcase did not record anything, for
                    // example because the test was not selected, so the test is marked F with a
                    // rerun hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.F);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return bIsSucces;
        }
        /// <summary>
        /// Grades one capture against rows 1 to 11. Row 1 checks communication at 4.2 V and gates
        /// everything else. Rows 2 to 5 check each load switch. Rows 7 to 10 check the
        /// control-error packets before and between switches. Row 11 checks the packets after the
        /// 10-ohm switch, and row 6 is the voltage reading that follows it. The returned flag is
        /// never set.
        /// </summary>
        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool bIsSuccess = false;

            // Rows are created up front, but the order they are added to testobj is 1, 2, 3, 4, 5,
            // 7, 8, 9, 10, then 6 and 11, and some rows are never added on failure paths.
            QITestResult estcommresult = new QITestResult("TD 6_2_9_23(c) : Establish Communication with BSUT and Regulate Vr(4.2V) ", 1);
            QITestResult load64result = new QITestResult("TD 6_2_9_23(c) : Set TPR to 64ohms Load", 2);
            QITestResult load32result = new QITestResult("TD 6_2_9_23(c) : Set TPR to 32ohms Load", 3);
            QITestResult load16result = new QITestResult("TD 6_2_9_23(c) : Set TPR to 16ohms Load", 4);
            QITestResult load10result = new QITestResult("TD 6_2_9_23(c) : Set TPR to 10ohms Load", 5);
            QITestResult measureVresult = new QITestResult("TD 6_2_9_23(c) : Measure rectified voltage Vr", 6);
            QITestResult cenpakets64voltresult = new QITestResult("TD 6_2_9_23(c) : Verify control error packets", 7);
            QITestResult cenpke3264Vresult = new QITestResult("TD 6_2_9_23(c) : Verify control error packets", 8);
            QITestResult cenpke1632voltresult = new QITestResult("TD 6_2_9_23(c) : Verify control error packets", 9);
            QITestResult cenpke1610Vresult = new QITestResult("TD 6_2_9_23(c) : Verify control error packets", 10);
            QITestResult cenpke10Vvoltresult = new QITestResult("TD 6_2_9_23(c) : Verify control error packets after applying 10 ohms Load", 11);

            List<iMsg> qigarenteedpowermsgs;
            List<AssersionMsg> assersionMsgs;



            AssersionMsg objasr64, objasr32, objasr16, objasr10;

            // The communication and regulation check targets 4.2 V. If it fails, only row 1 is
            // added and no load or voltage row appears.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(estcommresult, QiPktData.QIPhaseControl, 4.2, 2, false))
            {
                testobj.AddTest(estcommresult);

                // The window is chosen from the 10-ohm apply assertion, which is the final load of
                // the sequence.
                qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 10, 120);

                // An empty window means no 10-ohm apply assertion was found, or no phase-3 phase
                // holds a packet after it, so only row 11 is reported.
                if (qigarenteedpowermsgs.Count > 0)
                {

                    // Packets of the QI category are kept separately for the control-error checks;
                    // the assertion messages are split out on the next line.
                    var CEmsgs = new List<QIMsg>();

                    foreach (iMsg item in qigarenteedpowermsgs)
                        if (item.msgCategory == MsgCategory.QIMsgs)
                            CEmsgs.Add((QIMsg)item);

                    assersionMsgs = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.FW_Assert).Cast<AssersionMsg>().ToList();
                    // The first load is looked up without a preceding load, while each later
                    // lookup also passes the previous step's ohms (64, 32, 16).
                    objasr64 = m_ObjComm.objhelper.GetloadMessage(assersionMsgs, 64, EloadMode.APPLY);
                    if (objasr64 != null)
                    {

                        load64result.UpdateTestResult(TestResult.PASS);
                        load64result.UpdateTestDesc("TPR_1C Switched its load to 64ohms at: " + ModuleHelper.FormatTime(objasr64.dStartTime, Units.MILLI));
                        ModuleHelper.Map_TestResult_Index_Timing(load64result, objasr64.GlobalPktIndex, objasr64.dStartTime, objasr64.dStopTime);
                        // Each detected switch logs a load-resistance measurement stamped with the
                        // assertion's start time.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", objasr64.dStartTime.ToString(), "64", Measurement_Unit.OHM));
                    }
                    else
                    {
                        load64result.UpdateTestResult(TestResult.F);
                        load64result.UpdateTestDesc("TPR_1C could not switched its load to 64ohms.verify setup and re-run.");
                    }

                    // Load rows are added as soon as they are decided, but the matching
                    // control-error rows are held back and added together later.
                    testobj.AddTest(load64result);

                    if (objasr64 != null)
                    {
                        // Only packets of type EndPowerTransfer that started before the 64-ohm
                        // switch and lie inside the phase window are searched.
                        var globalpkt64 = CEmsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer && x.dStartTime < objasr64.dStartTime);
                        // Requires a run of 10 consecutive packets whose control error is -1, 0 or
                        // +1; for example, a run of 12 passes and maps its first to last packet,
                        // while a run of 7 takes the count branch and fails.
                        var cepakets64 = m_ObjComm.objhelper.GetMaxConsitiveCEVal(globalpkt64, 10, new List<double>() { -1, 0, 1 });
                        if (cepakets64 != null)
                        {
                            if (cepakets64.Count >= 10)
                            {
                                cenpakets64voltresult.UpdateTestDesc("Sequence of Control Error packets with -1, 0, +1 sent before " + objasr64.MsgDesc);
                                cenpakets64voltresult.UpdateTestResult(TestResult.PASS);
                                ModuleHelper.Map_TestResult_Index_Timing(cenpakets64voltresult, cepakets64.First().GlobalPktIndex, cepakets64.First().dStartTime, cepakets64.Last().dStopTime);
                            }
                            else
                            {
                                cenpakets64voltresult.UpdateTestDesc("Control Error packets with -1, 0, +1 count before " + objasr64.MsgDesc + " load is less than 10");
                                cenpakets64voltresult.UpdateTestResult(TestResult.F);
                                // Failure rows are pinned to the assertion with a zero-length span
                                // starting and ending at its start time.
                                ModuleHelper.Map_TestResult_Index_Timing(cenpakets64voltresult, objasr64.GlobalPktIndex, objasr64.dStartTime, objasr64.dStartTime);
                            }
                        }
                        else
                        {
                            cenpakets64voltresult.UpdateTestDesc("10 Control Error packets with -1, 0, +1 was not found before " + objasr64.MsgDesc);
                            cenpakets64voltresult.UpdateTestResult(TestResult.F);
                            ModuleHelper.Map_TestResult_Index_Timing(cenpakets64voltresult, objasr64.GlobalPktIndex, objasr64.dStartTime, objasr64.dStartTime);
                        }
                    }
                    else
                    {
                        cenpakets64voltresult.UpdateTestDesc("Load 64ohms was not applied");
                        cenpakets64voltresult.UpdateTestResult(TestResult.F);
                    }
                    // A missing switch is marked F here and also causes the dependent
                    // control-error rows below to fail with a "not applied" text.
                    objasr32 = m_ObjComm.objhelper.GetloadMessage(assersionMsgs, 32, EloadMode.APPLY, 64);
                    if (objasr32 != null)
                    {

                        load32result.UpdateTestResult(TestResult.PASS);
                        load32result.UpdateTestDesc("TPR_1C Switched its load to 32ohms at:" + ModuleHelper.FormatTime(objasr32.dStartTime, Units.MILLI));
                        ModuleHelper.Map_TestResult_Index_Timing(load32result, objasr32.GlobalPktIndex, objasr32.dStartTime, objasr32.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", objasr32.dStartTime.ToString(), "32", Measurement_Unit.OHM));
                    }
                    else
                    {
                        load32result.UpdateTestResult(TestResult.F);
                        load32result.UpdateTestDesc("TPR_1C could not switched its load to 32ohms.verify setup and re-run.");
                    }

                    testobj.AddTest(load32result);

                    // The between-load check runs only when both switches exist; when neither
                    // exists, the earlier missing load is the one named.
                    if (objasr64 != null)
                    {
                        if (objasr32 != null)
                        {
                            // ValidateCEbetweenLoad writes its verdict directly into the row it is
                            // given.
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(cenpke3264Vresult, CEmsgs, objasr64, objasr32);
                        }
                        else
                        {
                            cenpke3264Vresult.UpdateTestDesc("Load 32ohms was not applied");
                            cenpke3264Vresult.UpdateTestResult(TestResult.F);
                        }
                    }
                    else
                    {
                        cenpke3264Vresult.UpdateTestDesc("Load 64ohms was not applied");
                        cenpke3264Vresult.UpdateTestResult(TestResult.F);
                    }


                    // The same pattern continues: the 16-ohm lookup passes 32 as the preceding
                    // load, and the 16-to-32 check needs both switches.
                    objasr16 = m_ObjComm.objhelper.GetloadMessage(assersionMsgs, 16, EloadMode.APPLY, 32);
                    if (objasr16 != null)
                    {

                        load16result.UpdateTestResult(TestResult.PASS);
                        load16result.UpdateTestDesc("TPR_1C Switched its load to 16ohms at:" + ModuleHelper.FormatTime(objasr16.dStartTime, Units.MILLI));
                        ModuleHelper.Map_TestResult_Index_Timing(load16result, objasr16.GlobalPktIndex, objasr16.dStartTime, objasr16.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", objasr16.dStartTime.ToString(), "16", Measurement_Unit.OHM));
                    }
                    else
                    {
                        load16result.UpdateTestResult(TestResult.F);
                        load16result.UpdateTestDesc("TPR_1C could not switched its load to 16ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(load16result);
                    if (objasr32 != null)
                    {
                        if (objasr16 != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(cenpke1632voltresult, CEmsgs, objasr32, objasr16);
                        }
                        else
                        {
                            cenpke1632voltresult.UpdateTestDesc("Load 16ohms was not applied");
                            cenpke1632voltresult.UpdateTestResult(TestResult.F);
                        }
                    }
                    else
                    {
                        cenpke1632voltresult.UpdateTestDesc("Load 32ohms was not applied");
                        cenpke1632voltresult.UpdateTestResult(TestResult.F);
                    }

                    // The 10-ohm lookup passes 16 as the preceding load; its result also gates
                    // rows 11 and 6 below.
                    objasr10 = m_ObjComm.objhelper.GetloadMessage(assersionMsgs, 10, EloadMode.APPLY, 16);
                    if (objasr10 != null)
                    {

                        load10result.UpdateTestResult(TestResult.PASS);
                        load10result.UpdateTestDesc("TPR_1C Switched its load to 10ohms at:" + ModuleHelper.FormatTime(objasr10.dStartTime, Units.MILLI));
                        ModuleHelper.Map_TestResult_Index_Timing(load10result, objasr10.GlobalPktIndex, objasr10.dStartTime, objasr10.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", objasr10.dStartTime.ToString(), "10", Measurement_Unit.OHM));
                    }
                    else
                    {
                        load10result.UpdateTestResult(TestResult.F);
                        load10result.UpdateTestDesc("TPR_1C could not switched its load to 10ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(load10result);

                    if (objasr16 != null)
                    {
                        if (objasr10 != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(cenpke1610Vresult, CEmsgs, objasr16, objasr10);
                        }
                        else
                        {
                            cenpke1610Vresult.UpdateTestDesc("Load 10ohms was not applied");
                            cenpke1610Vresult.UpdateTestResult(TestResult.F);
                        }
                    }
                    else
                    {
                        cenpke1610Vresult.UpdateTestDesc("Load 16ohms was not applied");
                        cenpke1610Vresult.UpdateTestResult(TestResult.F);
                    }


                    // The four control-error rows are added only now, so in the report they follow
                    // all the load rows.
                    testobj.AddTest(cenpakets64voltresult);
                    testobj.AddTest(cenpke3264Vresult);
                    testobj.AddTest(cenpke1632voltresult);
                    testobj.AddTest(cenpke1610Vresult);
                    // Holds the last voltage sample taken; it stays 0 if the sampling loop never
                    // runs.
                    double dvr = 0;
                    if (objasr10 != null)
                    {
                        // Selects EndPowerTransfer packets that started after the 10-ohm switch
                        // and before the last captured message stops.
                        var afterapplyinf10ohms = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.QIMsgs && x.dStartTime > objasr10.dStartTime && x.dStartTime < qigarenteedpowermsgs.Last().dStopTime).Cast<QIMsg>().ToList().FindAll(x => x.msgType == MsgType.EndPowerTransfer);

                        // Fewer than 10 such packets cannot hold the required run, so row 11 fails
                        // without searching.
                        if (afterapplyinf10ohms.Count >= 10)
                        {
                            var cepakets10 = m_ObjComm.objhelper.GetMaxConsitiveCEVal(afterapplyinf10ohms, 10, new List<double>() { -1, 0, 1 });
                            if (cepakets10 != null)
                            {
                                if (cepakets10.Count >= 10)
                                {
                                    // This row is mapped to the last packet's index, with a span
                                    // from the first packet's start to the last packet's stop.
                                    ModuleHelper.Map_TestResult_Index_Timing(cenpke10Vvoltresult, cepakets10.Last().GlobalPktIndex, cepakets10.First().dStartTime, cepakets10.Last().dStopTime);
                                    cenpke10Vvoltresult.UpdateTestDesc("Tester sent Sequence of Control Error packets with -1, 0, +1 sent after applying 10ohms");
                                    cenpke10Vvoltresult.UpdateTestResult(TestResult.PASS);
                                    // The scan starts at the first message whose start is at or
                                    // after the last run packet's start, so that packet itself is
                                    // included. Only -1, 0 and +1 packets from there on are kept.
                                    var msgsafterlastg = GetGarenteedpowerCEpakets(qigarenteedpowermsgs, Getindexofmsgaftertime(qigarenteedpowermsgs, cepakets10.Last().dStartTime));
                                    QIMsg validepacket10 = null;

                                    for (int i1 = 0; i1 < msgsafterlastg.Count; i1++)
                                    {
                                        // Reads an average from the real-time data manager, with 2
                                        // and 0.02 as given, at 0.1 past each packet's stop time;
                                        // the packets are tried in order.
                                        dvr = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, msgsafterlastg[i1].dStopTime + 0.1, 0.02);

                                        // The accepted band is 4.2 V ± 0.08. For example, samples
                                        // 4.31 then 4.22 select the second packet and stop the
                                        // loop with dvr = 4.22.
                                        if (dvr >= 4.12 && dvr <= 4.28)
                                        {
                                            validepacket10 = msgsafterlastg[i1];
                                            break;
                                        }
                                    }
                                    // If no packet qualified, none of these branches runs, and row
                                    // 6 is added below without a result being set.
                                    if (msgsafterlastg?.Count > 0)
                                    {
                                        if (validepacket10 != null)
                                        {
                                            measureVresult.UpdateTestResult(TestResult.PASS);
                                            measureVresult.UpdateTestDesc("TPR regulated Rectified voltage Vr to 4.2V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(dvr, Units.MILLI) + " Limits [4.12V ~ 4.28V], Measured time is: " + ModuleHelper.FormatTime(validepacket10.dStopTime + 0.1, Units.MILLI));
                                            ModuleHelper.Map_TestResult_Index_Timing(measureVresult, validepacket10.GlobalPktIndex, validepacket10.dStartTime, validepacket10.dStopTime);
                                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", validepacket10.dStartTime.ToString(), dvr.ToString(), Measurement_Unit.VOLT));
                                        }
                                        else
                                        {
                                            // A nonzero dvr here is the last packet's sample. For
                                            // example, samples 4.31 and 4.30 fail and report 4.30;
                                            // a zero reading is treated as no measurement.
                                            if (dvr != 0)
                                            {
                                                measureVresult.UpdateTestResult(TestResult.FAIL);
                                                measureVresult.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 4.2V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(dvr, Units.MILLI) + " Limits [4.12V ~ 4.28V]");
                                                // The failing reading is stamped with the start of
                                                // the last qualifying packet, not the packet that
                                                // produced the first sample.
                                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", msgsafterlastg.Last().dStartTime.ToString(), dvr.ToString(), Measurement_Unit.VOLT));
                                            }
                                            else
                                            {
                                                measureVresult.UpdateTestResult(TestResult.F);
                                                measureVresult.UpdateTestDesc("Tester unable to measure rectified voltage");
                                            }
                                        }
                                    }
                                    // Row 6 appears only on this path, where the 10-ohm run
                                    // passed; every other path leaves it out of the report.
                                    testobj.AddTest(measureVresult);
                                }
                                else
                                {

                                    // The three run failures (no run found, run too short, fewer
                                    // than 10 packets) all share one voltage-limit text and the
                                    // FAIL value, unlike the F used for setup failures.
                                    cenpke10Vvoltresult.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[4.12V ~ 4.28V]");
                                    cenpke10Vvoltresult.UpdateTestResult(TestResult.FAIL);
                                }
                            }

                            else
                            {
                                cenpke10Vvoltresult.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[4.12V ~ 4.28V]");
                                cenpke10Vvoltresult.UpdateTestResult(TestResult.FAIL);
                            }
                        }
                        else
                        {

                            cenpke10Vvoltresult.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[4.12V ~ 4.28V]");
                            cenpke10Vvoltresult.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        // Without a 10-ohm switch, row 11 is F and row 6 is never evaluated.
                        cenpke10Vvoltresult.UpdateTestDesc("Tester failed to apply 10ohms");
                        cenpke10Vvoltresult.UpdateTestResult(TestResult.F);
                    }
                    testobj.AddTest(cenpke10Vvoltresult);
                }
                else
                {
                    // Reached when the phase window is empty. Rows 2 to 10 are never added in this
                    // case.
                    cenpke10Vvoltresult.UpdateTestDesc("BSUT removed power signal before applying 10 ohms load");
                    cenpke10Vvoltresult.UpdateTestResult(TestResult.F);
                    testobj.AddTest(cenpke10Vvoltresult);
                }

            }
            else
            {
                // On this path the returned list stays empty and no other row is created.
                estcommresult.UpdateTestResult(TestResult.F);
                estcommresult.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 4.2V ");
                testobj.AddTest(estcommresult);
            }
            return bIsSuccess;
        }
        /// <summary>
        /// Collects, from index istartind to the end of msgs, the QI packets of type
        /// EndPowerTransfer whose decoded control error is -1, 0 or +1, keeping their order.
        /// </summary>
        public List<QIMsg> GetGarenteedpowerCEpakets(List<iMsg> msgs, int istartind)
        {
            List<QIMsg> lstg3oCEpakets = new List<QIMsg>();
            // Any exception during the scan is swallowed, and the packets collected up to that
            // point are returned.
            try
            {
                // A start index at or past the end gives an empty list, which is what
                // Getindexofmsgaftertime returns when no message is late enough.
                for (int i = istartind; i < msgs.Count; i++)
                {
                    QIMsg tg3CEpakets = null;
                    if (msgs[i].msgCategory == MsgCategory.QIMsgs)
                    {
                        tg3CEpakets = (QIMsg)msgs[i];
                        if (tg3CEpakets.msgType == MsgType.EndPowerTransfer)
                        {
                            // Packets without a decodable ControlError element are skipped.
                            var ei = m_ObjComm.objhelper.GetQIdecodedElement(tg3CEpakets.iMsgElements, MsgDecodedEnum.ControlError);

                            if (ei != null)
                            {
                                // The raw byte is read as a signed value, so 0xFF gives -1, 0x00
                                // gives 0 and 0x01 gives +1; anything else is dropped.
                                int CE = QIHelper.ConvertTwosComplementByteToInteger((byte)ei.ParamValue);
                                if (CE == -1 || CE == 0 || CE == 1)
                                {
                                    lstg3oCEpakets.Add(tg3CEpakets);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return lstg3oCEpakets;
        }
        /// <summary>
        /// Method to Get index of control error packet for which voltage should be Checked
        /// </summary>
        public int Getindexofmsgaftertime(List<iMsg> msgs, double dtime)
        {
            // Returns the index of the first message starting at or after dtime. For starts [1.0,
            // 1.5, 2.0], dtime 1.5 gives 1 and dtime 3.0 gives 3, the list count.
            int iResultIndex = 0;

            if (msgs.Count > 0)
            {
                bool bisendconfirmed = false;
                for (int i = 0; i < msgs.Count; i++)
                {
                    if (msgs[i].dStartTime >= dtime)
                    {
                        iResultIndex = i;
                        bisendconfirmed = true;
                        break;
                    }
                }
                // When no message starts late enough, the count is returned, so a scan from that
                // index finds nothing.
                if (!bisendconfirmed)
                    iResultIndex = msgs.Count;
            }
            return iResultIndex;
        }
        /// <summary>
        /// Returns the messages whose global index falls within the first phase-3 phase holding a
        /// packet after the given load's apply assertion. The result is empty if that assertion or
        /// phase is missing; dmonitortime is not read.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            List<iMsg> lstgoodmsgs = new List<iMsg>();
            int fromind = 0, toind = 0;
            // Endload is matched as an apply event with no preceding load given.
            AssersionMsg assStartmsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.APPLY);
            if (assStartmsg != null)
            {
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Phase3)
                    {
                        // The first phase-3 phase with any packet after the assertion is chosen,
                        // searching the phases in list order.
                        var mingloaload = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        if (mingloaload != null)
                        {
                            // The bounds cover the whole phase from its first packet, so switches
                            // earlier in the same phase, such as 64, 32 and 16 ohms, fall inside
                            // the window.
                            fromind = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                            toind = QiPktData.QIPhaseControl[i].qIMsgs.Last().GlobalPktIndex;
                            break;
                        }
                    }
                }
                // Zero serves as the not-found marker for both bounds.
                if (fromind > 0 && toind > 0)
                {
                    // Assertion and QI messages are both taken from allmgs by global index,
                    // keeping allmgs order, so the assertions used by ValidateSubtest3 come from
                    // this same window.
                    for (int j = 0; j < QiPktData.allmgs.Count; j++)
                    {
                        if (QiPktData.allmgs[j].GlobalPktIndex >= fromind)
                        {
                            if (QiPktData.allmgs[j].GlobalPktIndex <= toind)
                                lstgoodmsgs.Add(QiPktData.allmgs[j]);
                        }
                    }
                }
            }
            return lstgoodmsgs;
        }

        /// <summary>
        /// Builds the ordered list of expected events that waitforvalidMsgs waits for: first
        /// communication, then the 64, 32, 16 and 10 ohm load assertions, numbered 1 to 5.
        /// </summary>
        public StatusMessage AddStatusMsgs_C()
        {
            var msgs = new List<StatusMessageElement>();
            StatusMessageElement staelment;

            // Only this first element has a not-received text, which prompts the operator to
            // adjust the coil until communication starts.
            staelment = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1);
            staelment.strReceivedExpData = "Tester established Communication with BSUT.";
            staelment.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgs.Add(staelment);


            // The assertion type is cast into MsgType so load events can share the list with
            // packet types; EloadinOhms tells each load apart.
            staelment = new StatusMessageElement((MsgType)AssersionMsg.AssersionMessageType.TurnOnWithLoad, true, 2);
            staelment.EloadinOhms = 64.0;
            staelment.strReceivedExpData = "Tester draws Load of 64 ohms.";
            msgs.Add(staelment);

            staelment = new StatusMessageElement((MsgType)AssersionMsg.AssersionMessageType.TurnOnWithLoad, true, 3);
            staelment.EloadinOhms = 32.0;
            staelment.strReceivedExpData = "Tester draws Load of 32 ohms.";
            msgs.Add(staelment);

            staelment = new StatusMessageElement((MsgType)AssersionMsg.AssersionMessageType.TurnOnWithLoad, true, 4);
            staelment.EloadinOhms = 16.0;
            staelment.strReceivedExpData = "Tester draws Load of 16 ohms.";
            msgs.Add(staelment);
            // The 10-ohm element closes the sequence, matching the final load that
            // GetAppropiatePhasepackets looks for.
            staelment = new StatusMessageElement((MsgType)AssersionMsg.AssersionMessageType.TurnOnWithLoad, true, 5);
            staelment.EloadinOhms = 10.0;
            staelment.strReceivedExpData = "Tester draws Load of 10 ohms.";
            msgs.Add(staelment);
            return new StatusMessage(msgs);
        }
    }
}
