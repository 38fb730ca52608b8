/*
 * Runs and judges one power-transfer test in which the tester repeatedly sends an ADT/2o data
 * packet with a random payload and the receiver's replies are checked. ExecuteTestcase drives the
 * tester and the user's coil prompts, then stores the captured messages as a QIvalidationhelper in
 * qIvalidationhelpers. ValidateTest later reads the first stored helper, so execution must come
 * before validation. The two-argument ValidateTest adds sub-results to the given QITestResult in
 * order: phase entry, ADT/2o timing after the EPT/93 message, a reply check for each of the first
 * five packets, and a span check across five replies. AddStatusMsgs supplies the progress prompts
 * shown while waiting for messages.
 */
namespace QiDataModel.QITestCasesV_1_3 {
    using System;
    using System.Collections.Generic;
    using TeldeVio;
    using AppFrameWork;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using QiDataModel.QITestCases;
    using TelroTra;

    /// <summary>
    /// Summary description for TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_004
    /// </summary>
    internal class TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_004: iTestCase 
    {
        /// <summary>
        /// Test details set from outside; both ExecuteTestcase and ValidateTest read its TestId and
        /// TestResultObject, so it must be assigned before either runs.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Each ExecuteTestcase run on a selected test appends one helper, but ValidateTest reads
        /// only index 0, so later runs on the same instance are not the ones validated.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get {return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_004()
        {
            // The tester communication object is fetched once here, and every method reaches it
            // through ObjComm.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #region Function implementations
        /// <summary>
        /// Start_Service and Stop_Service bracket every call, but packet setup, the coil prompts
        /// and capture happen only when the test is selected; the returned flag is false in both
        /// cases, and the outcome travels through the stored helper instead.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> pkts = new List<QiPacket>();
                // A single ADT/2o packet whose payload comes from UpdatePayload for that message
                // type; a zero PreambleCount and random payload are set before the tester gets it.
                QiPacket pkt = new QiPacket(3, 0x00, (byte)MsgType.ADT_2o, 0x00);
                pkt.payload.AddRange(ObjComm.objhelper.UpdatePayload((int)MsgType.ADT_2o));
                pkt.PreambleCount = 0;
                pkt.enableRandomPayload = true;
                pkts.Add(pkt);
                CoilType Tester6thCoil = CoilType.mcl;
                // Clears state from a previous test case first, then queues pkts to repeat on a
                // timer in NonNegotiated mode before the test case is started.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues.NonNegotiated, pkts);
                ObjComm.StartTestCase_V_1_3(52, Tester6thCoil, SectionID.PowerControl, true, false, null);
                // The user is prompted to place the TPR_1A coil and, after the wait, to remove the
                // mcl coil; that same mcl value is stored with the captured messages below.
                ObjComm.Pol_UserInteractions(TestAction.SetCoil, CoilType.TPR_1A, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, Tester6thCoil, true, true);
                // Waits for valid messages, bounded by the _2_MinutesDelay timing value and
                // showing the prompts from AddStatusMsgs; only after this are the updated messages
                // captured into a new helper.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, Tester6thCoil));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return retval;
        }

