/*
 * Runs one guaranteed-load-power compliance case: ExecuteTestcase drives the tester through a
 * foreign-object insert and restore, waits for the expected packet sequence and stores the capture
 * as one validation helper, and ValidateTest then grades that capture. Grading first checks the
 * link against a 7.5 V regulation target. It then cuts the capture down to the stable phase that
 * holds packets after the 75-ohm load switch, and finds the 127-ohm and 75-ohm load assertions in
 * it. Control-error packets of -1, 0 or +1 before the 127-ohm switch, between the loads and after
 * the 75-ohm switch decide the sub-results, and the rectified voltage sampled after the late
 * packets must fall within 7.35 V to 7.65 V. ExecuteTestcase has to run before ValidateTest, which
 * reads only the first stored helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    class TD_6_2_10_Guaranteed_Load_Power_23d_1 : iTestCase
    {
        /// <summary>
        /// Filled in by the constructor from QI_TesterCommCfg.GetTesterCommCfgObject(false); every
        /// service, interaction, helper and measurement call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Starts as an empty list; ExecuteTestcase appends one helper per selected run, and
        /// ValidateTest grades only the entry at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_6_2_10_Guaranteed_Load_Power_23d_1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region iTestCasemethods
        /// <summary>
        /// Set from outside before ExecuteTestcase, which uses testCase.TestId and TestResultObject
        /// right away.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        /// <summary>
        /// Start_Service and Stop_Service bracket the run whatever the selection state, so the
        /// service is stopped even when the case is not selected and nothing is captured.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            m_ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Opens the guaranteed-load-power section on the VRX coil; the interactions and
                // message wait below depend on this having been started first.
                m_ObjComm.StartTestCase_V_1_3(10, CoilType.VRX,SectionID.GUARANTEEDLOADPOWER);
                // The foreign-object insert is issued for the WPC_BPP3 coil, while the restore
                // after the pause targets VRX again.
                m_ObjComm.Pol_UserInteractions(TestAction.eInsertForeignObject, CoilType.WPC_BPP3);
                m_ObjComm.WaitFor(500);
                m_ObjComm.Pol_UserInteractions(TestAction.RESTORE, CoilType.VRX);
                // Blocks until the status sequence built by AddStatusMsgs_D is seen or the
                // five-minute timing parameter runs out: a control error first, then the 127-ohm
                // load, then the 75-ohm load.
                m_ObjComm.waitforvalidMsgs(60, m_ObjComm.QITimingParameters._5_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs_D());
                // Whatever was captured is stored even after a timeout, so ValidateSubtest4 has to
                // cope with partial data.
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.VRX));
            }

            m_ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRet;
        }

        public bool ValidateTest()
        {
            bool bRet = false;

            // In manual mode nothing is graded here and the result object is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The return value of ValidateSubtest4 is not used; its sub-results are added
                    // to TestResultObject, and the next line passes that object's own current
                    // result back through UpdateTestResult.
                    ValidateSubtest4(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);                    
                }
                else
                {
                    // No helper means ExecuteTestcase did not capture anything (for example the
                    // case was not selected), so the whole case is reported as aborted.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ABORTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }
            return bRet;
        }

        #endregion

        #region testcasemethods

        /// <summary>
        /// Builds seven sub-results and adds them in the order a, b, c, g, h, d, i. If the phase
        /// check on Tr_a fails, only Tr_a is added. If the packet window is empty, only Tr_a and an
        /// aborted Tr_i are added. Tr_d is added only when Tr_i reaches its pass branch. Each later
        /// step checks for the load assertions it needs, so one missing load aborts the dependent
        /// checks instead of throwing.
        /// </summary>
        public bool ValidateSubtest4(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool bRet = false;
            QITestResult Tr_a = new QITestResult("TD 6_2_10_23(d) : Establish Communication with BSUT and Regulate Vr(7.5V) ", 1);
            QITestResult Tr_b = new QITestResult("TD 6_2_10_23(d) : Set TPR to 127ohms Load ", 2);
            QITestResult Tr_c = new QITestResult("TD 6_2_10_23(d) : Set TPR to 75ohms Load", 3);
            QITestResult Tr_d = new QITestResult("TD 6_2_10_23(d) : Measure rectified voltage Vr", 4);
            QITestResult Tr_g = new QITestResult("TD 6_2_10_23(d) : Verify control error packets", 5);
            QITestResult Tr_h = new QITestResult("TD 6_2_10_23(d) : Verify control error packets", 6);
            QITestResult Tr_i = new QITestResult("TD 6_2_10_23(d) : Verify control error packets after applying 75 ohms Load", 7);
            

            // Checks the captured phase control against the 7.5 V target in Tr_a's description;
            // the other arguments are handed through as they are.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(Tr_a, QiPktData.QIPhaseControl, 7.5, 2, false))
            {
                testobj.AddTest(Tr_a);

                // Limits grading to one stable phase: the first stable phase that holds a QI
                // packet after the 75-ohm load assertion, with all message categories inside its
                // packet-index range.
                List<iMsg> qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 75, 120);

                if (qigarenteedpowermsgs.Count > 0)
                {
                    // QI packets are cast to QIMsg by category here; the assertion messages are
                    // filtered out separately on the next statement.
                    List<QIMsg> QI_ControlError = new List<QIMsg>();
                    foreach (iMsg iMsgs in qigarenteedpowermsgs)
                        if (iMsgs.msgCategory == MsgCategory.QI)
                            QI_ControlError.Add((QIMsg)iMsgs);

                    List<AssersionMsg> assmsgs = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.Belkin).Cast<AssersionMsg>().ToList<AssersionMsg>();

                    // Tr_b depends only on whether a 127-ohm load assertion exists in the window;
                    // its start time becomes the split point for the Tr_g control-error check.
                    AssersionMsg asr127ohms = m_ObjComm.objhelper.GetloadMessage(assmsgs, 127, EloadMode.RPPmultiplier);

                    if (asr127ohms != null)
                    {
                        Tr_b.UpdateTestResult(TestResult.PASS);
                        Tr_b.UpdateTestDesc("TPR_1D Switched its load to 127ohms at: " + ModuleHelper.FormatTime(asr127ohms.dStartTime), -1);
                        ModuleHelper.Map_TestResult_Index_Timing(Tr_b, asr127ohms.GlobalPktIndex, asr127ohms.dStartTime, asr127ohms.dStopTime);

                        // Records the load change as a measurement stamped with the assertion's
                        // start time.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr127ohms.dStartTime.ToString(), "127", Measurement_Unit.Ohms));
                    }
                    else
                    {
                        Tr_b.UpdateTestResult(TestResult.ABORTED);
                        Tr_b.UpdateTestDesc("TPR_1D could not switched its load to 127ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(Tr_b);

                    
                    if (asr127ohms != null)
                    {
                        // Only control-error packets that start strictly before the 127-ohm switch
                        // count toward Tr_g.
                        List<QIMsg> qiCes = QI_ControlError.FindAll(x => x.msgType == MsgType.ControlError && x.dStartTime < asr127ohms.dStartTime);

                        // Asks the helper for a run of at least 10 consecutive control errors with
                        // values -1, 0 or +1. A null result and a run shorter than 10 both abort
                        // Tr_g.
                        List<QIMsg> qiCES = m_ObjComm.objhelper.GetMaxConsitiveCEVal(qiCes, 10, new List<double>() { -1, 0, 1 });
                        
                        if (qiCES != null)
                        {
                            if (qiCES.Count >= 10)
                            {
                                Tr_g.UpdateTestDesc("Sequence of Control Error packets with -1, 0, +1 sent before " + asr127ohms.MsgDesc, -1);
                                Tr_g.UpdateTestResult(TestResult.PASS);
                                // On a pass the timing span runs from the first to the last packet
                                // of the run; the abort branches below pin it to the assertion's
                                // start instant instead.
                                ModuleHelper.Map_TestResult_Index_Timing(Tr_g, qiCES.First().GlobalPktIndex, qiCES.First().dStartTime, qiCES.Last().dStopTime);
                            }
                            else
                            {
                                Tr_g.UpdateTestDesc("Control Error packets with -1, 0, +1 count before " + asr127ohms.MsgDesc + " load is less than 10", -1);
                                Tr_g.UpdateTestResult(TestResult.ABORTED);
                                ModuleHelper.Map_TestResult_Index_Timing(Tr_g, asr127ohms.GlobalPktIndex, asr127ohms.dStartTime, asr127ohms.dStartTime);
                            }
                        }
                        else
                        {
                            Tr_g.UpdateTestDesc("10 Control Error packets with -1, 0, +1  was not found before " + asr127ohms.MsgDesc, -1);
                            Tr_g.UpdateTestResult(TestResult.ABORTED);
                            ModuleHelper.Map_TestResult_Index_Timing(Tr_g, asr127ohms.GlobalPktIndex, asr127ohms.dStartTime, asr127ohms.dStartTime);
                        }
                    }
                    else
                    {
                        Tr_g.UpdateTestDesc("Load 127ohms was not applied", -1);
                        Tr_g.UpdateTestResult(TestResult.ABORTED);
                    }

                    // Looks for the 75-ohm load assertion, passing the previous 127-ohm value as
                    // an extra argument; the assertion it returns drives both Tr_c and the later
                    // Tr_h and Tr_i checks.
                    AssersionMsg asr75ohms=m_ObjComm.objhelper.GetloadMessage(assmsgs, 75, EloadMode.RPPmultiplier, 127);
                    if (asr75ohms != null)
                    {
                        Tr_c.UpdateTestResult(TestResult.PASS);
                        Tr_c.UpdateTestDesc("TPR_1D Switched its load to 75ohms at:" + ModuleHelper.FormatTime(asr75ohms.dStartTime), -1);
                        ModuleHelper.Map_TestResult_Index_Timing(Tr_c, asr75ohms.GlobalPktIndex, asr75ohms.dStartTime, asr75ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr75ohms.dStartTime.ToString(), "75", Measurement_Unit.Ohms));
                    }
                    else
                    {
                        Tr_c.UpdateTestResult(TestResult.ABORTED);
                        Tr_c.UpdateTestDesc("TPR_1D could not switched its load to 75ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(Tr_c);

                    // Tr_h needs both load assertions, because ValidateCEbetweenLoad grades the
                    // control errors relative to both switches; a missing 127-ohm load is reported
                    // first.
                    if (asr127ohms != null)
                    {
                        if (asr75ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(Tr_h, QI_ControlError, asr127ohms, asr75ohms);
                        }
                        else
                        {
                            Tr_h.UpdateTestDesc("Load 75ohms was not applied", -1);
                            Tr_h.UpdateTestResult(TestResult.ABORTED);
                        }
                    }
                    else
                    {
                        Tr_h.UpdateTestDesc("Load 127ohms was not applied", -1);
                        Tr_h.UpdateTestResult(TestResult.ABORTED);
                    }
                    testobj.AddTest(Tr_g);
                    testobj.AddTest(Tr_h);

                    List<iMsg> msgs = qigarenteedpowermsgs;
                   
                    // Stays 0 unless a voltage sample is read, and the FAIL or ABORTED choice for
                    // Tr_d below depends on that.
                    double dmeasuredVrec = 0;
                    if (asr75ohms != null)
                    {
                        // Window for Tr_i: control errors that start after the 75-ohm switch and
                        // before the stop time of the last packet in the phase window.
                        List<QIMsg> postcecontrolerrors = QI_ControlError.FindAll(x => x.msgType == MsgType.ControlError && x.dStartTime > asr75ohms.dStartTime && x.dStartTime < qigarenteedpowermsgs.Last().dStopTime);

                        // Needs at least 10 such packets before it even looks for a consecutive
                        // run; fewer packets fail Tr_i without calling the helper.
                        if (postcecontrolerrors.Count() >= 10)
                        {
                            List<QIMsg> qiCES = m_ObjComm.objhelper.GetMaxConsitiveCEVal(postcecontrolerrors, 10, new List<double>() { -1, 0, 1 });
                            if (qiCES != null)
                            {
                                if (qiCES.Count >= 10)
                                {
                                    ModuleHelper.Map_TestResult_Index_Timing(Tr_i,qiCES.Last().GlobalPktIndex, qiCES.First().dStartTime, qiCES.Last().dStopTime);
                                    Tr_i.UpdateTestDesc("Tester sent Sequence of Control Error packets with -1, 0, +1 sent after applying 75ohms", -1);
                                    Tr_i.UpdateTestResult(TestResult.PASS);

                                    // Scanning starts at the first message whose start time is at
                                    // or after the start of the run's last packet, so that packet
                                    // itself is included, and only control errors decoding to -1,
                                    // 0 or +1 are collected.
                                    List<QIMsg> qiStpCES = GetGarenteedpowerCEpakets(msgs, Getindexofmsgaftertime(msgs, qiCES.Last().dStartTime));
                                    QIMsg onmsg = null;

                                    // Takes the first packet whose reading is in range. Example:
                                    // readings 7.20, 7.30, 7.40 stop at the third packet and pass
                                    // with 7.40 V; readings 7.20, 7.30 only leave onmsg null and
                                    // fail with the last value, 7.30 V.
                                    for (int qi = 0; qi < qiStpCES.Count; qi++)
                                    {
                                        // Samples an averaged value at the packet's stop time plus
                                        // 0.1; the same offset is reported as the measured time on
                                        // a pass.
                                        dmeasuredVrec = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qiStpCES[qi].dStopTime + 0.1, 0.02);

                                        if (dmeasuredVrec >= 7.35 && dmeasuredVrec <= 7.65)
                                        {
                                            onmsg = qiStpCES[qi];
                                            break;
                                        }
                                    }

                                    if (qiStpCES?.Count > 0)
                                    {
                                        if (onmsg == null)
                                        {
                                            // A last reading of exactly 0 is taken to mean nothing
                                            // could be measured, so Tr_d is aborted and not
                                            // failed.
                                            if (dmeasuredVrec != 0)
                                            {
                                                Tr_d.UpdateTestResult(TestResult.FAIL);
                                                Tr_d.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 7.5V, Measured regulated Voltage is " +
                                                ModuleHelper.FormatVolt(dmeasuredVrec) + " Limits [7.35V ~ 7.65V]", -1);
                                                // On failure the measurement is stamped with the
                                                // start time of the last collected packet, because
                                                // no packet in range exists.
                                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", qiStpCES.Last().dStartTime.ToString(), dmeasuredVrec.ToString(), Measurement_Unit.Volts));
                                            }
                                            else
                                            {
                                                Tr_d.UpdateTestResult(TestResult.ABORTED);
                                                Tr_d.UpdateTestDesc("Tester unable to measure rectified voltage", -1);
                                            }
                                        }
                                        else
                                        {
                                            Tr_d.UpdateTestResult(TestResult.PASS);
                                            Tr_d.UpdateTestDesc("TPR regulated Rectified voltage Vr to 7.5V, Measured regulated Voltage is " +
                                                                ModuleHelper.FormatVolt(dmeasuredVrec) + " Limits [7.35V ~ 7.65V], Measured time is: " + 
                                                                ModuleHelper.FormatTime(onmsg.dStopTime + 0.1), -1);
                                            ModuleHelper.Map_TestResult_Index_Timing(Tr_d, onmsg.GlobalPktIndex, onmsg.dStartTime, onmsg.dStopTime);
                                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", onmsg.dStartTime.ToString(), dmeasuredVrec.ToString(), Measurement_Unit.Volts));
                                        }
                                    }
                                    testobj.AddTest(Tr_d);
                                }
                                else
                                {
                                    // The three FAIL branches share one text: no run of 10 was
                                    // returned, the run was shorter than 10, or fewer than 10
                                    // packets followed the 75-ohm switch.
                                    Tr_i.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[7.35V ~ 7.65V]", -1);
                                    Tr_i.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                Tr_i.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[7.35V ~ 7.65V]", -1);
                                Tr_i.UpdateTestResult(TestResult.FAIL);
                            }
                        }
                        else
                        {
                            Tr_i.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[7.35V ~ 7.65V]", -1);
                            Tr_i.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        Tr_i.UpdateTestDesc("Tester failed to apply 75ohms", -1);
                        Tr_i.UpdateTestResult(TestResult.ABORTED);
                    }
                    testobj.AddTest(Tr_i);
                }
                else
                {
                    // An empty window means no stable phase followed the 75-ohm assertion, or that
                    // assertion was not found, so the load checks are skipped and only Tr_i
                    // records it.
                    Tr_i.UpdateTestDesc("BSUT removed power signal before applying 75 ohms load", -1);
                    Tr_i.UpdateTestResult(TestResult.ABORTED);
                    testobj.AddTest(Tr_i);
                }
            }
            else
            {
                Tr_a.UpdateTestResult(TestResult.ABORTED);
                Tr_a.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 7.5V ", -1);
                testobj.AddTest(Tr_a);
            }
            return bRet;
        }

        /// <summary>
        /// Walks msgs from istartind to the end and keeps QI control-error packets whose decoded
        /// value, read as a two's-complement byte, is -1, 0 or +1; for example a raw 0xFF counts as
        /// -1 and is kept. A start index equal to msgs.Count gives an empty list.
        /// </summary>
        public List<QIMsg> GetGarenteedpowerCEpakets(List<iMsg> msgs, int istartind)
        {
            List<QIMsg> powercontrolerrors = new List<QIMsg>();
            try
            {
                for (int i = istartind; i < msgs.Count; i++)
                {
                    QIMsg msgs_i = null;
                    if (msgs[i].msgCategory == MsgCategory.QI)
                    {
                        msgs_i = (QIMsg)msgs[i];

                        if (msgs_i.msgType == MsgType.ControlError)
                        {
                            // Packets with no decoded control-error element are skipped instead of
                            // failing the scan.
                            QIMsgElement ele = m_ObjComm.objhelper.GetQIdecodedElement(msgs_i.iMsgElements, MsgDecodedEnum.ControlError);
                            if (ele != null)
                            {
                                int CEval = QIHelper.ConvertTwosComplementByteToInteger((byte)ele.ParamValue);
                                if (CEval == 0 || CEval == 1 || CEval == -1)
                                {
                                    powercontrolerrors.Add(msgs_i);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return powercontrolerrors;
        }

        /// <summary>
        /// Returns the index of the first message starting at or after dtime, or msgs.Count when
        /// none does. Example: start times 1.0, 2.0, 3.0 give 2 for dtime 2.5 and 3 for dtime 4.0.
        /// An empty list gives 0.
        /// </summary>
        public int Getindexofmsgaftertime(List<iMsg> msgs, double dtime)
        {
            int iret = 0;
            if (msgs.Count > 0)
            {
                bool bvalfound = false;
                for (int i = 0; i < msgs.Count; i++)
                {
                    if (msgs[i].dStartTime >= dtime)
                    {
                        iret = i;
                        bvalfound = true;
                        break;
                    }
                }
                if (!bvalfound)
                    iret = msgs.Count;
            }
            return iret;
        }

        /// <summary>
        /// Finds the 75-ohm load assertion in the firmware assertion messages, takes the first
        /// stable phase with a packet indexed after it, and returns every message whose global
        /// index lies between that phase's first and last packets, inclusive. No assertion or no
        /// matching phase gives an empty list.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData,double Endload,double dmonitortime)
        {
            List<iMsg> msgs = new List<iMsg>();
            int startindex = 0;
            int endindex = 0;

            AssersionMsg assStartmsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.RPPmultiplier);

            if (assStartmsg != null)
            {
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Stable)
                    {
                        // The phase qualifies if any of its packets comes after the assertion, so
                        // the phase may begin before the load switch.
                        QIMsg qqqq = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);

                        if (qqqq != null)
                        {
                            // The range uses the phase's own first and last packets, not the
                            // packet found by the search above.
                            startindex = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                            endindex = QiPktData.QIPhaseControl[i].qIMsgs.Last().GlobalPktIndex;
                            break;
                        }
                    }
                }

                // Both indices must be above zero, so a phase whose first packet has global index
                // 0 yields an empty list too.
                if (startindex > 0 && endindex > 0)
                {
                    for (int i = 0; i < QiPktData.allmgs.Count; i++)
                    {
                        if (QiPktData.allmgs[i].GlobalPktIndex >= startindex && QiPktData.allmgs[i].GlobalPktIndex <= endindex)
                            msgs.Add(QiPktData.allmgs[i]);
                    }
                }
            }
            return msgs;
        }  

        /// <summary>
        /// Builds the three-step status sequence that ExecuteTestcase waits on: communication
        /// established through a control error, then the 127-ohm and 75-ohm load assertions,
        /// numbered 1 to 3 in that order.
        /// </summary>
        public StatusMessage AddStatusMsgs_D()
        {
            List<StatusMessageElement> smelements = new List<StatusMessageElement>();

            StatusMessageElement Msg1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.NONE);
            Msg1.strReceivedExpData = "Tester established Communication with BSUT.";
            // Only the first step has a not-received text, which is the prompt shown while the
            // tester has not yet made contact.
            Msg1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            smelements.Add(Msg1);

            StatusMessageElement Msg2 = new StatusMessageElement(MsgType.ASSERTION, true, 2, MsgDecodedEnum.NONE);
            Msg2.EloadinOhms = 127;
            Msg2.strReceivedExpData = "Tester draws Load of 127 ohms.";
            smelements.Add(Msg2);

            StatusMessageElement Msg3 = new StatusMessageElement(MsgType.ASSERTION, true, 3, MsgDecodedEnum.NONE);
            Msg3.EloadinOhms = 75;
            Msg3.strReceivedExpData = "Tester draws Load of 75 ohms.";
            smelements.Add(Msg3);

            // The 3 passed here equals the number of elements added above.
            StatusMessage stsmsgs = new StatusMessage(smelements, 3);
            return stsmsgs;
        }


        #endregion

    }
}
