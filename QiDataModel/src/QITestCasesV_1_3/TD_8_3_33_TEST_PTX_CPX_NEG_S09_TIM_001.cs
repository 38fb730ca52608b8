/*
 * Runs and judges one tester case, numbered 33. The tester injects a sequence of GRQ data packets
 * built from header codes supplied by ObjComm.objhelper. The captured traffic is then checked for
 * two things: the full SRQ-then-GRQ chain, and the response time after each GRQ. ExecuteTestcase
 * drives the hardware through ObjComm, keeps the chosen header codes in fields, and appends the
 * captured messages as a QIvalidationhelper. ValidateTest() must run afterwards on the same
 * instance, because its overload reads both that helper and the stored codes to know which codes
 * to expect and in what order. The verdict is carried by sub-results 2, 3 and 4 in the case's
 * QITestResult, while the boolean returns stay false on every path.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// One instance holds the state of one run: the header codes from the latest ExecuteTestcase
    /// call and every helper it appended. ValidateTest() reads only the helper at index 0, whereas
    /// the stored header codes are replaced by each new ExecuteTestcase call.
    /// </summary>
    public class TD_8_3_33_TEST_PTX_CPX_NEG_S09_TIM_001 : iTestCase
    {
        /// <summary>
        /// Shared tester communication object obtained in the constructor. All hardware actions,
        /// message lookups (objhelper) and the response-time limits (QITimingParameters) are
        /// reached through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Case description assigned by the caller. ExecuteTestcase dereferences TestId and
        /// TestResultObject before anything else, and both validations use TestResultObject or
        /// TestId, so this must be set before either method runs.
        /// </summary>
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Captured message sets, one appended per selected ExecuteTestcase run. ValidateTest()
        /// treats an empty list as "nothing captured" and otherwise validates only element 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Four reserved header codes in the order they are injected. The validation expects them
        /// as the fifth to eighth GRQ of the chain, in this same order. The list is empty until
        /// ExecuteTestcase runs, so indexing it earlier throws ArgumentOutOfRangeException inside
        /// the validation's try block, where it is logged.
        /// </summary>
        List<byte> randomGrqReservedHeaders = new List<byte>();
        /// <summary>
        /// Two prop header codes in injection order. The validation expects them as the third and
        /// fourth GRQ of the chain, right after the codes 48 and 0.
        /// </summary>
        List<byte> randomGrqPropHeaders = new List<byte>();
        /// <summary>
        /// Fetches the communication object up front and starts with an empty, non-null helper
        /// list. Because of that list, ValidateTest() can take its no-capture branch instead of
        /// failing on a null reference.
        /// </summary>
        public TD_8_3_33_TEST_PTX_CPX_NEG_S09_TIM_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Runs the hardware side of the case. It starts the service, and only for a selected case
        /// builds and injects the packet sequence, triggers it, waits for the tester's GRQ messages
        /// and stores the capture. Finally it stops the service.
        /// </summary>
        public bool ExecuteTestcase()
        {

            // No step below assigns this variable, so the method returns false on every path; the
            // capture stored in qIvalidationhelpers is what later validation uses.
            var bStatus = false;
            // The service is started before the selection check and stopped after it, so an
            // unselected case still opens and closes the service but appends no helper.
            ObjComm.Start_Service(testCase.TestId);

            // Check for test case selected or not
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Flat byte list of three-byte entries: header 7, data size 1, then one header
                // code. Two prop entries plus four reserved entries give 6 entries and 18 bytes,
                // matching the 6 passed last to StartTestCase_V_1_3. The codes 48 and 0 that the
                // validation also looks for are not part of this list.
                List<byte> packetSeqInfo = new List<byte>();
                // Stored in fields rather than locals because the validation later searches for
                // exactly these codes. The loops below read indices 0 to 1 and 0 to 3, so the
                // helper must return at least 2 and 4 codes or the loops throw.
                randomGrqPropHeaders = ObjComm.objhelper.getGrqProps(2);
                randomGrqReservedHeaders = ObjComm.objhelper.getReservedPowerTransmitterPackets(4);

                //To generate random sequence
                for (int i = 0; i < 2; i++)
                {
                    packetSeqInfo.Add(7); // Header
                    packetSeqInfo.Add(1); // Data Size
                    packetSeqInfo.Add(randomGrqPropHeaders[i]);// Header data type 
                }
                // Reserved entries are placed after the prop entries. The validation looks for the
                // prop codes first and the reserved codes after them, in list order, so changing
                // this order here requires the same change there.
                for (int i = 0; i < 4; i++)
                {
                    packetSeqInfo.Add(7); // Header
                    packetSeqInfo.Add(1); // Data Size
                    packetSeqInfo.Add(randomGrqReservedHeaders[i]);// Header data type
                }

                // Arms the tester for case 33 with the A6 coil, the finish-timeline section and
                // the 18-byte sequence. This must come before the user interactions below, which
                // act on the started case.
                ObjComm.StartTestCase_V_1_3(33, CoilType.TYPE_A6, SectionID.FINISH_TIMELINEMEASUREMENT, false, true, packetSeqInfo, true, 6);
                // Triggers sending of the armed sequence, then WaitFor(500) separates it from the
                // switch to STATIC_DC on the A6 coil.
                ObjComm.Pol_UserInteractions(TestAction.SEND_MESSAGE_SEQUENCE, CoilType.TYPE_A1, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STATIC_DC, CoilType.TYPE_A6, true);

                // Blocks in waitforvalidMsgs with the arguments 10 and 180, the current
                // ObjComm.iFWmsupdateCount and the element built by AddStatusMsgs. That element
                // describes the GeneralRequest traffic being awaited and the texts for its arrived
                // and not-arrived states.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Whatever Getupdatedmsgs returns is stored, including an incomplete capture; the
                // validation alone decides from its contents. ComplianceSubtestEnum.NONE and
                // CoilType.TYPE_A6 are attached to the capture.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TYPE_A6));
            }
            ObjComm.Stop_Service(testCase.TestId);

            return bStatus;
        }
        /// <summary>
        /// Automatic validation entry point. In manual mode it records nothing and returns false.
        /// Otherwise it validates only the first captured helper, or marks the whole case TR_ERROR
        /// when no capture exists, for example because the case was not selected during execution.
        /// </summary>
        public bool ValidateTest()
        {
            bool bStatus = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload adds its sub-results to the case's own result object, so they
                    // accumulate there rather than in a separate object.
                    bStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current TestResult back into UpdateTestResult
                    // once the sub-results have been added by the overload.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }

                else
                {

                    // Empty helper list: the case gets TR_ERROR plus a hint to check the setup,
                    // and the overload is never called.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TR_ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");

                }
            }
            return bStatus;
        }
        /// <summary>
        /// Checks one capture in three nested stages, each writing a sub-result. Stage 2 asks
        /// whether a phase was found, stage 3 whether the SRQ and the eight expected GRQ packets
        /// are present, and stage 4 measures the response time after each GRQ matched in stage 3. A
        /// failed stage 2 skips stages 3 and 4; too few messages in the phase skips stages 3 and 4;
        /// too few GRQs skips stage 4. Any exception is logged with the test id, and the method
        /// returns false on every path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bStatus = false;

            try
            {
                // The second constructor argument numbers the sub-results: 2 for the phase, 3 for
                // the inserted sequence, 4 for response timing.
                QITestResult testResult_maxEntryMsgs = new QITestResult("TD_8_3_33 : Verify Negotiation phase", 2);
                QITestResult testReuslt_InsertPhaseMsgs = new QITestResult("TD_8_3_33 : Verify inserted Sequence", 3);
                QITestResult testReuslt_InsertresponseMsgs = new QITestResult("TD_8_3_33 : Verify T_response of inserted packet sequence", 4);

                // Selects the phase through GetMaxPhaseMsgs with Phase_Type.EXECUTION and
                // MsgType.SpecificRequest. A null result means no such phase was found in the
                // capture and leads to the TR_ERROR branch at the end.
                QIPhaseControl currentPhaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.EXECUTION, MsgType.SpecificRequest);
                if (currentPhaseControl != null)
                {
                    // Stage 2 passes as soon as a phase object exists, before its message count is
                    // checked below.
                    testResult_maxEntryMsgs.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(testResult_maxEntryMsgs);

                    // At least 18 messages must be in the phase before any packet search. With 17
                    // or fewer, stage 2 is turned into TR_ERROR and nothing else is checked.
                    if (currentPhaseControl.qIMsgs.Count >= 18)
                    {
                        // Lets poll all the responses generated for above packets Sequence

                        List<QIMsg> grdSeqPackets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(currentPhaseControl.qIMsgs, MsgType.GeneralRequest);
                        // Collects each GRQ matched in the chain, in chain order. Stage 4 times
                        // exactly these, so a chain that breaks at step k still has its first k-1
                        // GRQs timed.
                        List<QIMsg> sentGrdInfoPackets = new List<QIMsg>();
                        // Eight GeneralRequests are needed: codes 48 and 0, two prop codes and
                        // four reserved codes. The count only gates the search; grdSeqPackets is
                        // not read after this test.
                        if (grdSeqPackets.Count >= 8)
                        {
                            // To verify first packet inserted by verifier is SRQ/RPR or not
                            QIMsg rprPkt = ObjComm.objhelper.GetExpectedQIMessage(currentPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.GRQ_PKTCOD, 2);

                            // One variable per expected GRQ, in chain order. Each is set only when
                            // its step matches and is then used for that step's description and
                            // timing text.
                            QIMsg grq_idPkt = null;
                            QIMsg grq_nullPkt = null;
                            QIMsg grq_prop1Pkt = null;
                            QIMsg grq_prop2Pkt = null;
                            QIMsg grq_reserved1Pkt = null;
                            QIMsg grq_reserved2Pkt = null;
                            QIMsg grq_reserved3Pkt = null;
                            QIMsg grq_reserved4Pkt = null;
                            // Without the SpecificRequest found with GRQ_PKTCOD 2, no GRQ is
                            // searched and stage 3 becomes TR_ERROR. The SRQ itself is never added
                            // to sentGrdInfoPackets, so it gets no response-time check.
                            if (rprPkt != null)
                            {
                                // srq_rprPkt is reused as the cursor for every GRQ lookup. Each
                                // step below has the same shape: call GetExpectedLastQIMessage for
                                // the expected GRQ_PKTCOD, require a GeneralRequest, re-read its
                                // decoded GRQ_PKTCOD and require equality.
                                QIMsg srq_rprPkt = ObjComm.objhelper.GetExpectedLastQIMessage(currentPhaseControl.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.GRQ_PKTCOD, 48);

                                // The null-conditional turns a null lookup into a failed
                                // comparison. That lands in this step's outer else, whose text
                                // lacks the "not sent next immediate" line.
                                if (srq_rprPkt?.msgType == MsgType.GeneralRequest)
                                {
                                    // If the decoded element is missing, packetHeader?.DecodedVal
                                    // is null and the comparison is false, so a missing element is
                                    // reported like a wrong code in the inner else.
                                    var packetHeader = ObjComm.objhelper.GetQIdecodedElement(srq_rprPkt.iMsgElements, MsgDecodedEnum.GRQ_PKTCOD);

                                    if (packetHeader?.DecodedVal == 48)
                                    {

                                        // Appending before the next lookup keeps
                                        // sentGrdInfoPackets in chain order, which is the order
                                        // stage 4 reports in.
                                        sentGrdInfoPackets.Add(srq_rprPkt);
                                        grq_idPkt = srq_rprPkt;

                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester sent GRQ/id data packet at {ModuleHelper.FormatTime(grq_idPkt.dStartTime)}");
                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/ID is sent next immediate to SRQ/rpr");
                                        // Only this first GRQ is passed to
                                        // Map_TestResult_Index_Timing with its global index and
                                        // start and stop times; later steps add description lines
                                        // only.
                                        ModuleHelper.Map_TestResult_Index_Timing(testReuslt_InsertPhaseMsgs, grq_idPkt.GlobalPktIndex, grq_idPkt.dStartTime, grq_idPkt.dStopTime);

                                        // Get Next observed GRQ
                                        srq_rprPkt = ObjComm.objhelper.GetExpectedLastQIMessage(currentPhaseControl.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.GRQ_PKTCOD, 0);
                                        // Second step: the expected code is 0. A match appends the
                                        // packet and continues; either failure ends the chain here
                                        // with stage 3 TR_ERROR.
                                        if (srq_rprPkt?.msgType == MsgType.GeneralRequest)
                                        {
                                            packetHeader = ObjComm.objhelper.GetQIdecodedElement(srq_rprPkt.iMsgElements, MsgDecodedEnum.GRQ_PKTCOD);

                                            if (packetHeader?.DecodedVal == 0)
                                            {

                                                sentGrdInfoPackets.Add(srq_rprPkt);
                                                grq_nullPkt = srq_rprPkt;

                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester sent GRQ/null data packet at {ModuleHelper.FormatTime(grq_nullPkt.dStartTime)}");
                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/null is sent next immediate to GRQ/id");
                                                // Get Next observed GRQ
                                                srq_rprPkt = ObjComm.objhelper.GetExpectedLastQIMessage(currentPhaseControl.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.GRQ_PKTCOD, randomGrqPropHeaders[0]);
                                                // From this step on, the expected codes come from
                                                // the fields filled by ExecuteTestcase, so the check
                                                // looks for exactly what that run injected.
                                                if (srq_rprPkt?.msgType == MsgType.GeneralRequest)
                                                {
                                                    packetHeader = ObjComm.objhelper.GetQIdecodedElement(srq_rprPkt.iMsgElements, MsgDecodedEnum.GRQ_PKTCOD);

                                                    if (packetHeader?.DecodedVal == randomGrqPropHeaders[0])
                                                    {
                                                        sentGrdInfoPackets.Add(srq_rprPkt);
                                                        grq_prop1Pkt = srq_rprPkt;

                                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester sent GRQ/Prop1 data packet at {ModuleHelper.FormatTime(grq_prop1Pkt.dStartTime)}");
                                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/prop1 is sent next immediate to GRQ/null");
                                                        // Get Next observed GRQ
                                                        srq_rprPkt = ObjComm.objhelper.GetExpectedLastQIMessage(currentPhaseControl.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.GRQ_PKTCOD, randomGrqPropHeaders[1]);
                                                        // Fourth step: second prop code,
                                                        // randomGrqPropHeaders[1]; the same two-level match
                                                        // decides whether the chain continues.
                                                        if (srq_rprPkt?.msgType == MsgType.GeneralRequest)
                                                        {
                                                            packetHeader = ObjComm.objhelper.GetQIdecodedElement(srq_rprPkt.iMsgElements, MsgDecodedEnum.GRQ_PKTCOD);

                                                            if (packetHeader?.DecodedVal == randomGrqPropHeaders[1])
                                                            {
                                                                sentGrdInfoPackets.Add(srq_rprPkt);
                                                                grq_prop2Pkt = srq_rprPkt;

                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester sent GRQ/Prop2 data packet at {ModuleHelper.FormatTime(grq_prop2Pkt.dStartTime)}");
                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/prop2 is sent next immediate to GRQ/prop1");

                                                                // Get Next observed GRQ
                                                                srq_rprPkt = ObjComm.objhelper.GetExpectedLastQIMessage(currentPhaseControl.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.GRQ_PKTCOD, randomGrqReservedHeaders[0]);
                                                                // The reserved codes are expected only after both
                                                                // prop codes, mirroring their order in
                                                                // packetSeqInfo.
                                                                if (srq_rprPkt?.msgType == MsgType.GeneralRequest)
                                                                {
                                                                    packetHeader = ObjComm.objhelper.GetQIdecodedElement(srq_rprPkt.iMsgElements, MsgDecodedEnum.GRQ_PKTCOD);

                                                                    if (packetHeader?.DecodedVal == randomGrqReservedHeaders[0])
                                                                    {
                                                                        sentGrdInfoPackets.Add(srq_rprPkt);
                                                                        grq_reserved1Pkt = srq_rprPkt;

                                                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester sent GRQ/reserved1 data packet at {ModuleHelper.FormatTime(grq_reserved1Pkt.dStartTime)}");
                                                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/reserved1 is sent next immediate to GRQ/prop2");
                                                                        // Get Next observed GRQ
                                                                        srq_rprPkt = ObjComm.objhelper.GetExpectedLastQIMessage(currentPhaseControl.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.GRQ_PKTCOD, randomGrqReservedHeaders[1]);
                                                                        // Sixth step: second reserved code. Every step still
                                                                        // searches the whole phase list, not only the
                                                                        // messages after the previous match.
                                                                        if (srq_rprPkt?.msgType == MsgType.GeneralRequest)
                                                                        {
                                                                            packetHeader = ObjComm.objhelper.GetQIdecodedElement(srq_rprPkt.iMsgElements, MsgDecodedEnum.GRQ_PKTCOD);

                                                                            if (packetHeader?.DecodedVal == randomGrqReservedHeaders[1])
                                                                            {
                                                                                sentGrdInfoPackets.Add(srq_rprPkt);
                                                                                grq_reserved2Pkt = srq_rprPkt;

                                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester sent GRQ/reserved2 data packet at {ModuleHelper.FormatTime(grq_reserved2Pkt.dStartTime)}");
                                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/reserved2 is sent next immediate to GRQ/reserved1");

                                                                                // Get Next observed GRQ
                                                                                srq_rprPkt = ObjComm.objhelper.GetExpectedLastQIMessage(currentPhaseControl.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.GRQ_PKTCOD, randomGrqReservedHeaders[2]);
                                                                                if (srq_rprPkt?.msgType == MsgType.GeneralRequest)
                                                                                {
                                                                                    packetHeader = ObjComm.objhelper.GetQIdecodedElement(srq_rprPkt.iMsgElements, MsgDecodedEnum.GRQ_PKTCOD);

                                                                                    if (packetHeader?.DecodedVal == randomGrqReservedHeaders[2])
                                                                                    {
                                                                                        sentGrdInfoPackets.Add(srq_rprPkt);
                                                                                        grq_reserved3Pkt = srq_rprPkt;
                                                                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester sent GRQ/reserved3 data packet at {ModuleHelper.FormatTime(grq_reserved3Pkt.dStartTime)}");
                                                                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/reserved3 is sent next immediate to GRQ/reserved2");
                                                                                        // Get Next observed GRQ
                                                                                        srq_rprPkt = ObjComm.objhelper.GetExpectedLastQIMessage(currentPhaseControl.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.GRQ_PKTCOD, randomGrqReservedHeaders[3]);
                                                                                        // Last step: fourth reserved code. Only a match here
                                                                                        // lets stage 3 pass.
                                                                                        if (srq_rprPkt?.msgType == MsgType.GeneralRequest)
                                                                                        {
                                                                                            packetHeader = ObjComm.objhelper.GetQIdecodedElement(srq_rprPkt.iMsgElements, MsgDecodedEnum.GRQ_PKTCOD);

                                                                                            if (packetHeader?.DecodedVal == randomGrqReservedHeaders[3])
                                                                                            {
                                                                                                sentGrdInfoPackets.Add(srq_rprPkt);
                                                                                                grq_reserved4Pkt = srq_rprPkt;

                                                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester sent GRQ/reserved4 data packet at {ModuleHelper.FormatTime(grq_reserved4Pkt.dStartTime)}");
                                                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/reserved4 is sent next immediate to GRQ/reserved3");
                                                                                                // Stage 3 is marked PASS only here, after all eight
                                                                                                // GRQs matched. Every earlier exit sets TR_ERROR,
                                                                                                // never FAIL.
                                                                                                testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.PASS);
                                                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester sent packet sequence i.e, SRQ/rpr-GRQ/id-GRQ/null-GRQ/prop-GRQ/prop-GRQ/reserved-GRQ/reserved-GRQ/reserved-GRQ/reserved");
                                                                                                qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // Every failing step adds stage 3 once with TR_ERROR
                                                                                                // and ends the chain. The wrong-code branch writes
                                                                                                // one more description line than the branch for a
                                                                                                // missing GeneralRequest.
                                                                                                testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/reserved4 after GRQ/reserved3, Verify the setup and rerun");
                                                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/reserved4 is not sent next immediate to GRQ/reserved3");
                                                                                                qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                                                            }

                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                                                            testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/reserved4 after GRQ/reserved3, Verify the setup and rerun");
                                                                                            qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/reserved3 after GRQ/reserved2, Verify the setup and rerun");
                                                                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/reserved3 is not sent next immediate to GRQ/reserved2");
                                                                                        qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                                                    }

                                                                                }
                                                                                else
                                                                                {
                                                                                    testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                                                    testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/reserved3 after GRQ/reserved2, Verify the setup and rerun");
                                                                                    qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/reserved2 after GRQ/reserved1, Verify the setup and rerun");
                                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/reserved2 is not sent next immediate to GRQ/reserved1");
                                                                                qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                                            testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/reserved2 after GRQ/reserved1, Verify the setup and rerun");
                                                                            qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/reserved1 after GRQ/prop2, Verify the setup and rerun");
                                                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/reserved1 is not sent next immediate to GRQ/prop2");
                                                                        qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                                    testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/reserved1 after GRQ/prop2, Verify the setup and rerun");
                                                                    qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/prop2 after GRQ/prop1, Verify the setup and rerun");
                                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/prop2 is not sent next immediate to GRQ/prop1");
                                                                qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                            testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/prop2 after GRQ/prop1, Verify the setup and rerun");
                                                            qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/prop1 after GRQ/null, Verify the setup and rerun");
                                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/prop is not sent next immediate to GRQ/null");
                                                        qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                    }
                                                }
                                                else
                                                {
                                                    testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                    testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/prop1 after GRQ/null, Verify the setup and rerun");
                                                    qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                                }
                                            }
                                            else
                                            {
                                                testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/null after GRQ/id, Verify the setup and rerun");
                                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/null is not sent next immediate to GRQ/id");
                                                qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                            }

                                        }
                                        else
                                        {
                                            testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                            testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send GRQ/null after GRQ/id, Verify the setup and rerun");
                                            qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                        }

                                    }
                                    else
                                    {
                                        // The first GRQ step failed on its code, so
                                        // sentGrdInfoPackets is still empty and stage 4 will
                                        // record no verdict.
                                        testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Teser unable to send GRQ/id after SRQ/rpr, Verify the setup and rerun");
                                        testReuslt_InsertPhaseMsgs.UpdateTestDesc($"GRQ/ID is not sent next immediate to SRQ/rpr");
                                        qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                    }
                                }
                                else
                                {
                                    testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                    testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Teser unable to send GRQ/ID after SRQ/rpr, Verify the setup and rerun");
                                    qITest.AddTest(testReuslt_InsertPhaseMsgs);
                                }

                            }
                            else
                            {
                                // No SRQ was found, so sentGrdInfoPackets stays empty. The loop
                                // below then does nothing, and stage 4 is still added without any
                                // result update.
                                testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send SRQ/RPR packet, Verify the setup and rerun");
                                qITest.AddTest(testReuslt_InsertPhaseMsgs);
                            }

                            // Validate Time gap between received GRQ-RSP pairs are between min/max value
                            double timeGapAcrtl = 0;
                            // Validate epresponse for each GRD packet sent
                            foreach (var qIMsg in sentGrdInfoPackets)
                            {
                                // Searches the whole capture (qIvalidationhelper.qIMsgs), not only
                                // the selected phase, for the response to this GRQ, using
                                // PRU_MsgType as the decoded key.
                                QIMsg qIResponseObj = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsg, MsgDecodedEnum.PRU_MsgType);
                                if (qIResponseObj != null)
                                {
                                    // The gap is the response start minus the request stop, in the
                                    // units of dStartTime and dStopTime. For example, a request
                                    // stop of 100.0 and a response start of 103.5 give 3.5.
                                    timeGapAcrtl = qIResponseObj.dStartTime - qIMsg.dStopTime;
                                    // Both bounds are inclusive. With the example gap of 3.5, the
                                    // packet passes only if t_Response_min <= 3.5 <=
                                    // t_Response_max. UpdateTestResult is called once per
                                    // collected GRQ, so stage 4 receives up to eight verdicts.
                                    if (timeGapAcrtl >= ObjComm.QITimingParameters.t_Response_min && timeGapAcrtl <= ObjComm.QITimingParameters.t_Response_max)
                                        testReuslt_InsertresponseMsgs.UpdateTestResult(TestResult.PASS);
                                    else
                                        testReuslt_InsertresponseMsgs.UpdateTestResult(TestResult.FAIL);

                                    // The description line is written for every packet that has a
                                    // response, whether it passed or failed, so the report lists
                                    // every measured gap.
                                    testReuslt_InsertresponseMsgs.UpdateTestDesc($"T_response for GRQ packet observed at {ModuleHelper.FormatTime(qIMsg.dStartTime)} is {ModuleHelper.FormatTime(timeGapAcrtl)}");
                                }
                                else
                                {
                                    // A missing response gives TR_ERROR for that packet only; the
                                    // loop goes on to the remaining GRQs.
                                    testReuslt_InsertresponseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                                    testReuslt_InsertresponseMsgs.UpdateTestDesc($"Response is not generated for GRQ packet at {ModuleHelper.FormatTime(qIMsg.dStartTime)}");

                                }
                            }
                            // Stage 4 is added once, after the loop, however many packets were
                            // collected.
                            qITest.AddTest(testReuslt_InsertresponseMsgs);
                        }
                        else
                        {
                            // Fewer than eight GeneralRequests in the phase: stage 3 becomes
                            // TR_ERROR, and stage 4 is neither run nor added.
                            testReuslt_InsertPhaseMsgs.UpdateTestResult(TestResult.TR_ERROR);
                            testReuslt_InsertPhaseMsgs.UpdateTestDesc($"Tester unable to send SRQ's sequence, Verify the setup and rerun.");
                            qITest.AddTest(testReuslt_InsertPhaseMsgs);
                        }
                    }
                    else
                    {
                        // The same object that was marked PASS and added above is set to TR_ERROR
                        // here and passed to AddTest a second time.
                        testResult_maxEntryMsgs.UpdateTestResult(TestResult.TR_ERROR);
                        testResult_maxEntryMsgs.UpdateTestDesc("BSUT could not to enter into Negotiation phase with atleat 16 responses");
                        qITest.AddTest(testResult_maxEntryMsgs);
                    }
                }
                else
                {
                    // No phase was found: stage 2 is the only sub-result added, with TR_ERROR and
                    // a hint to check the setup.
                    testResult_maxEntryMsgs.UpdateTestResult(TestResult.TR_ERROR);
                    testResult_maxEntryMsgs.UpdateTestDesc("BSUT could not enter into Negotiation Phase with expecetd messages, Verify the setup and rerun.");
                    qITest.AddTest(testResult_maxEntryMsgs);
                }


            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_SAVELOG, testCase.TestId + " --> ValidateTest()" + ex?.ToString()); }
            // Returned unchanged, both after normal completion and after a logged exception.
            return bStatus;
        }

        /// <summary>
        /// Builds the status description passed to waitforvalidMsgs during execution. It contains a
        /// single GeneralRequest element keyed on PRU_MsgType, carrying the text for when the GRQ
        /// sequence has arrived and the text for when it has not. A new list and element are
        /// created on every call.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();
            // The arguments false and 1 are passed through to StatusMessageElement as given. The
            // two strings set next are the texts for the received and not-yet-received states.
            StatusMessageElement statusMessage = new StatusMessageElement(MsgType.GeneralRequest, false, 1, MsgDecodedEnum.PRU_MsgType);
            statusMessage.strReceivedExpData = "Tester sent sequence of GRQ data packets.";
            statusMessage.strNotreceivedExpData = "Tester yet to send sequence of GRQ packets, please adjust the coil!";
            statusMsgElements.Add(statusMessage);

            return new StatusMessage(statusMsgElements, 1);
        }
    }
}
