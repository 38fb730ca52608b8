/*
 * Four test cases each have the tester send one packet in section CONFIG_S3 on the PTX coil and
 * then judge how the device under test reacted. The packet is ADT/1o, ADT/1e, a data stream
 * response built from Illegal_DSR_ACK, or NEGO built from Illegal_NEGO. ExecuteTestcase starts the
 * service, hands over the expected bytes, prompts the user to move the device away and back, waits
 * for the packet and stores the capture as a QIvalidationhelper. ValidateTest must run after it:
 * it takes that capture and walks the identification, config or negotiation, and termination
 * phases, adding up to three sub-results to the test's result object.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case for an ADT/1o packet sent during CONFIG_S3. The testCase property must be set
    /// before ExecuteTestcase or ValidateTest is called, because both read testCase.TestId and
    /// testCase.TestResultObject without checking for null.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_011 : iTestCase
    {
        /// <summary>
        /// Communication object for the tester; every hardware action and every packet or phase
        /// lookup in this class goes through it or its objhelper.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures from ExecuteTestcase, one entry per selected run. ValidateTest reads only index
        /// 0, so running the same instance twice still validates the first capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the ADT/1o payload from the most recent run; it is overwritten in ExecuteTestcase
        /// and used there only to build the expected byte list.
        /// </summary>
        private List<byte> payload = new List<byte>();

        #region Standard Members

        /// <summary>
        /// Supplies the id used to start and stop the service and to tag log lines, and the result
        /// object that the parameterless ValidateTest fills.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return this.m_ObjComm; }
            set { this.m_ObjComm = value; }
        }

        /// <summary>
        /// Has a setter, so a caller can swap in a different capture list; ValidateTest works on
        /// whichever list is current.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return this._qivalidation; }
            set { this._qivalidation = value; }
        }

        #endregion Standard Members

        #region Construction/Destruction

        /// <summary>
        /// Both ObjComm and the capture list are set up here, so neither is null before execution
        /// unless a setter replaces it. The list starts empty, and if execution never adds to it,
        /// validation reports ERROR.
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_011()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }

        #endregion Construction/Destruction

        #region Test Case Execution

        /// <summary>
        /// This function will initiate the Charger and call Start Interface Message Testing within the Tester.
        /// This function will return after the length of the PwrTransfer Phase.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bResult = false;

            // Start QI Interface
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            // Only a selected test talks to the device. An unselected one still starts and stops
            // the service but adds no capture, so a later ValidateTest outside manual mode records
            // ERROR.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The expected bytes are the ADT_1o type byte followed by the payload from
                // UpdatePayload. For example, a two-byte payload p0,p1 gives the three-byte list
                // [ADT_1o, p0, p1].
                payload = ObjComm.objhelper.UpdatePayload((int)MsgType.ADT_1o);
                List<byte> expectedbytes = new List<byte>() { (byte)MsgType.ADT_1o };
                expectedbytes.AddRange(payload);
                // Hands the expected bytes to the tester for CONFIG_S3 on the PTX coil with
                // default global timing. The call comes before the coil prompts, so the tester
                // already holds the bytes when the device is placed again.
                ObjComm.StartTestCase_V_1_3((int)GlobalTimingParameters.Default, CoilType.COIL_PTX, TeldeVio.SectionID.CONFIG_S3, false, true, expectedbytes, false);
                // The move-away, WaitFor(500), place sequence gives the capture a fresh placement.
                // ValidateTest later needs an identification phase in that capture before it can
                // look for anything else.
                ObjComm.Pol_UserInteractions(TestAction.MOVE_AWAY, CoilType.COIL_PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.COIL_PTX);
                // Waits using LogTime_1, the _1_MinutesDelay timing value and the current
                // iFWmsupdateCount. The status list from AddStatusMsgs tells the user whether the
                // ADT/1o packet has been seen yet.
                ObjComm.waitforvalidMsgs((int)QILoggingTime.LogTime_1, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Wraps the messages gathered so far, with no compliance subtest and the PTX coil.
                // This is the entry that ValidateTest later reads at index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_PTX));
            }
            //Stop QI Interface
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bResult;
        }

        /// <summary>
        /// This function will validate the test case by calling the QI testcase's test results function.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;

            // In manual mode nothing is evaluated and false is returned, so the result object is
            // left as it was.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means ExecuteTestcase added no capture, either because it was not
                // run or because the test was not selected.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is judged; the overload adds its sub-results straight
                    // into the test's own result object.
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Feeds the result object's current TestResult back through UpdateTestResult
                    // once the overload has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // ERROR rather than FAIL marks a setup problem: there is no capture on which
                    // to judge the device.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bResult;
        }

        #endregion Test Case Execution

        #region User Defined Functions

        /// <summary>
        /// Test Case Validation
        /// </summary>
        /// <param name="qITest">QI Test Result to update at each test step.</param>
        /// <param name="qIvalidationhelper">QIValidation helper</param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bResult = false;
            try
            {
                // The three sub-results are numbered 1 to 3. Sub-result 1 is added on every path;
                // sub-results 2 and 3 are added only when the ADT/1o packet was found inside a
                // config phase.
                QITestResult curtResult_ADT1o = new QITestResult("TD_8_2_6 : Verify ADT/1o packet", 1);

                //TD_8-2-6:  Verify Ext bit field
                QITestResult curtResult_Validation = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);

                //TD_8-2-6:  Verify T_terminate
                QITestResult curtResult_Termination = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);

                //Step 1: Verify Identification Phase Start
                // Get the QMsdecoded object for Pkt_Start of Identification Phase
                QIPhaseControl iDPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.IDENTIFICATION, 0, 1);
                // If no identification phase is found, nothing after it can be located, so only
                // sub-result 1 is recorded, as ERROR.
                if (iDPhase != null)//BSUT Entered Identification And Config Phase
                {
                    //Step 1: Verify Configuration Phase Start
                    QIPhaseControl cfgPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CONFIG, iDPhase.index, 1, MsgType.ADT_1o);
                    // The config phase is searched from the identification phase's index and must
                    // contain ADT/1o. If none is found, the else branch lets the helper decide
                    // sub-result 1 from the whole capture.
                    if (cfgPhase != null)
                    {
                        //Step 1: Verify Negotiation Phase Packet - ADT/1o Packet and Payload
                        // Get the QMsdecoded object for ADT/1o
                        QIMsg qMsgdecoded_ADT1o = ObjComm.objhelper.GetExpectedPacketfromPhase(cfgPhase, MsgType.ADT_1o, 1);
                        // Packet found: sub-result 1 passes with its global packet index and its
                        // start and stop times attached, and the description reports the formatted
                        // start time.
                        if (qMsgdecoded_ADT1o != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(curtResult_ADT1o, qMsgdecoded_ADT1o.GlobalPktIndex, qMsgdecoded_ADT1o.dStartTime, qMsgdecoded_ADT1o.dStopTime);
                            curtResult_ADT1o.UpdateTestResult(TestResult.PASS);
                            curtResult_ADT1o.UpdateTestDesc("Tester sent ADT/1o data packet at " + ModuleHelper.FormatTime(qMsgdecoded_ADT1o.dStartTime, Units.sTime), -1);
                            qITest.AddTest(curtResult_ADT1o);

                            //TD_8-2-6 :  Identification Packet Verification
                            // Verify Negotiation phase have IDS packet(TD_.8.2.6.1)
                            QIMsg qMsgdecoded_Ident = ObjComm.objhelper.GetExpectedPacketfromPhase(iDPhase, MsgType.Identification, 1);
                            // The identification packet is taken from the identification phase,
                            // not the config phase, and VerifyIdentificationPacket writes its
                            // verdict into sub-result 2.
                            ObjComm.objhelper.VerifyIdentificationPacket(curtResult_Validation, qMsgdecoded_Ident, 1);
                            qITest.AddTest(curtResult_Validation);

                            //TD_8-2-6: Verify Termination Phase
                            // Get the QMsdecoded object for Identification Pkt_Start(Termination Phase)
                            QIPhaseControl terminatePhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TERMINATION, cfgPhase.index, 1);
                            // The termination phase is searched from the config phase's index. If
                            // there is none, sub-result 3 is set to FAIL, which counts against the
                            // device rather than the setup.
                            if (terminatePhase != null)
                            {
                                //Get the Decoded Msg to measure Tterminate
                                QIMsg qMsgdecoded_ID = ObjComm.objhelper.GetExpectedPacketfromPhase(terminatePhase, MsgType.PKT_START, 1);
                                // The helper fills sub-result 3 from the termination phase's
                                // PKT_START message and the ADT/1o message found earlier.
                                ObjComm.objhelper.GetT_terminate(curtResult_Termination, qMsgdecoded_ID, qMsgdecoded_ADT1o);
                                qITest.AddTest(curtResult_Termination);
                            }
                            else
                            {
                                curtResult_Termination.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms", -1);
                                curtResult_Termination.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(curtResult_Termination);
                            }

                        }
                        else
                        {
                            // A config phase exists but contains no ADT/1o, so the tester side did
                            // not deliver the packet. This is ERROR, and sub-results 2 and 3 are
                            // skipped.
                            curtResult_ADT1o.UpdateTestResult(TestResult.ERROR);
                            curtResult_ADT1o.UpdateTestDesc("Tester unable to send ADT/1o packet, Verify the setup and rerun", -1);
                            qITest.AddTest(curtResult_ADT1o);
                        }
                    }
                    else
                    {
                        // The helper receives the full capture and the ADT/1o length from
                        // GetMsgLengthfromEnum and decides sub-result 1 itself. Sub-results 2 and
                        // 3 are not added on this path.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(curtResult_ADT1o, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_1o));
                        qITest.AddTest(curtResult_ADT1o);
                    }
                }
                else
                {
                    // No identification phase at all gives ERROR for sub-result 1 only.
                    curtResult_ADT1o.UpdateTestResult(TestResult.ERROR);
                    curtResult_ADT1o.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun", -1);
                    qITest.AddTest(curtResult_ADT1o);
                }
            }
            catch (Exception e)
            {
                // Any exception from a lookup or helper is logged with the test id. Sub-results
                // added to qITest before the exception stay there.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + e);
            }
            return bResult;
        }

        /// <summary>
        /// Builds the one-entry watch list that waitforvalidMsgs uses, with one text for when
        /// ADT/1o has been received and one for when it has not.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            /// If wait for valid results is used this function outlines the expected packets
            List<StatusMessageElement> ExpMsg = new List<StatusMessageElement>();
            StatusMessageElement _ADEpkt = new StatusMessageElement(MsgType.ADT_1o);
            _ADEpkt.strReceivedExpData = "Tester sent ADT/1o data packet.";
            _ADEpkt.strNotreceivedExpData = "Tester yet to send ADT/1o data packet, please adjust the coil!";
            ExpMsg.Add(_ADEpkt);
            return new StatusMessage(ExpMsg, 1);
        }
        #endregion User Defined Functions
    }

    // TestCase: [TD_8_2_6_TEST_PTX_CPX_CFG_S03_Illegal]
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_010 : iTestCase
    {
        /// <summary>
        /// Communication object for the tester, used for all hardware actions and lookups in this
        /// ADT/1e case.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures from ExecuteTestcase; as in the ADT/1o case, ValidateTest reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// ADT/1e payload, overwritten on each selected run and used only to build the expected
        /// bytes.
        /// </summary>
        private List<byte> payload = new List<byte>();

        #region Standard Members

        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return this.m_ObjComm; }
            set { this.m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return this._qivalidation; }
            set { this._qivalidation = value; }
        }

        #endregion Standard Members

        #region Construction/Destruction

        /// <summary>
        /// Sets ObjComm and an empty capture list, so an unexecuted case validates to ERROR outside
        /// manual mode.
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_010()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }

        #endregion Construction/Destruction

        #region Test Case Execution

        /// <summary>
        /// This function will initiate the Charger and call Start Interface Message Testing within the Tester.
        /// This function will return after the length of the PwrTransfer Phase.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bResult = false;

            // Start QI Interface
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            // An unselected test still starts and stops the service but adds no capture.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Same layout as the ADT/1o case, with the ADT_1e type byte in front of its
                // payload; a one-byte payload p0 gives [ADT_1e, p0].
                payload = ObjComm.objhelper.UpdatePayload((int)MsgType.ADT_1e);
                List<byte> expectedbytes = new List<byte>() { (byte)MsgType.ADT_1e };
                expectedbytes.AddRange(payload);
                // The expected bytes and CONFIG_S3 are handed to the tester before the user moves
                // the device away and places it back.
                ObjComm.StartTestCase_V_1_3((int)GlobalTimingParameters.Default, CoilType.COIL_PTX, TeldeVio.SectionID.CONFIG_S3, false, true, expectedbytes, false);
                ObjComm.Pol_UserInteractions(TestAction.MOVE_AWAY, CoilType.COIL_PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.COIL_PTX);
                // The status list from AddStatusMsgs names ADT/1e, so the user prompt during the
                // wait refers to that packet.
                ObjComm.waitforvalidMsgs((int)QILoggingTime.LogTime_1, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the capture for ValidateTest; without this line the validation falls into
                // its ERROR branch.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_PTX));
            }
            //Stop QI Interface
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bResult;
        }

        /// <summary>
        /// This function will validate the test case by calling the QI testcase's test results function.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;

            // Manual mode skips evaluation and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results from the first capture are added to the test's result object,
                    // whose TestResult is then fed back through UpdateTestResult.
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture means the setup could not be judged, which is recorded as ERROR
                    // with a re-run hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bResult;
        }

        #endregion Test Case Execution

        #region User Defined Functions

        /// <summary>
        /// Test Case Validation
        /// </summary>
        /// <param name="qITest">QI Test Result to update at each test step.</param>
        /// <param name="qIvalidationhelper">QIValidation helper</param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bResult = false;
            try
            {
                // Sub-result 1 is always added; sub-results 2 and 3 only when ADT/1e was found in
                // a config phase.
                QITestResult curtResult_ADT1e = new QITestResult("TD_8_2_6 : Verify ADT/1e packet", 1);

                //TD_8-2-6:  Verify Ext bit field
                QITestResult curtResult_Validation = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);

                //TD_8-2-6:  Verify T_terminate
                QITestResult curtResult_Termination = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);

                //Step 1: Verify Identification Phase Start
                // Get the QMsdecoded object for Pkt_Start of Identification Phase
                QIPhaseControl iDPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.IDENTIFICATION, 0, 1);
                if (iDPhase != null)//BSUT Entered Identification And Config Phase
                {
                    //Step 1: Verify Configuration Phase Start
                    QIPhaseControl cfgPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CONFIG, iDPhase.index, 1, MsgType.ADT_1e);
                    if (cfgPhase != null)
                    {
                        //Step 1: Verify Negotiation Phase Packet - ADT/1e Packet and Payload
                        // Get the QMsdecoded object for ADT/1e
                        QIMsg qMsgdecoded_ADT1e = ObjComm.objhelper.GetExpectedPacketfromPhase(cfgPhase, MsgType.ADT_1e, 1);
                        if (qMsgdecoded_ADT1e != null)
                        {
                            // Attaches the packet's global index and start and stop times to
                            // sub-result 1 before marking it PASS.
                            ModuleHelper.Map_TestResult_Index_Timing(curtResult_ADT1e, qMsgdecoded_ADT1e.GlobalPktIndex, qMsgdecoded_ADT1e.dStartTime, qMsgdecoded_ADT1e.dStopTime);
                            curtResult_ADT1e.UpdateTestResult(TestResult.PASS);
                            curtResult_ADT1e.UpdateTestDesc("Tester sent ADT/1e data packet at " + ModuleHelper.FormatTime(qMsgdecoded_ADT1e.dStartTime, Units.sTime), -1);
                            qITest.AddTest(curtResult_ADT1e);

                            //TD_8-2-6 :  Identification Packet Verification
                            // Verify Negotiation phase have IDS packet(TD_.8.2.6.1)
                            QIMsg qMsgdecoded_Ident = ObjComm.objhelper.GetExpectedPacketfromPhase(iDPhase, MsgType.Identification, 1);
                            // The identification check uses the identification phase found first,
                            // independent of the ADT/1e packet.
                            ObjComm.objhelper.VerifyIdentificationPacket(curtResult_Validation, qMsgdecoded_Ident, 1);
                            qITest.AddTest(curtResult_Validation);

                            //TD_8-2-6: Verify Termination Phase
                            // Get the QMsdecoded object for Identification Pkt_Start(Termination Phase)
                            QIPhaseControl terminatePhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TERMINATION, cfgPhase.index, 1);
                            // A missing termination phase after the config phase gives FAIL for
                            // sub-result 3.
                            if (terminatePhase != null)
                            {
                                //Get the Decoded Msg to measure Tterminate
                                QIMsg qMsgdecoded_ID = ObjComm.objhelper.GetExpectedPacketfromPhase(terminatePhase, MsgType.PKT_START, 1);
                                // Sub-result 3 is filled from the termination phase's PKT_START
                                // message and the ADT/1e message.
                                ObjComm.objhelper.GetT_terminate(curtResult_Termination, qMsgdecoded_ID, qMsgdecoded_ADT1e);
                                qITest.AddTest(curtResult_Termination);
                            }
                            else
                            {
                                curtResult_Termination.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms", -1);
                                curtResult_Termination.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(curtResult_Termination);
                            }

                        }
                        else
                        {
                            // ADT/1e was not in the config phase, so the tester side failed and
                            // the result is ERROR.
                            curtResult_ADT1e.UpdateTestResult(TestResult.ERROR);
                            curtResult_ADT1e.UpdateTestDesc("Tester unable to send ADT/1e packet, Verify the setup and rerun", -1);
                            qITest.AddTest(curtResult_ADT1e);
                        }
                    }
                    else
                    {
                        // Uses the ADT/1e length from GetMsgLengthfromEnum for the helper's
                        // judgement of sub-result 1.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(curtResult_ADT1e, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_1e));
                        qITest.AddTest(curtResult_ADT1e);
                    }
                }
                else
                {
                    // Without an identification phase only sub-result 1 is recorded, as ERROR.
                    curtResult_ADT1e.UpdateTestResult(TestResult.ERROR);
                    curtResult_ADT1e.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun", -1);
                    qITest.AddTest(curtResult_ADT1e);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged with the test id; results already added to qITest remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + e);
            }
            return bResult;
        }

        /// <summary>
        /// Returns a single-entry watch list for ADT/1e with its received and not-received texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            /// If wait for valid results is used this function outlines the expected packets
            List<StatusMessageElement> ExpMsg = new List<StatusMessageElement>();
            StatusMessageElement _ADEpkt = new StatusMessageElement(MsgType.ADT_1e);
            _ADEpkt.strReceivedExpData = "Tester sent ADT/1e data packet.";
            _ADEpkt.strNotreceivedExpData = "Tester yet to send ADT/1e data packet, please adjust the coil!";
            ExpMsg.Add(_ADEpkt);
            return new StatusMessage(ExpMsg, 1);
        }
        #endregion User Defined Functions
    }

    // TestCase: [TD_8_2_6_TEST_PTX_CPX_CFG_S03_Illegal]
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_009 : iTestCase
    {
        /// <summary>
        /// Communication object for the data stream response case; this class has no payload field
        /// because its bytes come from EnumDecodeV_1_3.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures from ExecuteTestcase; ValidateTest reads only the first one.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #region Standard Members

        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return this.m_ObjComm; }
            set { this.m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return this._qivalidation; }
            set { this._qivalidation = value; }
        }

        #endregion Standard Members

        #region Construction/Destruction

        /// <summary>
        /// An empty capture list from construction makes validation report ERROR if ExecuteTestcase
        /// added nothing.
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_009()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }

        #endregion Construction/Destruction

        #region Test Case Execution

        /// <summary>
        /// This function will initiate the Charger and call Start Interface Message Testing within the Tester.
        /// This function will return after the length of the PwrTransfer Phase.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bResult = false;

            // Start QI Interface
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            // Only a selected test sends the packet and stores a capture.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> expectedbytes = new List<byte>();
                // The expected bytes come from EnumDecodeV_1_3 for Illegal_DSR_ACK, replacing the
                // empty list created on the line before.
                expectedbytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_DSR_ACK);
                // The bytes are handed to the tester for CONFIG_S3 before the user moves the
                // device away and places it back.
                ObjComm.StartTestCase_V_1_3((int)GlobalTimingParameters.Default, CoilType.COIL_PTX, TeldeVio.SectionID.CONFIG_S3, false, true, expectedbytes, false);
                ObjComm.Pol_UserInteractions(TestAction.MOVE_AWAY, CoilType.COIL_PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.COIL_PTX);
                // Waits with the watch list from AddStatusMsgs, which names the DSR/ack packet.
                ObjComm.waitforvalidMsgs((int)QILoggingTime.LogTime_1, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // This capture is what ValidateTest reads at index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_PTX));
            }
            //Stop QI Interface
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bResult;
        }

        /// <summary>
        /// This function will validate the test case by calling the QI testcase's test results function.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;

            // Manual mode skips evaluation and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Judges the first capture and then feeds the result object's current
                    // TestResult back through UpdateTestResult.
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture is a setup error, not a device failure.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bResult;
        }

        #endregion Test Case Execution

        #region User Defined Functions

        /// <summary>
        /// Test Case Validation
        /// </summary>
        /// <param name="qITest">QI Test Result to update at each test step.</param>
        /// <param name="qIvalidationhelper">QIValidation helper</param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bResult = false;
            try
            {
                // Sub-result 1 checks the data stream response packet. It is always added, while
                // sub-results 2 and 3 need the packet to be found.
                QITestResult curtResult_DSRACK = new QITestResult("TD_8_2_6 : Verify Data stream Response packet", 1);

                //TD_8-2-6:  Verify Ext bit field
                QITestResult curtResult_Validation = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);

                //TD_8-2-6:  Verify T_terminate
                QITestResult curtResult_Termination = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);

                //Step 1: Verify Identification Phase Start
                // Get the QMsdecoded object for Pkt_Start of Identification Phase
                QIPhaseControl iDPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.IDENTIFICATION, 0, 1);
                if (iDPhase != null)//BSUT Entered Identification And Config Phase
                {
                    //Step 1: Verify Configuration Phase Start
                    QIPhaseControl cfgPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CONFIG, iDPhase.index, 1, MsgType.DataStreamResponse);
                    if (cfgPhase != null)
                    {
                        //Step 1: Verify Negotiation Phase Packet - DSR Packet and Payload
                        // Get the QMsdecoded object for 'DSR/ack'
                        QIMsg qMsgdecoded_DSRAck = ObjComm.objhelper.GetExpectedPacketfromPhase(cfgPhase, MsgType.DataStreamResponse, 1);
                        if (qMsgdecoded_DSRAck != null)
                        {
                            // The DSR_STATUS element of the decoded packet decides sub-result 1.
                            QIMsgElement _DSRStatus = ObjComm.objhelper.GetQIdecodedElement(qMsgdecoded_DSRAck.iMsgElements, MsgDecodedEnum.DSR_STATUS);
                            ModuleHelper.Map_TestResult_Index_Timing(curtResult_DSRACK, qMsgdecoded_DSRAck.GlobalPktIndex, qMsgdecoded_DSRAck.dStartTime, qMsgdecoded_DSRAck.dStopTime);

                            // Only a status of 0xFF passes. ToString("X") turns 255 into "FF", so
                            // the description reads "payload as 0xFF". Any other value, say 0x00,
                            // gives ERROR, but the identification and termination checks below
                            // still run.
                            if (_DSRStatus.ParamValue == 0xFF)
                            {
                                curtResult_DSRACK.UpdateTestResult(TestResult.PASS);
                                curtResult_DSRACK.UpdateTestDesc("Tester sent DSR data packet with payload as 0x" + _DSRStatus.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(qMsgdecoded_DSRAck.dStartTime, Units.sTime), -1);
                                qITest.AddTest(curtResult_DSRACK);
                            }
                            else
                            {
                                curtResult_DSRACK.UpdateTestResult(TestResult.ERROR);
                                curtResult_DSRACK.UpdateTestDesc("Tester sent DSR data packet with payload as 0x" + _DSRStatus.ParamValue.ToString("X"), -1);
                                qITest.AddTest(curtResult_DSRACK);
                            }

                            //TD_8-2-6 :  Identification Packet Verification
                            // Verify Negotiation phase have IDS packet(TD_.8.2.6.1)
                            QIMsg qMsgdecoded_Ident = ObjComm.objhelper.GetExpectedPacketfromPhase(iDPhase, MsgType.Identification, 1);
                            // The identification check uses the identification phase, not the
                            // phase holding the response packet.
                            ObjComm.objhelper.VerifyIdentificationPacket(curtResult_Validation, qMsgdecoded_Ident, 1);
                            qITest.AddTest(curtResult_Validation);

                            //TD_8-2-6: Verify Termination Phase
                            // Get the QMsdecoded object for Identification Pkt_Start(Termination Phase)
                            QIPhaseControl terminatePhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TERMINATION, cfgPhase.index, 1);
                            // A missing termination phase after the config phase gives FAIL for
                            // sub-result 3.
                            if (terminatePhase != null)
                            {
                                //Get the Decoded Msg to measure Tterminate
                                QIMsg qMsgdecoded_ID = ObjComm.objhelper.GetExpectedPacketfromPhase(terminatePhase, MsgType.PKT_START, 1);
                                // Sub-result 3 is filled from the termination phase's PKT_START
                                // message and the response message.
                                ObjComm.objhelper.GetT_terminate(curtResult_Termination, qMsgdecoded_ID, qMsgdecoded_DSRAck);
                                qITest.AddTest(curtResult_Termination);
                            }
                            else
                            {
                                curtResult_Termination.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms", -1);
                                curtResult_Termination.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(curtResult_Termination);
                            }
                        }
                        else
                        {
                            // The config phase lacks the response packet, so the tester side
                            // failed and the result is ERROR.
                            curtResult_DSRACK.UpdateTestResult(TestResult.ERROR);
                            curtResult_DSRACK.UpdateTestDesc("Tester unable to send DSR packet, Verify the setup and rerun", -1);
                            qITest.AddTest(curtResult_DSRACK);
                        }
                    }
                    else
                    {
                        // The helper decides sub-result 1 from the full capture and the
                        // DataStreamResponse length.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(curtResult_DSRACK, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.DataStreamResponse));
                        qITest.AddTest(curtResult_DSRACK);
                    }

                }
                else
                {
                    // Without an identification phase only sub-result 1 is recorded, as ERROR.
                    curtResult_DSRACK.UpdateTestResult(TestResult.ERROR);
                    curtResult_DSRACK.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun", -1);
                    qITest.AddTest(curtResult_DSRACK);
                }
            }
            catch (Exception e)
            {
                // Logged exceptions leave earlier sub-results in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + e);
            }
            return bResult;
        }

        /// <summary>
        /// Single-entry watch list naming DataStreamResponse for waitforvalidMsgs.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            /// If wait for valid results is used this function outlines the expected packets
            List<StatusMessageElement> ExpMsg = new List<StatusMessageElement>();
            StatusMessageElement _DSRPkt = new StatusMessageElement(MsgType.DataStreamResponse);
            _DSRPkt.strReceivedExpData = "Tester sent DSR/ack data packet.";
            _DSRPkt.strNotreceivedExpData = "Tester yet to send DSR/ack data packet, please adjust the coil!";
            ExpMsg.Add(_DSRPkt);
            return new StatusMessage(ExpMsg, 1);
        }
        #endregion User Defined Functions
    }

    // TestCase: [TD_8_2_6_TEST_PTX_CPX_CFG_S03_Illegal]
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_008 : iTestCase
    {
        /// <summary>
        /// Communication object for the NEGO case; the expected bytes come from EnumDecodeV_1_3, so
        /// there is no payload field.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures from ExecuteTestcase; only index 0 is validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #region Standard Members

        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return this.m_ObjComm; }
            set { this.m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return this._qivalidation; }
            set { this._qivalidation = value; }
        }

        #endregion Standard Members

        #region Construction/Destruction

        /// <summary>
        /// ObjComm and an empty capture list are ready before execution.
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_008()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }

        #endregion Construction/Destruction

        #region Test Case Execution

        /// <summary>
        /// This function will initiate the Charger and call Start Interface Message Testing within the Tester.
        /// This function will return after the length of the PwrTransfer Phase.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bResult = false;

            // Start QI Interface
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            // An unselected test sends nothing and adds no capture.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> expectedbytes = new List<byte>();
                // Expected bytes for Illegal_NEGO come from EnumDecodeV_1_3, replacing the empty
                // list.
                expectedbytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_NEGO);
                // The tester gets the bytes for CONFIG_S3 before the move-away and place prompts.
                ObjComm.StartTestCase_V_1_3((int)GlobalTimingParameters.Default, CoilType.COIL_PTX, TeldeVio.SectionID.CONFIG_S3, false, true, expectedbytes, false);
                ObjComm.Pol_UserInteractions(TestAction.MOVE_AWAY, CoilType.COIL_PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.COIL_PTX);
                // The watch list from AddStatusMsgs names the NEGO packet.
                ObjComm.waitforvalidMsgs((int)QILoggingTime.LogTime_1, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // This capture is read by ValidateTest at index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_PTX));
            }
            //Stop QI Interface
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bResult;
        }

        /// <summary>
        /// This function will validate the test case by calling the QI testcase's test results function.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;

            // Manual mode skips evaluation and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Judges the first capture, then feeds the result object's TestResult back
                    // through UpdateTestResult.
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture gives ERROR with a re-run hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bResult;
        }

        #endregion Test Case Execution

        #region User Defined Functions

        /// <summary>
        /// Test Case Validation
        /// </summary>
        /// <param name="qITest">QI Test Result to update at each test step.</param>
        /// <param name="qIvalidationhelper">QIValidation helper</param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bResult = false;
            try
            {
                // Sub-result 1 checks the NEGO packet and is always added; sub-results 2 and 3
                // need the packet to be found.
                QITestResult curtResult_NEGO = new QITestResult("TD_8_2_6 : Verify NEGO packet", 1);

                //TD_8-2-6:  Verify Ext bit field
                QITestResult curtResult_Validation = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);

                //TD_8-2-6:  Verify T_terminate
                QITestResult curtResult_Termination = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);

                //Step 1: Verify Identification Phase Start
                // Get the QMsdecoded object for Pkt_Start of Identification Phase
                QIPhaseControl iDPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.IDENTIFICATION, 0, 1);
                if (iDPhase != null)//BSUT Entered Identification And Config Phase
                {
                    //Step 1: Verify Configuration Phase Start
                    QIPhaseControl cfgPhase = new QIPhaseControl();
                    // The phase searched for NEGO depends on the DUT profile. For
                    // PowerReceivingUnit it stays CONFIG; any other profile looks in a NEGO phase.
                    // In both cases the phase must hold a NEGO packet and is searched from the
                    // identification phase's index.
                    Phase_Type chktype = Phase_Type.CONFIG;
                    if (QIHelper._dutProfile != DUTProfile.PowerReceivingUnit)
                        chktype = Phase_Type.NEGO;
                    cfgPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, chktype, iDPhase.index, 1, MsgType.NEGO);
                    // cfgPhase is whichever phase the profile chose, so the termination search
                    // below also starts from that phase's index.
                    if (cfgPhase != null)
                    {
                        //Step 1: Verify Negotiation Phase Packet - NEGO Packet and Payload
                        // Get the QMsdecoded object for 'NEGO'
                        QIMsg qMsgdecoded_Nego = ObjComm.objhelper.GetExpectedPacketfromPhase(cfgPhase, MsgType.NEGO, 1);
                        if (qMsgdecoded_Nego != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(curtResult_NEGO, qMsgdecoded_Nego.GlobalPktIndex, qMsgdecoded_Nego.dStartTime, qMsgdecoded_Nego.dStopTime);
                            // The PRIORITY_MODE element of the NEGO packet decides sub-result 1.
                            QIMsgElement _negoStatus = ObjComm.objhelper.GetQIdecodedElement(qMsgdecoded_Nego.iMsgElements, MsgDecodedEnum.PRIORITY_MODE); ;
                            // A decoded value of 0 passes; anything else gives ERROR. The text
                            // puts "0x0" before ParamValue in hex, so a ParamValue of 0 prints as
                            // "0x00".
                            if (_negoStatus.DecodedVal == 0x00)
                            {
                                curtResult_NEGO.UpdateTestResult(TestResult.PASS);
                                curtResult_NEGO.UpdateTestDesc("Tester sent NEGO data packet with payload as 0x0" + _negoStatus.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(qMsgdecoded_Nego.dStartTime, Units.sTime), -1);
                                qITest.AddTest(curtResult_NEGO);
                            }
                            else
                            {
                                curtResult_NEGO.UpdateTestResult(TestResult.ERROR);
                                curtResult_NEGO.UpdateTestDesc("Tester sent NEGO data packet with payload as 0x0" + _negoStatus.ParamValue.ToString("X"), -1);
                                qITest.AddTest(curtResult_NEGO);
                            }

                            //TD_8-2-6 :  Identification Packet Verification
                            // Verify Negotiation phase have IDS packet(TD_.8.2.6.1)
                            QIMsg qMsgdecoded_Ident = ObjComm.objhelper.GetExpectedPacketfromPhase(iDPhase, MsgType.Identification, 1);
                            // The identification check still uses the identification phase,
                            // independent of which phase held NEGO.
                            ObjComm.objhelper.VerifyIdentificationPacket(curtResult_Validation, qMsgdecoded_Ident, 1);
                            qITest.AddTest(curtResult_Validation);

                            //TD_8-2-6: Verify Termination Phase
                            // Get the QMsdecoded object for Identification Pkt_Start(Termination Phase)
                            QIPhaseControl terminatePhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TERMINATION, cfgPhase.index, 1);
                            // A missing termination phase after the chosen phase gives FAIL for
                            // sub-result 3.
                            if (terminatePhase != null)
                            {
                                //Get the Decoded Msg to measure Tterminate
                                QIMsg qMsgdecoded_ID = ObjComm.objhelper.GetExpectedPacketfromPhase(terminatePhase, MsgType.PKT_START, 1);
                                // Sub-result 3 is filled from the termination phase's PKT_START
                                // message and the NEGO message.
                                ObjComm.objhelper.GetT_terminate(curtResult_Termination, qMsgdecoded_ID, qMsgdecoded_Nego);
                                qITest.AddTest(curtResult_Termination);
                            }
                            else
                            {
                                curtResult_Termination.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms", -1);
                                curtResult_Termination.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(curtResult_Termination);
                            }
                        }
                        else
                        {
                            // NEGO was not in the chosen phase, so the tester side failed and the
                            // result is ERROR.
                            curtResult_NEGO.UpdateTestResult(TestResult.ERROR);
                            curtResult_NEGO.UpdateTestDesc("Tester unable to send NEGO packet, Verify the setup and rerun", -1);
                            qITest.AddTest(curtResult_NEGO);
                        }
                    }
                    else
                    {
                        // The helper decides sub-result 1 from the full capture and the NEGO
                        // length, whichever phase type was searched.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(curtResult_NEGO, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.NEGO));
                        qITest.AddTest(curtResult_NEGO);

                    }
                }
                else
                {
                    // Without an identification phase only sub-result 1 is recorded, as ERROR.
                    curtResult_NEGO.UpdateTestResult(TestResult.ERROR);
                    curtResult_NEGO.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun", -1);
                    qITest.AddTest(curtResult_NEGO);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged with the test id; sub-results added earlier stay in
                // qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + e);
            }
            return bResult;
        }

        /// <summary>
        /// Single-entry watch list naming the NEGO packet, with the texts shown while waiting.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            /// If wait for valid results is used this function outlines the expected packets
            List<StatusMessageElement> ExpMsg = new List<StatusMessageElement>();
            StatusMessageElement _negoPkt = new StatusMessageElement(MsgType.NEGO);
            _negoPkt.strReceivedExpData = "Tester sent NEGO data packet.";
            _negoPkt.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            ExpMsg.Add(_negoPkt);
            return new StatusMessage(ExpMsg, 1);
        }
        #endregion User Defined Functions
    }
}
