/*==========================
File Name   : TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_002.cs
Description : Contains the implementation for executing and validation 

==========================*/
#region NameSpaces
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;
#endregion


namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Measures T_nopower for the TD_8_1_6 reset case on the A11 coil, after the tester stops
    /// sending data packets. Before the test starts, ExecuteTestcase sets the tester to loop a
    /// single QiPacket on a timer. It then starts the test with no injected packet, applies the
    /// user actions and waits up to the three-minute limit for the status messages. ValidateTest
    /// finds the identification/configuration phase, a packet in it, the later configuration phase
    /// and its no-power packet. From those it checks when data packets stopped against a 2.5 to 3.5
    /// second window. It then times the gap until the first ping of the following ping phase. Each
    /// missing step records DUT_NOT_RESPONDING or NOT_TESTED instead.
    /// </summary>
    class TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_002 : iTestCase
    {
        #region Private and Public Properties        
        /// <summary>
        /// Taken from GetTesterCommCfgObject in the constructor; its objTester and objhelper
        /// members are used for packet looping and phase searches.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        private TestCaseDetails testObj = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Filled by ExecuteTestcase and read at index 0 by ValidateTest; an empty list makes
        /// automatic validation report DUT_NOT_RESPONDING.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region Constructor
        public TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region IsTestCase Members

        /// <summary>
        /// Testcase method to execute the Testcase
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool blnRetFlag = false;

            // Started before the selection check so that Stop_Service at the end runs on both
            // paths.
            this.ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);

            if (this.testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> bPacket = new List<byte>();

                bPacket = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NULL);

                // A one-element list holding the QiPacket built below is handed to
                // LoopPacketwithTimer in positive mode; this is configured before the test starts
                // so it is in place once the session begins.
                List<TeldeVio.QiPacket> zeroStrengthpackets = new List<QiPacket>();
                QiPacket zeroStrengthPkt = new QiPacket(2.8, 0);
                zeroStrengthpackets.Add(zeroStrengthPkt);
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.positivemode, zeroStrengthpackets);

                // Unlike the TD_8_1_1 cases, no packet bytes are injected here: the flag is false
                // and the packet argument is null.
                ObjComm.StartTestCase_V_1_3((int)SourceCapabilityEnumerations.CapabilityTypes.SourceCapabilityLevel5,
                    CoilType.TX_A11, SectionID.
                 PTx_CPx_PNG_S01_ExtendedPingPhase, false, false, null);

                ObjComm.Pol_UserInteractions(TestAction.CousreofActionInPowerTransfer,
                       AppFrameWork.CoilType.TX_A11);

                ObjComm.WaitFor(ObjComm.QITimingParameters._500_Milliseconds);

                ObjComm.Pol_UserInteractions(TestAction.MaximumLoadingScenario,
                   AppFrameWork.CoilType.TX_A11);

                // This case waits with the three-minute limit rather than one minute, which leaves
                // time for the configuration and ping phases to appear.
                ObjComm.waitforvalidMsgs(ObjComm.QITimingParameters._10seconds,
                    ObjComm.QITimingParameters._3MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),
                 ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.TX_A11));
            }

            this.ObjComm.Stop_Service(this.testCase.TestId);

            return blnRetFlag;
        }

        /// <summary>
        /// Is Validate Test
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool blnRetFlag = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (this.qIvalidationhelpers.Count > 0)
                {
                    // In automatic mode with a capture present, the detailed overload adds its
                    // sub-results to the result object, and this line then re-applies the overall
                    // result.
                    blnRetFlag = ValidateTest(this.testCase.TestResultObject, this.qIvalidationhelpers[0]);
                    this.testCase.TestResultObject.UpdateTestResult(this.testCase.TestResultObject.TestResult);
                }
                else
                {
                    this.testCase.TestResultObject.UpdateTestResult(TestResult.DUT_NOT_RESPONDING);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }

            return blnRetFlag;
        }

        /// <summary>
        /// Actual validateTest Injected with Qi_ValidateAll Object.
        /// </summary>
        /// <param name="qITest">The QITest to add the TestCase Results</param>
        /// <param name="qIvalidationhelper">the Qivali</param>
        /// <returns>Flag</returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blnRetFlag = false;

            try
            {
                // The T_nopower result is checked against the 0.032 s limit, while the parameter
                // result covers when data packets stopped relative to the window.
                QITestResult qITestResultObj = new QITestResult("TD_8_1_6 : Measure T_nopower", 1);
                QITestResult qITestResultParam = new QITestResult("TD_8_1_6 :" + 
                    " Verify not to send data packets after CFG packet (3000 ± 500)ms", 2);
                double dTnoPower = 0;
                // The first anchor is the identification/configuration phase of QI_COMMON_MSG
                // type; if it is missing, only the T_nopower result is added, as
                // DUT_NOT_RESPONDING.
                var negotiationPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, 
                    Phase_Type.IDENTIFICATION_CONFIGURATION_PHASE, 0, 0, MsgType.QI_COMMON_MSG);
                if(negotiationPhase != null)
                {
                    // This packet's stop time is the reference for the 2.5 to 3.5 second window
                    // below.
                    var pingMessage = ObjComm.objhelper.GetExpectedPacketfromPhase(negotiationPhase,
                        MsgType.QI_COMMON_MSG, 1);
                    if(pingMessage != null)
                    {
                        // The configuration phase is searched from the index of the phase found
                        // above, so it must come after it in QIPhaseControl.
                        var configPhase = ObjComm.objhelper.GetExpectedQIphase
                            (qIvalidationhelper.QIPhaseControl, Phase_Type.IDENTIFICATION_CONFIGURATION_1, negotiationPhase.index, 0, MsgType.Configuration);
                        if(configPhase != null)
                        {
                            // The no-power packet in the configuration phase marks where T_nopower
                            // begins, and the message before it in the full capture marks when
                            // data packets stopped.
                            var pingMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(configPhase, MsgType.QI_NOPOWER_PACKET, 1);
                            var prevpingMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, pingMsg);
                            // Both bounds are exclusive: with a reference stop time of 10.0 s, a
                            // start of 12.9 s falls inside the window, while 12.5 s or 13.5 s
                            // falls outside and gives DUT_NOT_RESPONDING.
                            if (prevpingMsg.dStartTime < (pingMessage.dStopTime + 3.5) &&
                                prevpingMsg.dStartTime > (pingMessage.dStopTime + 2.5))
                            {
                                qITestResultParam.UpdateTestResult(TestResult.NOT_TESTED);
                            }   
                            else
                                qITestResultParam.UpdateTestResult(TestResult.DUT_NOT_RESPONDING);
                            
                            // The description reports the observed start and both window limits,
                            // formatted in milliseconds.
                            qITestResultParam.UpdateTestDesc("Tester stopped sending data packets from "+ ModuleHelper.FormatTime(prevpingMsg.dStartTime, Units.Milli_Seconds) + 
                                " Limits[ " + ModuleHelper.FormatTime(pingMessage.dStopTime + 2.5,Units.Milli_Seconds) +"~"+ 
                                ModuleHelper.FormatTime(pingMessage.dStopTime + 3.5, Units.Milli_Seconds) + " ]");

                            // The ping phase is searched after the first anchor phase, using the
                            // helper's crossover-voltage matching with the values passed here.
                            var transitionfromNegotiationTopingPhase = ObjComm.objhelper
                                .GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.PING_PHASE,
                                negotiationPhase.index, 1, MsgType.PTx_PING_V_1_1, 0.025, 2.8);

                            if (transitionfromNegotiationTopingPhase != null)
                            {
                                var pingMsg1 = ObjComm.objhelper.GetExpectedPacketfromPhase(transitionfromNegotiationTopingPhase,
                                    MsgType.PTx_PING_V_1_1, 0);
                                // Example: a ping starting at 15.050 s after a no-power packet
                                // that stopped at 15.000 s gives 0.050 s, which meets the limit
                                // and passes.
                                dTnoPower = pingMsg1.dStartTime - pingMsg.dStopTime;

                                // A gap of 0.032 seconds or more passes; anything
                                // shorter fails.
                                if (dTnoPower >= 0.032)
                                    qITestResultObj.UpdateTestResult(TestResult.PASS);
                                else
                                    qITestResultObj.UpdateTestResult(TestResult.FAIL);

                                // Links the result to the no-power packet's index and to the
                                // interval that was measured.
                                ModuleHelper.Map_TestResult_Index_Timing(qITestResultObj, pingMsg.GlobalPktIndex, 
                                    pingMsg.dStopTime, pingMsg1.dStartTime);
                                qITestResultObj.UpdateTestDesc("Measured T_nopower is " + ModuleHelper.FormatTime(dTnoPower, 
                                    Units.Milli_Seconds));
                            }
                            else
                            {
                                qITestResultObj.UpdateTestDesc("BSUT could not enter Ping phase after tester stops sending " +
                                    "data packet");
                                qITestResultObj.UpdateTestResult(TestResult.NOT_TESTED);
                            }
                            // Both results are added only on this path, T_nopower first; the outer
                            // failure branches each add a single result.
                            qITest.AddTest(qITestResultObj);
                            qITest.AddTest(qITestResultParam);

                        }
                        else
                        {
                            // If the configuration phase is not found, only the parameter result
                            // is recorded.
                            qITestResultParam.UpdateTestResult(TestResult.DUT_NOT_RESPONDING);
                            qITestResultParam.UpdateTestDesc("BSUT failed to detach, Verify the setup and re run");
                            qITest.AddTest(qITestResultParam);
                        }

                    }
                    else
                    {
                        // If no packet is found in the first phase, the T_nopower result is
                        // recorded as DUT_NOT_RESPONDING.
                        qITestResultObj.UpdateTestResult(TestResult.DUT_NOT_RESPONDING);
                        qITestResultObj.UpdateTestDesc("Tester unable to send configuration packet, Verify the setup " +
                            "and rerun");
                        qITest.AddTest(qITestResultObj);
                    }
                }
                else
                {
                    qITestResultObj.UpdateTestResult(TestResult.DUT_NOT_RESPONDING);
                    qITestResultObj.UpdateTestDesc("BSUT couldnot enter into configuration phase,Verify the setup and rerun");
                    qITest.AddTest(qITestResultObj);
                }                

            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id; results added before the exception stay
                // on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    this.testCase.TestId + " --> ValidateTest()" + ex);
            }

            return blnRetFlag;
        }

        /// <summary>
        /// Add status messages to be captured for a given test case
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statCnt = new List<StatusMessageElement>();

            // The wait completes once one QI_SPECIFIC_INIT_REQUEST decoded as a general request
            // has been seen.
            StatusMessageElement st1 = new StatusMessageElement(MsgType.QI_SPECIFIC_INIT_REQUEST,
                false, 1, MsgDecodedEnum.General_Request_Packet,
                null);
            st1.strReceivedExpData = "Tester sent EPT packet.";
            st1.strNotreceivedExpData = "Tester yet to send EPT packet!";
            statCnt.Add(st1);

            StatusMessage QiSt = new StatusMessage(statCnt, 1);

            return QiSt;
        }
        #endregion
    }
}
