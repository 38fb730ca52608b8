/*==========================
File Name   : TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_003.cs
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
    /// Checks that a standard-coil transmitter receives no data packets after the GRQ/cap packet,
    /// then measures T_nopower for the TD_8_1_6 reset case. ExecuteTestcase injects the EPT_NULL
    /// bytes, applies the user actions and waits up to three minutes for the status messages. It
    /// stores the capture for ValidateTest. ValidateTest locates the negotiation phase that holds a
    /// GRQ/cap packet and checks that its neighbouring general-request message is a no-power
    /// packet. On success it times the gap from that packet to the first ping of the following ping
    /// phase. Each stage that is not found ends validation with one DUT_NOT_RESPONDING or
    /// NOT_TESTED result.
    /// </summary>
    class TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_003 : iTestCase
    {
        #region Private and Public Properties        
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

        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region Constructor
        public TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_003()
        {
            // The constructor sets up the tester object and an empty capture list, so an
            // unexecuted instance validates as DUT_NOT_RESPONDING in automatic mode.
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

            this.ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);

            if (this.testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> bPacket = new List<byte>();

                bPacket = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NULL);
                // Uses source capability level 6 on the standard coil, with the EPT_NULL bytes
                // injected because the flag is true.
                ObjComm.StartTestCase_V_1_3((int)SourceCapabilityEnumerations.CapabilityTypes.SourceCapabilityLevel6,
                 CoilType.TX_Standard, SectionID.PTx_CPx_PNG_S01_ExtendedPingPhase, false, true, bPacket);

                ObjComm.Pol_UserInteractions(TestAction.CousreofActionInPowerTransfer,
                    AppFrameWork.CoilType.TX_A11);

                ObjComm.WaitFor(ObjComm.QITimingParameters._500_Milliseconds);

                ObjComm.Pol_UserInteractions(TestAction.MaximumLoadingScenario,
                   AppFrameWork.CoilType.TX_Standard);

                // The three-minute limit bounds the wait for the message that AddStatusMsgs
                // describes.
                ObjComm.waitforvalidMsgs(ObjComm.QITimingParameters._10seconds,
                    ObjComm.QITimingParameters._3MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),
                 ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.TX_Standard));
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
                    // Only the first captured helper is validated; this line runs the detailed
                    // checks that add sub-results to the result object.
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
                // The parameter result covers the absence of data packets after GRQ/cap, and the
                // object result holds the measured T_nopower.
                QITestResult qITestResultParam = new QITestResult("TD_8_1_6 :" +
                    " Verify not to send data packets after GRQ/cap packet", 1);
                QITestResult qITestResultObj = new QITestResult("TD_8_1_6 : Measure T_nopower", 2);
                double dTnoPower = 0;
                // Finds a negotiation phase containing a QI_DATA_PACKETS message decoded as
                // PTx_GRQ_CAP_PKT; without one, validation stops with a single DUT_NOT_RESPONDING
                // result.
                var negotiationPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg
                    (qIvalidationhelper.QIPhaseControl, Phase_Type.NEGAOTIATION_PHASE, MsgType.QI_DATA_PACKETS,
                    (int)PTXeDataPacketEnumeration.General_Request_Packet_Capabilities_Packet_ReceivedOrNot,
                    MsgDecodedEnum.PTx_GRQ_CAP_PKT);
                if (negotiationPhase != null)
                {
                    // The same packet is then fetched from that phase's own message list, so its
                    // index and timings can be attached to the result.
                    var GrqCapPkt = ObjComm.objhelper.GetExpectedQIMessage(negotiationPhase.qIMsgs, MsgType.QI_DATA_PACKETS,
                        MsgDecodedEnum.PTx_GRQ_CAP_PKT, (int)PTXeDataPacketEnumeration.General_Request_Packet_Capabilities_Packet_ReceivedOrNot);
                    if (GrqCapPkt != null)
                    {
                        // The parameter result is tied to the GRQ/cap packet's index and its start
                        // and stop times.
                        ModuleHelper.Map_TestResult_Index_Timing(qITestResultParam, GrqCapPkt.GlobalPktIndex,
                            GrqCapPkt.dStartTime, GrqCapPkt.dStopTime);
                        // The helper selects a general-request neighbour of the GRQ/cap packet in
                        // the full capture, which this code names prevQImsg.
                        QIMsg prevQImsg = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, GrqCapPkt, true, MsgDecodedEnum.General_Request_Packet);
                        // The check passes only when that neighbour exists and is a
                        // QI_NOPOWER_PACKET; a null or any other type means data packets
                        // continued.
                        if (prevQImsg != null && prevQImsg.msgType == (int)MsgType.QI_NOPOWER_PACKET)
                        {
                            qITestResultParam.UpdateTestResult(TestResult.PASS);
                            qITestResultParam.UpdateTestDesc("No Data Packets are sent after GRQ/cap Packet");
                            qITest.AddTest(qITestResultParam);
                            // The pass is recorded before the ping-phase search, so it is kept
                            // even if no ping phase follows.
                            var transitionfromNegotiationTopingPhase = ObjComm.objhelper
                                .GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.PING_PHASE,
                                 negotiationPhase.index, 1, MsgType.PTx_PING_V_1_1, 0.025, 2.8);

                            if (transitionfromNegotiationTopingPhase != null)
                            {
                                var pingMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(transitionfromNegotiationTopingPhase,
                                    MsgType.PTx_PING_V_1_1, 0);
                                // Example: a no-power packet stopping at 20.000 s and a ping
                                // starting at 20.040 s give 0.040 s, which meets the limit.
                                dTnoPower = pingMsg.dStartTime - prevQImsg.dStopTime;

                                // A gap of 0.032 seconds or more passes; anything shorter
                                // fails.
                                if (dTnoPower >= 0.032)
                                    qITestResultObj.UpdateTestResult(TestResult.PASS);
                                else
                                    qITestResultObj.UpdateTestResult(TestResult.FAIL);

                                // Links the timing result to the no-power packet's index and the
                                // measured interval.
                                ModuleHelper.Map_TestResult_Index_Timing(qITestResultObj, prevQImsg.GlobalPktIndex,
                                    prevQImsg.dStopTime, pingMsg.dStartTime);
                                qITestResultObj.UpdateTestDesc("Measured T_nopower is " + ModuleHelper.
                                    FormatTime(dTnoPower, Units.Milli_Seconds));
                                // The results are added in order: first the parameter result, then
                                // T_nopower.
                                qITest.AddTest(qITestResultObj);
                            }
                            else
                            {

                                qITestResultObj.UpdateTestResult(TestResult.NOT_TESTED);
                                qITestResultObj.UpdateTestDesc("BSUT could not enter Ping " +
                                    "phase after tester stops sending data packets from GRQ/cap packet");
                                qITest.AddTest(qITestResultObj);
                            }
                        }
                        else
                        {
                            // On this branch T_nopower is not measured, so only the parameter
                            // result is added.
                            qITestResultParam.UpdateTestResult(TestResult.DUT_NOT_RESPONDING);
                            qITestResultParam.UpdateTestDesc("Data Packets are sent after GRQ/cap packet");
                            qITest.AddTest(qITestResultParam);
                        }
                    }
                    else
                    {
                        // Reached when the phase was found but the helper returned no matching
                        // GRQ/cap message from its list.
                        qITestResultParam.UpdateTestResult(TestResult.DUT_NOT_RESPONDING);
                        qITestResultParam.UpdateTestDesc("Tester unable to send GRQ/cap data packet, " +
                            "Verify the setup and rerun");
                        qITest.AddTest(qITestResultParam);
                    }
                }
                else
                {
                    // Reached when no negotiation phase contains the GRQ/cap packet.
                    qITestResultParam.UpdateTestResult(TestResult.DUT_NOT_RESPONDING);
                    qITestResultParam.UpdateTestDesc("BSUT could not enter into negotiation phase with GRQ/cap packet," +
                        "Verify the setup and rerun");
                    qITest.AddTest(qITestResultParam);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id; results already added to qITest are
                // kept.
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

            // The single expected entry is a QI_SPECIFIC_INIT_REQUEST decoded as a general
            // request, with count 1.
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