        /// <summary>
        /// Does nothing in manual mode. Otherwise an empty helper list, meaning nothing was
        /// captured, marks the whole test FAIL with a re-run hint; else the first helper is
        /// validated and the result object's own TestResult is passed back into UpdateTestResult.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retVal;
        }
        /// <summary>
        /// Each stage adds its sub-result to qITest, and a failure at an early stage adds that
        /// stage's FAIL entry and skips every later check. Any exception is written to the debug
        /// log with the test id and swallowed, so entries already added to qITest stay.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            const int NoOfDataPkts = 5;
            bool retVal = false;
            try
            {
                    QITestResult tRet1 = new QITestResult("TD_8_4_24 : Verify Power Transfer Phase", 1);
                    QITestResult tRet2 = new QITestResult("TD_8_4_24 : Verify ADT/2o packet",2);
                    QITestResult tRet3 = null;
                    QITestResult tRet4 = new QITestResult("TD_8_4_24 : Verify ADT/2o response packets timing", 4);
                    //validate power Transfer Phase
                    QIPhaseControl PTxSermsgsbyte = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.ADT_2o);
                    // GetExpectedQIphase only confirms that a power-transfer phase with ADT/2o
                    // exists; the phase is then replaced by the one from GetMaxPhaseMsgs, whose
                    // messages the later lookups use, except the two that scan the whole capture.
                    if (PTxSermsgsbyte != null)
                    {
                        PTxSermsgsbyte = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT_2o);
                        tRet1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(tRet1);
                        //5. Verify Tester sends >= 0.1 second way before timer expiry at BSUT raised ADT/2o packets with random payload
                        //Verify wait for EPT/93
                        QIMsg eptMsg = ObjComm.objhelper.GetExpectedQIMessage(PTxSermsgsbyte.qIMsgs, MsgType.EPT_93, MsgDecodedEnum.IdError);
                        // Without an EPT/93 message decoded as IdError there is no reference time,
                        // so only a FAIL for tRet2 is added and all reply checks are skipped.
                        if (eptMsg != null)
                        {
                            // Searches the whole capture, not just the phase, for a received
                            // ADT/2o, passing the EPT message's index as the last argument.
                            QIMsg dataPktMsg = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs, true, MsgType.ADT_2o, MsgCategory.ReceivedMsg, 0, eptMsg.iMsgInd);
                            if (dataPktMsg != null)
                            {
                                // Passes only when the packet starts strictly between 1 and 5
                                // units after the EPT start. Example: EPT at 10.0 gives the window
                                // (11.0, 15.0); a packet at 12.3 passes, one at exactly 15.0
                                // fails.
                                if (dataPktMsg.dStartTime < (eptMsg.dStartTime + 5) && dataPktMsg.dStartTime > (eptMsg.dStartTime + 1))
                                    tRet2.UpdateTestResult(TestResult.PASS);
                                else
                                    tRet2.UpdateTestResult(TestResult.FAIL);
                                tRet2.UpdateTestDesc("ADT/2o packet is sent at " + ModuleHelper.FormatTime( dataPktMsg.dStartTime) + " Limits[ " + ModuleHelper.FormatTime(eptMsg.dStartTime + 1) + "~" + ModuleHelper.FormatTime(eptMsg.dStartTime + 5) + " ]");
                                ModuleHelper.Map_TestResult_Index_Timing(tRet2, dataPktMsg.GlobalPktIndex, dataPktMsg.dStartTime, dataPktMsg.dStopTime);

                                qITest.AddTest(tRet2);
                            }
                            else
                            {
                                tRet2.UpdateTestResult(TestResult.FAIL);
                                tRet2.UpdateTestDesc("Tester failed to send ADT/2o data packet.");
                                qITest.AddTest(tRet2);
                            }
                        
