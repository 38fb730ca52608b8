/*
 * Runs compliance test cases that drive a tester through a capture and then grade the recorded
 * packet stream into numbered sub-results. Two graded cases follow the same path. ExecuteTestcase
 * starts the service and runs the start and end user interactions. It then takes operator-typed
 * measurements in manual mode, or waits for live messages in automatic mode, and appends one
 * QIvalidationhelper built from the captured messages. Manual runs are graded at once inside
 * ExecuteTestcase, while automatic runs are graded later by ValidateTest from the first helper in
 * qIvalidationhelpers. A third case only records a fixed PASS note.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Grades the ping timing, preamble, Signal Strength, identification packet and Tstart, plus
    /// the Tpackettiming interval from the first Data_PS packet to the following Data_ID packet. It
    /// uses the captured phase structure when a selection phase is found, and otherwise falls back
    /// to a raw scan of the message list.
    /// </summary>
    public class TD_5_3_3_2_Test_9 : iTestCase
    {
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest runs, because both dereference
        /// testObj and its TestResultObject.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        /// <summary>
        /// Binding the communication object for test cases
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        /// <summary>
        /// For Empty Constructor
        /// </summary>
        public TD_5_3_3_2_Test_9()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // The list starts empty, so the Count check in ValidateTest can tell "nothing
            // captured" apart from a real capture.
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Execute the above test case
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bResult = false;
            // Start_Service runs whether or not the test is selected, and the Stop_Service call at
            // the end of the method balances it.
            ObjComm.Start_Service(testObj.TestId);
            
            if (testCase.TestResultObject.m_IsSelected)
            {
                string UserInstructions = "Monitor Picoscope application and measure Tpackettiming to 50% stable value of BSUT .," + Environment.NewLine +
                                      "Update Measured values.";
                string TPR_INSTRUCTION_1 = "Updated Measured Tpackettiming Time";
                // Stays 0 if the operator's text does not parse, because double.TryParse writes 0
                // on failure; a value of 0 then falls below the 0.077 lower limit and grades FAIL.
                double dTpackettiming = 0;

                ObjComm.StartTestCase(11, 1, CoilType.TX_BPP);
                ObjComm.Pol_UserInteractions(TestAction.TEST_START, CoilType.TX_BPP);
                ObjComm.WaitFor(500);
                // The result of the TEST_END interaction gates only the measurement step and the
                // skip check. When it returns false, the helper below is still appended from
                // whatever messages were captured.
                bool bUsrInputResult = ObjComm.Pol_UserInteractions(TestAction.TEST_END, CoilType.TX_BPP);
                if (bUsrInputResult)
                {
                    if (ModuleHelper.IsManualMode)
                    {
                        // Manual mode blocks on a dialog with a text box. The typed value is later
                        // compared directly with the 0.077 and 0.11 limits, so it must be entered
                        // in the same units.
                        FWAppObj.FWHost.ShowMessage(UserInstructions, testObj.TestCaseEnum.ToString(), Istextboxrequired: true);
                        double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out dTpackettiming);
                    }
                    else
                    {
                        // Automatic mode waits for the criterion built by AddStatusMsgs (a Signal
                        // Strength message), bounded by the two-minute delay setting.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    }
                    // The skip flag is checked only after the measurement step; a skipped result
                    // is later turned into NOTAPPLICABLE by ValidateTest instead of being graded.
                    if (ModuleHelper.IsSkip_testCase == true)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }
                }
                // One helper is appended per execution, and every validation path in this class
                // reads index 0, so on a fresh instance that index holds the capture just taken.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX_BPP));

                //Validation in Manual mode
                if (ModuleHelper.IsManualMode)
                {
                    // Manual grading runs here even when the TEST_END interaction returned false,
                    // using the typed value. ValidateTest does nothing in manual mode, so this is
                    // the only grading that happens in that mode.
                    QITestResult temp = testCase.TestResultObject;
                    ValidateSubtest1(temp, qIvalidationhelpers[0], dTpackettiming);
                }
            }
            ObjComm.Stop_Service(testObj.TestId);
            return bResult;
        }

        /// <summary>
        /// Validate the test case from captured packets
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;
            // Automatic mode only; manual runs were already graded in ExecuteTestcase, so in that
            // mode this returns without touching the result.
            if(! ModuleHelper.IsManualMode)
            {
            if (qIvalidationhelpers.Count > 0)
            {
                QITestResult temp = testCase.TestResultObject;
                // A SKIP result becomes NOTAPPLICABLE and no sub-tests are built. Otherwise
                // grading runs with the default Tpackettiming of -1, which the automatic branch
                // replaces with a measured value.
                if (temp.TestResult == ModuleHelper._QiTestResult.SKIP) temp.TestResult = ModuleHelper._QiTestResult.NOTAPPLICABLE;
                else ValidateSubtest1(temp, qIvalidationhelpers[0]);
            }
            else
            {
                // An empty list means ExecuteTestcase never appended a capture, for example
                // because the test was not selected or was never run.
                testCase.TestResultObject.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
            }
        }
            return bResult;
        }

        /// <summary>
        /// Actual Validation of the test
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata, double Tpackettiming = -1)
        {
            // Builds six numbered sub-results and attaches to testobj only those the chosen branch
            // reaches. A sub-test bypassed by an early branch is absent from the report rather
            // than marked. Tpackettiming is read only in manual mode.
            bool bResult = false;

            QITestResult iTestObj = new QITestResult("5.3.3.2_#9(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult SubTest2 = new QITestResult("5.3.3.2_#9(1.b): 11 bit Preamble checking", 2);
            QITestResult iTestObjicwo = new QITestResult("5.3.3.2_#9(1.c): Signal strength packet as first packet", 3);
            QITestResult Tidentification = new QITestResult("5.3.3.2_#9(1.d) : Verifying Identification Packet", 4);
            QITestResult TstartObj = new QITestResult("5.3.3.2_#9(1.e) : Verify Time Tstart", 5);
            QITestResult iTestObjTprt = new QITestResult("5.3.3.2_#9(3) : Verify time T_Packettiming", 6);

            // qIMsgStrengthEnd holds the Data_PS packet that opens the Tpackettiming interval, and
            // qIMsgStrength holds the Signal Strength packet that opens the Tstart interval.
            QIMsg qIMsgStrengthEnd = null, qIMsgStrength = null, SpecificRespQIMsg = null, StableWirelesspower_qiMsg = null;

            // Looks for a selection phase carrying ADT messages, searching from index 0. If none
            // exists, the else branch falls back to scanning raw messages.
            QIPhaseControl qIPh1ping = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.PHASE_SELECTION, 0, 1, MsgType.ADT);

            // Validating Signal Strength Packet
            if (qIPh1ping != null)
            {
                // Steps back to the ping phase just before that selection phase, because the ping
                // timing, Data_PS and Signal Strength packets are all taken from the ping.
                qIPh1ping = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.PHASE_PING, qIPh1ping.index);
                // The 40 matches the 40 ms named in the sub-test 1 title.
                m_ObjComm.objhelper.ValidatepingPhase(iTestObj, qIPh1ping, 40, 0.25);
                testobj.AddTest(iTestObj);

                qIMsgStrengthEnd = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPh1ping, (MsgType.Data_PS), 1);
                qIMsgStrength = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPh1ping, MsgType.SignalStrength, 1);
                // A found Signal Strength packet gives PASS and is mapped to its packet index and
                // times for the report. A missing one gives INVALID rather than FAIL, which marks
                // a setup or capture problem.
                if (qIMsgStrength != null)
                {
                    ModuleHelper.Map_TestResult_Index_Timing(iTestObjicwo, qIMsgStrength.GlobalPktIndex, qIMsgStrength.dStartTime, qIMsgStrength.dStopTime);
                    iTestObjicwo.UpdateTestResult(ModuleHelper._QiTestResult.PASS);
                }
                else
                {
                    iTestObjicwo.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                    iTestObjicwo.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }

                // Checking 11 bit Preamble 
                qIPh1ping = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.PHASE_SELECTION, qIPh1ping.index, 0, MsgType.ADT);
                // The lookup just above moves forward to the selection phase after the ping, and
                // both the preamble and the identification packet are read from that phase.
                m_ObjComm.objhelper.ValidatePreamble(SubTest2, qIPh1ping, 11);
                testobj.AddTest(SubTest2);
                // Added after the preamble result, so the report lists sub-test 2 before sub-test
                // 3 even though the Signal Strength check ran first.
                testobj.AddTest(iTestObjicwo);

                //Identification packet validation
                SpecificRespQIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPh1ping, (MsgType.Info_802), 1);
                // If no Info_802 packet was found, null is passed in and the outcome is left to
                // VerifyIdentificationPacket.
                m_ObjComm.objhelper.VerifyIdentificationPacket(Tidentification, SpecificRespQIMsg, -1, -1, -1);
                testobj.AddTest(Tidentification);
               
                //Tstart Validation
                if (SpecificRespQIMsg != null && qIMsgStrength != null)
                {
                    // Tstart runs from the stop of Signal Strength to the header start of the
                    // identification packet, inclusive window [0.02575, 0.02625] s. For a stop at
                    // 1.000 and a header at 1.026 the gap is 0.026, giving PASS. A header at 1.027
                    // gives 0.027, which is INVALID, not FAIL.
                    double dTstart = SpecificRespQIMsg.dStartheaderTime - qIMsgStrength.dStopTime;
                    if (dTstart < 0.02575 || dTstart > 0.02625)
                        TstartObj.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                    else
                        TstartObj.UpdateTestResult(ModuleHelper._QiTestResult.PASS);
                    TstartObj.UpdateTestDesc("Measured T_start between Signal Strength to Configuration packet is :" + ModuleHelper.FormatTime(dTstart) + " Limit [25.75ms ~ 26.25ms]", -1);
                    ModuleHelper.Map_TestResult_Index_Timing(TstartObj, qIMsgStrength.GlobalPktIndex, SpecificRespQIMsg.dStartheaderTime, qIMsgStrength.dStopTime);
                    // Tstart is added only when both packets exist; otherwise it is left out of
                    // the report entirely.
                    testobj.AddTest(TstartObj);
                }

                //Tpackettiming validation
                qIPh1ping = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.ID_NEGO, qIPh1ping.index, 0, MsgType.ADT);
                // The identification-negotiation phase after the selection phase holds the Data_ID
                // packet that closes Tpackettiming. If no such phase exists, the result is FAIL
                // with the "could not terminate power" text.
                if (qIPh1ping != null)
                {
                    StableWirelesspower_qiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPh1ping, (MsgType.Data_ID), 1);

                    // A missing endpoint gives INVALID, and no measurement record is written.
                    if (qIMsgStrengthEnd == null || StableWirelesspower_qiMsg == null)
                    {
                        iTestObjTprt.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                        iTestObjTprt.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                    else
                    {
                    // Manual mode takes the typed value as is; automatic mode computes it with
                    // Get50perStabletime from the Data_PS and Data_ID packets.
                    double Ackresponse = 0;
                    if (ModuleHelper.IsManualMode)
                    {
                        Ackresponse = Tpackettiming;
                    }
                    else
                        Ackresponse = ObjComm.objhelper.Get50perStabletime(qIMsgStrengthEnd, StableWirelesspower_qiMsg, false);

                    // Half-open window 0.077 ≤ t < 0.110. A value of 0.077 gives PASS, 0.095 gives
                    // PASS, and 0.110 gives FAIL.
                    if (Ackresponse >= 0.077 && Ackresponse < 0.11) iTestObjTprt.UpdateTestResult(ModuleHelper._QiTestResult.PASS);
                    else
                        iTestObjTprt.UpdateTestResult(ModuleHelper._QiTestResult.FAIL);
                    iTestObjTprt.UpdateTestDesc(" Time interval (Tpackettiming) of AC signal is " + ModuleHelper.FormatTime(Ackresponse) + "Limit [77ms ~ 110ms]", -1);
                    // The report mapping spans from the Data_PS start to the Data_ID stop.
                    ModuleHelper.Map_TestResult_Index_Timing(iTestObjTprt, qIMsgStrengthEnd.GlobalPktIndex, qIMsgStrengthEnd.dStartTime, StableWirelesspower_qiMsg.dStopTime);

                    // Records a named measurement on the shared communication object, keyed by the
                    // Data_PS start time, with the interval as its value.
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tpackettiming", qIMsgStrengthEnd.dStartTime.ToString(), Ackresponse.ToString(), Measurement_Unit.SECONDS, "None"));
                    }

                    testobj.AddTest(iTestObjTprt);
                }
                else
                {
                    iTestObjTprt.UpdateTestResult(ModuleHelper._QiTestResult.FAIL);
                    iTestObjTprt.UpdateTestDesc("BSUT could not terminate power.", -1);
                    testobj.AddTest(iTestObjTprt);
                }
            }
            else
            {
                #region Validation without digital ping Check
                // Fallback path: scans the raw message list for three consecutive messages of
                // types Data_PS, SignalStrength and Data_ID, in that order, and collects each
                // complete run in qiMsgparts.
                List<QIMsg> qImsg = qIvalidationhelpers[0].qIMsgs;
                List<MsgType> msgarr = new List<MsgType>() { MsgType.Data_PS, MsgType.SignalStrength, MsgType.Data_ID };
                List<List<QIMsg>> qiMsgparts = new List<List<QIMsg>>();

                int iqImsg = 0;
                // At loop entry the index is at most Count−3, so the inner loop's at most three
                // reads (index, +1, +2) stay in range.
                while (iqImsg <= qImsg.Count - msgarr.Count)
                {
                    List<QIMsg> temp = new List<QIMsg>();
                    int iretval = msgarr.Count;
                    int jindex = 0;
                    bool bflag = false;

                    // Trace for types [SS, PS, SS, ID, PS], where Count is 5 and the outer loop
                    // runs while the index ≤ 2. Index 0 mismatches and advances to 1. Indices 1 to
                    // 3 match in order and form one triple. The index becomes 4 and the scan ends.
                    while (qImsg[iqImsg].msgType == msgarr[jindex])
                    {
                        bflag = true;
                        temp.Add(qImsg[iqImsg]);
                        iqImsg++;
                        iretval--;
                        jindex++;
                        if (iretval <= 0)
                        {
                            qiMsgparts.Add(temp);
                            break;
                        }
                    }
                    // After a partial match the index already sits on the mismatching message,
                    // which is re-tested as the start of a new triple rather than skipped.
                    if (!bflag)
                        iqImsg++;
                }
                List<QIMsg> justqimsgs=new List<QIMsg>();
                foreach (List<QIMsg> qIMsgs in qiMsgparts)
                {
                    // Every collected triple holds exactly one message of each type, so both Find
                    // calls return a message.
                    QIMsg Parkingsense = qIMsgs.Find(x => x.msgType == MsgType.SignalStrength);
                    QIMsg stable_wirelesspower = qIMsgs.Find(x => x.msgType == MsgType.Data_ID);
                    // Takes only the first triple whose gap from the Signal Strength stop to the
                    // Data_ID start exceeds 0.014; later triples are ignored.
                    if ((stable_wirelesspower.dStartTime - Parkingsense.dStopTime) > 0.014)
                    {
                        justqimsgs.AddRange(qIMsgs);
                        break;
                    }
                }
                // The count reaches 3 only when a qualifying triple was chosen. The scan order
                // fixes index 0 as Data_PS, index 1 as Signal Strength and index 2 as Data_ID.
                if (justqimsgs.Count >=3)
                {
                    // Uses the Selected_power_mw element decoded from the chosen Signal Strength
                    // packet to find the ping phase that contains a matching Signal Strength
                    // message.
                    QIMsgElement iqidataSelectionpowerelement = ObjComm.objhelper.GetQIdecodedElement(justqimsgs[1].iMsgElements, MsgDecodedEnum.Selected_power_mw);
                    QIPhaseControl qIphSP = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.PHASE_PING, MsgType.SignalStrength, iqidataSelectionpowerelement.ParamValue, MsgDecodedEnum.Selected_power_mw, false);
                    // Same ping-phase check as the phased branch, with the same 40 argument.
                    m_ObjComm.objhelper.ValidatepingPhase(iTestObj, qIphSP, 40, 0.25);
                    testobj.AddTest(iTestObj);
                    qIMsgStrengthEnd = justqimsgs[0];
                    qIMsgStrength = justqimsgs[1];

                    if (qIMsgStrength != null) iTestObjicwo.UpdateTestResult(ModuleHelper._QiTestResult.PASS);
                    else
                    {
                        iTestObjicwo.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                        iTestObjicwo.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                    }

                    // Checking 11 bit Preamble 
                    m_ObjComm.objhelper.ValidatePreamble(SubTest2, qIphSP, 11);
                    // Here the preamble is checked on the ping phase itself, whereas the phased
                    // branch checks the following selection phase.
                    testobj.AddTest(SubTest2);
                    testobj.AddTest(iTestObjicwo);

                    // Only the existence of an ID_NEGO phase after the ping is checked; the
                    // Data_ID endpoint comes from the chosen triple, not from that phase.
                    QIPhaseControl qIph4StableWirelesspower = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.ID_NEGO, qIphSP.index, 0, MsgType.ADT);
                    if (qIph4StableWirelesspower != null)
                    {
                        StableWirelesspower_qiMsg = justqimsgs[2];

                        double Ackresponse = 0;
                        if (ModuleHelper.IsManualMode) Ackresponse = Tpackettiming;
                        else
                            Ackresponse = ObjComm.objhelper.Get50perStabletime(qIMsgStrengthEnd, StableWirelesspower_qiMsg, false);
                        if (Ackresponse >= 0.077 && Ackresponse < 0.11) iTestObjTprt.UpdateTestResult(ModuleHelper._QiTestResult.PASS);
                        else
                            iTestObjTprt.UpdateTestResult(ModuleHelper._QiTestResult.FAIL);

                        // Unlike the phased branch, this description also reports the Data_PS
                        // start time, and no measurement record is written.
                        iTestObjTprt.UpdateTestDesc(" Time interval (Tpackettiming) of AC signal is " + ModuleHelper.FormatTime(Ackresponse) + "Limit [77ms ~ 110ms],Measured at " + ModuleHelper.FormatTime(qIMsgStrengthEnd.dStartTime), -1);
                        ModuleHelper.Map_TestResult_Index_Timing(iTestObjTprt, qIMsgStrengthEnd.GlobalPktIndex, qIMsgStrengthEnd.dStartTime, StableWirelesspower_qiMsg.dStopTime);
                        testobj.AddTest(iTestObjTprt);
                    }
                    else
                    {
                        iTestObjTprt.UpdateTestResult(ModuleHelper._QiTestResult.FAIL);
                        iTestObjTprt.UpdateTestDesc("BSUT could not terminate power.", -1);
                        testobj.AddTest(iTestObjTprt);
                    }
                }
                   else
                    {
                        // With no qualifying triple, only sub-test 1 is reported, as INVALID.
                        iTestObj.UpdateTestDesc("No Proper Digital ping from the BSUT,Verify the setup and re-run", -1);
                        iTestObj.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                        testobj.AddTest(iTestObj);
                    }
                #endregion
            }

            return bResult;
        }

        /// <summary>
        /// To add messages to status bar
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the criterion that the automatic-mode wait in ExecuteTestcase checks: one
            // element watching for a Signal Strength message, with the text to show while it is
            // awaited and once it has arrived.
            List<StatusMessageElement> aStsMsgs = new List<StatusMessageElement>();

            StatusMessageElement smp1 = new StatusMessageElement(MsgType.SignalStrength, false, 1, MsgDecodedEnum.Vrect_Volt) { strReceivedExpData = "Tester sent Signal Strength message.", strNotreceivedExpData = "Tester yet to send Signal Strength message, please adjust the coil !" };
            aStsMsgs.Add(smp1);
            return new StatusMessage(aStsMsgs, 3);
        }
        /// <summary>
        /// Filled by ExecuteTestcase, one helper per run; index 0 is what gets validated.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        private List<QIvalidationhelper> _qivalidation = null;

    }

    /// <summary>
    /// Placeholder case: when selected, it records PASS with an explanatory note. It captures
    /// nothing, so qIvalidationhelpers stays empty.
    /// </summary>
    public class TD_5_3_3_2_Test_10 : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        /// <summary>
        /// Binding the communication object for test cases
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// For Empty Constructor
        /// </summary>
        public TD_5_3_3_2_Test_10()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Execute the above test case
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bResult = false;
            ObjComm.Start_Service(testObj.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // No StartTestCase or capture takes place; the result is set directly.
                testCase.TestResultObject.UpdateTestResult(ModuleHelper._QiTestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("5.3.3.2 Test #10 is not defined in V1.2.4 Spec", 1);
            }
            ObjComm.Stop_Service(testObj.TestId);
            return bResult;
        }

        /// <summary>
        /// Validate the test case from captured packets
        /// </summary>
        public bool ValidateTest()
        {
            // Does no work, so unlike the other cases an empty helper list never turns into
            // INVALID here.
            bool bResult = false;
            return bResult;
        }
    }

    /// <summary>
    /// Class for Test 5.3.3.1 #8.a
    /// </summary>
    public class TD_5_3_3_1_Test8a : iTestCase
    {
        /// <summary>
        /// Grades the ping timing, preamble and Signal Strength, then the identification, extended
        /// identification, power hold-off and configuration sequence with Tstart. It also grades
        /// the rectified-voltage difference between a point after Signal Strength and a point after
        /// the configuration packet.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        /// <summary>
        /// Binding the communication object for test cases
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        private List<QIvalidationhelper> _qivalidation = null;

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        /// <summary>
        /// For Empty Constructor
        /// </summary>
        public TD_5_3_3_1_Test8a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Execute the above test case
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bResult = false;
            // The try covers starting the service and the whole run. A thrown exception is logged
            // with the test id, and Stop_Service below still runs.
            try
            {
            #region Parameter Initialization
            ObjComm.Start_Service(testObj.TestId);

                string UserInstructions = "Monitor Picoscope application and measure Rectified Voltages Vr1 and Vr2 after transmitting of stop bit of Signal strength and Configuration Packet respectively" + Environment.NewLine +
                                                       "Updated Measured Values" + Environment.NewLine;
                string TPR_INSTRUCTION_1 = "Updated measured Rectified Voltages Vr1 " + Environment.NewLine;
                string TPR_INSTRUCTION_2 = "Updated measured Rectified Voltages Vr2 " + Environment.NewLine;
                // Both stay 0 on unparseable input, because double.TryParse writes 0 on failure.
                double dVr1 = 0;
                double dVr2 = 0;
                #endregion

            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase(10, 1, CoilType.TX_BPP);
                ObjComm.Pol_UserInteractions(TestAction.TEST_START, CoilType.TX_BPP);
                ObjComm.WaitFor(500);
                bool bUsrInputResult = ObjComm.Pol_UserInteractions(TestAction.TEST_END, CoilType.TX_BPP);
                if (bUsrInputResult)
                {
                    if (ModuleHelper.IsManualMode)
                    {
                        // Two dialogs in sequence: the first shows the full instructions with the
                        // Vr1 prompt, the second shows only the Vr2 prompt. Each response is read
                        // right after its own dialog.
                        FWAppObj.FWHost.ShowMessage(UserInstructions + TPR_INSTRUCTION_1, testObj.TestCaseEnum.ToString(), Istextboxrequired: true);
                        double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out dVr1);
                        FWAppObj.FWHost.ShowMessage(TPR_INSTRUCTION_2, testObj.TestCaseEnum.ToString(), Istextboxrequired: true);
                        double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out dVr2);
                    }
                    else
                    {
                        // Waits for the configuration-packet criterion built by AddStatusMsgs8a.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs8a());
                    }
                    if (ModuleHelper.IsSkip_testCase == true)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }
                }
                // Appended even when the TEST_END interaction failed, so automatic validation
                // still has a capture to examine.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX_BPP));

                //Validation in Manual mode
                if (ModuleHelper.IsManualMode && bUsrInputResult)
                {
                    // Unlike test 9, manual grading here also requires the TEST_END interaction to
                    // have succeeded.
                    QITestResult temp = testCase.TestResultObject;
                    // The voltages passed here are the ones the user typed (in volts).
                    ValidateSubtest1(temp, qIvalidationhelpers[0], dVr1, dVr2);
                }
            }
            }
            catch(Exception e)
            {
                // Only logs the exception text; the test result keeps whatever state it had
                // reached.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.NetFilePath, testCase.TestId + " -> ExecutetestCase" + (e == null ? null : e.ToString()));
            }
            ObjComm.Stop_Service(testObj.TestId);
            return bResult;
        }

        /// <summary>
        /// Validate the test case from captured packets
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;
            // Automatic mode only, mirroring test 9: manual runs are graded inside
            // ExecuteTestcase.
            if(! ModuleHelper.IsManualMode)
            {
            if (qIvalidationhelpers.Count > 0)
            {
                QITestResult temp = testCase.TestResultObject;

                // A SKIP result becomes NOTAPPLICABLE without building any sub-tests.
                if (temp.TestResult == ModuleHelper._QiTestResult.SKIP) temp.TestResult = ModuleHelper._QiTestResult.NOTAPPLICABLE;
                else ValidateSubtest1(temp, qIvalidationhelpers[0]);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
            }
        }
            return bResult;
        }

        /// <summary>
        /// Passes only when every element's ParamValue is 0x00, so a packet with zero elements also
        /// passes. Any non-zero byte gives INVALID rather than FAIL.
        /// </summary>
        public void ValidateProprietaryPacket(QIMsg qIMsg, QITestResult qITest)
        {
            bool bProprietarycheck = true;
            for (int j = 0; j < qIMsg.iMsgElements.Count; j++)
            {
                if (qIMsg.iMsgElements[j].ParamValue != 0x00) bProprietarycheck = false;
            }
            if (bProprietarycheck)
                qITest.UpdateTestResult(ModuleHelper._QiTestResult.PASS);
            else
            {
                qITest.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                qITest.UpdateTestDesc("Tester failed to set Proprietary Packets message bytes to 0x00.", -1);
            }
        }
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata, double Vr1 =-1, double Vr2 = -1)
        {
            // Builds nine numbered sub-results. Vr1 and Vr2 default to -1 and are read only in
            // manual mode. In automatic mode they are overwritten with measured values, so the
            // description shows what was measured.
            bool bResult = false;

            QITestResult iTestObj = new QITestResult("5.3.3.1_#8a(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult SubTest2 = new QITestResult("5.3.3.1_#8a(1.b): 11 bit Preamble checking", 2);
            QITestResult iTestObjicwo = new QITestResult("5.3.3.1_#8a(1.c): Signal strength packet as first packet", 3);
            QITestResult identificationObj = new QITestResult("5.3.3.1_#8a(1.d) : Verify identification packet", 4);
            QITestResult extndidentificationObj = new QITestResult("5.3.3.1_#8a(1.e) : Verify Extended identification packet", 5);
            QITestResult powerhldofObj = new QITestResult("5.3.3.1_#8a(1.f) : Verify Power control hold off", 6);
            QITestResult configuraionObj = new QITestResult("5.3.3.1_#8a(1.g) : Verify configuration packet", 7);
            QITestResult TstartObj = new QITestResult("5.3.3.1_#8a(1.h) : Verify Time Tstart", 8);
            QITestResult RectVolt = new QITestResult("5.3.3.1_#8a(3) : Measure rectified voltage of the DC signal ", 9);


            // Only the existence of this selection phase is checked. The phase found next, with
            // different arguments, drives the rest of the grading.
            QIPhaseControl qIPh1ping = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.PHASE_SELECTION, 0, 2, MsgType.ADT);

            if (qIPh1ping != null)
            {

                QIPhaseControl qIPh3 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.PHASE_SELECTION, 0, 4, MsgType.ADT);
                QIMsg SSreplyqiMsg = null, powerTransferlqiMsg = null;
                if (qIPh3 != null)
                {
                    // Steps back to the ping phase preceding that selection phase, which supplies
                    // the Signal Strength packet and the ping timing.
                    qIPh3 = m_ObjComm.objhelper.GetPreviousQIPhase(qiPktdata.QIPhaseControl, Phase_Type.PHASE_PING, qIPh3.index);
                    SSreplyqiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPh3, MsgType.SignalStrength);
                    m_ObjComm.objhelper.ValidatepingPhase(iTestObj, qIPh3, 40, 0.25);
                    testobj.AddTest(iTestObj);

                    if (SSreplyqiMsg != null)
                    {
                        iTestObjicwo.UpdateTestResult(ModuleHelper._QiTestResult.PASS);
                        ModuleHelper.Map_TestResult_Index_Timing(iTestObjicwo, SSreplyqiMsg.GlobalPktIndex, SSreplyqiMsg.dStartTime, SSreplyqiMsg.dStopTime);
                    }
                    else
                    {
                        iTestObjicwo.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                        iTestObjicwo.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                    }

                    // Checking 11 bit Preamble 
                    qIPh3 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.PHASE_SELECTION, qIPh3.index, 0, MsgType.ADT);
                    m_ObjComm.objhelper.ValidatePreamble(SubTest2, qIPh3, 11);
                    testobj.AddTest(SubTest2);
                    testobj.AddTest(iTestObjicwo);

                    //Validate Identification and configuration packet
                    List<MsgType> qImsglist = new List<MsgType>() { MsgType.Info_802, MsgType.EX_INFO_802, MsgType.Power_Hold_off_802, MsgType.CONROL_802 };
                    // The four packet types are passed in their expected order, and this call also
                    // grades Tstart. On false, identification is INVALID and only identification
                    // and Tstart are reported.
                    if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(TstartObj, qIPh3, qImsglist, 19, false, 0.25))
                    {
                        m_ObjComm.objhelper.VerifyIdentificationPacket(identificationObj, ObjComm.objhelper.GetExpectedPacketfromPhase(qIPh3, MsgType.Info_802), 1, -1, -1);
                        m_ObjComm.objhelper.VerifyExtendedIdentificationPacket(extndidentificationObj, ObjComm.objhelper.GetExpectedPacketfromPhase(qIPh3, MsgType.EX_INFO_802));
                        m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(powerhldofObj, ObjComm.objhelper.GetExpectedPacketfromPhase(qIPh3, MsgType.Power_Hold_off_802), 5);
                        m_ObjComm.objhelper.VerifyConfigurationPacket(configuraionObj, ObjComm.objhelper.GetExpectedPacketfromPhase(qIPh3, MsgType.CONROL_802), 1, 0, -1, -1);
                        testobj.AddTest(identificationObj);
                        testobj.AddTest(extndidentificationObj);
                        testobj.AddTest(powerhldofObj);
                        testobj.AddTest(configuraionObj);
                        testobj.AddTest(TstartObj);

                        // The configuration packet is looked up again as the reference point for
                        // Vr2.
                        powerTransferlqiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPh3, MsgType.CONROL_802);

                        // Validate the Vr difference
                        if (powerTransferlqiMsg != null && SSreplyqiMsg != null)
                        {
                            double vdiff = 0;
                            if (ModuleHelper.IsManualMode) vdiff = Vr1 - Vr2;
                            else
                            {
                                // Reads averaged real-time data at the Signal Strength stop time
                                // plus 0.005 for Vr1, and at the configuration stop time plus 0.03
                                // for Vr2.
                                double vr1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, SSreplyqiMsg.dStopTime + 0.005, 0.005);
                                double vr2 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, powerTransferlqiMsg.dStopTime + 0.03, 0.005);
                                vdiff = vr1 - vr2;
                                Vr1 = vr1;
                                Vr2 = vr2;
                            }
                            // Inclusive limit on |Vr1 − Vr2|. Values of 5.10 and 4.95 give 0.15,
                            // which is PASS; 5.30 and 5.00 give 0.30, which is FAIL; a difference
                            // of exactly 0.2 is PASS.
                            if (Math.Abs(vdiff) <= 0.2) RectVolt.UpdateTestResult(ModuleHelper._QiTestResult.PASS);
                            else
                                RectVolt.UpdateTestResult(ModuleHelper._QiTestResult.FAIL);
   
                            // Shows the absolute value of each voltage and of the difference. The
                            // second time shown is the configuration stop plus 0.03.
                            RectVolt.UpdateTestDesc("Measured Rectified voltage of DC signal is V1: " + ModuleHelper.FormatVolt(Math.Abs(Vr1)) + ", V2 :" + ModuleHelper.FormatVolt(Math.Abs(Vr2)) + ", Difference [V1~V2]:" + ModuleHelper.FormatVolt(Math.Abs(vdiff)) + "Limit: [200mV], Measured Timing at" + SSreplyqiMsg.dStopTime.ToString() + "S and " + (powerTransferlqiMsg.dStopTime + 0.03).ToString() + "S.", -1);
                            double currentTime = SSreplyqiMsg.dStopTime + powerTransferlqiMsg.dStopTime + 0.03;
                            // Keyed by the Signal Strength stop time; the stored value is the
                            // signed difference.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", SSreplyqiMsg.dStopTime.ToString(), vdiff.ToString(), Measurement_Unit.MILI_VOLTS, "None"));

                            ModuleHelper.Map_TestResult_Index_Timing(RectVolt, SSreplyqiMsg.GlobalPktIndex, currentTime, currentTime);
                        }
                        else
                        {
                            // A missing reference packet gives INVALID, and no voltage is read.
                            RectVolt.UpdateTestDesc("TPR unable to send Signal Strength or configuration packet", -1);
                            RectVolt.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                        }
                        testobj.AddTest(RectVolt);
                    }
                    else
                    {
                        identificationObj.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                        identificationObj.UpdateTestDesc("TPR failed to initiate Identificaiton packet.", -1);
                        testobj.AddTest(identificationObj);
                        testobj.AddTest(TstartObj);
                    }
                }
                else
                {
                    // Returns early, so no preamble, Signal Strength or packet results are
                    // reported.
                    iTestObj.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                    iTestObj.UpdateTestDesc("Tester failed to initiate the group of Identification, Extended Identification, power control hold off and configuration packet Sequence, verify setup and re-run", -1);
                    testobj.AddTest(iTestObj);
                    return bResult;
                }
            }
            else
            {
                // Returns early with only sub-test 1 recorded.
                iTestObj.UpdateTestResult(ModuleHelper._QiTestResult.INVALID);
                iTestObj.UpdateTestDesc("Tester Could not enter into Identificaiton and Configuration Phase, verify setup and re-run", -1);
                testobj.AddTest(iTestObj);
                return bResult;
            }
            return bResult;
        }

        /// <summary>
        /// To add messages to status bar
        /// </summary>
        public StatusMessage AddStatusMsgs8a()
        {
            // The criterion watches for the configuration packet (CONROL_802), which marks entry
            // into the identification and configuration phase.
            List<StatusMessageElement> aStsMsgs = new List<StatusMessageElement>();
            StatusMessageElement smp1 = new StatusMessageElement(MsgType.CONROL_802, false, 1, MsgDecodedEnum.Vrect_Volt) { strReceivedExpData = "Tester entered Identification and Configuration phase.", strNotreceivedExpData = "Tester yet to enter Identification and Configuration phase, please adjust the coil !" };
            aStsMsgs.Add(smp1);
            return new StatusMessage(aStsMsgs, 3);
        }
       
    }
}
