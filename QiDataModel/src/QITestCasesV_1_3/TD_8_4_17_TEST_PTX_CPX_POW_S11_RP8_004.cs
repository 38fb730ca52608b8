/*
 * Runs and checks a test in which the tester is started with command 17 on a SmallSprung coil. The
 * tester must send three RP (BSUT_STATUS) packets and then an RP8 (SignalStrength) packet in place
 * of the fourth RP, after which the power signal must be removed. ExecuteTestcase captures the
 * session into one QIvalidationhelper, waiting on the Ping, RP8 and RP status messages from
 * AddStatusMsgs. ValidateTest() passes the first helper to the two-argument overload. That
 * overload builds a list of RP and RP8 packets from the calibration phase and the following power
 * transfer phase, then searches the list for the RP-RP-RP-RP8 pattern. It then measures
 * T_terminate from the matched RP8 to an ENDPT1 packet in a CFGActive phase. When that gap exceeds
 * the limit, it falls back to the DC power trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using System.Windows.Forms;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_17_TEST_PTX_CPX_POW_S11_RP8_004 : QITestCases.iTestCase
    {
        /// <summary>
        /// The tester communication object used by every step. The validation reaches its packet
        /// helpers through objhelper and records the T_terminate measurement in its
        /// m_MeasurementObj list.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QiDataModel.QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// The constructor leaves this null. It must be assigned before ExecuteTestcase or
        /// ValidateTest is called, because both read TestId and TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;
        public QiDataModel.TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// ExecuteTestcase appends one entry per selected run. ValidateTest() reads only the entry
        /// at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        public TD_8_4_17_TEST_PTX_CPX_POW_S11_RP8_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(); //Initialize communication object
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region ExecuteTestcase()
        /// <summary>
        /// Start_Service and Stop_Service bracket the call even when the case is not selected. In
        /// that case no helper is stored, and ValidateTest() reports NA.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bReturnVal = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                //Place the Tx AC Electrodes needed for this test case;
                //Start the test by sending command 17
                ObjComm.StartTestCase_V_1_3(17, CoilType.SmallSprung);
                // Adjust the coil to get proper detection.  
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, CoilType.SmallSprung);
                ObjComm.WaitFor(500);
                //Take out the BSUT from page - simulated message for missing BSUT
                ObjComm.Pol_UserInteractions(TestAction.MoveCoilAway, CoilType.SmallSprung);
                //Collect all messages
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The captured messages are wrapped with no compliance subtest and the SmallSprung
                // coil type, and become ValidateTest()'s input.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SmallSprung));
            }

            ObjComm.Stop_Service(testCase.TestId);
            return bReturnVal;
        }
        #endregion

        #region ValidateTest(()
        /// <summary>
        /// ExecuteTestcase must run first. In manual mode this leaves the case result untouched.
        /// </summary>
        public bool ValidateTest()
        {
            bool bReturnVal = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bReturnVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the overload has added its sub-tests, this writes the result object's
                    // current TestResult back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty helper list means nothing was captured, so the whole case becomes
                    // NA with a re-run hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bReturnVal;
        }
        #endregion

        #region ValidateTest()
        /// <summary>
        /// Up to three sub-tests are added: iTest1 for the phases, iTest2 for the RP-RP-RP-RP8
        /// pattern and iTest3 for T_terminate. Each later one is reached only when the earlier
        /// checks found their phase or enough packets. Any failure stops the chain with an NA entry
        /// that explains what was missing.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            Boolean bRetVal = false;
            try
            {
                // Step 1: Verify Atleast 4 RP packets were sent by the BSUT n Power transfer phase before Tester sends command 17
                QITestResult iTest1 = new QITestResult("TD_8_4_17 : Verify Power Transfer Phase", QITestResult.Teststatus.Test1);
                QITestResult iTest2 = new QITestResult("TD_8_4_17 : Verify RP8 packet", QITestResult.Teststatus.Teste1);
                QITestResult iTest3 = new QITestResult("TD_8_4_17 : Measure T_terminate", QITestResult.Teststatus.Teste2);

                // Finds the power transfer phase that the later lookups are indexed from. A null
                // result ends validation with iTest1 as NA.
                QIPhaseControl objQIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1, MsgType.SignalStrength);
                if (objQIPhase != null)
                {
                    iTest1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(iTest1);
                    //take last 3 RP packets in Power transfer phase + fourth RP8.
                    QIPhaseControl objQIPhaseCalibration = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Calibration, objQIPhase.index);
                    if (objQIPhaseCalibration != null)
                    {
                        List<QIMsg> objConsecutiveqimsgs = new List<QIMsg>();
                        // Keeps every RP8, and keeps an RP only when the next message is
                        // BSUT-decoded. The bounds check stops an RP in the last slot from reading
                        // past the list. For example, calibration messages RP, decoded, RP, RP8
                        // keep the first RP and the RP8 but drop the second RP.
                        for (int iPackets = 0; iPackets < objQIPhaseCalibration.qIMsgs.Count; iPackets++)
                        {
                            if ((((objQIPhaseCalibration.qIMsgs[iPackets].msgType) == (MsgType.BSUT_STATUS)) && (iPackets + 1 < objQIPhaseCalibration.qIMsgs.Count) && ((objQIPhaseCalibration.qIMsgs[iPackets + 1].msgCategory) == (MsgCategory.BSUTDECODED))) ||
                                    (objQIPhaseCalibration.qIMsgs[iPackets].msgType == MsgType.SignalStrength))
                                objConsecutiveqimsgs.Add(objQIPhaseCalibration.qIMsgs[iPackets]);

                        }
                        // Appends every RP and RP8 from the power transfer phase without the
                        // decoded check. The list therefore holds only these two types,
                        // calibration packets first, and the search below relies on that.
                        objConsecutiveqimsgs.AddRange(objQIPhase.qIMsgs.FindAll(x => ((x.msgType == MsgType.BSUT_STATUS) || (x.msgType == MsgType.SignalStrength))));

                        List<QIMsg> objqimsgs = new List<QIMsg>();
                        objqimsgs.AddRange(objConsecutiveqimsgs);

                        // Four packets is the smallest possible RP-RP-RP-RP8 window. A shorter
                        // list gives iTest2 NA, and no T_terminate check follows.
                        if (objqimsgs.Count >= 4)
                        {
                            QIMsg objRP8 = null;
                            // The search has two variants, chosen by whether the list opens with
                            // an RP or an RP8.
                            if (objqimsgs[0].msgType == MsgType.BSUT_STATUS)
                            {
                                // In the RP-first variant each window is four packets starting at
                                // an RP, and a window starting at an RP8 is skipped. A full match
                                // jumps past the window and keeps scanning, so a later match
                                // replaces objRP8. For example, RP,RP,RP,RP8,RP,RP,RP,RP8 matches
                                // at index 0 and then at index 4, keeping the RP8 at index 7.
                                for (int iPackets = 0; iPackets < objqimsgs.Count - 3; iPackets++)
                                {
                                    if (objqimsgs[iPackets].msgType == MsgType.BSUT_STATUS)
                                    {
                                        if (objqimsgs[iPackets + 1].msgType == MsgType.BSUT_STATUS)
                                        {
                                            if (objqimsgs[iPackets + 2].msgType == MsgType.BSUT_STATUS)
                                            {
                                                if (objqimsgs[iPackets + 3].msgType == MsgType.SignalStrength)
                                                {
                                                    objRP8 = objqimsgs[iPackets + 3];
                                                    iTest2.UpdateTestResult(TestResult.PASS);
                                                    iTest2.UpdateTestDesc("Tester sent sequence of RP-RP-RP-RP8, at " + ModuleHelper.FormatTime(objqimsgs[iPackets].dStartTime));
                                                    ModuleHelper.Map_TestResult_Index_Timing(iTest2, objqimsgs[iPackets].GlobalPktIndex, objqimsgs[iPackets].dStartTime, objqimsgs[iPackets].dStopTime);
                                                    iPackets += 3;
                                                    
                                                }
                                                else
                                                {
                                                    // Since the list holds only RP and RP8, a miss here
                                                    // means a fourth RP was sent instead of an RP8. That
                                                    // is the one FAIL outcome, and it ends the search.
                                                    iTest2.UpdateTestResult(TestResult.FAIL);
                                                    iTest2.UpdateTestDesc("RP8 packet is not inserted in place of fourth RP packet");
                                                    iTest2.UpdateTestDesc("Tester sent sequence of RP-RP-RP-RP, at " + ModuleHelper.FormatTime(objqimsgs[iPackets].dStartTime));
                                                    ModuleHelper.Map_TestResult_Index_Timing(iTest2, objqimsgs[iPackets].GlobalPktIndex, objqimsgs[iPackets].dStartTime, objqimsgs[iPackets].dStopTime);
                                                    break;
                                                }

                                            }
                                            else
                                            {
                                                // An RP8 arriving after only two RPs ends the search
                                                // with NA rather than FAIL.
                                                iTest2.UpdateTestResult(TestResult.NA);
                                                iTest2.UpdateTestDesc("Tester sent sequence of RP-RP-RP8, at " + ModuleHelper.FormatTime(objqimsgs[iPackets].dStartTime));
                                                ModuleHelper.Map_TestResult_Index_Timing(iTest2, objqimsgs[iPackets].GlobalPktIndex, objqimsgs[iPackets].dStartTime, objqimsgs[iPackets].dStopTime);
                                                break;
                                            }

                                        }
                                        else
                                        {
                                            // Likewise, an RP8 directly after the first RP ends
                                            // the search with NA.
                                            iTest2.UpdateTestResult(TestResult.NA);
                                            iTest2.UpdateTestDesc("Tester sent sequence of RP-RP8, at " + ModuleHelper.FormatTime(objqimsgs[iPackets].dStartTime));
                                            ModuleHelper.Map_TestResult_Index_Timing(iTest2, objqimsgs[iPackets].GlobalPktIndex, objqimsgs[iPackets].dStartTime, objqimsgs[iPackets].dStopTime);
                                            break;
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // In the RP8-first variant each window is five packets: any packet
                                // at i, RPs at i+1 to i+3, and the RP8 at i+4. For example,
                                // RP8,RP,RP,RP,RP8 matches at i=0 and keeps index 4. With exactly
                                // four packets the loop never runs, so objRP8 stays null.
                                for (int iPackets = 0; iPackets < objqimsgs.Count - 4; iPackets++)
                                {
                                    if (objqimsgs[iPackets+1].msgType == MsgType.BSUT_STATUS)
                                    {
                                        if (objqimsgs[iPackets + 2].msgType == MsgType.BSUT_STATUS)
                                        {
                                            if (objqimsgs[iPackets + 3].msgType == MsgType.BSUT_STATUS)
                                            {
                                                if (objqimsgs[iPackets + 4].msgType == MsgType.SignalStrength)
                                                {
                                                    objRP8 = objqimsgs[iPackets + 4];
                                                    iTest2.UpdateTestResult(TestResult.PASS);
                                                    iTest2.UpdateTestDesc("Tester sent sequence of RP-RP-RP-RP8 at " + ModuleHelper.FormatTime(objqimsgs[iPackets+1].dStartTime));
                                                    // The jump plus the loop increment moves the next
                                                    // window to start at the packet after the matched
                                                    // RP8.
                                                    iPackets += 4;
                                                }
                                                else
                                                {
                                                    // A fourth RP in place of the RP8 is a FAIL, and the
                                                    // search stops.
                                                    iTest2.UpdateTestResult(TestResult.FAIL);
                                                    iTest2.UpdateTestDesc("RP8 packet is not inserted in place of fourth RP packet");
                                                    iTest2.UpdateTestDesc("Tester sent sequence is RP-RP-RP-RP, at " + ModuleHelper.FormatTime(objqimsgs[iPackets + 1].dStartTime));
                                                    ModuleHelper.Map_TestResult_Index_Timing(iTest2, objqimsgs[iPackets + 1].GlobalPktIndex, objqimsgs[iPackets + 1].dStartTime, objqimsgs[iPackets + 1].dStopTime);
                                                    break;
                                                }

                                            }
                                            else
                                            {
                                                iTest2.UpdateTestResult(TestResult.NA);
                                                iTest2.UpdateTestDesc("Tester sent sequence of RP-RP-RP-RP, at " + ModuleHelper.FormatTime(objqimsgs[iPackets+1].dStartTime));
                                                ModuleHelper.Map_TestResult_Index_Timing(iTest2, objqimsgs[iPackets + 1].GlobalPktIndex, objqimsgs[iPackets + 1].dStartTime, objqimsgs[iPackets + 1].dStopTime);
                                                break;
                                            }

                                        }
                                        else
                                        {
                                            iTest2.UpdateTestResult(TestResult.NA);
                                            iTest2.UpdateTestDesc("Tester sent sequence of RP-RP-RP8, at " + ModuleHelper.FormatTime(objqimsgs[iPackets+1].dStartTime));
                                            ModuleHelper.Map_TestResult_Index_Timing(iTest2, objqimsgs[iPackets + 1].GlobalPktIndex, objqimsgs[iPackets + 1].dStartTime, objqimsgs[iPackets + 1].dStopTime);
                                            break;
                                        }

                                    }
                                    else
                                    {
                                        // An RP8 at i+1 stops the search at once with NA, so a
                                        // list opening with two RP8s is never scanned further.
                                        iTest2.UpdateTestResult(TestResult.NA);
                                        iTest2.UpdateTestDesc("Tester sent sequence of RP-RP8, at " + ModuleHelper.FormatTime(objqimsgs[iPackets+1].dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(iTest2, objqimsgs[iPackets + 1].GlobalPktIndex, objqimsgs[iPackets+1].dStartTime, objqimsgs[iPackets + 1].dStopTime);
                                        break;
                                    }
                                }
                            }                            
                            // iTest2 is added whatever the search found. If no window matched and
                            // nothing broke out, its result is not updated here.
                            qITest.AddTest(iTest2);

                            // Step 2: Check Power signal removed from the coil upon receiving RP8
                            QIPhaseControl objCFGQIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CFGActive, objQIPhase.index, 0, MsgType.EndPT_DATA);
                            if (objCFGQIPhase != null)
                            {
                                // When RP8 was sent but objCmd8 is missing, iTest3 is reported as NA.
                                QIMsg objCmd8 = ObjComm.objhelper.GetExpectedPacketfromPhase(objCFGQIPhase, MsgType.ENDPT1, 1);

                                //Step 3. Calculate T_Terminte and validate the same
                                double dTimeDiff = 0.0;
                                // An RP8 was matched but no ENDPT1 packet was found, so the end
                                // point for T_terminate is missing.
                                if (objRP8 != null && objCmd8 == null)
                                {
                                    iTest3.UpdateTestResult(TestResult.NA);
                                    iTest3.UpdateTestDesc("BSUT didn't removed power signal");
                                }
                                else if(objRP8 !=null)
                                {
                                    // T_terminate is first measured from the RP8's stop to the
                                    // ENDPT1 start. This packet-based value is the one recorded as
                                    // tTerminate, even when the power-trace fallback below
                                    // replaces it. For example, an RP8 stop at 5.000 and an ENDPT1
                                    // start at 5.040 give 0.040.
                                    dTimeDiff = (objCmd8.dStartTime - objRP8.dStopTime);
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("tTerminate", objCmd8.dStartTime.ToString(), dTimeDiff.ToString(), Measurement_Unit.seconds));
                                    // The 0.028 limit is inclusive.
                                    if (dTimeDiff <= 0.028)
                                    {
                                        iTest3.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(dTimeDiff) + " Limit is <=28 mS");
                                        iTest3.UpdateTestResult(TestResult.PASS);
                                        ModuleHelper.Map_TestResult_Index_Timing(iTest3, objCmd8.GlobalPktIndex, objCmd8.dStartTime, objRP8.dStopTime);
                                    }                                
                                    else
                                        {
                                        double dPowerSignal = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)TP_ID.ADQ_PWR_DC, objRP8.dStopTime, 10e-6);
                                        // When the packet gap exceeds the limit, the DC power
                                        // trace decides instead. The crossover time is read from
                                        // ADQ_PWR_DC starting at the RP8's stop, with 0.2 passed
                                        // as the level. For example, a crossover at 5.020 after a
                                        // stop at 5.000 gives 0.020, a PASS, even though the
                                        // ENDPT1 came 0.040 after the RP8.
                                        double dCrossTime = FWAppObj.FWHost.RTDataManager.GetCrossOverTime((int)TP_ID.ADQ_PWR_DC, objRP8.dStopTime, .2);
                                        if (objRP8.dStopTime < dCrossTime)
                                        {
                                            dTimeDiff = dCrossTime - objRP8.dStopTime;
                                            if (dTimeDiff > 0.028)
                                            {
                                                iTest3.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(dTimeDiff) + " Limit is <=28 mS");
                                                iTest3.UpdateTestResult(TestResult.FAIL);
                                            }
                                            else
                                            {
                                                iTest3.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(dTimeDiff) + " Limit is <=28 mS");
                                                iTest3.UpdateTestResult(TestResult.PASS);
                                            }
                                            ModuleHelper.Map_TestResult_Index_Timing(iTest3, objCmd8.GlobalPktIndex, objCmd8.dStartTime, objRP8.dStopTime);

                                        }
                                        else
                                        {
                                            // A crossover at or before the RP8's stop counts as
                                            // power already gone, so T_terminate is zero and the
                                            // result is PASS.
                                            dTimeDiff = 0;
                                            iTest3.UpdateTestDesc("Coil Voltage dropped to < 200mW before transmitting Last RP8 packet");
                                            iTest3.UpdateTestResult(TestResult.PASS);
                                        }
                                    }

                                    // The gap from the RP8's start to the ENDPT1 start is also
                                    // checked. Over 60, iTest2 is turned to NA even if the pattern
                                    // passed, while iTest3 keeps its own result.
                                    double? tDiff = objCmd8.dStartTime - objRP8?.dStartTime;
                                    if (tDiff > 60)
                                    {
                                        iTest2.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                        iTest2.UpdateTestResult(TestResult.NA);
                                        if (objRP8 != null)
                                            ModuleHelper.Map_TestResult_Index_Timing(iTest3, objCmd8.GlobalPktIndex, objCmd8.dStartTime, objRP8.dStartTime);
                                    }
                                }
                                else
                                {
                                    // Reached when no RP-RP-RP-RP8 window matched, so there is no
                                    // RP8 to measure from.
                                    iTest3.UpdateTestResult(TestResult.NA);
                                    iTest3.UpdateTestDesc("Tester unable to send RP8 packet.");
                                }                            
                                qITest.AddTest(iTest3);

                            }
                            else
                            {
                                // Report Fail
                                iTest3.UpdateTestResult(TestResult.NA);
                                // Without the CFGActive phase there is no ENDPT1 packet to measure
                                // against, so iTest3 is reported NA.
                                iTest3.UpdateTestDesc("BSUT didn't removed power signal");
                                qITest.AddTest(iTest3);
                            }
                        }
                        else
                        {
                            // Reached when the calibration and power transfer packets together
                            // number fewer than four.
                            iTest2.UpdateTestResult(TestResult.NA);
                            iTest2.UpdateTestDesc("Tester couldnot able to send atleast 4 RP packets.");                        
                            qITest.AddTest(iTest2);
                        }
                    }
                    else
                    {
                        // Without a calibration phase before power transfer, no packet list is
                        // built, and iTest1 is marked NA.
                        iTest1.UpdateTestDesc("BSUT could not able to enter into Calibration phase before Power transfer phase..");
                        iTest1.UpdateTestResult(TestResult.NA);
                        qITest.AddTest(iTest1);
                    }                    
                }
                else
                {
                    // Reached when the power transfer phase lookup returned null.
                    iTest1.UpdateTestDesc("BSUT could not able to enter into Power Transfer phase with atleast four RP packets..");                    
                    iTest1.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(iTest1);
                }                
            }
            catch (Exception Ex)
            {
                // Exceptions are only logged. Sub-tests already added to qITest stay in place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + Ex);
            }
            return bRetVal;
        }
        #endregion

        #region AddStatusMsg
        /// <summary>
        /// Lists the packets waitforvalidMsgs watches for during capture: Ping, SignalStrength
        /// (RP8) and BSUT_STATUS (RP). The RP element is also given the RPHeader decode setting and
        /// an extra count argument. Each element carries one text for when the packet has been
        /// received and one for when it has not yet arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMsgsData = new List<StatusMessageElement>();
            StatusMessageElement Ping = new StatusMessageElement(MsgType.Ping, false, 1, MsgDecodedEnum.ALL);
            Ping.strReceivedExpData = "Tester establishes Communication with BSUT.";
            Ping.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMsgsData.Add(Ping);
            StatusMessageElement RP8 = new StatusMessageElement(MsgType.SignalStrength, false, 2, MsgDecodedEnum.ALL);
            RP8.strReceivedExpData = "Tester sent RP8 data packet.";
            RP8.strNotreceivedExpData = "Tester yet to send RP8 data packet, please adjust the coil!";
            StatusMsgsData.Add(RP8);
            StatusMessageElement RP = new StatusMessageElement(MsgType.BSUT_STATUS, false, 3, MsgDecodedEnum.RPHeader, 4);
            RP.strReceivedExpData = "Tester sent RP data packet.";
            RP.strNotreceivedExpData = "Tester yet to send RP data packet, please adjust the coil!";
            StatusMsgsData.Add(RP);
            StatusMessage validStatusMsgs = new StatusMessage(StatusMsgsData, 3);
            return validStatusMsgs;
        }
        #endregion

    }
}