                            //6. (Ta.3.4) Verify Response of ADT/2o packet
                            //get list of packets
                            List<QIMsg> dataPkts = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(PTxSermsgsbyte.qIMsgs, MsgType.ADT_2o);
                            // At least five packets are required because the loop reads
                            // dataPkts[0] through dataPkts[4]; with fewer, one FAIL entry replaces
                            // all five reply checks and the span check.
                            if (dataPkts.Count >= 5)
                            {
                                int iterator = 1;
                                for (int i = 0; i < NoOfDataPkts; i++)
                                {
                                    // Gaps between consecutive packets are checked for pairs 0-1
                                    // through 3-4, four in all, and recorded into tRet2 rather
                                    // than the per-packet result; the last index is skipped
                                    // because it has no successor.
                                    if(i != (NoOfDataPkts-1))
                                    ObjComm.objhelper.validateTimingbetweenMsgs(tRet2, dataPkts[i], dataPkts[i + 1], 3);

                                    // A new sub-result for each packet, numbered 1 to 5 through
                                    // iterator.
                                    tRet3 = new QITestResult(string.Format("TD_8_4_24 : Verify Response of ADT/2o packet - {0}", iterator++), 3);

                                    QIMsg Resp = ObjComm.objhelper.GetQImessageResponse(PTxSermsgsbyte.qIMsgs, dataPkts[i]);
                                    if (Resp != null)
                                    {
                                        // EPOL/65535 or RPT/65513 counts as a valid reply and
                                        // passes; any other reply type is INCONCLUSIVE, and no
                                        // reply at all is FAIL.
                                        if (Resp != null && Resp.msgType == MsgType.EPOL_65535 || (Resp != null && Resp.msgType == MsgType.RPT_65513))
                                            tRet3.UpdateTestResult(TestResult.PASS);
                                        else
                                            tRet3.UpdateTestResult(TestResult.INCONCLUSIVE);
                                        tRet3.UpdateTestDesc("Response generated for ADT/2o data packet is " + Resp.msgType.ToString() + " at " + ModuleHelper.FormatTime(Resp.dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(tRet3, Resp.GlobalPktIndex, Resp.dStartTime, Resp.dStopTime);
                                    }
                                    else
                                    {
                                        tRet3.UpdateTestResult(TestResult.FAIL);
                                        tRet3.UpdateTestDesc("No response is generated for ADT/2o data packet at " + ModuleHelper.FormatTime( dataPkts[i].dStartTime));
                                    }
                                    qITest.AddTest(tRet3);
                                }

                                List<QIMsg> Resps = new List<QIMsg>();

                                // Unlike the loop above, replies are looked up for every ADT/2o
                                // packet found, not just five, and in the whole capture rather
                                // than the phase; packets without a reply are dropped, so Resps
                                // indices need not line up with dataPkts.
                                foreach (QIMsg dataPkt in dataPkts)
                                {
                                    QIMsg Resp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, dataPkt);
                                    if (Resp != null)
                                        Resps.Add(Resp);
                                }

                                if (Resps.Count >= 5)
                                {
                                    // Compares the first and fifth reply start times. With
                                    // Resps[0] at 20 and Resps[4] at 75 the span is 55, under 60,
                                    // and no tRet4 entry is added; at 85 the span is 65 and tRet4
                                    // is added as FAIL. Fewer than five replies also adds that
                                    // FAIL.
                                    if(( Resps[NoOfDataPkts- 1].dStartTime - Resps[0].dStartTime) < 60)
                                    {

                                    }
                                    else
                                    {
                                        tRet4.UpdateTestDesc("5 responses not received within 60 sec");
                                        tRet4.UpdateTestResult(TestResult.FAIL);
                                        qITest.AddTest(tRet4);
                                    }
                                }
                                else
                                {
                                    tRet4.UpdateTestDesc("5 responses not received within 60 sec");
                                    tRet4.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(tRet4);
                                }
                            }
                            else
                            {
                                tRet3 = new QITestResult("TD_8_4_24 : Verify Response of ADT/2o packet", 3);
                                tRet3.UpdateTestResult(TestResult.FAIL);
                                tRet3.UpdateTestDesc("Tester unable to send atleast 5 ADT/2o packets");
                                qITest.AddTest(tRet3);
                            }
                        }
                        else
                        {
                            tRet2.UpdateTestResult(TestResult.FAIL);
                            tRet2.UpdateTestDesc("Tester failed to send RP/0 data packet.");
                            qITest.AddTest(tRet2);
                        }
                    }
                    else
                    {
                        tRet1.UpdateTestResult(TestResult.FAIL);
                        tRet1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADT/2o packets.");
                        qITest.AddTest(tRet1);
                    }
            }
            catch (Exception exMsg)
            {
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + exMsg);
            }
            return retVal;
        }
        #endregion

        /// <summary>
        /// Builds the two prompts passed to waitforvalidMsgs in ExecuteTestcase: one for the PING/3
        /// link and one for the ADT/2o packet, numbered 1 and 2, each with text for the received
        /// and the not-yet-received case.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _stsmesgs = new List<StatusMessageElement>();

            StatusMessageElement _stspacket = new StatusMessageElement(MsgType.PING_3, false, 1);
            _stspacket.strReceivedExpData = "Tester establishes Communication with BSUT.";
            _stspacket.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            _stsmesgs.Add(_stspacket);

            StatusMessageElement _ptkt = new StatusMessageElement(MsgType.ADT_2o, false, 2);
            _ptkt.strReceivedExpData = "Tester sent ADT/2o data packet.";
            _ptkt.strNotreceivedExpData = "Tester yet to send ADT/2o data packet, please adjust the coil!";
            _stsmesgs.Add(_ptkt);

            return new StatusMessage(_stsmesgs, 2);
        }
    }
}
