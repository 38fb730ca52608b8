/*
 * Drives one guaranteed-load-power compliance test on the tester and then grades the captured
 * packet log. ExecuteTestcase starts the service, runs the test on the tester and waits up to five
 * minutes for the status messages built by AddStatusMsgs_6. It then stores the updated messages as
 * one QIvalidationhelper in qIvalidationhelpers, so it must run before ValidateTest, which reads
 * entry 0. ValidateSubtest6 cuts the log down to one PRELOAD phase with GetAppropiatePhasepackets
 * and looks for the 16, 8 and 5 ohm load steps in it. It then checks the control error packets
 * around those steps and takes a rectified voltage reading through GetGarenteedpowerCEpakets and
 * Getindexofmsgaftertime.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test case object that the framework drives through the iTestCase members; testCase has to be
    /// assigned before either ExecuteTestcase or ValidateTest is called, because both dereference
    /// it.
    /// </summary>
    class TD_6_2_13_Guaranteed_Load_Power_23f : iTestCase
    {
        /// <summary>
        /// Comm configuration fetched in the constructor; ValidateSubtest6 uses this field directly
        /// while ExecuteTestcase goes through the ObjComm property, so replacing the property value
        /// also changes what validation uses.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase; it stays null until the caller assigns it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured runs: ExecuteTestcase appends one entry per selected run, and ValidateTest
        /// grades only the first entry.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #region Accessors

        /// <summary>
        /// Descriptor of the test being run; its TestId names the service session and its
        /// TestResultObject collects every subtest result.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Object to access Communication
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// List shared between execution and validation; an empty list makes ValidateTest report
        /// ERROR.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion Accessors

        /// <summary>
        /// Takes the shared comm configuration with argument false and starts with an empty capture
        /// list, so ValidateTest before any execution falls into its ERROR branch.
        /// </summary>
        public TD_6_2_13_Guaranteed_Load_Power_23f()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Runs the tester sequence when the test is selected and saves the messages received for
        /// later validation; the service is stopped on both paths, whether or not the test was
        /// selected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool iRetVal = false;
            // Opens the service session under the test id; Stop_Service below closes it under the
            // same id.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(13, CoilType.WPC_BPP, SectionID._9v_to_12v, false, true, null, false, -1, true, 0, false, false);
                // Phase manipulation is requested first with the EPP coil type and then, after the
                // wait, with the BPP coil type that the test was started with.
                ObjComm.Pol_UserInteractions(TestAction.MANIPULATE_PHASE, CoilType.WPC_EPP, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.MANIPULATE_PHASE, CoilType.WPC_BPP, true, true);
                /*Waiting for 5 mins to get the update*/
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_6());
                // The captured messages are tagged as BPP with no compliance subtest;
                // ValidateSubtest6 later reads their phase control, assertion and full message
                // lists.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC_BPP));
            }

            // Runs even when the test was not selected, so every Start_Service above has a
            // matching stop.
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            return iRetVal;
        }
        /// <summary>
        /// Grades the first captured run in auto mode only; in manual mode nothing is written to
        /// the result object.
        /// </summary>
        public bool ValidateTest()
        {
            bool iRetVal = false;
            if (!ModuleHelper.IsManualMode)/*validation only for auto mode*/
            {
                // An empty list means ExecuteTestcase did not capture anything, for example
                // because the test was not selected.
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidateSubtest6(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes back the result that ValidateSubtest6 left on the result object, so
                    // that overall result is pushed through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return iRetVal;
        }

        /// <summary>
        /// Builds nine subtest results and adds them to testobj in the order 1, 2, 3, 4, 6, 7, 8,
        /// 5, 9. Subtest 5 is added only when subtest 9 finds ten good control error packets after
        /// the 5 ohm load. When communication fails, only subtest 1 is added; when the phase window
        /// is empty, only subtests 1 and 9 are added.
        /// </summary>
        public bool ValidateSubtest6(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool iRetVal = false;
            // Subtests 6, 7 and 8 share one description and differ only in their index: 6 covers
            // packets before the 16 ohm load, 7 the packets between 16 and 8 ohms, and 8 the
            // packets between 8 and 5 ohms.
            QITestResult subtest1 = new QITestResult("TD 6_2_13_23(f) : Establish Communication with BSUT and Regulate Vr(5V) ", 1);
            QITestResult subtest2 = new QITestResult("TD 6_2_13_23(f) : Set TPR to 16ohms Load ", 2);
            QITestResult subtest3 = new QITestResult("TD 6_2_13_23(f) : Set TPR to 8ohmsLoad", 3);
            QITestResult subtest4 = new QITestResult("TD 6_2_13_23(f) : Set TPR to 5ohmsLoad", 4);
            QITestResult subtest5 = new QITestResult("TD 6_2_13_23(f) : Measure rectified voltage Vr", 5);
            QITestResult subtest6 = new QITestResult("TD 6_2_13_23(f) : Verify control error packets", 6);
            QITestResult subtest7 = new QITestResult("TD 6_2_13_23(f) : Verify control error packets", 7);
            QITestResult subtest8 = new QITestResult("TD 6_2_13_23(f) : Verify control error packets", 8);
            QITestResult subtest9 = new QITestResult("TD 6_2_13_23(f) : Verify control error packets after applying 5 ohms Load", 9);
            // Communication check on the phase control data with arguments 5 and 2; on success
            // subtest1 is added with whatever result the helper gave it, and on failure it is
            // marked ERROR in the else branch.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(subtest1, QiPktData.QIPhaseControl, 5, 2, false))
            {
                testobj.AddTest(subtest1);
                /*get the filtered the guranteed power msgs*/
                List<iMsg> qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 5, 120);
                // An empty window means no PRELOAD phase contained packets after a 5 ohm load
                // step.
                if (qigarenteedpowermsgs.Count > 0)
                {
                    // Negotiation packets go into their own list because the control error checks
                    // for subtests 6 to 8 only look at these.
                    var qinegopackets = new List<QIMsg>();
                    foreach (var msg in qigarenteedpowermsgs)
                    {
                        if (msg.msgCategory == MsgCategory.NEGOTIATE)
                        {
                            qinegopackets.Add((QIMsg)msg);
                        }
                    }
                    // Cast<AssersionMsg> assumes every ASSERTION_PING message in the window is an
                    // AssersionMsg instance, otherwise the cast throws.
                    var assloadmsgs = qigarenteedpowermsgs.FindAll((x => x.msgCategory == MsgCategory.ASSERTION_PING)).Cast<AssersionMsg>().ToList();

                    // The 8 and 5 ohm lookups below pass the previous load (16, then 8) as an
                    // extra argument, but this first lookup does not.
                    var asr16ohms = m_ObjComm.objhelper.GetloadMessage(assloadmsgs, 16, EloadMode.MODE1);
                    if (asr16ohms != null)
                    {
                        subtest2.UpdateTestResult(TestResult.PASS);
                        subtest2.UpdateTestDesc("TPR_6 Switched its load to 16ohms at: " + ModuleHelper.FormatTime(asr16ohms.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(subtest2, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr16ohms.dStartTime.ToString(), "16", Measurement_Unit.Ohms, "None"));
                    }
                    else
                    {
                        subtest2.UpdateTestResult(TestResult.ERROR);
                        subtest2.UpdateTestDesc("TPR_6 could not switched its load to 16ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(subtest2);
                    if (asr16ohms != null)
                    {
                        // Only control error packets that start before the 16 ohm step count as
                        // the steady state under the starting load.
                        var prloadmsgs = qinegopackets.FindAll(x => x.msgType == MsgType.ControlError && x.dStartTime < asr16ohms.dStartTime);
                        // Asks for 10 consecutive control error values from the set -1, 0, +1; a
                        // null result and a shorter result are both reported as ERROR.
                        var required_10CE_pkts = m_ObjComm.objhelper.GetMaxConsitiveCEVal(prloadmsgs, 10, new List<double>() { -1, 0, +1 });
                        if (required_10CE_pkts != null)
                        {
                            if (required_10CE_pkts.Count >= 10)
                            {
                                subtest6.UpdateTestDesc("Sequence of Control Error packets with -1, 0, +1 sent before " + asr16ohms.MsgDesc);
                                subtest6.UpdateTestResult(TestResult.PASS);
                                ModuleHelper.Map_TestResult_Index_Timing(subtest6, required_10CE_pkts.First().GlobalPktIndex, required_10CE_pkts.First().dStartTime, required_10CE_pkts.Last().dStopTime);
                            }
                            else
                            {
                                subtest6.UpdateTestDesc("Control Error packets with -1, 0, +1 count before " + asr16ohms.MsgDesc + " load is less than 10");
                                subtest6.UpdateTestResult(TestResult.ERROR);
                                // With too few packets, the subtest is pinned to the 16 ohm step
                                // as a zero-length span, start time to start time.
                                ModuleHelper.Map_TestResult_Index_Timing(subtest6, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStartTime);
                            }
                        }
                        else
                        {
                            subtest6.UpdateTestDesc("10 Control Error packets with -1, 0, +1 was not found before " + asr16ohms.MsgDesc);
                            subtest6.UpdateTestResult(TestResult.ERROR);
                            ModuleHelper.Map_TestResult_Index_Timing(subtest6, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStartTime);
                        }
                    }
                    else
                    {
                        subtest6.UpdateTestDesc("Load 16ohms was not applied");
                        subtest6.UpdateTestResult(TestResult.ERROR);
                    }
                    /*get 8ohms details*/
                    var asr8ohms = m_ObjComm.objhelper.GetloadMessage(assloadmsgs, 8, EloadMode.MODE1, 16);
                    // A missing 8 ohm step still lets the 5 ohm lookup run, but subtest7 and
                    // subtest8 then both report ERROR.
                    if (asr8ohms != null)
                    {
                        subtest3.UpdateTestResult(TestResult.PASS);
                        subtest3.UpdateTestDesc("TPR_6 Switched its load to 8ohms at:" + ModuleHelper.FormatTime(asr8ohms.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(subtest3, asr8ohms.GlobalPktIndex, asr8ohms.dStartTime, asr8ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr8ohms.dStartTime.ToString(), "8", Measurement_Unit.Ohms, "None"));
                    }
                    else
                    {
                        subtest3.UpdateTestResult(TestResult.ERROR);
                        subtest3.UpdateTestDesc("TPR_6 could not switched its load to 8ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(subtest3);
                    // Subtest7 needs both ends of the interval; the missing load that is checked
                    // first decides the message.
                    if (asr16ohms != null)
                    {
                        if (asr8ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(subtest7, qinegopackets, asr16ohms, asr8ohms);
                        }
                        else
                        {
                            subtest7.UpdateTestDesc("Load 8ohms was not applied");
                            subtest7.UpdateTestResult(TestResult.ERROR);
                        }
                    }
                    else
                    {
                        subtest7.UpdateTestDesc("Load 16ohms was not applied");
                        subtest7.UpdateTestResult(TestResult.ERROR);
                    }


                    /*get 5ohms details*/
                    var ass5ohms = m_ObjComm.objhelper.GetloadMessage(assloadmsgs, 5, EloadMode.MODE1, 8);
                    // Same pattern as the 16 and 8 ohm steps: PASS with time, index and a load
                    // resistance measurement, or ERROR.
                    if (ass5ohms != null)
                    {
                        subtest4.UpdateTestResult(TestResult.PASS);
                        subtest4.UpdateTestDesc("TPR_6 Switched its load to 5ohms at:" + ModuleHelper.FormatTime(ass5ohms.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(subtest4, ass5ohms.GlobalPktIndex, ass5ohms.dStartTime, ass5ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", ass5ohms.dStartTime.ToString(), "5", Measurement_Unit.Ohms, "None"));
                    }
                    else
                    {
                        subtest4.UpdateTestResult(TestResult.ERROR);
                        subtest4.UpdateTestDesc("TPR_6 could not switched its load to 5ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(subtest4);
                    // Subtest8 needs both the 8 and 5 ohm steps, because ValidateCEbetweenLoad
                    // checks the packets between the two steps.
                    if (asr8ohms != null)
                    {
                        if (ass5ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(subtest8, qinegopackets, asr8ohms, ass5ohms);
                        }
                        else
                        {
                            subtest8.UpdateTestDesc("Load 5ohms was not applied");
                            subtest8.UpdateTestResult(TestResult.ERROR);
                        }
                    }
                    else
                    {
                        subtest8.UpdateTestDesc("Load 8ohms was not applied");
                        subtest8.UpdateTestResult(TestResult.ERROR);
                    }

                    // Subtests 6 to 8 are added only now, after all three load steps have been
                    // evaluated, so they come after subtests 2 to 4 in the result list.
                    testobj.AddTest(subtest6);
                    testobj.AddTest(subtest7);
                    testobj.AddTest(subtest8);


                    /*measure voltage*/
                    double dvoltage = 0;
                    // Without the 5 ohm step there is no reference time for the settling check, so
                    // subtest9 becomes ERROR and subtest5 is never added.
                    if (ass5ohms != null)
                    {
                        // Keeps control error packets that start after the 5 ohm step and before
                        // the stop time of the last packet in the window; the window's last packet
                        // itself is included only if it starts before its own stop time.
                        var msgsafter10mins = qigarenteedpowermsgs.FindAll((x => x.msgCategory == MsgCategory.NEGOTIATE && x.dStartTime > ass5ohms.dStartTime && x.dStartTime < qigarenteedpowermsgs.Last().dStopTime)).Cast<QIMsg>().ToList().FindAll(x => x.msgType == MsgType.ControlError);
                        if (msgsafter10mins.Count >= 10)
                        {
                            // The Count >= 10 check above only says there are enough packets; this
                            // call looks for 10 consecutive values in the -1, 0, +1 set.
                            var CEttodetect = m_ObjComm.objhelper.GetMaxConsitiveCEVal(msgsafter10mins, 10, new List<double>() { -1, 0, +1 });
                            if (CEttodetect != null)
                            {
                                if (CEttodetect.Count >= 10)
                                {
                                    ModuleHelper.Map_TestResult_Index_Timing(subtest9, CEttodetect.Last().GlobalPktIndex, CEttodetect.First().dStartTime, CEttodetect.Last().dStopTime);
                                    subtest9.UpdateTestDesc("Tester sent Sequence of Control Error packets with -1, 0, +1 sent after applying 5ohms");
                                    subtest9.UpdateTestResult(TestResult.PASS);
                                    // The search index is the first message starting at or after
                                    // the last packet of the ten-packet run, so that packet is the
                                    // first candidate. For start times [1.0, 2.0, 3.0] and a time
                                    // of 2.0 the index is 1.
                                    var qims = GetGarenteedpowerCEpakets(qigarenteedpowermsgs, Getindexofmsgaftertime(qigarenteedpowermsgs, CEttodetect.Last().dStartTime));
                                    QIMsg qifinalvpacket = null;
                                    // Takes a reading after each candidate packet in turn and
                                    // stops at the first one inside 4.9 to 5.1. If none fits,
                                    // dvoltage keeps the last reading, so readings 4.7 then 4.8
                                    // report 4.8 as FAIL.
                                    for (int i = 0; i < qims.Count; i++)
                                    {
                                        // The reading is taken 0.1 after the packet's stop time,
                                        // using channel argument 2 and window argument 0.02.
                                        dvoltage = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, (qims[i].dStopTime + 0.1), 0.02);
                                        if (dvoltage >= 4.9 && dvoltage <= 5.1)
                                        {
                                            qifinalvpacket = qims[i];
                                            break;
                                        }
                                    }
                                    // With no candidate packets, no result is set here, yet
                                    // subtest5 is still added below.
                                    if (qims?.Count > 0)
                                    {
                                        if (qifinalvpacket == null)
                                        {
                                            // A reading of exactly 0 is treated as no measurement
                                            // (ERROR), not as a voltage out of range (FAIL).
                                            if (dvoltage != 0)
                                            {
                                                subtest5.UpdateTestResult(TestResult.FAIL);
                                                subtest5.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(dvoltage) + " Limits [4.9V ~ 5.1V]");
                                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", qims.Last().dStartTime.ToString(), dvoltage.ToString(), Measurement_Unit.Volt, "None"));
                                            }
                                            else
                                            {
                                                subtest5.UpdateTestResult(TestResult.ERROR);
                                                subtest5.UpdateTestDesc("Tester unable to measure rectified");
                                            }
                                        }
                                        else
                                        {
                                            subtest5.UpdateTestResult(TestResult.PASS);
                                            subtest5.UpdateTestDesc("TPR regulated Rectified voltage Vr to 5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(dvoltage) + " Limits [4.9V ~ 5.1V], Measured time is: " + ModuleHelper.FormatTime(qifinalvpacket.dStopTime + 0.1));
                                            ModuleHelper.Map_TestResult_Index_Timing(subtest5, qifinalvpacket.GlobalPktIndex, qifinalvpacket.dStartTime, qifinalvpacket.dStopTime);
                                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", qifinalvpacket.dStartTime.ToString(), dvoltage.ToString(), Measurement_Unit.Volt, "None"));
                                        }

                                    }
                                    // Subtest5 is added only on this path, after subtests 6 to 8,
                                    // so its place in the list depends on subtest9 passing.
                                    testobj.AddTest(subtest5);
                                }
                                else
                                {
                                    subtest9.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[4.9V ~ 5.1V]");
                                    subtest9.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                subtest9.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[4.9V ~ 5.1V]");
                                subtest9.UpdateTestResult(TestResult.FAIL);
                            }
                        }
                        else
                        {
                            subtest9.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[4.9V ~ 5.1V]");
                            subtest9.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        subtest9.UpdateTestDesc("Tester failed to apply 5ohms");
                        subtest9.UpdateTestResult(TestResult.ERROR);
                    }

                    // Subtest9 is added on every path inside the non-empty window branch,
                    // whichever way the 5 ohm checks went.
                    testobj.AddTest(subtest9);
                }
                else
                {
                    // An empty window leaves subtests 2 to 8 out of the result list, and only the
                    // power-removal error is recorded.
                    subtest9.UpdateTestDesc("BSUT removed power signal before applying 5 ohms load");
                    subtest9.UpdateTestResult(TestResult.ERROR);
                    testobj.AddTest(subtest9);
                }
            }
            else
            {
                subtest1.UpdateTestResult(TestResult.ERROR);
                subtest1.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 5V ");
                testobj.AddTest(subtest1);
            }

            return iRetVal;
        }



        /// <summary>
        /// Gathers the negotiation control error packets from istartind to the end of msgs whose
        /// decoded value is -1, 0 or +1; any exception ends the scan and the packets gathered so
        /// far are returned.
        /// </summary>
        public List<QIMsg> GetGarenteedpowerCEpakets(List<iMsg> msgs, int istartind)
        {
            List<QIMsg> qInitGarenteedpowerpkts = new List<QIMsg>();
            try
            {
                for (int i = istartind; i < msgs.Count; i++)
                {
                    QIMsg qiMsg = null;
                    if (msgs[i].msgCategory == MsgCategory.NEGOTIATE)
                    {
                        qiMsg = (QIMsg)msgs[i];
                        if (qiMsg.msgType == MsgType.ControlError)
                        {
                            // Packets without a decoded CONTROL_ERROR element are skipped rather
                            // than counted as a value of 0.
                            var hsmsgelem = m_ObjComm.objhelper.GetQIdecodedElement(qiMsg.iMsgElements, MsgDecodedEnum.CONTROL_ERROR);
                            if (hsmsgelem != null)
                            {
                                // The parameter is read as a signed byte in two's complement, so
                                // 0xFF gives -1 and 0x01 gives +1.
                                int icerroval = QIHelper.ConvertTwosComplementByteToInteger((byte)hsmsgelem.ParamValue);
                                if (icerroval == 0 || icerroval == 1 || icerroval == -1)
                                {
                                    qInitGarenteedpowerpkts.Add(qiMsg);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
            return qInitGarenteedpowerpkts;
        }


        /// <summary>
        /// Returns the index of the first message whose start time is at or after dtime. It returns
        /// msgs.Count when there is none, and 0 for an empty list, so the result is always a valid
        /// start for a forward loop.
        /// </summary>
        public int Getindexofmsgaftertime(List<iMsg> msgs, double dtime)
        {
            int iretind = 0;
            if (msgs.Count > 0)
            {
                bool bfound = false;
                for (int i = 0; i < msgs.Count; i++)
                {
                    // The search assumes start times increase along the list; it returns the first
                    // match, not the closest one.
                    if (msgs[i].dStartTime >= dtime)
                    {
                        iretind = i;
                        bfound = true;
                        break;
                    }
                }
                // Returning Count makes GetGarenteedpowerCEpakets run zero iterations and give an
                // empty list.
                if (!bfound)
                {
                    iretind = msgs.Count;
                }
            }
            return iretind;
        }
        /// <summary>
        /// Returns the messages of the first PRELOAD phase that still has packets after the Endload
        /// step, bounded by that phase's first and last GlobalPktIndex; dmonitortime is not read
        /// here.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            List<iMsg> selectedmsgs = new List<iMsg>();
            int iallmsgs_startind = 0, iallmsgs_Endind = 0;
            // Looks up the load step in the full assertion list, not in the phase packets, to find
            // the anchor index.
            var Assltmsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.MODE1);
            if (Assltmsg != null)
            {
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    // Phases are scanned in list order and the first PRELOAD phase holding a
                    // packet after the anchor is taken whole, including its packets before the
                    // anchor.
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.PRELOAD)
                    {
                        // Find assumes qIMsgs is non-empty once a match exists; First and Last
                        // below then give the bounds.
                        var findednextmsg = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > Assltmsg.GlobalPktIndex);
                        if (findednextmsg != null)
                        {
                            iallmsgs_startind = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                            iallmsgs_Endind = QiPktData.QIPhaseControl[i].qIMsgs.Last().GlobalPktIndex;
                            break;
                        }
                    }
                }
                // A bound of 0 is read as not found, so a phase whose first packet has
                // GlobalPktIndex 0 also yields an empty list.
                if (iallmsgs_startind > 0 && iallmsgs_Endind > 0)
                {
                    // Bounds are inclusive: for bounds 100 and 250, every message with index 100
                    // to 250 in allmgs is kept in allmgs order.
                    for (int i = 0; i < QiPktData.allmgs.Count; i++)
                    {
                        if (QiPktData.allmgs[i].GlobalPktIndex >= iallmsgs_startind && QiPktData.allmgs[i].GlobalPktIndex <= iallmsgs_Endind)
                        {
                            selectedmsgs.Add(QiPktData.allmgs[i]);
                        }
                    }
                }
            }
            return selectedmsgs;
        }
        /// <summary>
        /// Adding the Messages for the testcase status list,to update the valid counts of different messages
        /// new messages added need to be udated with testcase number
        /// </summary>
        public StatusMessage AddStatusMsgs_6()
        {
            // Elements are identified by the numbers 1 to 4; the StatusMessage count below must
            // match the four entries added here.
            List<StatusMessageElement> StatusList = new List<StatusMessageElement>();
            // First element follows control error packets and carries the wording for
            // communication found or not yet found; only this one sets a not-received text.
            var m3n1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.DEVICE_TYPE);
            m3n1.strReceivedExpData = "Tester established Communication with BSUT.";
            m3n1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusList.Add(m3n1);
            // Assertion ping elements 2 to 4 are told apart by EloadinOhms, 16, 8 and 5, the same
            // load order that ValidateSubtest6 searches for.
            var m3n2 = new StatusMessageElement(MsgType.ASSERTION_PING, true, 2, MsgDecodedEnum.DEVICE_TYPE);
            m3n2.EloadinOhms = 16;
            m3n2.strReceivedExpData = "Tester draws Load of 16 ohms.";
            StatusList.Add(m3n2);
            var m3n3 = new StatusMessageElement(MsgType.ASSERTION_PING, true, 3, MsgDecodedEnum.DEVICE_TYPE);
            m3n3.EloadinOhms = 8;
            m3n3.strReceivedExpData = "Tester draws Load of 8 ohms.";
            StatusList.Add(m3n3);
            var m3n4 = new StatusMessageElement(MsgType.ASSERTION_PING, true, 4, MsgDecodedEnum.DEVICE_TYPE);
            m3n4.EloadinOhms = 5;
            m3n4.strReceivedExpData = "Tester draws Load of 5 ohms.";
            StatusList.Add(m3n4);
            // Built once per ExecuteTestcase call and passed to waitforvalidMsgs during the
            // five-minute wait.
            return new StatusMessage(StatusList, 4);
        }
    }
}
