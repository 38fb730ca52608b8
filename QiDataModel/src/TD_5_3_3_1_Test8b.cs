using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;

namespace QiDataModel
{
    namespace QITestCases
    {
        public class TD_5_3_3_1_Test8b : iTestCase
        {
            #region protected members
            private QI_TesterCommCfg m_ObjComm = null;
            private TestCaseDetails testObj = null;
            private List<QIvalidationhelper> _qivalidation = null;
            #endregion protected members
            #region  publi Properties
            public TestCaseDetails testCase
            {
                get { return testObj; }
                set { testObj = value; }
            }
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
            #endregion
            #region public members
            public TD_5_3_3_1_Test8b()
            {
                // The comm object comes from GetTesterCommCfgObject instead of being built here,
                // so every test case drives the same tester connection.
                m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
                _qivalidation = new List<QIvalidationhelper>();
            }
            /// <summary>
            /// Always returns false; the outcome is reported only through
            /// testCase.TestResultObject. Stop_Service runs after the try block, so the loop-down
            /// happens even when a step throws.
            /// </summary>
            public bool ExecuteTestcase()
            {
                bool retval = false;
                try
                {
                    #region Test info
                    #region test description
                    //5.3.3.1_#8b(1.a) : Initiate Tester Mesage At 40mS after BSUT initiate Digital Ping
                    //5.3.3.1_#8b(1.b) : Verify Preamble
                    //5.3.3.1_#8b(01.c) : Verify Signal strength packet first packet
                    //5.3.3.1_#8b(01.d) : Verify configuration packet
                    //5.3.3.1_#8b(01.e) : Verify Time Tstart
                    //5.3.3.1_#8b(01.f) : Voltage Measurement - T_impropersenquence                    
                    #endregion
                    #region Test setup
                    //1. All instruments as per test set up and BSUT placed on to test coil TA8 with 5W load.
                    #endregion
                    #region Test procedure
                    //a)	Monitor BSUT control error packets sent by Tester after Sending Configuration packet
                    //b)	Tester shall transmit conﬁguration packet following the Signal Strength packet, and no packets that comprise data shall be transmitted until T START has elapsed. A minimum Preamble of eleven 1b and 
                      //  a start bit must be registered starting at TSTART+Tpreamble in the Bit_Rate – 2kHz phase.                      
                      //      i.      Measure Rectified Voltage after the stop bit of Signal Strength and Configuration Packet respectively (Measured Voltages VR1 and VR2)
                       //     ii.	Confirm that the BSUT receives the Configuration Packet correctly (PASS : Minimum required sequence of Packets as Signal Strength,  Identification and Configuration Packet are transmitted by BS, Yes/No) 
                        //    iii.	Confirm that Tstart is measured per test spec (MIN : 18.75ms, MAX : 19.25ms, Tester : XXXms)
                         //   iv.	Verify that the BSUT transmits Idenfification packet and Configuration packets then  transmits proprietary packets i.e  msg_0x18,msg_19,msg_28,msg_29,msg_38,msg_48,msg_58,msg_71
                       //     v.	Confirm that the BSUT waits for 80ms (Measured time XXms)  per test spec after power request. 
                       //     vi.   If the BSUT is supporting X.7.A,If Identification Packet has byte0 bit0 and bit 1 set every sequence of more than seven bytes, the Tester shall transmit immediately an Authentication Packet. Else Monitor Next packet is Power Request Packet.
                       //     vii.	Tester shall identify the Power Request Packet.
                    #endregion
                    #region Test Result
                    //Test result can be verified based on Status message, Test instruction messages.
                    #endregion 
                    #endregion
                    #region Testcase loopup
                    ObjComm.Start_Service(testObj.TestId, null, false, SignalImgEnum.InitialDetectionImg_Emulator); //loop up
                    #endregion
                    #region Instructions string
                    // Vr1, Vr2 and their messages are never read in this case; instr and Vr1_msg
                    // are replaced below before use when the case is selected.
                    string instr = "Monitor Picoscope application and measure Rectified Voltages Vr1 and Vr2 after transmitting of stop bit of Signal strength and Configuration Packet respectively" + Environment.NewLine
                               + "Updated Measured Values" + Environment.NewLine;
                    string Vr1_msg = "Updated measured Rectified Voltages Vr1 " + Environment.NewLine;
                    string Vr2_msg = "Updated measured Rectified Voltages Vr2 " + Environment.NewLine;

                    double Vr1 = 0.0;
                    double Vr2 = 0.0;
                    #endregion

                    // An unselected case only starts and stops the service, adds no validation
                    // data and so fails in ValidateTest with "Could not capture complete
                    // messages".
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        instr = "Monitor Picoscope application and measure Timpropersequence to 50% stable value of BSUT .," + Environment.NewLine
                               + "Update Measured values.";
                        Vr1_msg = "Updated Measured Timpropersequence Time";

                        // Stays 0.0 and is handed to ValidateSubtest2 in manual mode as the
                        // Timpropersequence value, so the manual measurement always grades as
                        // INCOMPLETE (0 is below the 80 ms lower limit).
                        double Tsimpropersequence = 0.0;
                        #region StartTestCase
                        //Put validation coil 
                        ObjComm.WaitFor(500);
                        // The validation coil has to be started and selected before the PING
                        // action; the 500 ms waits between the steps leave the tester time to
                        // settle.
                        ObjComm.StartTestCase(10, 2, CoilType.VALIDATION_COIL, false, true, true);
                        ObjComm.Pol_UserInteractions(TestAction.SELECT, CoilType.VALIDATION_COIL,true,true);
                        ObjComm.WaitFor(500);
                        // A false result skips both the manual prompt and the automatic wait, but
                        // the capture is still added below, so ValidateTest grades whatever was
                        // recorded.
                        bool v = ObjComm.Pol_UserInteractions(TestAction.PING, CoilType.VALIDATION_COIL,true,true);
                        if (v)
                        {
                            if (ModuleHelper.IsManualMode)
                                FWAppObj.FWHost.ShowMessage(instr, testObj.TestCaseEnum.ToString());
                            else
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs8b());
                            #region test skipped
                            //if test skipped 
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                                testCase.TestResultObject.UpdateTestDesc("Testcase is skipped",1);
                            }
                            #endregion
                        }
                        // Added on every selected run, even when PING failed; ValidateTest only
                        // ever reads element 0, so a second run on the same instance would still
                        // be graded on the first capture.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.VALIDATION_COIL));                        
                        //user input values
                        if (ModuleHelper.IsManualMode && v)
                        {
                            QITestResult qITest = testCase.TestResultObject; //get individial testresult
                            // Manual mode is graded here right after the capture, because
                            // ValidateTest skips manual mode entirely.
                            ValidateSubtest2(qITest, qIvalidationhelpers[0], Tsimpropersequence);
                        }
                        #endregion                        
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are only logged; the result object keeps whatever state it had
                    // reached, and the service is still stopped below.
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestId + " -> ExecutetestCase" + ex);
                }
                #region TestCase LoopDown
                ObjComm.Stop_Service(testObj.TestId, null);
                #endregion
                return retval;
            }
            /// <summary>
            /// Automatic mode only. An UNABLE_TO_TEST result set by a skip during execution becomes
            /// SKIP and the packet checks are not run.
            /// </summary>
            public bool ValidateTest()
            {
                bool retval = false;
                #region manual/auto validation
                if (!ModuleHelper.IsManualMode)
                {
                    #region validate
                    //validate msg array and fill result
                    if (qIvalidationhelpers.Count > 0)
                    {
                        QITestResult testObjcopy = testCase.TestResultObject;
                        if (testObjcopy.TestResult == TestResult.UNABLE_TO_TEST)
                            testObjcopy.TestResult = TestResult.SKIPPED;
                        else
                            ValidateSubtest2(testObjcopy, qIvalidationhelpers[0]);
                    }
                    else
                    { 
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run",-1);
                    }
                    #endregion
                }
                #endregion
                
                return retval;
            }
            /// <summary>
            /// Passes only when every decoded element of the message has ParamValue 0; a message
            /// with no elements passes. This method is not called from the shown code.
            /// </summary>
            public void ValidateProprietaryPacket(QIMsg qIMsg, QITestResult qITest)
            {
                bool ret = true;
                for (int i = 0; i < qIMsg.iMsgElements.Count; i++)
                {
                    if (qIMsg.iMsgElements[i].ParamValue != 0)
                        ret = false;
                }
                if (ret)
                {
                    qITest.UpdateTestResult(TestResult.PASS);
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.FAIL);
                    qITest.UpdateTestDesc("Tester failed to set Proprietary Packets message bytes to 0x00.",-1);
                }
            }

            /// <summary>
            /// Fills testobj with subtests 1.a to 1.f from the first capture. Always returns false.
            /// Timpropersequence is used only in manual mode; the default of -1 sits outside the 80
            /// to 145 ms window.
            /// </summary>
            public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper qiPktdata, double Timpropersequence = -1)
            {
                bool ret = false;

                QITestResult qiTetsobj1 = new QITestResult("5.3.3.1_#8b(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping",1);//Verify Initiate Tester Mesage  after 40ms - Ping to identification
                QITestResult qiTetsobj2 = new QITestResult("5.3.3.1_#8b(1.b): 11 bit Preamble checking",2);//Preamble
                QITestResult qiTetsobj3 = new QITestResult("5.3.3.1_#8b(1.c): Signal strength packet as first packet",3);//First packet after identification
                QITestResult qiTetsobj4 = new QITestResult("5.3.3.1_#8b(1.d) : Verifying Configuration Packet",4);//Configuration Packet
                QITestResult qiTetsobj5 = new QITestResult("5.3.3.1_#8b(1.e) : Verify Time Tstart",5);//Verify Tstart
                QITestResult qiTetsobj6 = new QITestResult("5.3.3.1_#8b(1.f) : Verify time T_impropersequence",6);//Verify time50%stable

                QIMsg PingPkt = null, SignalStrngthpkt = null;
                QIMsg ConfigurationPkt = null; QIMsg pwrRqstpacket = null;
                //Get Expcted QI Phase
                QIPhaseControl Idphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.PHASE_ID, 0, 1, MsgType.BitRate_2kHzFilter);
                if (Idphase != null)
                {
                    // The ping phase before the ID phase is the one timed against the 40 ms limit
                    // and searched for the Digital Ping and Signal Strength packets.
                    Idphase = m_ObjComm.objhelper.GetPreviousQIPhase(qiPktdata.QIPhaseControl, Phase_Type.PHASE_PING, Idphase.index); // get ping 
                    m_ObjComm.objhelper.ValidatepingPhase(qiTetsobj1, Idphase, 40);//TA : 40ms +/-0.25
                    testobj.AddTest(qiTetsobj1);

                    PingPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.Digital_Ping, 1);
                    SignalStrngthpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.SignalStrength, 1);
                    if (SignalStrngthpkt != null)
                    {
                        qiTetsobj3.UpdateTestResult(TestResult.PASS);
                        // Links the PASS row to the packet's index and its start and stop times in
                        // the report.
                        ModuleHelper.Map_TestResult_Index_Timing(qiTetsobj3, SignalStrngthpkt.GlobalPktIndex, SignalStrngthpkt.dStartTime, SignalStrngthpkt.dStopTime);
                    }
                    else
                    {
                        qiTetsobj3.UpdateTestResult(TestResult.FAIL);
                        qiTetsobj3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.",-1);
                    }
                   
                    //get next ID phase = > config phase                    
                    Idphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.PHASE_ID, Idphase.index, 0, MsgType.BitRate_2kHzFilter);
                    m_ObjComm.objhelper.ValidatePreamble(qiTetsobj2, Idphase, 11);//TA : 11bits
                    // Preamble and Signal Strength rows are added only now, so the report lists
                    // 1.a, 1.b, 1.c in that order even though 1.c was graded first.
                    testobj.AddTest(qiTetsobj2);
                    testobj.AddTest(qiTetsobj3);
                    ConfigurationPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.Configuration, 1);
                    //5.3.3.1_#8b(1.d)In ID Phase TESTER shall transmit‘configuration packet’ following the ‘signal strength packet’ 
                    m_ObjComm.objhelper.VerifyConfigurationPacket(qiTetsobj4, ConfigurationPkt, -1, -1, -1, -1, -1, -1, -1, -1);
                    testobj.AddTest(qiTetsobj4);
                    // 1.e is added to the report only when both packets exist; if either is
                    // missing, that row is left out rather than failed.
                    if (ConfigurationPkt != null && SignalStrngthpkt != null)
                    {
                        //5.3.3.1_#8b(1.e)Verify Configuration packet start time - TA : 18.75ms - 19.25ms
                        double Tstart = ConfigurationPkt.dStartheaderTime - SignalStrngthpkt.dStopTime;
                        // Tstart runs from the Signal Strength stop to the Configuration header
                        // start. Example: a stop at 0.1000 s and a header start at 0.1190 s give
                        // 19.0 ms, which passes; 19.3 ms fails.
                        if (Tstart < 18.75e-3 || Tstart > 19.25e-3)
                            qiTetsobj5.UpdateTestResult(TestResult.FAIL);
                        else
                            qiTetsobj5.UpdateTestResult(TestResult.PASS);
                        qiTetsobj5.UpdateTestDesc("Measured T_start between Signal Strength to Configuration packet is :" + ModuleHelper.FormatTime(Tstart, Units.MILLI_SECS) +
                                                     " Limit [18.75ms ~ 19.25ms]",-1);                           
                        ModuleHelper.Map_TestResult_Index_Timing(qiTetsobj5, SignalStrngthpkt.GlobalPktIndex, SignalStrngthpkt.dStopTime, ConfigurationPkt.dStartheaderTime);
                        testobj.AddTest(qiTetsobj5);
                    }

                    //get next power transfer phase
                    Idphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.PHASE_POWER_TRANSFER, Idphase.index, 0, MsgType.BitRate_2kHzFilter);
                    // A null here means no power transfer phase followed; 1.f is then INCOMPLETE.
                    if (Idphase != null)
                    {
                        pwrRqstpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.Power_Control_Request, 1);
                        //5.3.3.1_#8b(1.f)Verify Time 50% stable time to characterize the prop. seq to 80ms  - TA : 80ms +/-65ms
                        //manual intervention
                        double alpha = 0.0;
                        if (ModuleHelper.IsManualMode)
                            alpha = Timpropersequence;
                        else if (PingPkt != null && pwrRqstpacket != null)
                            alpha =ObjComm.objhelper.Get50perStabletime(PingPkt, pwrRqstpacket);
                        // The window is [80 ms, 145 ms) (80 ms + 65 ms). A value outside it is
                        // INCOMPLETE, not FAIL. Example: 0.100 s passes, 0.145 s does not.
                        if (alpha >= (0.08) && alpha < 0.145)
                            qiTetsobj6.UpdateTestResult(TestResult.PASS);
                        else
                            qiTetsobj6.UpdateTestResult(TestResult.INCOMPLETE);
                        qiTetsobj6.UpdateTestDesc(" Time interval (Timpropersequence) of AC signal is " + ModuleHelper.FormatTime(alpha, Units.MILLI_SECS)
                            + "Limit [80ms ~ 145ms]",-1);
                        // Stored in seconds as the raw double string, while the description shows
                        // milliseconds.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Timpropersequence", "", alpha.ToString(),
                            Measurement_Unit.Secs, "None"));                       
                        if (PingPkt != null && pwrRqstpacket != null)
                            ModuleHelper.Map_TestResult_Index_Timing(qiTetsobj6, PingPkt.GlobalPktIndex, PingPkt.dStartTime, pwrRqstpacket.dStopTime);
                        testobj.AddTest(qiTetsobj6);

                    }
                    else
                    {
                        qiTetsobj6.UpdateTestResult(TestResult.INCOMPLETE);
                        qiTetsobj6.UpdateTestDesc("BSUT could not terminate power.",-1);
                        testobj.AddTest(qiTetsobj6);
                    }
                }
                else
                {
                    qiTetsobj1.UpdateTestResult(TestResult.FAIL);
                    qiTetsobj1.UpdateTestDesc("BSUT Could not enter into Identificaiton and Configuration Phase, verify setup and re-run",-1);
                    testobj.AddTest(qiTetsobj1);
                    return ret;
                }
                return ret;
            }
            /// <summary>
            /// Live status for the automatic wait: keyed on the Signal Strength message, although
            /// the text speaks of the Configuration message.
            /// </summary>
            public StatusMessage AddStatusMsgs8b()
            {
                List<StatusMessageElement> objStatusList = new List<StatusMessageElement>();
                StatusMessageElement obj2 = new StatusMessageElement(MsgType.SignalStrength);
                obj2.strReceivedExpData = "Tester sent Configuration Message.";
                obj2.strNotreceivedExpData = "Tester yet to send Configuration message, please adjust the coil !";
                objStatusList.Add(obj2);
                return new StatusMessage(objStatusList, 3);
            }
            #endregion
        }
    }
}
