/*
 * Runs and judges a longer power-transfer test against a tester. It captures messages like its
 * sibling and then, in ValidateTest1, checks a chain that raises the regulated voltage and later
 * lowers it again. After the 5V, 500mA, control error, Request_PP_TX, first PP_SET and 10V checks,
 * it looks for a 200mA load switch, a second PP_SET and a return to 5V. ExecuteTestcase stores one
 * QIvalidationhelper in the shared list and ValidateTest reads element 0, so the two must run in
 * that order on one instance. Validation is skipped entirely in manual mode, and AddStatusMsgs
 * supplies the messages the capture waits for.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using QiDataModel.QITestCases;

namespace QiDataModel.Quavilor_PPDE_V1_1
{
    /// <summary>
    /// The testCase property must be set before either public method runs, because both read TestId
    /// and TestResultObject from it.
    /// </summary>
    internal class TD_5_2_PP_TX_PT_PCONTROL_TC2 : iTestCase
    {
        #region Vaiable Declartion

        /// <summary>
        /// Tester communication object, filled by the constructor. All tester calls and objhelper
        /// searches go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets. ExecuteTestcase appends at most one per run, and validation reads
        /// only index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private List<QIvalidationhelper> _qivalidation = null;


        #endregion

        public TD_5_2_PP_TX_PT_PCONTROL_TC2()
        {
            // An empty list at construction lets ValidateTest detect that no capture was made.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region ExecuteTestcase
        /// <summary>
        /// Returns false on every path. The capture added to qIvalidationhelpers is what a run
        /// produces.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetValue = false;
            ///Starting Monitor update
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            // Only a selected test drives the tester. Otherwise the list stays empty, while
            // Start_Service and Stop_Service are still called.
            if (testCase.TestResultObject.m_IsSelected)
            {

                /// Step 1: Start the testcase
                ObjComm.startTestCaseQuavilorPpdeV110(4, CoilType.BSUT_1_0, SectionID_PPDE_1_0.ANALOG_PING_GUPTA_5V_DEFAULT_RES_1, true, true, true);

                /// Step 2: Subscribe the trap and apply the BPP load power
                ObjComm.Pol_UserInteractions(TestAction.GOODTX_CURRENT_DRAIN_LOAD, CoilType.STANDARD, true, true);

                ///Immediately after power transfer detected
                ObjComm.WaitFor(500);

                // The warm-up follows the load action and the 500 wait, as in the sibling test.
                // The start call here passes 4 as its first argument where the sibling passes 3.
                ObjComm.Pol_UserInteractions(TestAction.ANAPNG_WARMUP, CoilType.BSUT_1_0, true, true);
                ///Waiting for 60 seconds for response message.
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Wraps the messages gathered by the wait above, with no compliance subtest and
                // the BSUT coil. ValidateTest1 reads only this object.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BSUT_1_0));


            }

            // Pairs with Start_Service for the same test id and runs whether or not the test was
            // selected.
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return bRetValue;
        }
        #endregion


        #region ValidateTest
        /// <summary>
        /// The outer test has no braces, so the else below belongs to the inner Count check. In
        /// manual mode the method changes nothing on TestResultObject and returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetValue = false;

            if (!ModuleHelper.IsManualMode)
                if (qIvalidationhelpers.Count > 0)
                {
                    //Validating the 1st testresult index 0
                    bRetValue = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the TestResult left by the sub-checks back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TR_MANUAL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }

            return bRetValue;
        }

        /// <summary>
        /// Adds up to ten sub-results to qITest, each only when its step is reached. After
        /// Request_PP_TX is found, the 200mA branch runs even if the first PP_SET was missing.
        /// Unlike the sibling test, no sub-result is linked to packet timing, and the 10V step
        /// passes without a measurement. Returns false.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetValue = false;

            try
            {

                // Sub-results 1 to 7 match the sibling test, and 8 to 10 cover the step back down
                // to 5V.
                QITestResult TD5_2_V5_0 = new QITestResult("TD_5_2 : Regulate to 5V", 1);
                QITestResult TD5_2_Switch500_mA = new QITestResult("TD_5_2 : Switch load current to 500mA", 2);
                QITestResult TD5_2_Control_Error_10_Pkts = new QITestResult("TD_5_2 : Verify 10 consequent control error packets", 3);
                QITestResult TD5_2_ReqProp28_0C_00 = new QITestResult("TD_5_2 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                QITestResult TD5_2_Control_Error_40_Pkts = new QITestResult("TD_5_2 : Verify 40 consequent control error packets", 5);
                QITestResult TD5_2_SET_PROP28_06_2C = new QITestResult("TD_5_2 : Verify PP_SET(0x28 0x06 0x2C)", 6);
                QITestResult TD5_2_V10_0 = new QITestResult("TD_5_2 : Regulate to 10V", 7);

                QITestResult TD5_2_Switch200_mA = new QITestResult("TD_5_2 : Switch load current to 200mA", 8);
                QITestResult TD5_2_SET_PROP28_06_05 = new QITestResult("TD_5_2 : Verify PP_SET(0x28 0x06 0x05)", 9);
                QITestResult TD5_2_V5_0_2 = new QITestResult("TD_5_2 : Regulate to 5V", 10);


                // Finds the negotiation phase with bounds 0 and 50 and the PROP type; the sibling
                // test uses 40. All QI message searches below run inside this phase's qIMsgs.
                QIPhaseControl qIPhase_CE = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                    Phase_Type.ENEGOCIATION, 0, 50, MsgType.PROP);
                if (qIPhase_CE != null)
                {

                    ///Validation 5V voltage
                    ObjComm.objhelper.validateVR(TD5_2_V5_0, qIPhase_CE.qIMsgs);
                    // Added whatever validateVR decided. Only PASS lets the chain continue.
                    qITest.AddTest(TD5_2_V5_0);

                    if (TD5_2_V5_0.TestResult == TestResult.PASS)
                    {
                        /// loadswitching 
                        AssersionMsg asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500, EloadMode.RESISTANCE);
                        // Fallback window of 490 to 510, which is 500 plus or minus 2 percent,
                        // used when no exact 500mA message exists.
                        asr500mA = asr500mA ?? ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 490, 510, EloadMode.RESISTANCE);
                        if (asr500mA != null)
                        {
                            TD5_2_Switch500_mA.UpdateTestResult(TestResult.PASS);
                            TD5_2_Switch500_mA.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime, Units.TIME_Seconds), -1);
                            qITest.AddTest(TD5_2_Switch500_mA);

                            //wait until 10 consequent control error packets
                            QIMsg prop28_0c_00 = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.PROP, MsgDecodedEnum.REQ_PP_TX,
                                12);

                            // Request_PP_TX is found with 12 as the last argument, the first
                            // PP_SET with 6.
                            if (prop28_0c_00 != null)
                            {

                                //10 consequent control error packets
                                List<QIMsg> lstctrlErrorpkt = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= asr500mA.dStartTime && x.dStartTime <= prop28_0c_00.dStartTime
                                                            && x.msgType == MsgType.ControlError);

                                // Counts control errors starting from the 500mA load start through
                                // the Request_PP_TX start, inclusive. For example, 11 packets in
                                // that window pass and 9 give a manual result.
                                if (lstctrlErrorpkt.Count >= TestConstants.ten_consequent_ctrlerrorpkts)
                                {
                                    TD5_2_Control_Error_10_Pkts.UpdateTestResult(TestResult.PASS);
                                    TD5_2_Control_Error_10_Pkts.UpdateTestDesc("Tester sent 10 consequent control error packets", -1);
                                    qITest.AddTest(TD5_2_Control_Error_10_Pkts);
                                }
                                else
                                {
                                    TD5_2_Control_Error_10_Pkts.UpdateTestResult(TestResult.TR_MANUAL);
                                    TD5_2_Control_Error_10_Pkts.UpdateTestDesc("Tester failed to send 10 consequent control error packets", -1);
                                    qITest.AddTest(TD5_2_Control_Error_10_Pkts);
                                }

                                // Passes whenever the request was found, regardless of the count
                                // above.
                                TD5_2_ReqProp28_0C_00.UpdateTestResult(TestResult.PASS);
                                TD5_2_ReqProp28_0C_00.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(prop28_0c_00.dStartTime, Units.TIME_Seconds), -1);
                                qITest.AddTest(TD5_2_ReqProp28_0C_00);

                                ///wait for PP_SET
                                QIMsg prop28_06_2c = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.PROP, MsgDecodedEnum.REQ_PP_TX,
                                    6);

                                if (prop28_06_2c != null)
                                {
                                    //40 consequent control error packets
                                    List<QIMsg> lstctrlErrorpkt1 = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= prop28_0c_00.dStartTime
                                                                        && x.dStartTime <= prop28_06_2c.dStartTime && x.msgType == MsgType.ControlError);

                                    // The window here runs from the Request_PP_TX start through
                                    // the first PP_SET start.
                                    if (lstctrlErrorpkt1.Count >= TestConstants.fourty_consequent_ctrlerrorpkts)
                                    {
                                        TD5_2_Control_Error_40_Pkts.UpdateTestResult(TestResult.PASS);
                                        TD5_2_Control_Error_40_Pkts.UpdateTestDesc("Tester sent 40 consecutive control error packets", -1);
                                        qITest.AddTest(TD5_2_Control_Error_40_Pkts);
                                    }
                                    else
                                    {
                                        TD5_2_Control_Error_40_Pkts.UpdateTestResult(TestResult.TR_MANUAL);
                                        TD5_2_Control_Error_40_Pkts.UpdateTestDesc("Tester failed to send 40 consecutive control error packets", -1);
                                        qITest.AddTest(TD5_2_Control_Error_40_Pkts);
                                    }

                                    // Passes whenever the first PP_SET was found, regardless of
                                    // the 40-packet count.
                                    TD5_2_SET_PROP28_06_2C.UpdateTestResult(TestResult.PASS);
                                    TD5_2_SET_PROP28_06_2C.UpdateTestDesc("Tester sent PP_SET(Prop 28 06 2C) at " + ModuleHelper.FormatTime(prop28_06_2c.dStartTime, Units.TIME_Seconds), -1);
                                    qITest.AddTest(TD5_2_SET_PROP28_06_2C);

                                    //TD5_2_V10_0
                                    int expectedVolt = ModuleConstants.v10000mV;
                                    // Takes the first firmware voltage message whose description
                                    // contains the text of the 10V constant. No ordering condition
                                    // is applied, unlike the later 5V search.
                                    AssersionMsg asrvolt = qIvalidationhelper.FWassersionMsgs.Find(x => x.msgType == FWmsgsTypes.FWVOLTMSG && x.MsgDesc.Contains(expectedVolt.ToString()));
                                    if (asrvolt != null)
                                    {
                                        // Only the presence of that message decides PASS here. No
                                        // voltage is averaged or compared against limits.
                                        TD5_2_V10_0.UpdateTestResult(TestResult.PASS);
                                        TD5_2_V10_0.UpdateTestDesc("TPR voltage is regulated to 10V measured at: " + ModuleHelper.FormatTime(asrvolt.dStartTime, Units.TIME_Seconds), -1);
                                    }
                                    else
                                    {
                                        TD5_2_V10_0.UpdateTestResult(TestResult.TR_MANUAL);
                                        TD5_2_V10_0.UpdateTestDesc("TPR voltage is not regulated to 10V.", -1);
                                    }
                                    // The 10V sub-result is added whichever branch ran.
                                    qITest.AddTest(TD5_2_V10_0);

                                }
                                else
                                {
                                    // A missing first PP_SET adds only this manual sub-result. The
                                    // 200mA step below still runs.
                                    TD5_2_SET_PROP28_06_2C.UpdateTestResult(TestResult.TR_MANUAL);
                                    TD5_2_SET_PROP28_06_2C.UpdateTestDesc("Tester failed to send PP_SET(Prop 28 06 2C), verify the setup and rerun.", -1);
                                    qITest.AddTest(TD5_2_SET_PROP28_06_2C);
                                }

                                AssersionMsg asr200mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 200, EloadMode.RESISTANCE);
                                // Window of 196 to 204, which is 200 plus or minus 4, or 2
                                // percent, used when no exact 200mA message exists. Neither search
                                // is limited in time, so any matching load message in the capture
                                // counts.
                                asr200mA = asr200mA ?? ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 196, 204, EloadMode.RESISTANCE);
                                if (asr200mA != null)
                                {
                                    TD5_2_Switch200_mA.UpdateTestResult(TestResult.PASS);
                                    TD5_2_Switch200_mA.UpdateTestDesc("Tester applied 200mA load current at " + ModuleHelper.FormatTime(asr200mA.dStartTime, Units.TIME_Seconds), -1);
                                    // The second PP_SET is searched only among messages starting
                                    // after the first PP_SET stops, up to the last message of the
                                    // phase. If the first PP_SET was not found, the filter matches
                                    // nothing and the search gets an empty list.
                                    qITest.AddTest(TD5_2_Switch200_mA);

                                    ///wait for PP_SET
                                    QIMsg prop28_06_05 = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs.FindAll(x => prop28_06_2c != null && x.dStartTime > prop28_06_2c.dStopTime && x.dStartTime <= qIPhase_CE.qIMsgs.Last().dStartTime), MsgType.PROP, MsgDecodedEnum.REQ_PP_TX,
                                        6);

                                    if (prop28_06_05 != null)
                                    {
                                        TD5_2_SET_PROP28_06_05.UpdateTestResult(TestResult.PASS);
                                        TD5_2_SET_PROP28_06_05.UpdateTestDesc("Tester sent PP_SET(Prop 28 06 05) at " + ModuleHelper.FormatTime(prop28_06_05.dStartTime, Units.TIME_Seconds), -1);
                                        qITest.AddTest(TD5_2_SET_PROP28_06_05);

                                        // The 5V constant's decimal text is matched as a substring
                                        // of the voltage message description.
                                        int expectedVolt = ModuleConstants.v5000mV;
                                        // Only voltage messages with a larger iMsgInd than the
                                        // second PP_SET count, so a 5V message from before that
                                        // PP_SET is not taken.
                                        AssersionMsg asrvolt = qIvalidationhelper.FWassersionMsgs.Find(x => x.msgType == FWmsgsTypes.FWVOLTMSG && x.MsgDesc.Contains(expectedVolt.ToString()) && x.iMsgInd > prop28_06_05.iMsgInd);
                                        if (asrvolt != null)
                                        {
                                            double dMinValue, dMaxValue;
                                            // Averages the real-time data from 0.100 after the
                                            // voltage message starts, with 2 and 2.0 as the other
                                            // arguments.
                                            double measuredVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asrvolt.dStartTime + .100, 2.0, out dMinValue, out dMaxValue);
                                            // The range 4.75 to 5.25 is 5 V plus or minus 5
                                            // percent: 4.9 passes and 5.3 gives FAIL. A missing
                                            // voltage message gives a manual result instead.
                                            if ((measuredVoltage >= 4.75) && (measuredVoltage <= 5.25))
                                                TD5_2_V5_0_2.UpdateTestResult(TestResult.PASS);
                                            else
                                                TD5_2_V5_0_2.UpdateTestResult(TestResult.FAIL);
                                            TD5_2_V5_0_2.UpdateTestDesc("Measured TPR regulated voltage is: " + ModuleHelper.FormatVolt(measuredVoltage, Units.VOLTAGE_mili) +
                                                " Limit[4.75V ~ 5.25V], measured at: " + ModuleHelper.FormatTime(asrvolt.dStartTime, Units.TIME_Seconds), -1);

                                        }
                                        else
                                        {
                                            TD5_2_V5_0_2.UpdateTestResult(TestResult.TR_MANUAL);
                                            TD5_2_V5_0_2.UpdateTestDesc("TPR voltage is not regulated to 5V.", -1);
                                        }

                                        // The final 5V sub-result is added in both branches.
                                        qITest.AddTest(TD5_2_V5_0_2);


                                    }
                                    else
                                    {
                                        // Without the second PP_SET, the final 5V sub-result is
                                        // never added.
                                        TD5_2_SET_PROP28_06_05.UpdateTestResult(TestResult.TR_MANUAL);
                                        TD5_2_SET_PROP28_06_05.UpdateTestDesc("Tester failed to send PP_SET(Prop 28 06 05), verify the setup and rerun.", -1);
                                        qITest.AddTest(TD5_2_SET_PROP28_06_05);
                                    }

                                }
                                else
                                {
                                    // Without a 200mA load message, neither the second PP_SET nor
                                    // the final 5V sub-result is added.
                                    TD5_2_Switch200_mA.UpdateTestResult(TestResult.TR_MANUAL);
                                    TD5_2_Switch200_mA.UpdateTestDesc("Tester failed to apply 200mA load current, Verify the setup and rerun.", -1);
                                    qITest.AddTest(TD5_2_Switch200_mA);
                                }

                            }
                            else
                            {
                                // Without Request_PP_TX the chain stops, and neither the packet
                                // counts nor the 200mA branch are checked.
                                TD5_2_ReqProp28_0C_00.UpdateTestResult(TestResult.TR_MANUAL);
                                TD5_2_ReqProp28_0C_00.UpdateTestDesc("Tester failed to send Request_PP_TX, verify the setup and rerun.", -1);
                                qITest.AddTest(TD5_2_ReqProp28_0C_00);
                            }
                        }
                        else
                        {
                            // No 500mA load message was found by either search, so the chain stops
                            // after this sub-result.
                            TD5_2_Switch500_mA.UpdateTestResult(TestResult.TR_MANUAL);
                            TD5_2_Switch500_mA.UpdateTestDesc("Tester failed to apply 10 ohm load, Verify the setup and rerun.", -1);
                            qITest.AddTest(TD5_2_Switch500_mA);
                        }

                    }

                }
                else
                {
                    // No matching negotiation phase: the 5V sub-result is marked manual and
                    // nothing else is added.
                    TD5_2_V5_0.UpdateTestDesc("Tester failed to send PP_SET, Verify the setup and rerun.", -1);
                    TD5_2_V5_0.UpdateTestResult(TestResult.TR_MANUAL);
                    qITest.AddTest(TD5_2_V5_0);
                }

            }

            catch (Exception exp)
            {
                // Any exception ends validation with a debug log entry. Sub-results already added
                // remain in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUGGER, testCase.TestId + " --> ValidateTest()" + exp);
            }


            return bRetValue;
        }



        #endregion 

        #region Adddtional help functions


        /// <summary>
        /// Builds the two messages the capture waits for, a control error numbered 1 and a
        /// proprietary packet numbered 2. Each carries the text to show once it has been seen and
        /// while it has not.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> lstStatusMsg = new List<StatusMessageElement>();

            //msg1: Control error
            StatusMessageElement msg1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.INVALID);
            msg1.strReceivedExpData = "Tester established communication with BSUT.";
            msg1.strNotreceivedExpData = "Tester yet to establish communication, please adjust the coil!";
            lstStatusMsg.Add(msg1);

            //msg2: Proprietary 0x28
            StatusMessageElement msg2 = new StatusMessageElement(MsgType.PROP, false, 2, MsgDecodedEnum.INVALID);
            msg2.strReceivedExpData = "Tester sent Proprietary 0x28 data packet.";
            msg2.strNotreceivedExpData = "Tester yet to send Proprietary 0x28 data packet, please adjust the coil!";
            lstStatusMsg.Add(msg2);

            // Wraps the two elements and the value 2 into the StatusMessage passed to
            // waitforvalidMsgs.
            return new StatusMessage(lstStatusMsg, 2);
        }

        #endregion


    }
}
