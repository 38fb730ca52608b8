/*
 * Runs one power-transfer test in which the tester inserts ADT/7e packets (message type
 * ProprietaryData_Tx_Only) and then judges the BSUT's responses. ExecuteTestcase starts the
 * service and sets up section S11 with a byte list led by the type byte. It then walks the user
 * through coil placement and observation, waits for the messages listed by AddStatusMsgs, and
 * keeps the capture as a QIvalidationhelper. ValidateTest depends on that capture: it uses the
 * first stored one and adds numbered sub-results to the test's result object. The capture list is
 * appended to and never cleared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_021 : iTestCase
    {
        #region Private data members
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends to this list and ValidateTest reads only element 0, so the
        /// earliest capture is the one judged.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Replaced on each selected run by the bytes from UpdatePayload, which then follow the
        /// type byte in the list sent to the tester.
        /// </summary>
        private List<Byte> payload = new List<byte>();
        #endregion Private data members
        #region Public Properties

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion Public Properties

        #region constructor
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_021()
        {
            // Every tester call in this class goes through ObjComm, which starts as the object
            // returned by this factory call with false.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion constructor

        #region Public methods

        public bool ExecuteTestcase()
        {

            bool retVal = false;

            // Matched by Stop_Service before the method returns, which is reached whether or not
            // the test is selected.
            ObjComm.Start_Service(testCase.TestId, null,
            false, 95);

            // An unselected test sends nothing and captures nothing, so a later non-manual
            // ValidateTest reports that complete messages could not be captured.
            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.UpdatePayload(0x76);
                // The type byte comes first and the payload follows, giving payload length + 1
                // bytes; for example, a 5-byte payload gives 6.
                List<Byte> alist = new List<byte>() { 0x76 };
                alist.AddRange(payload.ToList());

                CoilType objtype = CoilType.BRIVATRAResonant5Pole;
                // Sets up the power transfer phase in section S11 with the 5-pole coil type and
                // alist. The other flags and the -1 and 0 values are literal arguments.
                ObjComm.StartTestCase_V_1_3((int)QIPhaseType.PowerTransfer, objtype, SectionID.S11, true,
                    true, alist,
                    false, -1, true, 0, false, false, -1);
                // Coil placement is prompted before the WaitFor(500, ...) call, and the observe
                // prompt follows it.
                ObjComm.Pol_UserInteractions(TestAction.Place_Coil, objtype, true, true);
                ObjComm.WaitFor(500, null, false, 0);
                ObjComm.Pol_UserInteractions(TestAction.Observe_Insert_Msgs, objtype, true, true);
                // Waits with the 2-minute timing parameter for the AddStatusMsgs messages. The
                // capture is read through Getupdatedmsgs only after this returns, and it is stored
                // with the coil type and no compliance subtest.
                ObjComm.waitforvalidMsgs(10, (int)ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),
                    ComplianceSubtestEnum.NONE, objtype));
            }

            ObjComm.Stop_Service(testCase.TestId, null, false);

            return retVal;
        }

        public bool ValidateTest()
        {
            bool retVal = false;
            // Manual mode returns false straight away without changing the result object.
            if (ModuleHelper.IsManualMode)
                return retVal;
            if (qIvalidationhelpers.Count > 0)
            {
                // Validates only the first capture, adding sub-results to TestResultObject, then
                // re-applies its overall result via UpdateTestResult.
                retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                // An empty capture list, as after an unselected or skipped run, fails the whole
                // test with a setup hint.
                testCase.TestResultObject.UpdateTestResult(TestResult.FWFailed);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return retVal;
        }

        /// <summary>
        /// Adds at most ten sub-results to qITest: phase (1), ADT/7e packet (2), and a sequence
        /// check (3) and a response check (4) for each of four occurrences. A missing phase adds
        /// one failed entry, and a missing packet adds two entries. A full run adds 1 + 1 + 4 × 2 =
        /// 10. The method returns false on every path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {

            bool retVal = false;
            try
            {
                // The trailing numbers are the sub-result numbers. The objects created here for 3
                // and 4 are replaced at the start of each loop pass.
                QITestResult testPackage = new QITestResult(TestCaseDetails.TestIdValues.TD_8_4_3 + " : Verify Power Transfer Phase", 1);
                QITestResult testPackageACK = new QITestResult(TestCaseDetails.TestIdValues.TD_8_4_3 + " : Verify ADT/7e Packet", 2);
                QITestResult testPackageResponse = new QITestResult(TestCaseDetails.TestIdValues.TD_8_4_3 + " : Verify Inserted Packet sequence", 3);
                QITestResult testPackageResult = new QITestResult(TestCaseDetails.TestIdValues.TD_8_4_3 + " : Verify Response of ADT/7e Packet", 4);

                // Looks for a power transfer phase that holds a ProprietaryData_Tx_Only message
                // decoded by ADT message type; if none is found, sub-result 1 fails.
                QIPhaseControl QIphaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl,
                    Phase_Type.Power_Transfer_Phase, MsgType.ProprietaryData_Tx_Only, -1, MsgDecodedEnum.ADT_msgtype, false);

                if (QIphaseControl != null)
                {
                    // Later checks use the phase from GetMaxPhaseMsgs, not the one just found; the
                    // first lookup serves only as the gate.
                    QIphaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper,
                        Phase_Type.Power_Transfer_Phase, MsgType.ProprietaryData_Tx_Only);
                    testPackage.UpdateTestResult(TestResult.FWPassed);

                    qITest.AddTest(testPackage);

                    // The packet found here, with 1 as the last argument, gives sub-result 2 its
                    // time and index mapping.
                    QIMsg qIPack = ObjComm.objhelper.GetExpectedPacketfromPhase(QIphaseControl,
                        MsgType.ProprietaryData_Tx_Only, 1);

                    if (qIPack != null)
                    {
                        testPackageACK.UpdateTestResult(TestResult.FWPassed);
                        testPackageACK.UpdateTestDesc("Tester sent ADT/7e packet at " + ModuleHelper.FormatTime(qIPack.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(testPackageACK, qIPack.GlobalPktIndex, qIPack.dStartTime, qIPack.dStopTime);
                        qITest.AddTest(testPackageACK);

                        // A matching sequence is RP, then CE, then the inserted packet, exactly
                        // three messages.
                        List<MsgType> msgSeq = new List<MsgType>() { MsgType.ReceivedPower, MsgType.ControlError, MsgType.ProprietaryData_Tx_Only };
                        List<MsgType> index = null;
                        // Passes i = 0 to 3 give i to the sequence search as its position argument
                        // and label the results with nthDescription(i + 1); for example, i = 3
                        // checks the fourth sequence.
                        for (int i = 0; i < 4; i++)
                        {
                            // The index list returned through the out parameter feeds the pass or
                            // fail check below.
                            List<QIMsg> qItem = ObjComm.objhelper.GetQImsgSequencefromList(QIphaseControl.qIMsgs, msgSeq, out index, i, true);
                            testPackageResponse = new QITestResult(TestCaseDetails.TestIdValues.TD_8_4_3 + " : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted Packet sequence", 3);
                            testPackageResult = new QITestResult(TestCaseDetails.TestIdValues.TD_8_4_3 + " : Verify Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/7e Packet", 4);

                            // A null result gives null, which never equals 3, so it is handled
                            // like a short sequence in the failure branch.
                            if (qItem?.Count == msgSeq.Count)
                            {
                                if (qItem[0].msgType == MsgType.ReceivedPower)
                                {
                                    // Only RP reason 0 passes this check. Any other ParamValue
                                    // fails, and its DecodedVal is written into the description.
                                    QIMsgElement element = ObjComm.objhelper.GetQIdecodedElement((qItem[0]).iMsgElements, MsgDecodedEnum.RP_Reason_Val);
                                    ModuleHelper.Map_TestResult_Index_Timing(testPackageResponse, qItem[0].GlobalPktIndex, qItem[0].dStartTime, qItem[0].dStopTime);
                                    if (element.ParamValue == 0x00)
                                    {
                                        testPackageResponse.UpdateTestResult(TestResult.FWPassed);
                                        testPackageResponse.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(qItem.First().dStartTime));
                                    }
                                    else
                                    {
                                        testPackageResponse.UpdateTestResult(TestResult.FWFailed);
                                        testPackageResponse.UpdateTestDesc("Tester sent RP/" + element.DecodedVal + " in the sequence, at " + ModuleHelper.FormatTime(qItem.First().dStartTime));
                                    }

                                }


                                // More than one entry in index fails the sequence; otherwise it
                                // passes unless the RP reason above already failed it.
                                if (index.Count > 1)
                                {
                                    testPackageResponse.UpdateTestResult(TestResult.FWFailed);
                                    testPackageResponse.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/7e");
                                }
                                else if (testPackageResponse.TestResult != TestResult.FWFailed)
                                {
                                    testPackageResponse.UpdateTestResult(TestResult.FWPassed);
                                    testPackageResponse.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/7e at " + ModuleHelper.FormatTime(qItem.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(testPackageResponse, qItem.First().GlobalPktIndex, qItem.First().dStartTime, qItem.First().dStopTime);
                                }

                                // Finds the inserted packet inside the matched sequence. When it
                                // is not there, sub-result 4 is added without a result set here.
                                QIMsg expValue = qItem.Find(x => x.msgType == MsgType.ProprietaryData_Tx_Only);
                                if (expValue != null)
                                {
                                    QIMsg respPacket = ObjComm.objhelper.GetQImessageResponse(QIphaseControl.qIMsgs, expValue, MsgDecodedEnum.ADT_msgtype);
                                    if (respPacket != null)
                                    {
                                        // ACK or RER_Reason_9 passes, and Timeout or NAK set the
                                        // TestResult default value. Other response types keep the
                                        // result as created but still get description and timing.
                                        if (respPacket.msgType == MsgType.ACK || respPacket.msgType == MsgType.RER_Reason_9)
                                            testPackageResult.UpdateTestResult(TestResult.FWPassed);
                                        else if (respPacket.msgType == MsgType.Timeout || respPacket.msgType == MsgType.NAK)
                                            testPackageResult.UpdateTestResult(default(TestResult));
                                        testPackageResult.UpdateTestDesc("BSUT generated " + respPacket.msgType.ToString() + " response for ADT/7e packetat at" + ModuleHelper.FormatTime(respPacket.dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(testPackageResult, respPacket.GlobalPktIndex, respPacket.dStartTime, respPacket.dStopTime);
                                    }
                                    else
                                    {
                                        // With no response, sub-result 4 fails and is timed at the
                                        // inserted packet's start.
                                        testPackageResult.UpdateTestResult(TestResult.FWFailed);
                                        testPackageResult.UpdateTestDesc("No Response is observed for ADT/7e packet at " + ModuleHelper.FormatTime(expValue.dStartTime));
                                    }

                                }
                            }
                            else
                            {
                                // Both sub-results fail, with a description on sub-result 3 only.
                                testPackageResponse.UpdateTestResult(TestResult.FWFailed);
                                testPackageResponse.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/7e for " + ModuleHelper.nthDescription(i + 1) + " time.");
                                testPackageResult.UpdateTestResult(TestResult.FWFailed);
                            }

                            // Both entries are added on each pass regardless of branch, eight in
                            // all over the four passes.
                            qITest.AddTest(testPackageResponse);
                            qITest.AddTest(testPackageResult);
                        }


                    }
                    else
                    {

                        // A missing packet fails sub-result 2, and the four sequence checks do not
                        // run.
                        testPackageACK.UpdateTestResult(TestResult.FWFailed);

                        testPackageACK.UpdateTestDesc("Tester unable to send ADT/7e data packet.");

                        qITest.AddTest(testPackageACK);
                    }
                }
                else
                {
                    testPackage.UpdateTestResult(TestResult.FWFailed);
                    testPackage.UpdateTestDesc("Tester unable to send ADT/7e data packet.");
                    qITest.AddTest(testPackage);
                }
            }
            catch (Exception ex)
            {
                // Entries added to qITest before the exception remain, and the exception text is
                // logged with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(default(DebugModeType), testCase.TestId + "--> ValidateTest()" + ex?.ToString());
            }


            return retVal;
        }
        /// <summary>
        /// Lists the two messages waitforvalidMsgs looks for: ControlError numbered 1, which shows
        /// communication is up, then the ADT/7e packet numbered 2. Each has texts for received and
        /// not yet received, and the 2 given to StatusMessage equals the element count.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsglst = new List<StatusMessageElement>
            {
                new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ADT_msgtype)
                {
                    strReceivedExpData = "Tester establishes Communication with BSUT.",
                    strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!"
                },
                new StatusMessageElement(MsgType.ProprietaryData_Tx_Only, false, 2, MsgDecodedEnum.ADT_msgtype)
                {
                    strReceivedExpData = "Tester sent ADT/7e data packet.",
                    strNotreceivedExpData = "Tester yet to send ADT/7e, please adjust the coil!"
                }
            };
            return new StatusMessage(statusMsglst, 2);
        }

        #endregion Public methods
    }
}
