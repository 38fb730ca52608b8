/*
 * Runs and scores a digital-ping case in which the tester answers the BSUT's Digital Ping with the
 * eMsg_RecPowerTransHold packet, which the results and status texts call Control Error.
 * ExecuteTestcase starts the tester service, prompts the user and waits for traffic. It then
 * stores the capture as a QIvalidationhelper, and in manual mode it also reads a typed Tpingterm4
 * value and validates at once. ValidateTest, or that manual path, passes the first stored helper
 * to ValidateSubtest5. That method checks packet presence, the 40 ms timing, the 11-bit preamble
 * and the Tpingterm4 interval, adding each as a sub-result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using System.Threading;
using TelroTra;

using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_2_4_Test7c : iTestCase
    {

        #region Local Variables

        /// <summary>
        /// The same object that ObjComm exposes. ValidateSubtest5 uses both names for it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// Case details behind testCase. In ValidateSubtest5 a QITestResult parameter named testObj
        /// hides this field.
        /// </summary>
        private TestCaseDetails testObj = null;
        #endregion

        #region Public Properties

        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }

        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }
        /// <summary>
        /// One capture is appended per ExecuteTestcase run, and validation reads only index 0, the
        /// first run's capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The empty list makes ValidateTest report ERROR until a capture has been stored.
        /// </summary>
        public TD_5_3_2_4_Test7c()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Execute test 2
        /// <summary>
        /// To Executed selected testcase. To obtain user actions, to draw graphs and to measure timings.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // Never assigned below, so the method returns false on every path, and outcomes go
            // through TestResultObject.
            bool brslt = false;
            try
            {

                // Start the battery service and system idle timeout
                ObjComm.Start_Service(testObj.TestId, null, false);

                // Replaced by the Tpingterm4 wording in the selected branch before it is shown.
                string strpoluser = "Monitor Picoscope application and measure Tpingterm1 Time interval from header byte of Proprietary packet 0x28 to 50% stable value of BSUT remove signal.," + Environment.NewLine + "Update Measured values." + Environment.NewLine;
                string strpardescription1 = "Update Measured Tpingterm1 Time ";
                // Receives the manually typed Tpingterm4 value. It stays 0 in automatic mode,
                // where ValidateSubtest5 measures the interval itself.
                double dpingTerm = 0;
                // An unselected case does nothing except the Stop_Service call after the try.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // BSUT placed on the Tester.

                    strpoluser = "Monitor Picoscope application and measure Tpingterm4 Time interval from header byte of Control Error Packet to 50% stable value of BSUT remove signal.,"
                                                                + Environment.NewLine + "Update Measured values.";
                    strpardescription1 = "Update Measured Tpingterm4 Time ";
                    dpingTerm = 0;
                    //Start test case 5.3.2.4
                    ObjComm.WaitFor(500);
                    // Uses the Error_Packet interruption on the TX coil, which is what leads to
                    // the eMsg_RecPowerTransHold packet searched in ValidateSubtest5.
                    ObjComm.StartTestCase((int)TestActionState.Digital_Ping_Proc,
                                               (int)Pol_Intrruptions.Error_Packet,
                                               CoilType.TX, false, true, true);

                    //prompt user to place BSUT on tester
                    ObjComm.Pol_UserInteractions(TestAction.BSUT_Digital_Ping,
                                                                                    CoilType.TX, true);
                    ObjComm.WaitFor(500);
                    // Only this prompt's result gates the wait, the skip check and manual
                    // validation. The first prompt's result is discarded.
                    bool _blsRslt= ObjComm.Pol_UserInteractions(TestAction.Power_Charging,
                                                                                CoilType.TX, true);

                    // Even when this prompt fails, the capture is still stored below, so
                    // ValidateTest will later have a helper to check.
                    if (_blsRslt)
                    {
                        if (ModuleHelper.IsManualMode)
                        {
                            // The dialog includes a text box, and the user's entry is read from
                            // UIMessageResponse right after it closes.
                            FWAppObj.FWHost.ShowMessage(strpoluser + strpardescription1, testObj.TestCaseEnum.ToString(),
                                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, Istextboxrequired: true);
                            // Parsed with the current culture. For example, "0.0275" gives 0.0275
                            // s, which later passes the below-0.029 check. Text that fails to
                            // parse leaves 0, which fails the above-zero check.
                            double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out dpingTerm);
                        }
                        else
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount
                                , AddStatusMsgs7c());

                        // skip testcase in any case user has clicked on skiptest or timeout  
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            // Only marks the result, and the capture is still stored.
                            testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }    
                    }
                    // Add Validation helper
                    qIvalidationhelpers.Add(new QIvalidationhelper (ObjComm.Getupdatedmsgs()
                        , ComplianceSubtestEnum.NONE
                        , CoilType.TX));             
                    // validation logic. 
                    if (ModuleHelper.IsManualMode && _blsRslt)
                    {
                        // Manual validation passes the Tpingterm4 the user typed (in seconds).
                        QITestResult testObj1 = testCase.TestResultObject;
                        ValidateSubtest5(testObj1, qIvalidationhelpers[0], dpingTerm);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, leaving results as they stood.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestId + " -> ExecuteTest()" + ex);
            }
            #region Stop_Service
            // Runs on every path because it sits after the try/catch.
            ObjComm.Stop_Service(testObj.TestId, null, false);
            #endregion
            return brslt;
        }
        #endregion

        #region Execute test 2 .eventHandler
        /// <summary>
        /// Scores the first stored capture, and a case already SKIPPED becomes NA instead.
        /// dpingTerm5 keeps its default of -1 here.
        /// </summary>
        public bool ValidateTest()
        {
            // Never reassigned, so ValidateTest returns false.
            bool brlst = false;
            if (qIvalidationhelpers.Count > 0)
            {
                QITestResult testObj1 = testCase.TestResultObject;
                if (testObj1.TestResult == TestResult.SKIPPED)
                    testObj1.TestResult = TestResult.NA;
                else
                    ValidateSubtest5(testObj1, qIvalidationhelpers[0]);
            }
            else
            {
                // Reached when no capture was stored, for example when the case was unselected or
                // an exception occurred before the Add.
                testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                
            }
            return brlst;
        }

        /// <summary>
        /// Validate control Error packet with code 0x00
        /// </summary>
        /// <param name="testObj"></param>
        /// <param name="ipktdata">Captured data packets</param>
        public bool ValidateSubtest5(QITestResult testObj, QIvalidationhelper ipktdata, double dpingTerm5 =-1)
        {
            // Returned unchanged, so every path returns false. The outcome lives in the
            // sub-results added to testObj.
            bool brslt = false;
            // Seconds throughout: the window is 0.040 ± 0.00025, that is 0.03975 to 0.04025 s.
            double ddelta = 0.00025;  // 0.25mS tolerence added for comparision.

            #region 5.3.2.4(1.a) check whether Tester sent Control Error packet with in 40.00025mS
            try
            {
                // Sub-result 1.a. It carries the ping-to-packet timing verdict, or the error
                // raised when no Configuration phase exists.
                QITestResult ResultObj = new QITestResult("5.3.2.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);

                /// Get Configuration phase
                QIPhaseControl expphaseObj = m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Configuration
                                                                                                            , 0, 0, MsgType.SignalStrength);
                /// get Digital Ping phase before the configuration phase
                if (expphaseObj != null)
                {
                    // Steps back to the Digital Ping phase before the first Configuration phase,
                    // then forward again below to the Configuration phase after it. If no ping
                    // phase is found, the .index access throws into the catch.
                    expphaseObj = m_ObjComm.objhelper.GetPreviousQIPhase(ipktdata.QIPhaseControl, Phase_Type.Digital_Ping, expphaseObj.index);

                    // Get the Digital Ping packet
                    QIMsg pingfrqMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(expphaseObj, MsgType.eMSG_Digital_Ping);

                    // Get the next phase after the bit delay
                    expphaseObj = m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Configuration, expphaseObj.index, 0, MsgType.SignalStrength);

                    #region 5.3.2.4(1.c): Verify Control Error Packet 

                    // Sub-result 1.c. Unlike the End Power Transfer variant, presence is its only
                    // check, so PASS set on finding the packet is final.
                    QITestResult ResultObj_3 = new QITestResult("5.3.2.4(1.c): Verify Control Error Packet ", 3);
                    if (expphaseObj != null)
                    {
                        // The packet is looked up by type eMsg_RecPowerTransHold inside the
                        // Configuration phase that follows the ping.
                        QIMsg CEpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(expphaseObj, MsgType.eMsg_RecPowerTransHold);

                        if (CEpacket != null)
                            ResultObj_3.UpdateTestResult(TestResult.PASS);
                        else
                        {
                            // Fail Mark the result and return
                            ResultObj_3.UpdateTestResult(TestResult.ERROR);
                            ResultObj_3.UpdateTestDesc("Tester could not send Control Error Packet. verify setup and re-run if required",-1);
                            testObj.AddTest(ResultObj_3);
                            return false;
                        }
                        #region Time between Digital Ping & First Control Error packet
                        // Get time between Digital Ping & CE packet
                        double dTimeBetween = CEpacket.dStartheaderTime - pingfrqMsg.dStopTime;

                        // The interval runs from the end of the ping packet to the start of the
                        // packet header. For example, 0.0399 s passes, while 0.0396 s is below
                        // 0.03975 and is ERROR.
                        double dTping = 40; // in ms
                        if (dTimeBetween < (dTping * 0.001) - ddelta
                            ||
                             dTimeBetween > (dTping * 0.001) + ddelta)
                        {
                            ResultObj.UpdateTestResult(TestResult.ERROR);
                            ResultObj.UpdateTestDesc("Tester failed to send Control error packet with in Tping time interval, measured time is  :" + ModuleHelper.FormatTime(dTimeBetween, Units.MS) +
                                                      ", Expected is :" + dTping.ToString() + "ms.",-1);
                        }
                        else
                        {
                            ResultObj.UpdateTestResult(TestResult.PASS);
                            ResultObj.UpdateTestDesc("Tester sent Control error packet in Tping time interval, measured time is  :" + ModuleHelper.FormatTime(dTimeBetween, Units.MS) +
                                                    ", Limit :" + dTping.ToString() + "ms.",-1);
                        }
                        // validate packet received or not
                        ModuleHelper.Map_TestResult_Index_Timing(ResultObj, CEpacket.GlobalPktIndex, CEpacket.dStartheaderTime, pingfrqMsg.dStopTime);

                        // Sub-results are added in the order 1.a, 1.b, 1.c, then 3.
                        testObj.AddTest(ResultObj);
                        #endregion

                        #region 5.3.2.4(1.b): 11 bit Preamble checking of Control Error packet
                        // Checks an 11-bit preamble on the same Configuration phase, with
                        // ResultObj_2 handed over to record into.
                        QITestResult ResultObj_2 = new QITestResult("5.3.2.4(1.b): 11 bit Preamble checking", 2);

                        /// Check ifthe BSUT sent 11 bit preamble before predefined messaeg
                        m_ObjComm.objhelper.ValidatePreamble(ResultObj_2, expphaseObj, 11);

                        testObj.AddTest(ResultObj_2);
                        #endregion

                        // Add Test result to the testcase.
                        testObj.AddTest(ResultObj_3);
                        #endregion
                        
                        #region 5.3.2.4(3) : Measure Time interval (Tpingterm4) of AC signal
                        // Sub-result 3. It is added on both branches below.
                        QITestResult ResultObj_6a = new QITestResult("5.3.2.4(3) : Measure Time interval (Tpingterm4) of AC signal ", 1);

                        // Searches for the PowrConsumer phase from the Configuration phase index.
                        // Its TA_Negotaition message closes the interval in automatic mode.
                        QIPhaseControl exppingtrm4phaseObj = m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.PowrConsumer
                                                                                                    , expphaseObj.index, 0, MsgType.SignalStrength);
                        // CEpacket is already known to be non-null, so only the phase lookup can
                        // send control to the FAIL branch.
                        if (CEpacket != null && exppingtrm4phaseObj != null)
                        {
                            QIMsg lastpingterm4Msg = ObjComm.objhelper.GetExpectedPacketfromPhase(exppingtrm4phaseObj, MsgType.eMsg_TA_Negotaition);

                            // -1 is the fallback. Manual mode uses dpingTerm5 as passed, and
                            // automatic mode measures from the packet to the 50% stable point.
                            double dTpingTerm4 = -1;
                            if (ModuleHelper.IsManualMode)
                                dTpingTerm4 = dpingTerm5;
                            else
                                // Get 50% of value stable time period.
                                dTpingTerm4 = ObjComm.objhelper.Get50perStabletime(CEpacket, lastpingterm4Msg, false, true);

                            // Seconds again. For example, 0.0280 s passes, while 0.0290 s fails
                            // because the bound is exclusive.
                            if (dTpingTerm4 > 0 && dTpingTerm4 < 0.029) // 5.3.2.4 provided limit as 28+/1ms, but using 29 to ease decocoding
                                ResultObj_6a.UpdateTestResult(TestResult.PASS);
                            else
                                ResultObj_6a.UpdateTestResult(TestResult.FAIL);

                            ResultObj_6a.UpdateTestDesc(" Time interval (Tpingterm4) of AC signal is " + ModuleHelper.FormatTime(dTpingTerm4, Units.MS) + ", Limit : 29 ms.", -1);

                            // The measurement is keyed by the packet's start time rather than its
                            // header start time, and both values are converted with default
                            // ToString.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tpingterm4",
                                                                    (CEpacket.dStartTime).ToString(),
                                                                    dTpingTerm4.ToString(), Measurement_Unit.ms, "None"));

                            // Maps only the packet's own span, from header start to stop.
                            ModuleHelper.Map_TestResult_Index_Timing(ResultObj_6a, CEpacket.GlobalPktIndex, CEpacket.dStartheaderTime, CEpacket.dStopTime);
                            testObj.AddTest(ResultObj_6a);
                        }
                        else
                        {
                            // A missing PowrConsumer phase is marked FAIL here, not ERROR.
                            ResultObj_6a.UpdateTestResult(TestResult.FAIL);
                            ResultObj_6a.UpdateTestDesc("BSUT could not terminated, verify capture and re-run if required.",-1);
                            testObj.AddTest(ResultObj_6a);
                        }
                        #endregion
                    }
                    else
                    {
                        // Reached when no Configuration phase follows the ping phase, so only 1.c
                        // is reported.
                        ResultObj_3.UpdateTestResult(TestResult.ERROR);
                        ResultObj_3.UpdateTestDesc("Tester could not initiated Power Transfer phase packet, verify setup and re-run again.",-1);
                        testObj.AddTest(ResultObj_3);
                        return false;
                    }
                }
                else
                {
                    // Reached when the capture has no Configuration phase at all, so only 1.a is
                    // reported.
                    ResultObj.UpdateTestResult(TestResult.ERROR);
                    ResultObj.UpdateTestDesc("Tester could not Sent Control Error Packet, verify setup and re-run again.",-1);
                    testObj.AddTest(ResultObj);
                    return false;
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. Sub-results already added stay, and the
                // method returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, "5.3.2.4-> ValidateSubtest5 () : " + ex);
            }
            #endregion

            return brslt;
        }
        #endregion

        #region Statusmessage
        /// <summary>
        /// Builds the single-element expectation for waitforvalidMsgs in automatic mode. It watches
        /// for eMsg_RecPowerTransHold, with one text for seen and one for not yet seen.
        /// </summary>
        public StatusMessage AddStatusMsgs7c()
        {
            List<StatusMessageElement> statuselement = new List<StatusMessageElement>();

            //Status message for capturing Control_Error packet from Tester
            StatusMessageElement stat_Elem3 = new StatusMessageElement(MsgType.eMsg_RecPowerTransHold, false, 1, MsgDecodedEnum.CONTROL_ERROR);
            stat_Elem3.strReceivedExpData = "Tester sent Control Error message with CE 0x00.";
            stat_Elem3.strNotreceivedExpData = "Tester yet to send Control Error message, please adjust the coil !";
            statuselement.Add(stat_Elem3);
            return new StatusMessage(statuselement, 3);
        }
        #endregion
    }
}
