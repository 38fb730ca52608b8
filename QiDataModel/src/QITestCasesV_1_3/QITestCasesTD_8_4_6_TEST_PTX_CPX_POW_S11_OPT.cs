using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
   #region TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_009_Test


    class TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_009 : iTestCase
    {
        #region Private variable(s)
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region  properties
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm
        { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public List<QIvalidationhelper> qIvalidationhelpers
        { get { return _qivalidation; } set { _qivalidation = value; } }

        #endregion

        #region Constructor

        public TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_009()
        {
            //Obtain the instance of the configuration file.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(); // Create Instance of Comm Cfg class.
            _qivalidation = new List<QIvalidationhelper>(); // Create an Instance of QIValidationhelper class.
        }
        #endregion
        #region Public Methods

        #region Executetestcase
        /// <summary>
        /// Executetestcase() : Executes the test case, by looping the QiPacket in the list. packets are declared in global data.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // The return value is always false; callers read the outcome from the captured
            // messages and results, not from this.
            bool bRet = false;
            //Start the service see flow diagram attached with DD
            ObjComm.Start_Service(testCase.TestId);

            //test start if the selection is true
            if (testCase.TestResultObject.m_IsSelected)
            {

                List<QiPacket> _packetslist = new List<QiPacket>();

                //Create a new qipacket with respective header and payload
                QiPacket pkt = new QiPacket(5, 0x00, 0x68, 0x00);
                pkt.payload = new List<byte>();
                pkt.payload.AddRange(ObjComm.objhelper.UpdatePayload((byte)MsgType.PROP_PS_6));
                pkt.PreambleCount = 0;
                pkt.enableRandomPayload = true;
                _packetslist.Add(pkt);


                //Pass the packet as list and pass as a parameter to the loop packet function
                ObjComm.objTester.ClearPrevTestCase();

                // The packet loop is set up before power transfer starts, so the tester sends the
                // packet as soon as the station reaches that phase.
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.BPP, _packetslist);

                //StartPower_transfer
                ObjComm.StartTestCase_V_1_3(6, CoilType.TX_COIL1);

                //Timeout
                ObjComm.Pol_UserInteractions(TestAction.WaitTillCommBreak, CoilType.TX_COIL1, true, true);

                //Stop Transmission
                ObjComm.WaitFor(500); //Wait for ms
                // Transmission is stopped only after communication breaks and a 500 ms pause, so
                // packets at the end of the run are still captured.
                ObjComm.Pol_UserInteractions(TestAction.STOPTransmission, CoilType.TX_COIL1, true, true);

                //Wait_for_Validation to complete.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, null);

                //Begin Validation. - create a instance of validation helpter class
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX_COIL1));


            }
            //End the comm
            ObjComm.Stop_Service(testCase.TestId);
            //Execution is completed.
            return bRet;
        }
        #endregion

        #region ValidateTest()
        /// <summary>
        /// ValidateTest() : Validates the captured messages using the custom validationhelper function.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool retval = false;
            if (!ModuleHelper.IsManualMode)
            {

                // Only the first helper is validated; an empty list means execution captured
                // nothing, so the result is NI. In manual mode no result is written here at all.
                if (qIvalidationhelpers.Count > 0)//Check this count is > 0
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Update the   Resultants to the Subtest Result object and the test result object
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NI);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }
        /// <summary>
        /// ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        /// Validates the packets againest the TD. Perform relevent validation and update the QITest results  with required result, description, data and index.
        /// </summary>
        /// <param name="qITest">Atest object to update the results</param>
        /// <param name="qIvalidationhelper">Validation helper class instance that has qimessages per event.</param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;

            #region Create the Test Result
            //Create three test results (Different resultant presentation)

            QITestResult qITest_1 = new QITestResult("TD_8_4_6 : Verify Proprietary/6 Packet", 1);

            QITestResult qITest_2 = new QITestResult("TD_8_4_6 : Verify Control Error Packet", 2);

            QITestResult qITest_3 = new QITestResult("TD_8_4_6 : Measure timing of Proprietary packet ", 3);

            #endregion

            // Any exception is only written to the debug log; results already added to qITest
            // stay, and the method still returns false.
            try
            {

                var _phase_control = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PHASE_PWR_TRANSFER, 0, 0, MsgType.PROP_PS_6);

                if (_phase_control != null)
                {
                    var __2_control_error = ObjComm.objhelper.GetExpectedPacketfromPhase(_phase_control, MsgType.ControlError, 1);
                    if (__2_control_error != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_2, __2_control_error.GlobalPktIndex, __2_control_error.dStartTime, __2_control_error.dStartTime);
                        qITest_2.UpdateTestResult(TestResult.PASS);


                        #region Prop_5msgs
                        var _5_NPD_PS_0_prop = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(_phase_control.qIMsgs, MsgType.PROP_PS_6);

                        // At least five packets of this type must fall in the power transfer
                        // phase; more than five still passes.
                        if (_5_NPD_PS_0_prop.Count >= 5)
                        {
                            // First() is only reached when the count is at least five, so it
                            // cannot throw on an empty list here.
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_1, _5_NPD_PS_0_prop.First().GlobalPktIndex, _5_NPD_PS_0_prop.First().dStartTime, _5_NPD_PS_0_prop.First().dStartTime);
                            qITest_1.UpdateTestResult(TestResult.PASS);
                        }
                        else
                            qITest_1.UpdateTestResult(TestResult.FAIL);

                        // The description is set whether the count passed or failed, so the report
                        // always shows how many packets were seen, including zero.
                        qITest_1.UpdateTestDesc("Tester sent " + _5_NPD_PS_0_prop.Count.ToString() + " PROP packets");

                        var _6_NPD_PS_0_prop = ObjComm.objhelper.GetExpectedPacketfromPhase(_phase_control, MsgType.PROP_PS_6, 1);

                        if (_6_NPD_PS_0_prop != null)
                        {
                            //Start time of the Proprietary packet should be within 2 and 8 sec after the control error packet.
                            if (_6_NPD_PS_0_prop.dStartTime < (__2_control_error.dStartTime + 8) && _6_NPD_PS_0_prop.dStartTime > (__2_control_error.dStartTime + 2))
                                qITest_3.UpdateTestResult(TestResult.PASS);
                            else
                                qITest_3.UpdateTestResult(TestResult.NI);

                            qITest_3.UpdateTestDesc("Tester sent Proprietary/6 packet at " + ModuleHelper.FormatTime(_6_NPD_PS_0_prop.dStartTime, Units.msTime) + " Limits[ " + ModuleHelper.FormatTime(__2_control_error.dStartTime + 2, Units.msTime) + "~" + ModuleHelper.FormatTime(__2_control_error.dStartTime + 8, Units.msTime) + " ]");


                            // This list holds every PROP_PS_6 packet in the phase, not just those
                            // from the count at the top, and it feeds the consecutive timing
                            // check, which also writes into qITest_3 after the window result
                            // above.
                            var _MultiplePktlist = _phase_control.qIMsgs.FindAll(x => (MsgType)x.msgType == MsgType.PROP_PS_6);


                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qITest_3, _MultiplePktlist, 5000, 3000);




                            //Check the decoded value of the Proprietary packet
                            var _msgType6_decodedelemt = ObjComm.objhelper.GetQIdecodedElement(_6_NPD_PS_0_prop.iMsgElements,MsgDecodedEnum.EPP_Power_Class);
                            // This check runs after the count check and overwrites qITest_1, so a
                            // matching decoded value turns a FAIL from too few packets into
                            // Passed, and a mismatch turns a Passed into NI. Keep this order in
                            // mind when changing either check.
                            if (_msgType6_decodedelemt.ParamValue == (int)MsgType.PROP_PS_6)
                            {
                                qITest_1.UpdateTestResult(TestResult.PASS);
                                qITest_1.UpdateTestDesc("Tester sent " + _6_NPD_PS_0_prop.msgType.ToString() + " at " + ModuleHelper.FormatTime(_6_NPD_PS_0_prop.dStartTime, Units.msTime));

                            }
                            else
                            {
                                qITest_1.UpdateTestResult(TestResult.NI);
                                qITest_1.UpdateTestDesc("Tester unable to send Prop 0x68 data packet");
                            }
                        }
                        else
                        {
                            qITest_3.UpdateTestResult(TestResult.NI);
                            qITest_3.UpdateTestDesc("Tester failed to send Proprietary Packet .");

                        }
                        // All three results are added only when the control error packet was
                        // found; the other branches add qITest_2 alone.
                        qITest.AddTest(qITest_1);
                        qITest.AddTest(qITest_2);
                        qITest.AddTest(qITest_3);
                        #endregion
                    }
                    else
                    {
                        qITest_2.UpdateTestResult(TestResult.NI); qITest_2.UpdateTestDesc("Tester failed to send Control error Packet .");
                        qITest.AddTest(qITest_2);
                    }
                }
                else
                {
                    // Without a power transfer phase nothing else can be checked, so only qITest_2
                    // is reported, as NI.
                    qITest_2.UpdateTestDesc("BSUT could not enter into Power transfer phase with 5 Prop 0x68 packets.");
                    qITest_2.UpdateTestResult(TestResult.NI); qITest.AddTest(qITest_2);
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex); }
            return bRet;
        }
        #endregion

        #region AddStatusMsgs()
        /// <summary>
        /// AddStatusMsgs() return StatusMessage , Creates a List of status messages and help to pass as an object to send the required status for Async delegation in ComModulecfgobj.
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> StatusMessageElementlist = new List<StatusMessageElement>();

            //Msg 1 , Comm Start Msg
            StatusMessageElement stmelem_comm = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Undefined);
            stmelem_comm.strReceivedExpData = "Tester establishes Communication with BSUT.";
            stmelem_comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMessageElementlist.Add(stmelem_comm);


            //Msg 2, Proprietary packet, Send after message 1 received
            StatusMessageElement stmelem_ccfms = new StatusMessageElement(MsgType.PROP_PS_6, false, 2, MsgDecodedEnum.Undefined);
            stmelem_ccfms.strReceivedExpData = "Tester sent Proprietary/6 data packet.";
            stmelem_ccfms.strNotreceivedExpData = "Tester yet to send Proprietary/6 data packet, please adjust the coil!";
            StatusMessageElementlist.Add(stmelem_ccfms);

            // The count of 2 matches the two elements added above; add to both together.
            return new StatusMessage(StatusMessageElementlist, 2);
        }

        #endregion

        #endregion
    }
    #endregion
    #region TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_008_Test


    class TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_008 : iTestCase
    {
        #region Private variable(s)
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region  properties
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm
        { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public List<QIvalidationhelper> qIvalidationhelpers
        { get { return _qivalidation; } set { _qivalidation = value; } }

        #endregion

        #region Constructor

        public TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_008()
        {
            //Obtain the instance of the configuration file.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(); // Create Instance of Comm Cfg class.
            _qivalidation = new List<QIvalidationhelper>(); // Create an Instance of QIValidationhelper class.
        }
        #endregion
        #region Public Methods

        #region Executetestcase
        /// <summary>
        /// Executetestcase() : Executes the test case, by looping the QiPacket in the list. packets are declared in global data.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // The return value is always false; callers read the outcome from the captured
            // messages and results, not from this.
            bool bRet = false;
            //Start the service see flow diagram attached with DD
            ObjComm.Start_Service(testCase.TestId);

            //test start if the selection is true
            if (testCase.TestResultObject.m_IsSelected)
            {

                List<QiPacket> _packetslist = new List<QiPacket>();

                //Create a new qipacket with respective header and payload
                QiPacket pkt = new QiPacket(5, 0x00, 0x58, 0x00);
                pkt.payload = new List<byte>();
                pkt.payload.AddRange(ObjComm.objhelper.UpdatePayload((byte)MsgType.PROP_PS_5));
                pkt.PreambleCount = 0;
                pkt.enableRandomPayload = true;
                _packetslist.Add(pkt);


                //Pass the packet as list and pass as a parameter to the loop packet function
                ObjComm.objTester.ClearPrevTestCase();

                // The packet loop is set up before power transfer starts, so the tester sends the
                // packet as soon as the station reaches that phase.
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.BPP, _packetslist);

                //StartPower_transfer
                ObjComm.StartTestCase_V_1_3(6, CoilType.TX_COIL1);

                //Timeout
                ObjComm.Pol_UserInteractions(TestAction.WaitTillCommBreak, CoilType.TX_COIL1, true, true);

                //Stop Transmission
                ObjComm.WaitFor(500); //Wait for ms
                // Transmission is stopped only after communication breaks and a 500 ms pause, so
                // packets at the end of the run are still captured.
                ObjComm.Pol_UserInteractions(TestAction.STOPTransmission, CoilType.TX_COIL1, true, true);

                //Wait_for_Validation to complete.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //Begin Validation. - create a instance of validation helpter class
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX_COIL1));


            }
            //End the comm
            ObjComm.Stop_Service(testCase.TestId);
            //Execution is completed.
            return bRet;
        }
        #endregion

        #region ValidateTest()
        /// <summary>
        /// ValidateTest() : Validates the captured messages using the custom validationhelper function.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool retval = false;
            if (!ModuleHelper.IsManualMode)
            {

                // Only the first helper is validated; an empty list means execution captured
                // nothing, so the result is NI. In manual mode no result is written here at all.
                if (qIvalidationhelpers.Count > 0)//Check this count is > 0
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Update the   Resultants to the Subtest Result object and the test result object
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NI);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }
        /// <summary>
        /// ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        /// Validates the packets againest the TD. Perform relevent validation and update the QITest results  with required result, description, data and index.
        /// </summary>
        /// <param name="qITest">Atest object to update the results</param>
        /// <param name="qIvalidationhelper">Validation helper class instance that has qimessages per event.</param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;

            #region Create the Test Result
            //Create three test results (Different resultant presentation)

            QITestResult qITest_1 = new QITestResult("TD_8_4_6 : Verify Proprietary/5 Packet", 1);

            QITestResult qITest_2 = new QITestResult("TD_8_4_6 : Verify Control Error Packet", 2);

            QITestResult qITest_3 = new QITestResult("TD_8_4_6 : Measure timing of Proprietary packet ", 3);

            #endregion

            // Any exception is only written to the debug log; results already added to qITest
            // stay, and the method still returns false.
            try
            {

                var _phase_control = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PHASE_PWR_TRANSFER, 0, 0, MsgType.PROP_PS_5);

                if (_phase_control != null)
                {
                    var __2_control_error = ObjComm.objhelper.GetExpectedPacketfromPhase(_phase_control, MsgType.ControlError, 1);
                    if (__2_control_error != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_2, __2_control_error.GlobalPktIndex, __2_control_error.dStartTime, __2_control_error.dStartTime);
                        qITest_2.UpdateTestResult(TestResult.PASS);


                        #region Prop_5msgs
                        var _5_NPD_PS_0_prop = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(_phase_control.qIMsgs, MsgType.PROP_PS_5);

                        // At least five packets of this type must fall in the power transfer
                        // phase; more than five still passes.
                        if (_5_NPD_PS_0_prop.Count >= 5)
                        {
                            qITest_1.UpdateTestResult(TestResult.PASS);
                            // First() is only reached when the count is at least five, so it
                            // cannot throw on an empty list here.
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_1, _5_NPD_PS_0_prop.First().GlobalPktIndex, _5_NPD_PS_0_prop.First().dStartTime, _5_NPD_PS_0_prop.First().dStartTime);
                        }
                        else
                            qITest_1.UpdateTestResult(TestResult.FAIL);


                        // The description is set whether the count passed or failed, so the report
                        // always shows how many packets were seen, including zero.
                        qITest_1.UpdateTestDesc("Tester sent " + _5_NPD_PS_0_prop.Count.ToString() + " PROP packets");

                        var _6_NPD_PS_0_prop = ObjComm.objhelper.GetExpectedPacketfromPhase(_phase_control, MsgType.PROP_PS_5, 1);

                        if (_6_NPD_PS_0_prop != null)
                        {
                            //Start time of the Proprietary packet should be within 2 and 8 sec after the control error packet.
                            if (_6_NPD_PS_0_prop.dStartTime < (__2_control_error.dStartTime + 8) && _6_NPD_PS_0_prop.dStartTime > (__2_control_error.dStartTime + 2))
                                qITest_3.UpdateTestResult(TestResult.PASS);
                            else
                                qITest_3.UpdateTestResult(TestResult.NI);

                            qITest_3.UpdateTestDesc("Tester sent Proprietary/5 packet at " + ModuleHelper.FormatTime(_6_NPD_PS_0_prop.dStartTime, Units.msTime) + " Limits[ " + ModuleHelper.FormatTime(__2_control_error.dStartTime + 2, Units.msTime) + "~" + ModuleHelper.FormatTime(__2_control_error.dStartTime + 8, Units.msTime) + " ]");


                            // This list holds every PROP_PS_5 packet in the phase and feeds the
                            // consecutive timing check, which also writes into qITest_3 after the
                            // window result above.
                            var _MultiplePktlist = _phase_control.qIMsgs.FindAll(x => (MsgType)x.msgType == MsgType.PROP_PS_5);

                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qITest_3, _MultiplePktlist, 5000, 3000);




                            //Check the decoded value of the Proprietary packet
                            var _msgType6_decodedelemt = ObjComm.objhelper.GetQIdecodedElement(_6_NPD_PS_0_prop.iMsgElements, MsgDecodedEnum.EPP_Power_Class);
                            // This check runs after the count check and overwrites qITest_1, so a
                            // matching decoded value turns a FAIL from too few packets into
                            // Passed, and a mismatch turns a Passed into NI. Keep this order in
                            // mind when changing either check.
                            if (_msgType6_decodedelemt.ParamValue == (int)MsgType.PROP_PS_5)
                            {
                                qITest_1.UpdateTestResult(TestResult.PASS);
                                qITest_1.UpdateTestDesc("Tester sent " + _6_NPD_PS_0_prop.msgType.ToString() + " at " + ModuleHelper.FormatTime(_6_NPD_PS_0_prop.dStartTime, Units.msTime));

                            }
                            else
                            {
                                qITest_1.UpdateTestResult(TestResult.NI);
                                qITest_1.UpdateTestDesc("Tester unable to send Prop 0x58 data packet");
                            }

                        }
                        else
                        {
                            qITest_3.UpdateTestResult(TestResult.NI);
                            qITest_3.UpdateTestDesc("Tester failed to send Proprietary Packet .");

                        }
                        // All three results are added only when the control error packet was
                        // found; the other branches add qITest_2 alone.
                        qITest.AddTest(qITest_1);
                        qITest.AddTest(qITest_2);
                        qITest.AddTest(qITest_3);
                        #endregion
                    }
                    else
                    {
                        qITest_2.UpdateTestResult(TestResult.NI); qITest_2.UpdateTestDesc("Tester failed to send Control error Packet .");
                        qITest.AddTest(qITest_2);
                    }
                }
                else
                {
                    // Without a power transfer phase nothing else can be checked, so only qITest_2
                    // is reported, as NI.
                    qITest_2.UpdateTestDesc("BSUT could not enter into Power transfer phase with 5 Prop 0x58 packets.");
                    qITest_2.UpdateTestResult(TestResult.NI); qITest.AddTest(qITest_2);
                }




            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex); }
            return bRet;
        }
        #endregion

        #region AddStatusMsgs()
        /// <summary>
        /// AddStatusMsgs() return StatusMessage , Creates a List of status messages and help to pass as an object to send the required status for Async delegation in ComModulecfgobj.
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> StatusMessageElementlist = new List<StatusMessageElement>();

            //Msg 1 , Comm Start Msg
            StatusMessageElement stmelem_comm = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Undefined);
            stmelem_comm.strReceivedExpData = "Tester establishes Communication with BSUT.";
            stmelem_comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMessageElementlist.Add(stmelem_comm);


            //Msg 2, Proprietary packet, Send after message 1 received
            StatusMessageElement stmelem_ccfms = new StatusMessageElement(MsgType.PROP_PS_5, false, 2, MsgDecodedEnum.Undefined);
            stmelem_ccfms.strReceivedExpData = "Tester sent Proprietary/5 data packet.";
            stmelem_ccfms.strNotreceivedExpData = "Tester yet to send Proprietary/5 data packet, please adjust the coil!";
            StatusMessageElementlist.Add(stmelem_ccfms);

            // The count of 2 matches the two elements added above; add to both together.
            return new StatusMessage(StatusMessageElementlist, 2);
        }

        #endregion

        #endregion
    }
    #endregion
    #region TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_007_Test


    class TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_007 : iTestCase
    {
        #region Private variable(s)
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region  properties
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm
        { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public List<QIvalidationhelper> qIvalidationhelpers
        { get { return _qivalidation; } set { _qivalidation = value; } }

        #endregion

        #region Constructor

        public TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_007()
        {
            //Obtain the instance of the configuration file.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(); // Create Instance of Comm Cfg class.
            _qivalidation = new List<QIvalidationhelper>(); // Create an Instance of QIValidationhelper class.
        }
        #endregion
        #region Public Methods

        #region Executetestcase
        /// <summary>
        /// Executetestcase() : Executes the test case, by looping the QiPacket in the list. packets are declared in global data.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // The return value is always false; callers read the outcome from the captured
            // messages and results, not from this.
            bool bRet = false;
            //Start the service see flow diagram attached with DD
            ObjComm.Start_Service(testCase.TestId);

            //test start if the selection is true
            if (testCase.TestResultObject.m_IsSelected)
            {

                List<QiPacket> _packetslist = new List<QiPacket>();

                //Create a new qipacket with respective header and payload
                QiPacket pkt = new QiPacket(5, 0x00, 0x48, 0x00);
                pkt.payload = new List<byte>();
                pkt.payload.AddRange(ObjComm.objhelper.UpdatePayload((byte)MsgType.PROP_PS_4));

                pkt.PreambleCount = 0;
                pkt.enableRandomPayload = true;
                _packetslist.Add(pkt);


                //Pass the packet as list and pass as a parameter to the loop packet function
                ObjComm.objTester.ClearPrevTestCase();

                // The packet loop is set up before power transfer starts, so the tester sends the
                // packet as soon as the station reaches that phase.
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.BPP, _packetslist);

                //StartPower_transfer
                ObjComm.StartTestCase_V_1_3(6, CoilType.TX_COIL1);

                //Timeout
                ObjComm.Pol_UserInteractions(TestAction.WaitTillCommBreak, CoilType.TX_COIL1, true, true);

                //Stop Transmission
                ObjComm.WaitFor(500); //Wait for ms
                // Transmission is stopped only after communication breaks and a 500 ms pause, so
                // packets at the end of the run are still captured.
                ObjComm.Pol_UserInteractions(TestAction.STOPTransmission, CoilType.TX_COIL1, true, true);

                //Wait_for_Validation to complete.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //Begin Validation. - create a instance of validation helpter class
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX_COIL1));


            }
            //End the comm
            ObjComm.Stop_Service(testCase.TestId);
            //Execution is completed.
            return bRet;
        }
        #endregion

        #region ValidateTest()
        /// <summary>
        /// ValidateTest() : Validates the captured messages using the custom validationhelper function.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool retval = false;
            if (!ModuleHelper.IsManualMode)
            {

                // Only the first helper is validated; an empty list means execution captured
                // nothing, so the result is NI. In manual mode no result is written here at all.
                if (qIvalidationhelpers.Count > 0)//Check this count is > 0
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Update the   Resultants to the Subtest Result object and the test result object
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NI);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }
        /// <summary>
        /// ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        /// Validates the packets againest the TD. Perform relevent validation and update the QITest results  with required result, description, data and index.
        /// </summary>
        /// <param name="qITest">Atest object to update the results</param>
        /// <param name="qIvalidationhelper">Validation helper class instance that has qimessages per event.</param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;

            #region Create the Test Result
            //Create three test results (Different resultant presentation)

            QITestResult qITest_1 = new QITestResult("TD_8_4_6 : Verify Proprietary/4 Packet", 1);

            QITestResult qITest_2 = new QITestResult("TD_8_4_6 : Verify Control Error Packet", 2);

            QITestResult qITest_3 = new QITestResult("TD_8_4_6 : Measure timing of Proprietary packet ", 3);

            #endregion

            // Any exception is only written to the debug log; results already added to qITest
            // stay, and the method still returns false.
            try
            {

                var _phase_control = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PHASE_PWR_TRANSFER, 0, 0, MsgType.PROP_PS_4);

                if (_phase_control != null)
                {
                    var __2_control_error = ObjComm.objhelper.GetExpectedPacketfromPhase(_phase_control, MsgType.ControlError, 1);
                    if (__2_control_error != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_2, __2_control_error.GlobalPktIndex, __2_control_error.dStartTime, __2_control_error.dStartTime);
                        qITest_2.UpdateTestResult(TestResult.PASS);


                        #region Prop_5msgs
                        var _5_NPD_PS_0_prop = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(_phase_control.qIMsgs, MsgType.PROP_PS_4);

                        // At least five packets of this type must fall in the power transfer
                        // phase; more than five still passes.
                        if (_5_NPD_PS_0_prop.Count >= 5)
                        {
                            // First() is only reached when the count is at least five, so it
                            // cannot throw on an empty list here.
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_1, _5_NPD_PS_0_prop.First().GlobalPktIndex, _5_NPD_PS_0_prop.First().dStartTime, _5_NPD_PS_0_prop.First().dStartTime);
                            qITest_1.UpdateTestResult(TestResult.PASS);
                        }
                        else
                            qITest_1.UpdateTestResult(TestResult.FAIL);


                        // The description is set whether the count passed or failed, so the report
                        // always shows how many packets were seen, including zero.
                        qITest_1.UpdateTestDesc("Tester sent " + _5_NPD_PS_0_prop.Count.ToString() + " PROP packets");

                        var _6_NPD_PS_0_prop = ObjComm.objhelper.GetExpectedPacketfromPhase(_phase_control, MsgType.PROP_PS_4, 1);

                        if (_6_NPD_PS_0_prop != null)
                        {
                            //Start time of the Proprietary packet should be within 2 and 8 sec after the control error packet.
                            if (_6_NPD_PS_0_prop.dStartTime < (__2_control_error.dStartTime + 8) && _6_NPD_PS_0_prop.dStartTime > (__2_control_error.dStartTime + 2))
                                qITest_3.UpdateTestResult(TestResult.PASS);
                            else
                                qITest_3.UpdateTestResult(TestResult.NI);


                            qITest_3.UpdateTestDesc("Tester sent Proprietary/4 packet at " + ModuleHelper.FormatTime(_6_NPD_PS_0_prop.dStartTime, Units.msTime) + " Limits[ " + ModuleHelper.FormatTime(__2_control_error.dStartTime + 2, Units.msTime) + "~" + ModuleHelper.FormatTime(__2_control_error.dStartTime + 8, Units.msTime) + " ]");


                            // This list holds every PROP_PS_4 packet in the phase and feeds the
                            // consecutive timing check, which also writes into qITest_3 after the
                            // window result above.
                            var _MultiplePktlist = _phase_control.qIMsgs.FindAll(x => (MsgType)x.msgType == MsgType.PROP_PS_4);

                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qITest_3, _MultiplePktlist, 5000, 3000);




                            //Check the decoded value of the Proprietary packet
                            var _msgType6_decodedelemt = ObjComm.objhelper.GetQIdecodedElement(_6_NPD_PS_0_prop.iMsgElements, MsgDecodedEnum.EPP_Power_Class);
                            // This check runs after the count check and overwrites qITest_1, so a
                            // matching decoded value turns a FAIL from too few packets into
                            // Passed, and a mismatch turns a Passed into NI. Keep this order in
                            // mind when changing either check.
                            if (_msgType6_decodedelemt.ParamValue == (int)MsgType.PROP_PS_4)
                            {
                                qITest_1.UpdateTestResult(TestResult.PASS);
                                qITest_1.UpdateTestDesc("Tester sent " + _6_NPD_PS_0_prop.msgType.ToString() + " at " + ModuleHelper.FormatTime(_6_NPD_PS_0_prop.dStartTime, Units.msTime));

                            }
                            else
                            {
                                qITest_1.UpdateTestResult(TestResult.NI);
                                qITest_1.UpdateTestDesc("Tester unable to send Prop 0x48 data packet");
                            }

                        }
                        else
                        {
                            qITest_3.UpdateTestResult(TestResult.NI);
                            qITest_3.UpdateTestDesc("Tester failed to send Proprietary Packet .");

                        }
                        // All three results are added only when the control error packet was
                        // found; the other branches add qITest_2 alone.
                        qITest.AddTest(qITest_1);
                        qITest.AddTest(qITest_2);
                        qITest.AddTest(qITest_3);
                        #endregion
                    }
                    else
                    {
                        qITest_2.UpdateTestResult(TestResult.NI); qITest_2.UpdateTestDesc("Tester failed to send Control error Packet .");
                        qITest.AddTest(qITest_2);
                    }
                }
                else
                {
                    // Without a power transfer phase nothing else can be checked, so only qITest_2
                    // is reported, as NI.
                    qITest_2.UpdateTestDesc("BSUT could not enter into Power transfer phase with 5 Prop 0x48 pakcets.");
                    qITest_2.UpdateTestResult(TestResult.NI); qITest.AddTest(qITest_2);
                }








            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex); }
            return bRet;
        }
        #endregion

        #region AddStatusMsgs()
        /// <summary>
        /// AddStatusMsgs() return StatusMessage , Creates a List of status messages and help to pass as an object to send the required status for Async delegation in ComModulecfgobj.
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> StatusMessageElementlist = new List<StatusMessageElement>();

            //Msg 1 , Comm Start Msg
            StatusMessageElement stmelem_comm = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Undefined);
            stmelem_comm.strReceivedExpData = "Tester establishes Communication with BSUT.";
            stmelem_comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMessageElementlist.Add(stmelem_comm);


            //Msg 2, Proprietary packet, Send after message 1 received
            StatusMessageElement stmelem_ccfms = new StatusMessageElement(MsgType.PROP_PS_4, false, 2, MsgDecodedEnum.Undefined);
            stmelem_ccfms.strReceivedExpData = "Tester sent Proprietary/4 data packet.";
            stmelem_ccfms.strNotreceivedExpData = "Tester yet to send Proprietary/4 data packet, please adjust the coil!";
            StatusMessageElementlist.Add(stmelem_ccfms);

            // The count of 2 matches the two elements added above; add to both together.
            return new StatusMessage(StatusMessageElementlist, 2);
        }

        #endregion

        #endregion
    }
    #endregion
}
