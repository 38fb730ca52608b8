/*
 * Runs and judges one power-transfer test against a tester. ExecuteTestcase drives the tester
 * through start, load and warm-up actions, waits for the messages listed by AddStatusMsgs, and
 * stores the capture as one QIvalidationhelper in the shared list. ValidateTest reads element 0 of
 * that list, and ValidateTest1 walks the captured negotiation phase in a fixed chain of checks.
 * Each check becomes a numbered QITestResult added to the caller's result, and a step runs only if
 * the one before it found what it needed. ExecuteTestcase must run on the same instance before
 * ValidateTest, because only it fills the list.
 */
using AppFrameWork;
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
    internal class TD_5_2_PP_TX_PT_PCONTROL_TC1 : iTestCase
    {
        #region Vaiable Declartion

        /// <summary>
        /// Tester communication object. It is filled by the constructor and can be replaced through
        /// ObjComm; every tester call and the objhelper searches go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets. ExecuteTestcase appends at most one per run and validation reads
        /// only index 0, so a second run on the same instance leaves the first capture in use.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private List<QIvalidationhelper> _qivalidation = null;


        #endregion

        public TD_5_2_PP_TX_PT_PCONTROL_TC1()
        {
            // Obtains the tester configuration with the argument false. The list starts empty so
            // that ValidateTest can tell when no capture was made.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region ExecuteTestcase
        /// <summary>
        /// Returns false on every path. The outcome of a run is the capture added to
        /// qIvalidationhelpers, not this value.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetValue = false;
            ///Starting Monitor update
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            // Start_Service has already been called with the test id. When the test is not
            // selected nothing else runs and the list stays empty, which ValidateTest then reports
            // as a manual result.
            if (testCase.TestResultObject.m_IsSelected)
            {

                /// Step 1: Start the testcase
                ObjComm.startTestCaseQuavilorPpdeV110(3, CoilType.BSUT_1_0, SectionID_PPDE_1_0.ANALOG_PING_GUPTA_5V_DEFAULT_RES_1, true, true, true);

                /// Step 2: Subscribe the trap and apply the BPP load power
                ObjComm.Pol_UserInteractions(TestAction.GOODTX_CURRENT_DRAIN_LOAD, CoilType.STANDARD, true, true);

                ///Immediately after power transfer detected
                ObjComm.WaitFor(500);

                // The warm-up action comes after the load action and the 500 wait. Both tester
                // calls pass true for their two flags, and the load action uses the STANDARD coil
                // while the warm-up uses BSUT_1_0.
                ObjComm.Pol_UserInteractions(TestAction.ANAPNG_WARMUP, CoilType.BSUT_1_0, true, true);

                ///Waiting for 60 seconds for response message.
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Wraps the messages gathered by the wait above, tagged with no compliance subtest
                // and the BSUT coil. This is the object ValidateTest1 inspects.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BSUT_1_0));


            }

            // Runs whether or not the test was selected, pairing with the Start_Service call made
            // for the same test id.
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return bRetValue;
        }
        #endregion


        #region ValidateTest
        /// <summary>
        /// When a capture exists, the sub-checks run and the overall TestResult is passed back
        /// through UpdateTestResult. Otherwise the test gets a manual result with a setup message.
        /// The return value is whatever ValidateTest1 returns.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetValue = false;

            if (qIvalidationhelpers.Count > 0)
            {
                //Validating the 1st testresult index 0
                bRetValue = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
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
        /// Adds sub-results to qITest as the chain advances: 5V regulation, 500mA load switch, at
        /// least 10 control errors, Request_PP_TX, at least 40 control errors, PP_SET and 10V
        /// regulation. A sub-result is added only when its turn is reached, so an early stop leaves
        /// the later ones out of qITest entirely. Returns false.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetValue = false;

            try
            {

                // The second argument numbers the sub-results 1 to 7. All of them are created up
                // front, even though some may never be added.
                QITestResult TD5_2_V5_0 = new QITestResult("TD_5_2 : Regulate to 5V", 1);
                QITestResult TD5_2_Switch500_mA = new QITestResult("TD_5_2 : Switch load current to 500mA", 2);
                QITestResult TD5_2_Control_Error_10_Pkts = new QITestResult("TD_5_2 : Verify 10 consequent control error packets", 3);
                QITestResult TD5_2_ReqProp28_0C_00 = new QITestResult("TD_5_2 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                QITestResult TD5_2_Control_Error_40_Pkts = new QITestResult("TD_5_2 : Verify 40 consequent control error packets", 5);
                QITestResult TD5_2_SET_PROP28_06_2C = new QITestResult("TD_5_2 : Verify PP_SET(0x28 0x06 0x2C)", 6);
                QITestResult TD5_2_V10_0 = new QITestResult("TD_5_2 : Regulate to 10V", 7);

                // Finds the negotiation phase among the captured phases, with bounds 0 and 40 and
                // the PROP message type. Every later QI message search is made inside this phase's
                // qIMsgs.
                QIPhaseControl qIPhase_CE = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ENEGOCIATION, 0, 40, MsgType.PROP);
                if (qIPhase_CE != null)
                {
                    ///Validation 5V voltage
                    ObjComm.objhelper.validateVR(TD5_2_V5_0, qIPhase_CE.qIMsgs);
                    // The 5V sub-result is added whatever validateVR decided. Only PASS lets the
                    // chain continue; any other result ends it with nothing further added.
                    qITest.AddTest(TD5_2_V5_0);

                    if (TD5_2_V5_0.TestResult == TestResult.PASS)
                    {
                        /// loadswitching 
                        AssersionMsg asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500, EloadMode.RESISTANCE);
                        // Falls back to a window search when no message for exactly 500mA exists.
                        // The range 490 to 510 is 500 plus or minus 10, or 2 percent, so a load
                        // message at 495mA still counts.
                        asr500mA = asr500mA ?? ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 490, 510, EloadMode.RESISTANCE);

                        if (asr500mA != null)
                        {
                            TD5_2_Switch500_mA.UpdateTestResult(TestResult.PASS);
                            TD5_2_Switch500_mA.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime, Units.TIME_Seconds), -1);
                            // Links the sub-result to the load message's global packet index and
                            // to its start and stop times.
                            ModuleHelper.Map_TestResult_Index_Timing(TD5_2_Switch500_mA, asr500mA.GlobalPktIndex,
                                                                    asr500mA.dStartTime, asr500mA.dStopTime);
                            qITest.AddTest(TD5_2_Switch500_mA);

                            //wait until 10 consequent control error packets
                            QIMsg prop28_0c_00 = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.PROP, MsgDecodedEnum.REQ_PP_TX,
                                12);

                            // The Request_PP_TX search passes 12 with the REQ_PP_TX decoding, and
                            // the PP_SET search below passes 6. That argument is the only one that
                            // differs between the two searches.
                            if (prop28_0c_00 != null)
                            {
                                //10 consequent control error packets
                                List<QIMsg> lstctrlErrorpkt = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= asr500mA.dStartTime && x.dStartTime <= prop28_0c_00.dStartTime
                                                            && x.msgType == MsgType.ControlError);
                                // Counts the control error packets that start between the 500mA
                                // load start and the Request_PP_TX start, both ends inclusive. For
                                // example, with the load at 12.0 s and the request at 14.5 s,
                                // every control error starting from 12.0 to 14.5 s is counted;
                                // only the count is compared with the constant.
                                if (lstctrlErrorpkt.Count >= TestConstants.ten_consequent_ctrlerrorpkts)
                                {
                                    TD5_2_Control_Error_10_Pkts.UpdateTestResult(TestResult.PASS);
                                    TD5_2_Control_Error_10_Pkts.UpdateTestDesc("Tester sent 10 consequent control error packets", -1);
                                    // First and Last give the time span of the counted packets, in
                                    // the order they appear in qIMsgs.
                                    ModuleHelper.Map_TestResult_Index_Timing(TD5_2_Control_Error_10_Pkts, lstctrlErrorpkt.First().GlobalPktIndex,
                                                                    lstctrlErrorpkt.First().dStartTime, lstctrlErrorpkt.Last().dStopTime);
                                    qITest.AddTest(TD5_2_Control_Error_10_Pkts);
                                }
                                else
                                {
                                    // A short count is marked for manual review, not FAIL. The
                                    // chain still goes on, because the request itself was found.
                                    TD5_2_Control_Error_10_Pkts.UpdateTestResult(TestResult.TR_MANUAL);
                                    TD5_2_Control_Error_10_Pkts.UpdateTestDesc("Tester failed to send 10 consequent control error packets", -1);
                                    qITest.AddTest(TD5_2_Control_Error_10_Pkts);
                                }

                                // Passes whenever the request message was found, whatever the
                                // control error count above.
                                TD5_2_ReqProp28_0C_00.UpdateTestResult(TestResult.PASS);
                                TD5_2_ReqProp28_0C_00.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(prop28_0c_00.dStartTime, Units.TIME_Seconds), -1);
                                ModuleHelper.Map_TestResult_Index_Timing(TD5_2_ReqProp28_0C_00, prop28_0c_00.GlobalPktIndex,
                                                                        prop28_0c_00.dStartTime, prop28_0c_00.dStopTime);
                                qITest.AddTest(TD5_2_ReqProp28_0C_00);

                                ///wait for PP_SET
                                QIMsg prop28_06_2c = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.PROP, MsgDecodedEnum.REQ_PP_TX,
                                    6);

                                if (prop28_06_2c != null)
                                {

                                    //40 consequent control error packets
                                    List<QIMsg> lstctrlErrorpkt1 = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= prop28_0c_00.dStartTime
                                                                        && x.dStartTime <= prop28_06_2c.dStartTime && x.msgType == MsgType.ControlError);
                                    // The second window starts where the first one ends, at the
                                    // Request_PP_TX start, and closes at the PP_SET start, again
                                    // inclusive at both ends.
                                    if (lstctrlErrorpkt1.Count >= TestConstants.fourty_consequent_ctrlerrorpkts)
                                    {
                                        TD5_2_Control_Error_40_Pkts.UpdateTestResult(TestResult.PASS);
                                        TD5_2_Control_Error_40_Pkts.UpdateTestDesc("Tester sent 40 consecutive control error packets", -1);
                                        ModuleHelper.Map_TestResult_Index_Timing(TD5_2_Control_Error_40_Pkts, lstctrlErrorpkt1.First().GlobalPktIndex,
                                                                                    lstctrlErrorpkt1.First().dStartTime, lstctrlErrorpkt1.Last().dStopTime);
                                        qITest.AddTest(TD5_2_Control_Error_40_Pkts);
                                    }
                                    else
                                    {
                                        TD5_2_Control_Error_40_Pkts.UpdateTestResult(TestResult.TR_MANUAL);
                                        TD5_2_Control_Error_40_Pkts.UpdateTestDesc("Tester failed to send 40 consecutive control error packets", -1);
                                        qITest.AddTest(TD5_2_Control_Error_40_Pkts);
                                    }

                                    // Passes whenever the PP_SET message was found, whatever the
                                    // 40-packet count.
                                    TD5_2_SET_PROP28_06_2C.UpdateTestResult(TestResult.PASS);
                                    TD5_2_SET_PROP28_06_2C.UpdateTestDesc("Tester sent PP_SET at " + ModuleHelper.FormatTime(prop28_06_2c.dStartTime, Units.TIME_Seconds), -1);
                                    ModuleHelper.Map_TestResult_Index_Timing(TD5_2_SET_PROP28_06_2C, prop28_06_2c.GlobalPktIndex,
                                                                    prop28_06_2c.dStartTime, prop28_06_2c.dStopTime);
                                    qITest.AddTest(TD5_2_SET_PROP28_06_2C);

                                    //TD5_2_V10_0
                                    int expectedVolt = ModuleConstants.v10000mV;
                                    // Takes the first firmware voltage message whose description
                                    // contains the decimal text of the 10V constant. This is a
                                    // substring test, not a parsed value.
                                    AssersionMsg asrvolt = qIvalidationhelper.FWassersionMsgs.Find(x => x.msgType == FWmsgsTypes.FWVOLTMSG && x.MsgDesc.Contains(expectedVolt.ToString()));
                                    if (asrvolt != null)
                                    {
                                        double dMinValue, dMaxValue;
                                        // Averages the real-time data starting 0.100 after the
                                        // voltage message starts, with 2 and 2.0 as the other
                                        // arguments.
                                        double measuredVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asrvolt.dStartTime + .100, 2.0, out dMinValue, out dMaxValue);
                                        // The range 9.5 to 10.5 is 10 V plus or minus 5 percent:
                                        // an average of 10.3 passes and 10.6 fails. A reading out
                                        // of range gives FAIL, while a missing voltage message
                                        // gives a manual result.
                                        if ((measuredVoltage >= 9.5) && (measuredVoltage <= 10.5))
                                            TD5_2_V10_0.UpdateTestResult(TestResult.PASS);
                                        else
                                            TD5_2_V10_0.UpdateTestResult(TestResult.FAIL);
                                        TD5_2_V10_0.UpdateTestDesc("Measured TPR regulated voltage is: " + ModuleHelper.FormatVolt(measuredVoltage, Units.VOLTAGE_mili) +
                                            " Limit[9.5V ~ 10.5V], measured at: " + ModuleHelper.FormatTime(asrvolt.dStartTime, Units.TIME_Seconds), -1);
                                    }
                                    else
                                    {
                                        TD5_2_V10_0.UpdateTestResult(TestResult.TR_MANUAL);
                                        TD5_2_V10_0.UpdateTestDesc("TPR voltage is not regulated to 10V.", -1);
                                    }
                                    // The 10V sub-result is added in both branches.
                                    qITest.AddTest(TD5_2_V10_0);


                                }
                                else
                                {
                                    // Without PP_SET the chain stops here, and the 40-packet and
                                    // 10V sub-results are never added.
                                    TD5_2_SET_PROP28_06_2C.UpdateTestResult(TestResult.TR_MANUAL);
                                    TD5_2_SET_PROP28_06_2C.UpdateTestDesc("Tester failed to send PP_SET, verify the setup and rerun.", -1);
                                    qITest.AddTest(TD5_2_SET_PROP28_06_2C);
                                }

                            }
                            else
                            {
                                // Without Request_PP_TX no packet counts are checked and no later
                                // sub-result is added.
                                TD5_2_ReqProp28_0C_00.UpdateTestResult(TestResult.TR_MANUAL);
                                TD5_2_ReqProp28_0C_00.UpdateTestDesc("Tester failed to send Request_PP_TX packet, verify the setup and rerun.", -1);
                                qITest.AddTest(TD5_2_ReqProp28_0C_00);
                            }
                        }
                        else
                        {
                            // Neither the exact nor the window search found a load message, so
                            // only the 5V and load sub-results reach qITest.
                            TD5_2_Switch500_mA.UpdateTestResult(TestResult.TR_MANUAL);
                            TD5_2_Switch500_mA.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.", -1);
                            qITest.AddTest(TD5_2_Switch500_mA);
                        }
                    }
                }
                else
                {
                    // No matching negotiation phase was found. The 5V sub-result is recorded as
                    // manual with this message, and nothing else is added.
                    TD5_2_V5_0.UpdateTestDesc("Tester failed to send PP_SET, Verify the setup and rerun.", -1);
                    TD5_2_V5_0.UpdateTestResult(TestResult.TR_MANUAL);
                    qITest.AddTest(TD5_2_V5_0);
                }
            }

            catch (Exception exp)
            {
                // Any exception ends validation with a debug log entry. Sub-results already added
                // stay in qITest, and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUGGER, testCase.TestId + " --> ValidateTest()" + exp);
            }

            return bRetValue;
        }



        #endregion 

        #region Adddtional help functions


        /// <summary>
        /// Builds the two messages waitforvalidMsgs watches for during capture, a control error and
        /// a proprietary packet. Each carries the text to show once it has been seen and while it
        /// has not.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> lstStatusMsg = new List<StatusMessageElement>();

            //msg1: Control error
            StatusMessageElement msg1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.INVALID);
            // The third constructor argument numbers the element: 1 here and 2 for the PROP
            // element. Both use the INVALID decoding.
            msg1.strReceivedExpData = "Tester established communication with BSUT.";
            msg1.strNotreceivedExpData = "Tester yet to establish communication, please adjust the coil!";
            lstStatusMsg.Add(msg1);

            //msg2: Proprietary 0x28
            StatusMessageElement msg2 = new StatusMessageElement(MsgType.PROP, false, 2, MsgDecodedEnum.INVALID);
            msg2.strReceivedExpData = "Tester sent Proprietary 0x28 data packet.";
            msg2.strNotreceivedExpData = "Tester yet to send Proprietary 0x28 data packet, please adjust the coil!";
            lstStatusMsg.Add(msg2);

            // Wraps the list and the value 2 into the StatusMessage handed to the wait step.
            return new StatusMessage(lstStatusMsg, 2);
        }

        #endregion


    }
}
