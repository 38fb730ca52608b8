/*
 * Runs and scores a digital-ping case in which the tester should answer the BSUT's Digital Ping
 * with an End Power Transfer packet. ExecuteTestcase starts the tester service and prompts the
 * user. It then waits for traffic, with a dialog in manual mode or a status-message wait
 * otherwise, and stores the capture as a QIvalidationhelper. ValidateTest, or ExecuteTestcase
 * itself in manual mode, passes the first stored helper to ValidateSubtest4. That method walks the
 * captured phases and adds sub-results for packet timing, preamble, EPT code and Tpingterm3 to the
 * case result.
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
    public class TD_5_3_2_4_Test7b : iTestCase
    {
        #region Local Variables

        /// <summary>
        /// Tester communication object fetched in the constructor. The ObjComm property reads and
        /// writes this same field, so ObjComm and m_ObjComm are used interchangeably below.
        /// </summary>
        private QI_TesterCommCfg  m_ObjComm               = null;

        /// <summary>
        /// Case details behind testCase, used for the test id and title. Inside ValidateSubtest4 a
        /// parameter with the same name, of type QITestResult, hides this field.
        /// </summary>
        private TestCaseDetails testObj                   = null;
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
        /// Captures appended by ExecuteTestcase, one per run. Both validation paths read only index
        /// 0, which is the capture from the first run on this instance.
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
        /// Starts with an empty helper list, so ValidateTest finds Count 0 and reports ERROR until
        /// ExecuteTestcase has stored a capture.
        /// </summary>
        public TD_5_3_2_4_Test7b()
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
            // Nothing below assigns this, so the method returns false on every path. The real
            // outcome is reported through testCase.TestResultObject.
            bool brslt = false;
            // Keeping the whole run inside this try means an exception is only logged, and
            // Stop_Service after the catch still runs.
            try
            {
               
                // Start the battery service and system idle timeout
                ObjComm.Start_Service( testObj.TestId, null, false);

                // This Tpingterm1 wording is replaced inside the selected branch before anything
                // is shown, so the user only ever sees the Tpingterm4 text.
                string strpoluser = "Monitor Picoscope application and measure Tpingterm1 Time interval from header byte of Proprietary packet 0x28 to 50% stable value of BSUT remove signal.," + Environment.NewLine + "Update Measured values." + Environment.NewLine;
                string strpardescription1 = "Update Measured Tpingterm1 Time ";
                // Stays 0 in this case, because the manual dialog below has no input box. This is
                // the value ValidateSubtest4 receives when it is called from the manual path.
                double dpingTerm =0;
                // An unselected case starts, captures and validates nothing, but Stop_Service
                // still runs after the try.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // BSUT placed on the Tester.

                    strpoluser = "Monitor Picoscope application and measure Tpingterm4 Time interval from header byte of End Power Transfer to 50% stable value of BSUT remove signal.,"
                                                                + Environment.NewLine + "Update Measured values.";
                    strpardescription1 = "Update Measured Tpingterm4 Time ";
                    dpingTerm = 0;
                    //Start test case 5.3.2.4
                    ObjComm.WaitFor(500);
                    // Arms the tester for the digital-ping procedure with the eMsg_Charge
                    // interruption on the TX coil. This happens before the user is asked to place
                    // the BSUT.
                    ObjComm.StartTestCase((int)TestActionState.Digital_Ping_Proc, 
                                               (int)Pol_Intrruptions.eMsg_Charge,
                                               CoilType.TX,false, true,true);

                    //prompt user to place BSUT on tester
                    ObjComm.Pol_UserInteractions(TestAction.BSUT_Digital_Ping,
                                                                                    CoilType.TX, true); 
                    ObjComm.WaitFor(500);
                    // Only this second prompt's result gates the wait, the skip check and manual
                    // validation. The first prompt's return value is discarded.
                    bool _blsRslt = ObjComm.Pol_UserInteractions(TestAction.Power_Charging,
                                                                                CoilType.TX, true);

                    // If the Power_Charging prompt fails, the wait and skip check are bypassed.
                    // The capture is still stored below, so ValidateTest will find a helper.
                    if (_blsRslt)
                    {
                        // Manual mode shows a single OK dialog with the measuring instructions.
                        // Automatic mode instead calls waitforvalidMsgs with 10, the two-minute
                        // delay parameter, the update count and the expectation built by
                        // AddStatusMsgs7b.
                        if (ModuleHelper.IsManualMode)
                        {
                            FWAppObj.FWHost.ShowMessage(strpoluser + strpardescription1, testObj.TestCaseEnum.ToString(),
                                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                        }
                        else
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount
                                , AddStatusMsgs7b());

                        // skip testcase in any case user has clicked on skiptest or timeout  
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            // A skip only marks the result. Execution carries on, and the capture
                            // is still stored.
                            testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }
                    }
                    // Add Validation helper
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()
                        , ComplianceSubtestEnum.NONE
                        , CoilType.TX));                                  
                    // validation logic. 
                    if (ModuleHelper.IsManualMode && _blsRslt)
                    {
                        // In manual mode validation runs immediately on the first stored helper,
                        // passing dpingTerm as the Tpingterm value. In automatic mode it is left
                        // to ValidateTest.
                        QITestResult testObj1 = testCase.TestResultObject;
                        ValidateSubtest4(testObj1, qIvalidationhelpers[0], dpingTerm );
                    }
                    
                }    
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and any results already written stay as
                // they were.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestId+" -> ExecuteTest()" + ex);
            }
            #region Stop_Service
            // Placed after the try/catch so it runs on every path, including unselected cases and
            // logged exceptions.
            ObjComm.Stop_Service(testObj.TestId, null, false);
            #endregion
            return brslt;
        }
        #endregion

        #region Execute test 2 .eventHandler
        /// <summary>
        /// Scores the first stored capture. A case already marked SKIPPED becomes NA and is not
        /// validated. No Tpingterm value is passed, so ValidateSubtest4's default of -1 applies.
        /// </summary>
        public bool ValidateTest()
        {
           // Never reassigned, so ValidateTest always returns false.
           bool brlst = false;
            if(qIvalidationhelpers.Count > 0)
            {
                QITestResult   testObj1 =  testCase.TestResultObject;
                if (testObj1.TestResult == TestResult.SKIPPED)
                    testObj1.TestResult = TestResult.NA;
                else
                    ValidateSubtest4(testObj1, qIvalidationhelpers[0]);
            }
            else
            {
                // Reached when ExecuteTestcase stored nothing, for example when the case was not
                // selected or an exception occurred before the helper was added.
                testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                
            }
            return brlst;
        }

        /// <summary>
        /// Validate end power transfer packet with code 0x01
        /// </summary>
        /// <param name="testObj"></param>
        /// <param name="ipktdata">Captured data packets</param>
        public bool ValidateSubtest4(QITestResult testObj, QIvalidationhelper ipktdata, double dpingTerm4 = -1)
        {
            // Returned unchanged. The early exits return false explicitly, and the normal path
            // also returns false, so callers read the outcome from the sub-results added to
            // testObj.
            bool brslt = false;
            // Times are in seconds. For example, 40 ms becomes 0.040, so the accepted window is
            // 0.03975 to 0.04025 s.
            double ddelta =0.00025;  // 0.25mS tolerence added for comparision.

            #region 5.3.2.4(1.a) check whether Tester sent End Power Transfer packet with in 40.00025mS
            try
            {
                // Sub-result 1.a. It carries either the ping-to-EPT timing verdict or the error
                // raised when no Configuration phase exists at all.
                QITestResult    ResultObj =  new QITestResult("5.3.2.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);

                /// Get Configuration phase
                QIPhaseControl  expphaseObj =  m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Configuration
                                                                                                            , 0, 0, MsgType.SignalStrength);
                /// get Digital Ping phase before the configuration phase
                if (expphaseObj != null)
                {
                    // Steps back from the first Configuration phase to the Digital Ping phase
                    // before it. Below, it moves forward again from that ping phase to the next
                    // Configuration phase, where the EPT packet is searched. If no ping phase is
                    // found, expphaseObj.index throws into the catch.
                    expphaseObj = m_ObjComm.objhelper.GetPreviousQIPhase(ipktdata.QIPhaseControl, Phase_Type.Digital_Ping, expphaseObj.index);
                
                    // Get the Digital Ping packet
                    QIMsg pingfrqMsg =  ObjComm.objhelper.GetExpectedPacketfromPhase(expphaseObj, MsgType.eMSG_Digital_Ping);

                    // Get the next phase after the bit delay
                    expphaseObj = m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Configuration, expphaseObj.index, 0, MsgType.SignalStrength);

                    #region 5.3.2.4(1.c): Verify End Power Transfer packet with code 0x01 was sent by Tester

                    // Created before the null check, so this one object carries the missing-phase
                    // error, the missing-packet error, or the presence and code verdicts.
                    QITestResult    ResultObj_3 = new QITestResult("5.3.2.4(1.c): Verify End Power Transfer packet", 3);
                    if (expphaseObj != null)
                    {
                        // Presence alone sets PASS for now. The EPT code check further down
                        // overwrites it with PASS or ERROR.
                        QIMsg EPTpacket    = ObjComm.objhelper.GetExpectedPacketfromPhase(expphaseObj, MsgType.EndPowerTransfer);

                        if (EPTpacket != null)
                            ResultObj_3.UpdateTestResult(TestResult.PASS);
                        else
                        {
                            // Fail Mark the result and return
                            ResultObj_3.UpdateTestResult(TestResult.ERROR);
                            ResultObj_3.UpdateTestDesc("Tester could not send End power transfer Packet. verify setup and re-run if required", -1);
                            testObj.AddTest(ResultObj_3);
                            return false;
                        }

                        // Validate the Connectivity with capture time markers
                        ModuleHelper.Map_TestResult_Index_Timing(ResultObj_3, EPTpacket.GlobalPktIndex, EPTpacket.dStartTime, EPTpacket.dStopTime);

                        #region Time between Digital Ping & End PowerTransfer packet
                        // Get time between Digital Ping & End Power Transfer packet
                        double dTimeBetween = EPTpacket.dStartheaderTime - pingfrqMsg.dStopTime;

                        // The interval runs from the end of the Digital Ping packet to the start
                        // of the EPT header. For example, 0.0401 s is inside 0.040 ± 0.00025 and
                        // passes, while 0.0403 s is above 0.04025 and is ERROR.
                        double dTping = 40; // in ms
                        if (dTimeBetween < (dTping * 0.001)  - ddelta
                            ||
                             dTimeBetween >(dTping * 0.001) + ddelta)
                        {
                            ResultObj.UpdateTestResult(TestResult.ERROR);
                            ResultObj.UpdateTestDesc("Tester failed to send End Power packet with in Tping time interval, measured time is  :" + ModuleHelper.FormatTime(dTimeBetween, Units.MS) +
                                                      "Expected is :" + dTping.ToString() + "ms.", -1);
                        }
                        else
                        {
                            ResultObj.UpdateTestResult(TestResult.PASS);
                            ResultObj.UpdateTestDesc("Tester sent End Power packet in Tping time interval, measured time is  :" + ModuleHelper.FormatTime(dTimeBetween, Units.MS) +
                                                    ", Limit :" + dTping.ToString() + "ms.", -1);
                        }
                        // validate packet received or not
                        ModuleHelper.Map_TestResult_Index_Timing(ResultObj, EPTpacket.GlobalPktIndex, pingfrqMsg.dStopTime, EPTpacket.dStartheaderTime);

                        // Sub-results are added as 1.a, then 1.b, then 1.c, and this order fixes
                        // their order in the report.
                        testObj.AddTest(ResultObj);
                        #endregion

                        #region Verify Tester sent EPT packet with code 0x01
                        // Get End Power Transfer code from the packet
                        QIMsgElement    EPTcode =  ObjComm.objhelper.GetQIdecodedElement(EPTpacket.iMsgElements, MsgDecodedEnum.POWER_TRANSFER_CODE);

                        // Check whether code is 0x01
                        if (EPTcode != null && EPTcode.ParamValue == 1 )
                            ResultObj_3.UpdateTestResult(TestResult.PASS);
                        else
                        {
                            // End Power Transfer code not 0x01, fail mark the result.
                            ResultObj_3.UpdateTestResult(TestResult.ERROR);
                            // A missing code element is handled the same as a code other than 1.
                            ResultObj_3.UpdateTestDesc("Tester initiated invalid End power Transfer code, verify setup and re-run", -1);
                        }
                        #endregion


                        #region 5.3.2.4(1.b): 11 bit Preamble checking of End Power Transfer packet
                        // The preamble is checked on the Configuration phase that holds the EPT
                        // packet, with 11 bits required. ResultObj_2 is handed to ValidatePreamble
                        // to record into.
                        QITestResult ResultObj_2 = new QITestResult("5.3.2.4(1.b): 11 bit Preamble checking", 2);
                        
                        /// Check ifthe BSUT sent 11 bit preamble before predefined messaeg
                        m_ObjComm.objhelper.ValidatePreamble(ResultObj_2, expphaseObj, 11);

                        testObj.AddTest(ResultObj_2);
                        #endregion

                        // 1.c is added only after its code check has had the chance to replace the
                        // presence PASS.
                        testObj.AddTest(ResultObj_3);
                        #endregion

                        #region 5.3.2.4(3) : Measure Time interval (Tpingterm3) of AC signal
                        QITestResult    ResultObj_6a = new QITestResult("5.3.2.4(3) : Measure Time interval (Tpingterm3) of AC signal ", 1);

                        // Searches for a PowrConsumer phase starting from the EPT's Configuration
                        // phase index. Its TA_Negotaition message closes the Tpingterm3 interval
                        // in automatic mode.
                        QIPhaseControl exppingtrm3phaseObj = m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.PowrConsumer
                                                                                                    , expphaseObj.index, 0, MsgType.SignalStrength);
                        // EPTpacket cannot be null here, because a null packet already returned
                        // above.
                        if (exppingtrm3phaseObj != null && EPTpacket != null)
                        {
                            QIMsg   lastpingterm3Msg = ObjComm.objhelper.GetExpectedPacketfromPhase(exppingtrm3phaseObj, MsgType.eMsg_TA_Negotaition);
                            // -1 is the fallback value. Manual mode takes dpingTerm4 as given, and
                            // automatic mode measures from the EPT packet to the 50% stable point.
                            double dTpingTerm3 = -1;
                            if (ModuleHelper.IsManualMode)
                                dTpingTerm3 = dpingTerm4;
                            else
                                // Get 50% of value stable time period.
                                dTpingTerm3 = ObjComm.objhelper.Get50perStabletime(EPTpacket, lastpingterm3Msg, false, true);

                            // Values are in seconds, and 0 or below fails. For example, 0.0285 s
                            // passes, while 0.0295 s fails, as does the -1 fallback.
                            if (dTpingTerm3 > 0 && dTpingTerm3 < 0.029) // 5.3.2.4 provided limit as 28+/1ms, but using 29 to ease decocoding
                                ResultObj_6a.UpdateTestResult(TestResult.PASS);
                            else
                                ResultObj_6a.UpdateTestResult(TestResult.FAIL);
                            
                            ResultObj_6a.UpdateTestDesc(" Time interval (Tpingterm3) of AC signal is " + ModuleHelper.FormatTime(dTpingTerm3,Units.MS) + ", Limit : 29 ms.", -1);

                            // Stores the result for the measurement report, keyed by the EPT
                            // header start time. Both numbers are converted to text with the
                            // default ToString formatting.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tpingterm3",
                                                                    (EPTpacket.dStartheaderTime).ToString(),
                                                                    dTpingTerm3.ToString(), Measurement_Unit.ms, "None"));

                            // Marks the span from the EPT header to the end of the TA_Negotaition
                            // message. If that message was not found, this dereference throws into
                            // the catch, and ResultObj_6a is never added.
                            ModuleHelper.Map_TestResult_Index_Timing(ResultObj_6a, EPTpacket.GlobalPktIndex, EPTpacket.dStartheaderTime, lastpingterm3Msg.dStopTime);
                        }
                        else
                        {
                            ResultObj_6a.UpdateTestResult(TestResult.ERROR);
                            ResultObj_6a.UpdateTestDesc("BSUT could not initiated End_Power_Transfer Packet, verify capture and re-run if required.", -1);
                        }
                        testObj.AddTest(ResultObj_6a);

                        #endregion
                    }
                    else
                    {
                        // Reached when no Configuration phase follows the Digital Ping phase, so
                        // only 1.c is reported.
                        ResultObj_3.UpdateTestResult(TestResult.ERROR);
                        ResultObj_3.UpdateTestDesc("Tester could not send End Power Transfer phase packet, verify setup and re-run again.", -1);
                        testObj.AddTest(ResultObj_3);
                        return false;
                    }
                }
                else
                {
                    // Reached when the capture has no Configuration phase at all, so only 1.a is
                    // reported, as ERROR.
                    ResultObj.UpdateTestResult(TestResult.ERROR);
                    ResultObj.UpdateTestDesc("BSUT could not enter Power transfer phase, verify setup and re-run again.", -1);
                    testObj.AddTest(ResultObj);
                    return false;
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. Sub-results already added to testObj
                // remain, and the method falls through to return false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, "5.3.2.4-> ValidateSubtest4 () : " + ex);
            }
            #endregion

            return brslt;
        }
        #endregion

        #region Statusmessage
        /// <summary>
        /// Builds the expectation that waitforvalidMsgs uses in automatic mode. It holds one
        /// element for the End Power Transfer message, with one text for when it has been seen and
        /// one for when it has not.
        /// </summary>
        public StatusMessage AddStatusMsgs7b()
        {
            List<StatusMessageElement> statuselement = new List<StatusMessageElement>();

            //Status message for capturing End Power Transfer packet from Tester
            StatusMessageElement   stat_Elem3 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.CONTROL_ERROR);
            stat_Elem3.strReceivedExpData = "Tester sent End Power Transfer message with EPT code 0x01.";
            stat_Elem3.strNotreceivedExpData = "Tester yet to send End Power Transfer message, please adjust the coil !";
            statuselement.Add(stat_Elem3);
            return new StatusMessage(statuselement, 3);
        }
        #endregion
    }
}
