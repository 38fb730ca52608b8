/*
 * Runs one power-transfer test case and then grades what was captured. ExecuteTestcase starts the
 * service and, for a selected test, sends a message list made of the AdmittedDynamicPowerConfig
 * type byte followed by a payload. It starts the test with Profile6, presses start and then stop,
 * and waits for the status messages built by AddStatusMsgs. The captured messages are stored as a
 * QIvalidationhelper. ValidateTest must run afterwards: it reads the first stored helper and adds
 * sub-results for the phase, the ADT/7o packet, and four rounds of the RP/0, CE, ADT/7o sequence
 * with the BSUT's reply to each.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_022 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Replaced in ExecuteTestcase by the result of UpdatePayload, so the empty list here only
        /// holds until a selected test runs.
        /// </summary>
        List<byte> payload = new List<byte>();
        /// <summary>
        /// Starts with an empty validation list, so if ExecuteTestcase captures nothing,
        /// ValidateTest finds Count 0 and reports the setup failure.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_022()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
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
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }

            set
            {
                _qivalidation = value;
            }
        }
        /// <summary>
        /// Start_Service and Stop_Service wrap the run whether or not the test is selected; an
        /// unselected test adds no helper.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.AdmittedDynamicPowerConfig);
                // The message type byte goes first and the payload from UpdatePayload follows it.
                List<byte> lstMsg = new List<byte> { (byte)MsgType.AdmittedDynamicPowerConfig };
                lstMsg.AddRange(payload);
                // The same coil value is passed to StartTestCase_V_1_3, to both user interactions
                // and to the stored helper, so they all refer to one coil.
                CoilType nCoilType = CoilType.Profile6;
                ObjComm.StartTestCase_V_1_3(3, nCoilType, SectionID.Power_Transfer, true, true, lstMsg);
                // Starts and stops with Profile6, the coil the test case was started with.
                ObjComm.Pol_UserInteractions(TestAction.Start, nCoilType, true, true);
                // A short pause between the start and stop interactions.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop, nCoilType, true, true);
                // Waits up to the two-minute timing parameter for the status elements from
                // AddStatusMsgs, using the firmware update count kept in ObjComm.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // One helper is added per run, with no compliance subtest; ValidateTest reads only
                // index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, nCoilType));

            }
            ObjComm.Stop_Service(testCase.TestId);
            return retval;
        }
        public bool ValidateTest()
        {
            bool retval = false;
            // In manual mode nothing is graded here and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty helper list means the capture never completed, so the whole test
                    // fails with a hint to check the setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return retval;
        }
        /// <summary>
        /// Results nest: without the phase only testResult1 is added as FAIL; without the packet
        /// testResult1 passes and testResult2 fails; otherwise two results plus a pair per sequence
        /// round are added, so ten sub-tests in all. Any exception is logged with the test id and
        /// the method still returns.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            try
            {
                QITestResult testResult1 = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult testResult2 = new QITestResult("TD_8_4_3 : Verify ADT/7o Packet", 2);
                QITestResult testResult3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult testResult4 = new QITestResult("TD_8_4_3 : Verify Response of ADT/7o Packet", 4);

                // First confirms that some power transfer phase contains an ADT/7o message; only
                // then is a phase picked for the detailed checks.
                QIPhaseControl PTxQIPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.AdmittedDynamicPowerConfig);
                if (PTxQIPhase != null)
                {
                    // Replaces the phase found above with the one GetMaxPhaseMsgs returns for the
                    // same phase and message type, and all later lookups use it.
                    PTxQIPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.AdmittedDynamicPowerConfig);
                    testResult1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(testResult1);
                    QIMsg dynamicpowerconfig = ObjComm.objhelper.GetExpectedPacketfromPhase(PTxQIPhase, MsgType.AdmittedDynamicPowerConfig, 1);
                    if (dynamicpowerconfig != null)
                    {
                        testResult2.UpdateTestResult(TestResult.PASS);
                        testResult2.UpdateTestDesc("Tester sent ADT/7o packet at " + ModuleHelper.FormatTime(dynamicpowerconfig.dStartTime, Units.MS));
                        // Links the sub-result to the packet's global index and start and stop
                        // times.
                        ModuleHelper.Map_TestResult_Index_Timing(testResult2, dynamicpowerconfig.GlobalPktIndex, dynamicpowerconfig.dStartTime, dynamicpowerconfig.dStopTime);
                        qITest.AddTest(testResult2);
                        // The expected order: RP (power transfer limits), then CE, then ADT/7o.
                        List<MsgType> sequence = new List<MsgType> { MsgType.SuccessfulPowerTransferlimits, MsgType.ControlError, MsgType.AdmittedDynamicPowerConfig };
                        List<MsgType> identifiedSeq;
                        // Four rounds, 0 to 3, each passed to the sequence search; labels use
                        // nthDescription of the round plus one, so round 0 is labelled as the
                        // first.
                        for (int nboolsequence = 0; nboolsequence < 4; nboolsequence++)
                        {
                            List<QIMsg> seqmsg = ObjComm.objhelper.GetQImsgSequencefromList(PTxQIPhase.qIMsgs, sequence, out identifiedSeq, nboolsequence, true);

                            // Fresh sub-results each round, so every round adds its own pair
                            // instead of changing the previous one.
                            testResult3 = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(nboolsequence + 1) + " Inserted Packet sequence", 3);
                            testResult4 = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(nboolsequence + 1) + " ADT/7o Packet", 4);
                            // The null-conditional makes a null result compare unequal, so both a
                            // missing and a short sequence go to the else branch, where both
                            // sub-results fail.
                            if (seqmsg?.Count == sequence.Count)
                            {
                                if (seqmsg[0].msgType == MsgType.SuccessfulPowerTransferlimits)
                                {
                                    // Reads the decoded IDReason of the RP packet; a value of 0 is
                                    // what the description calls RP/0.
                                    QIMsgElement decElement = ObjComm.objhelper.GetQIdecodedElement(seqmsg[0].iMsgElements, MsgDecodedEnum.IDReason);
                                    ModuleHelper.Map_TestResult_Index_Timing(testResult3, seqmsg[0].GlobalPktIndex, seqmsg[0].dStartTime, seqmsg[0].dStopTime);
                                    if (decElement.ParamValue == 0)
                                    {
                                        testResult3.UpdateTestResult(TestResult.PASS);
                                        testResult3.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(seqmsg.First().dStartTime, Units.MS));
                                    }

                                    else
                                    {
                                        testResult3.UpdateTestResult(TestResult.FAIL);
                                        testResult3.UpdateTestDesc("Tester sent RP/" + decElement.DecodedVal.ToString() + " in the sequence, at " + ModuleHelper.FormatTime(seqmsg.First().dStartTime, Units.MS));
                                    }
                                }
                                // The number of entries in identifiedSeq sets this sub-result:
                                // more than one gives FAIL, otherwise PASS, with the timing mapped
                                // to the first packet of the sequence.
                                if (identifiedSeq.Count > 1)
                                {
                                    testResult3.UpdateTestResult(TestResult.FAIL);
                                    testResult3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/7o");
                                }
                                else
                                {
                                    testResult3.UpdateTestResult(TestResult.PASS);
                                    testResult3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/7o at " + ModuleHelper.FormatTime(seqmsg.First().dStartTime, Units.MS));
                                    ModuleHelper.Map_TestResult_Index_Timing(testResult3, seqmsg.First().GlobalPktIndex, seqmsg.First().dStartTime, seqmsg.First().dStopTime);
                                }
                                // Takes the ADT/7o packet from the matched sequence, and its reply
                                // is then searched for in all messages of the phase.
                                QIMsg ADTfrom7o = seqmsg.Find(x => x.msgType == MsgType.AdmittedDynamicPowerConfig);
                                if (ADTfrom7o != null)
                                {
                                    QIMsg response = ObjComm.objhelper.GetQImessageResponse(PTxQIPhase.qIMsgs, ADTfrom7o);
                                    if (response != null)
                                    {
                                        // EndPowerTransfer or PowerControlHoldOff pass, and
                                        // NotDefined or a contract violation give NA; any other
                                        // reply type leaves the result unchanged, but the
                                        // description and timing are still written.
                                        if (response.msgType == MsgType.EndPowerTransfer || response.msgType == MsgType.PowerControlHoldOff)
                                            testResult4.UpdateTestResult(TestResult.PASS);
                                        else if (response.msgType == MsgType.NotDefined || response.msgType == MsgType.PowerTransferContractviolation)
                                            testResult4.UpdateTestResult(TestResult.NA);
                                        testResult4.UpdateTestDesc("BSUT generated " + response.msgType.ToString() + " response for ADT/7o packetat at" + ModuleHelper.FormatTime(response.dStartTime, Units.MS));
                                        ModuleHelper.Map_TestResult_Index_Timing(testResult4, response.GlobalPktIndex, response.dStartTime, response.dStopTime);
                                    }
                                    else
                                    {
                                        // Without any reply the sub-result fails, timed at the
                                        // ADT/7o packet itself.
                                        testResult4.UpdateTestResult(TestResult.FAIL);
                                        testResult4.UpdateTestDesc("No Response is observed for ADT/7o packet at " + ModuleHelper.FormatTime(ADTfrom7o.dStartTime, Units.MS));
                                    }
                                }
                            }
                            else
                            {
                                testResult3.UpdateTestResult(TestResult.FAIL);
                                testResult3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/7o for " + ModuleHelper.nthDescription(nboolsequence + 1) + " time.");
                                testResult4.UpdateTestResult(TestResult.FAIL);
                            }
                            // Both sub-results of the round are added whichever branch ran.
                            qITest.AddTest(testResult3);
                            qITest.AddTest(testResult4);
                        }
                    }
                    else
                    {
                        testResult2.UpdateTestResult(TestResult.FAIL);
                        testResult2.UpdateTestDesc("Tester unable to send ADT/7o data packet.");
                        qITest.AddTest(testResult2);
                    }
                }
                else
                {
                    testResult1.UpdateTestResult(TestResult.FAIL);
                    testResult1.UpdateTestDesc("Tester unable to send ADT/7o data packet.");
                    qITest.AddTest(testResult1);
                }
            }
            catch (System.Exception ex)
            {
                // Errors are only logged, and whatever sub-results were added before the exception
                // stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return retval;
        }

        /// <summary>
        /// Builds the status list that ExecuteTestcase waits on: CE as element 1, then ADT/7o as
        /// element 2, each with a message for when it is received and one for when it is still
        /// missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stmElementsOfValidMessages = new List<StatusMessageElement>();

            StatusMessageElement stmObjSel = new StatusMessageElement(MsgType.ControlError, false, 1);
            stmObjSel.strReceivedExpData = "Tester establishes Communication with BSUT.";
            stmObjSel.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stmElementsOfValidMessages.Add(stmObjSel);

            StatusMessageElement stmObjSELoutoflimits = new StatusMessageElement(MsgType.AdmittedDynamicPowerConfig, false, 2);
            stmObjSELoutoflimits.strReceivedExpData = "Tester sent ADT/7o data packet.";
            stmObjSELoutoflimits.strNotreceivedExpData = "Tester yet to send ADT/7o, please adjust the coil!";
            stmElementsOfValidMessages.Add(stmObjSELoutoflimits);

            // The element count, here 2, is passed along with the list.
            StatusMessage stmObj = new StatusMessage(stmElementsOfValidMessages, stmElementsOfValidMessages.Count);
            return stmObj;
        }
    }
}
