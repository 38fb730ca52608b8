/*
 * Runs one tester-side negative test of SRQ request handling, then judges the captured trace.
 * ExecuteTestcase asks the helper for four proprietary request headers the unit does not support
 * and four reserved headers. It packs them into eight four-byte SRQ packets, starts the test with
 * them, drives placing and removing the unit, waits for traffic and stores the capture in
 * qIvalidationhelpers. ValidateTest takes the first stored capture, finds a negotiation phase
 * holding a header-0 SRQ, and walks the expected request chain using the header lists that
 * execution left in fields, so ExecuteTestcase must run first on the same instance. Verdicts go
 * into sub-results attached to the test's result object; the returned booleans are never set true.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TeldeVio;
using TelroTra;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Implements iTestCase. The caller sets testCase, then calls ExecuteTestcase, then
    /// ValidateTest(), because validation reads both the header lists and the capture that
    /// execution leaves behind in this object's fields.
    /// </summary>
    class TD_8_3_26_TEST_PTX_CPX_NEG_S08_TIM_001 : iTestCase
    {
        #region local variables

        /// <summary>
        /// Shared tester communication object. Every send, wait, user prompt and helper lookup in
        /// both execution and validation goes through it and its objhelper.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase. It must be set before ExecuteTestcase runs, since TestId is
        /// read from it at the very first step and again in the exception log.
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Exposes the shared communication object; replacing it changes what every later call in
        /// this class uses.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Backing list for qIvalidationhelpers. It starts empty and gains one entry each time a
        /// selected test runs its main branch, but only the first entry is ever validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Random reserved SRQ request headers
        /// </summary>
        List<byte> randomSrqReservedHeaders = new List<byte>();

        /// <summary>
        /// Request headers of proprietary SRQ packets the unit does not support. ExecuteTestcase
        /// fills it, and ValidateTest reads indexes 0 to 3 back to look up each PROP packet in the
        /// trace.
        /// </summary>
        List<byte> randomSrqPropHeaders = new List<byte>();
        #endregion local variables

        #region Constructor

        /// <summary>
        /// Builds the test with an empty capture list. Both header lists stay empty until
        /// ExecuteTestcase fills them, so validating before executing finds nothing to judge.
        /// </summary>
        public TD_8_3_26_TEST_PTX_CPX_NEG_S08_TIM_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Sends the SRQ sequence and records the traffic. Start_Service and Stop_Service bracket
        /// both branches. If fewer than four unsupported proprietary headers can be found, no
        /// packets are sent and the result is set to PASS with an explanatory text. Otherwise a
        /// capture is stored only when the test case is selected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;

            // Opens the service under the test id before any helper call; the matching
            // Stop_Service runs after both branches below.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);
            // Asks for up to four proprietary headers that are not in QIHelper.supportedSRQProps;
            // the size of the returned list decides below whether the test can run at all.
            randomSrqPropHeaders = ObjComm.objhelper.getUnsupportedSRQPropPacketList(QIHelper.supportedSRQProps,4);
            // Count > 3 means at least four headers, which is exactly what the first loop indexes
            // (0 to 3) and what ValidateTest later reads.
            if (randomSrqPropHeaders.Count > 3)
            {
                // Packet buffer handed to StartTestCase_V_1_3: eight packets of four bytes each,
                // 32 bytes in all, with the PROP packets first and the reserved packets after
                // them.
                List<byte> temp_list = new List<byte>();

                // Generating SRQ request reserverd packets
                randomSrqReservedHeaders = ObjComm.objhelper.getRandomSrqRequest(4, true);

                //As per new test plan send four random SRQ/Prop packets
                Random rand = new Random();
                // Each pass appends one four-byte SRQ packet: message id, length 2 (request byte
                // plus parameter byte), request header, parameter. For example, a first header of
                // 0xF3 yields the packet {SpecificRequest, 2, 0xF3, random}.
                for (int r = 0; r < 4; r++)
                {
                    temp_list.Add((byte)MsgType.SpecificRequest); //id
                    temp_list.Add(2); //length
                    temp_list.Add(randomSrqPropHeaders[r]); //Request
                    // Random.Next excludes its upper bound, so the parameter byte ranges from 0 to
                    // 254.
                    temp_list.Add((byte)rand.Next(0, 255)); //param
                }
                // Same packet layout for the four reserved headers, which ValidateTest later
                // accepts only in the range 7 to 239. These follow the PROP packets in the buffer.
                for (int r = 0; r < 4; r++)
                {
                    temp_list.Add((byte)MsgType.SpecificRequest); //id
                    temp_list.Add(2); //length
                    temp_list.Add(randomSrqReservedHeaders[r]); //Request
                    temp_list.Add((byte)rand.Next(0, 255)); //param
                }

                // Only a selected test drives the hardware. An unselected one still opens and
                // closes the service but stores no capture, so ValidateTest later finds an empty
                // list and reports pending.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // Starts test 26 on the BSS coil in section 9 with the packet buffer. The
                    // other flags and counts are passed through to the communication layer as they
                    // stand.
                    ObjComm.StartTestCase_V_1_3(26, CoilType.BSS, SectionID.SectionID_9, false, true, temp_list, true, 8, true, 0, false, false, -1);
                    // User interaction sequence: place the unit, pause 500, then remove it.
                    // Keeping this order puts the unit on the coil while the packets are
                    // exchanged.
                    ObjComm.Pol_UserInteractions(TestAction.QI_PLACE_UT, CoilType.PTX, true, true);
                    ObjComm.WaitFor(500,null,false,0,null,false);
                    ObjComm.Pol_UserInteractions(TestAction.QI_REMOVE_UT, CoilType.BSS, true, true);

                    // Waits for the status message built by AddStatusMsgs, using the limits 10 and
                    // 180, and counts from the current iFWmsupdateCount so only traffic from this
                    // run is considered.
                    ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // The captured messages become one validation helper tagged BSS with no
                    // compliance subtest; ValidateTest judges the first helper in the list.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BSS));
                }

            }
            else
            {
                // Fallback when fewer than four unsupported PROP headers exist: the test is marked
                // PASS with a note, and nothing is added to qIvalidationhelpers.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("BSUT does not supports atleast 4 SRQ/Prop packets", -1);
            }
                
            // Closes the service opened at the start, on both branches.
            ObjComm.Stop_Service(testCase.TestId, null, false);
            // bRet is never changed here, so false is returned; the outcome travels through
            // qIvalidationhelpers and the result object.
            return bRet;
        }

        /// <summary>
        /// Get teh current test case object to populate the parameters.
        /// </summary>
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

        /// <summary>
        /// Validates the test case
        /// </summary>
        /// <returns>returns the result of test case Pass/Fail/NA/Info</returns>
        public bool ValidateTest()
        {
            // Stays false unless the detailed overload runs, and that overload also returns false
            // on every path.
            bool bRet = false;
            // In manual mode nothing is evaluated, and the result object is left exactly as it
            // was.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means no capture was stored (test unselected, headers unsupported,
                // or not executed), so the result is set pending with a rerun hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is judged; its sub-results are appended to the test's
                    // own result object.
                    bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current TestResult back into UpdateTestResult
                    // once all sub-tests have been attached.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Validate test case
        /// </summary>
        /// <param name="qITest">Type of object pushed into the result queue</param>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Checks run in stages: a negotiation phase with a header-0 SRQ, at least 30 messages
            // in it, at least 12 SRQ packets, then the request chain, the SRQ/en parameter and the
            // response timing. A failed stage sets a pending result with a rerun hint. FAIL comes
            // only from the SRQ/en parameter, an unknown response or a delay out of range.
            bool bRet = false;
            // Any exception in the checks is caught below and only logged; sub-results not yet
            // passed to AddTest are then absent from qITest.
            try
            {
                // Sub-results are created up front, each with a title and a number from 1 to 4.
                // Each is attached to qITest through AddTest once its verdict is set.
                QITestResult PTXPwrTransfer = new QITestResult("TD_8_3_26 : Verify Power transfer phase", 1);
                QITestResult PTXNeg = new QITestResult("TD_8_3_26 : Verify Negotiation phase", 2);
                QITestResult PTXseq = new QITestResult("TD_8_3_26 : Verify inserted Sequence", 3);
                QITestResult PTXSRQ_tmo = new QITestResult("TD_8_3_26 : Verify SRQ/en packet", 4);

                // Searches the capture's phase data for a negotiation phase containing an SRQ
                // whose request header decodes to 0, the packet the texts below call SRQ/en. A
                // null result means no such phase was found.
                QIPhaseControl qiPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_PHASE_NEGOTIATION, MsgType.SpecificRequest, 0, MsgDecodedEnum.REQUEST_HEADER, false);

                if (qiPhaseControl != null)
                {
                    // Finding that phase is itself the negotiation verdict, so PTXNeg passes and
                    // is attached at once.
                    PTXNeg.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(PTXNeg);
                    // The phase must hold at least 30 messages before the sequence is examined; a
                    // shorter phase gives PTXNeg a pending result instead.
                    if (qiPhaseControl.qIMsgs.Count >= 30)
                    {
                        //The messages between SRQ/rpr and SRQ/fsk have a minimum of 12 transactions.

                        List<QIMsg> AlltSRQ = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiPhaseControl.qIMsgs, MsgType.SpecificRequest);

                        // Requires at least 12 SRQ packets in the phase. The count includes every
                        // SpecificRequest message, whatever its header.
                        if (AlltSRQ.Count >= 12)
                        {
                            List<QIMsg> lstQIMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiPhaseControl.qIMsgs, MsgType.SpecificRequest);

                            // Slots for each packet in the expected chain. Each is filled by a
                            // lookup and stays null once an earlier step stops the chain.
                            QIMsg srqFsk = null;
                            QIMsg prop1 = null;
                            QIMsg prop2 = null;
                            QIMsg prop3 = null;
                            QIMsg prop4 = null;
                            QIMsg reserved1 = null;
                            QIMsg reserved2 = null;
                            QIMsg reserved3 = null;
                            QIMsg reserved4 = null;
                            QIMsg srqrep = null;
                            QIMsg srqEN = null;

                            // Collects each request found in the chain, in chain order, for the
                            // response-timing loop. A packet is added as soon as it is found,
                            // before its header range is checked, so a chain that stops at a range
                            // check still has that packet timed.
                            List<QIMsg> lstSRQreq = new List<QIMsg>();

                            // Get the "SRQ/rpr" from BSS. The first packet after SRQ/ind.
                            QIMsg srqind = ObjComm.objhelper.GetExpectedQIMessage(qiPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST_HEADER, 2);
                            // The chain starts only if a header-2 SRQ exists; the comment above
                            // calls it SRQ/rpr. If it is missing, PTXseq is set pending.
                            if (srqind != null && srqind.msgType == MsgType.SpecificRequest)
                            {
                                // prop4 receives the last SRQ whose request header is 3, which the
                                // texts below report as SRQ/fsk; the -1 is passed to the lookup as
                                // it stands.
                                prop4 = ObjComm.objhelper.GetExpectedLastQIMessage(qiPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST_HEADER, 3, -1);
                                if (prop4 != null && prop4.msgType == MsgType.SpecificRequest)
                                {
                                    lstSRQreq.Add(prop4);
                                    QIMsgElement decodedParameter = ObjComm.objhelper.GetQIdecodedElement(prop4.iMsgElements, MsgDecodedEnum.REQUEST_HEADER);
                                    // Decodes the header again from the message elements, so the
                                    // value tested is the decoded one and not just the lookup key.
                                    if (decodedParameter != null && decodedParameter.DecodedVal == 3)
                                    {
                                        QIMsgElement PolarityVal = ObjComm.objhelper.GetQIdecodedElement(prop4.iMsgElements, MsgDecodedEnum.PARAMETER_1);
                                        QIMsgElement DepthVal = ObjComm.objhelper.GetQIdecodedElement(prop4.iMsgElements, MsgDecodedEnum.PARAMETER_2);
                                        // Both the first parameter (polarity) and the second
                                        // (depth) must decode to 0; otherwise the chain stops with
                                        // the desired-fsk pending text.
                                        if (PolarityVal != null && PolarityVal.DecodedVal == 0 && DepthVal != null && DepthVal.DecodedVal == 0)
                                        {
                                            PTXseq.UpdateTestDesc("Tester sent SRQ/fsk with polarity value as " + PolarityVal.ParamValue.ToString() + " at " + ModuleHelper.FormatTime(prop4.dStartTime, Units._Second));
                                            PTXseq.UpdateTestDesc("Tester sent SRQ/fsk with Depth value as " + DepthVal.ParamValue.ToString() + " at " + ModuleHelper.FormatTime(prop4.dStartTime, Units._Second));
                                            // Attaches this packet's global index and start and
                                            // stop times to PTXseq, so the sequence result points
                                            // to where the chain starts in the trace.
                                            ModuleHelper.Map_TestResult_Index_Timing(PTXseq, prop4.GlobalPktIndex, prop4.dStartTime, prop4.dStopTime);

                                            // Each next link is the last SRQ carrying the expected
                                            // header: first randomSrqPropHeaders[0], stored in
                                            // reserved4, then indexes 1 to 3 in prop1 to prop3.
                                            reserved4 = ObjComm.objhelper.GetExpectedLastQIMessage(qiPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST_HEADER, randomSrqPropHeaders[0], -1);
                                            if (reserved4 != null && reserved4.msgType == MsgType.SpecificRequest)
                                            {
                                                lstSRQreq.Add(reserved4);
                                                decodedParameter = ObjComm.objhelper.GetQIdecodedElement(reserved4.iMsgElements, MsgDecodedEnum.REQUEST_HEADER);
                                                // PROP headers must decode within 0xF0 to 0xFF
                                                // inclusive. For example, 0xF3 passes, while 0xE0
                                                // stops the chain with the desired-PROP1 pending
                                                // text.
                                                if (decodedParameter != null && decodedParameter.DecodedVal >= 0xF0 && decodedParameter.DecodedVal <= 0xff)
                                                {
                                                    PTXseq.UpdateTestDesc("Tester sent SRQ/PROP with request as 0x" + decodedParameter.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(reserved4.dStartTime, Units._Second));
                                                    prop1 = ObjComm.objhelper.GetExpectedLastQIMessage(qiPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST_HEADER, randomSrqPropHeaders[1], -1);
                                                    if (prop1 != null && prop1.msgType == MsgType.SpecificRequest)
                                                    {
                                                        lstSRQreq.Add(prop1);
                                                        decodedParameter = ObjComm.objhelper.GetQIdecodedElement(prop1.iMsgElements, MsgDecodedEnum.REQUEST_HEADER);
                                                        // Same inclusive 0xF0 to 0xFF range, applied to the
                                                        // second PROP packet.
                                                        if (decodedParameter != null && decodedParameter.DecodedVal >= 0xF0 && decodedParameter.DecodedVal <= 0xff)
                                                        {
                                                            PTXseq.UpdateTestDesc("Tester sent SRQ/PROP with request as 0x" + decodedParameter.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(prop1.dStartTime, Units._Second));
                                                            prop2 = ObjComm.objhelper.GetExpectedLastQIMessage(qiPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST_HEADER, randomSrqPropHeaders[2], -1);
                                                            if (prop2 != null && prop2.msgType == MsgType.SpecificRequest)
                                                            {
                                                                lstSRQreq.Add(prop2);
                                                                decodedParameter = ObjComm.objhelper.GetQIdecodedElement(prop2.iMsgElements, MsgDecodedEnum.REQUEST_HEADER);
                                                                // Same range check for the third PROP packet.
                                                                if (decodedParameter != null && decodedParameter.DecodedVal >= 0xF0 && decodedParameter.DecodedVal <= 0xff)
                                                                {
                                                                    PTXseq.UpdateTestDesc("Tester sent SRQ/PROP with request as 0x" + decodedParameter.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(prop2.dStartTime, Units._Second));
                                                                    prop3 = ObjComm.objhelper.GetExpectedLastQIMessage(qiPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST_HEADER, randomSrqPropHeaders[3], -1);
                                                                    if (prop3 != null && prop3.msgType == MsgType.SpecificRequest)
                                                                    {
                                                                        lstSRQreq.Add(prop3);
                                                                        decodedParameter = ObjComm.objhelper.GetQIdecodedElement(prop3.iMsgElements, MsgDecodedEnum.REQUEST_HEADER);
                                                                        // Same range check for the fourth PROP packet, the
                                                                        // last before SRQ/rep.
                                                                        if (decodedParameter != null && decodedParameter.DecodedVal >= 0xF0 && decodedParameter.DecodedVal <= 0xff)
                                                                        {
                                                                            PTXseq.UpdateTestDesc("Tester sent SRQ/PROP with request as 0x" + decodedParameter.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(prop3.dStartTime, Units._Second));
                                                                            // After the four PROP packets comes the last
                                                                            // header-5 SRQ, which the texts report as SRQ/rep.
                                                                            srqrep = ObjComm.objhelper.GetExpectedLastQIMessage(qiPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST_HEADER, 5, -1);
                                                                            if (srqrep != null && (srqrep.msgType == MsgType.SpecificRequest))
                                                                            {
                                                                                lstSRQreq.Add(srqrep);
                                                                                QIMsgElement decodedParaval = ObjComm.objhelper.GetQIdecodedElement(srqrep.iMsgElements, MsgDecodedEnum.REQUEST_PARAMETER);
                                                                                // For this link the REQUEST_PARAMETER element, not
                                                                                // the header, must decode to 5; the text prints that
                                                                                // value in hex, as 0x5.
                                                                                if (decodedParaval != null && decodedParaval.DecodedVal == 5)
                                                                                {
                                                                                    PTXseq.UpdateTestDesc("Received SRQ/rep with request as 0x" + decodedParaval.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(srqrep.dStartTime, Units._Second));
                                                                                    // The four reserved links follow, with
                                                                                    // randomSrqReservedHeaders[0] to [3].
                                                                                    // ExecuteTestcase filled this list in the same run
                                                                                    // that stored the capture being judged.
                                                                                    reserved1 = ObjComm.objhelper.GetExpectedLastQIMessage(qiPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST_HEADER, randomSrqReservedHeaders[0], -1);
                                                                                    if (reserved1 != null && (reserved1.msgType == MsgType.SpecificRequest))
                                                                                    {
                                                                                        lstSRQreq.Add(reserved1);
                                                                                        decodedParameter = ObjComm.objhelper.GetQIdecodedElement(reserved1.iMsgElements, MsgDecodedEnum.REQUEST_HEADER);
                                                                                        // Reserved headers must decode strictly between 6
                                                                                        // and 240, so values 7 to 239 pass. A value of 6 or
                                                                                        // 0xF0 stops the chain with the desired-reserved1
                                                                                        // pending text.
                                                                                        if (decodedParameter != null && (decodedParameter.DecodedVal > 6 && decodedParameter.DecodedVal < 240))
                                                                                        {
                                                                                            PTXseq.UpdateTestDesc("Tester sent SRQ/reserved with request as 0x" + decodedParameter.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(reserved1.dStartTime, Units._Second));
                                                                                            reserved2 = ObjComm.objhelper.GetExpectedLastQIMessage(qiPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST_HEADER, randomSrqReservedHeaders[1], -1);

                                                                                            if (reserved2 != null && (reserved2.msgType == MsgType.SpecificRequest))
                                                                                            {
                                                                                                lstSRQreq.Add(reserved2);
                                                                                                decodedParameter = ObjComm.objhelper.GetQIdecodedElement(reserved2.iMsgElements, MsgDecodedEnum.REQUEST_HEADER);
                                                                                                // Same exclusive 6 to 240 range for the second
                                                                                                // reserved packet.
                                                                                                if (decodedParameter != null && (decodedParameter.DecodedVal > 6 && decodedParameter.DecodedVal < 240))
                                                                                                {
                                                                                                    PTXseq.UpdateTestDesc("Tester sent SRQ/reserved with request as 0x" + decodedParameter.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(reserved2.dStartTime, Units._Second));
                                                                                                    reserved3 = ObjComm.objhelper.GetExpectedLastQIMessage(qiPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST_HEADER, randomSrqReservedHeaders[2], -1);
                                                                                                    if (reserved3 != null && (reserved3.msgType == MsgType.SpecificRequest))
                                                                                                    {
                                                                                                        lstSRQreq.Add(reserved3);
                                                                                                        decodedParameter = ObjComm.objhelper.GetQIdecodedElement(reserved3.iMsgElements, MsgDecodedEnum.REQUEST_HEADER);
                                                                                                        // Same range check for the third reserved packet.
                                                                                                        if (decodedParameter != null && (decodedParameter.DecodedVal > 6 && decodedParameter.DecodedVal < 240))
                                                                                                        {
                                                                                                            PTXseq.UpdateTestDesc("Tester sent SRQ/reserved with request as 0x" + decodedParameter.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(reserved3.dStartTime, Units._Second));
                                                                                                            // reserved4 is overwritten here with the fourth
                                                                                                            // reserved packet; the PROP packet it held earlier
                                                                                                            // is already in lstSRQreq.
                                                                                                            reserved4 = ObjComm.objhelper.GetExpectedLastQIMessage(qiPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST_HEADER, randomSrqReservedHeaders[3], -1);
                                                                                                            if (reserved4 != null && (reserved4.msgType == MsgType.SpecificRequest))
                                                                                                            {
                                                                                                                lstSRQreq.Add(reserved4);
                                                                                                                decodedParameter = ObjComm.objhelper.GetQIdecodedElement(reserved4.iMsgElements, MsgDecodedEnum.REQUEST_HEADER);
                                                                                                                // Last range check; passing it means all ten packets
                                                                                                                // (fsk, four PROP, rep, four reserved) are in
                                                                                                                // lstSRQreq.
                                                                                                                if (decodedParameter != null && (decodedParameter.DecodedVal > 6 && decodedParameter.DecodedVal < 240))
                                                                                                                {
                                                                                                                    PTXseq.UpdateTestDesc("Tester sent SRQ/reserved with request as 0x" + decodedParameter.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(reserved4.dStartTime, Units._Second));
                                                                                                                    // PASS is set only at the end of the full chain, but
                                                                                                                    // the timing loop below calls UpdateTestResult on
                                                                                                                    // PTXseq again for each request.
                                                                                                                    PTXseq.UpdateTestResult(TestResult.PASS);
                                                                                                                    PTXseq.UpdateTestDesc("Tester sent the sequence of SRQ Packets");
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    // Reached when the fourth reserved packet was found
                                                                                                                    // but its decoded header is missing or outside 7 to
                                                                                                                    // 239.
                                                                                                                    PTXseq.UpdateTestDesc("Tester unable to send desired SRQ/reserved4, Verify the setup and rerun", -1);
                                                                                                                    PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                                                                }
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                // Reached when no SRQ with
                                                                                                                // randomSrqReservedHeaders[3] is found. The lookup
                                                                                                                // matches by header and takes the last one;
                                                                                                                // adjacency to the previous packet is not compared
                                                                                                                // in this method.
                                                                                                                PTXseq.UpdateTestDesc("SRQ/reserved4 is not sent next immediate to SRQ/reserved3", -1);
                                                                                                                PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                                                            }
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            // Third reserved packet found but its decoded header
                                                                                                            // is missing or out of range.
                                                                                                            PTXseq.UpdateTestDesc("Tester unable to send desired SRQ/reserved3, Verify the setup and rerun", -1);
                                                                                                            PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                                                        }
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        // No SRQ with randomSrqReservedHeaders[2] found in
                                                                                                        // the phase.
                                                                                                        PTXseq.UpdateTestDesc("SRQ/reserved3 is not sent next immediate to SRQ/reserved2", -1);
                                                                                                        PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                                                    }
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // Second reserved packet found but its decoded
                                                                                                    // header is missing or out of range.
                                                                                                    PTXseq.UpdateTestDesc("Tester unable to send desired SRQ/reserved2, Verify the setup and rerun", -1);
                                                                                                    PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // No SRQ with randomSrqReservedHeaders[1] found in
                                                                                                // the phase.
                                                                                                PTXseq.UpdateTestDesc("SRQ/reserved2 is not sent next immediate to SRQ/reserved1", -1);
                                                                                                PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // First reserved packet found but its decoded header
                                                                                            // is missing or outside 7 to 239.
                                                                                            PTXseq.UpdateTestDesc("Tester unable to send desired SRQ/reserved1, Verify the setup and rerun", -1);
                                                                                            PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // No SRQ with randomSrqReservedHeaders[0] found in
                                                                                        // the phase.
                                                                                        PTXseq.UpdateTestDesc("SRQ/reserved1 is not sent next immediate to SRQ/rep", -1);
                                                                                        PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // The header-5 packet exists, but its
                                                                                    // REQUEST_PARAMETER element is missing or does not
                                                                                    // decode to 5.
                                                                                    PTXseq.UpdateTestDesc("Tester unable to send desired SRQ/rep,Verify the setup and rerun", -1);
                                                                                    PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // No header-5 SRQ found in the phase.
                                                                                PTXseq.UpdateTestDesc("SRQ/rep is not sent next immediate to SRQ/PROP4", -1);
                                                                                PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // Packet with randomSrqPropHeaders[3] found, but its
                                                                            // decoded header is missing or outside 0xF0 to 0xFF.
                                                                            PTXseq.UpdateTestDesc("Tester unable to send desired SRQ/PROP4,Verify the setup and rerun", -1);
                                                                            PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // No SRQ with randomSrqPropHeaders[3] found in the
                                                                        // phase.
                                                                        PTXseq.UpdateTestDesc("SRQ/PROP4 is not sent next immediate to SRQ/PROP3", -1);
                                                                        PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Packet with randomSrqPropHeaders[2] found, but its
                                                                    // decoded header is missing or out of range.
                                                                    PTXseq.UpdateTestDesc("Tester unable to send desired SRQ/PROP3,Verify the setup and rerun", -1);
                                                                    PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // No SRQ with randomSrqPropHeaders[2] found in the
                                                                // phase.
                                                                PTXseq.UpdateTestDesc("SRQ/PROP3 is not sent next immediate to SRQ/PROP2", -1);
                                                                PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Packet with randomSrqPropHeaders[1] found, but its
                                                            // decoded header is missing or out of range.
                                                            PTXseq.UpdateTestDesc("Tester unable to send desired SRQ/PROP2, Verify the setup and rerun", -1);
                                                            PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // No SRQ with randomSrqPropHeaders[1] found in the
                                                        // phase.
                                                        PTXseq.UpdateTestDesc("SRQ/PROP2 is not sent next immediate to SRQ/PROP1", -1);
                                                        PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                    }
                                                }
                                                else
                                                {
                                                    // Packet with randomSrqPropHeaders[0] found, but its
                                                    // decoded header is missing or outside 0xF0 to 0xFF.
                                                    PTXseq.UpdateTestDesc("Tester unable to send desired SRQ/PROP1,Verify the setup and rerun", -1);
                                                    PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                                }
                                            }
                                            else
                                            {
                                                // No SRQ with randomSrqPropHeaders[0] found in the
                                                // phase, even though the text speaks of order.
                                                PTXseq.UpdateTestDesc("SRQ/PROP1 is not sent next immediate to SRQ/fsk", -1);
                                                PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                            }
                                        }
                                        else
                                        {
                                            // Header-3 packet found, but polarity or depth is
                                            // missing or not 0.
                                            PTXseq.UpdateTestDesc("Tester unable to send desired SRQ/fsk,Verify the setup and rerun", -1);
                                            PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                        }
                                    }
                                    else
                                    {
                                        // Header-3 packet found, but its decoded header element is
                                        // missing or not 3.
                                        PTXseq.UpdateTestDesc("Tester unable to send SRQ/fsk , Verify the setup and rerun", -1);
                                        PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                    }
                                }
                                else
                                {
                                    // No header-3 SRQ found in the phase.
                                    PTXseq.UpdateTestDesc("Tester unable to send SRQ/fsk , Verify the setup and rerun", -1);
                                    PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                }
                            }
                            else
                            {
                                // No header-2 SRQ found, so the chain is not walked and lstSRQreq
                                // stays empty.
                                PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                PTXseq.UpdateTestDesc("Tester unable to send SRQ/rpr packet, Verify the setup and rerun");
                            }
                            #region TD_8_3_26 : Verify SRQ/en packet

                            // Runs whatever happened in the chain: the SRQ with header 0 is looked
                            // up directly in the phase messages.
                            srqEN = ObjComm.objhelper.GetExpectedQIMessage(qiPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST_HEADER, 0);
                            if (srqEN != null)
                            {
                                QIMsgElement decodedPara = ObjComm.objhelper.GetQIdecodedElement(srqEN.iMsgElements, MsgDecodedEnum.PARAMETER_3);
                                // The third parameter must decode to 2 for PASS, and any other
                                // value fails; for example, 2 gives PASS and 1 gives FAIL.
                                if (decodedPara.DecodedVal == 2)
                                    PTXSRQ_tmo.UpdateTestResult(TestResult.PASS);
                                else
                                    PTXSRQ_tmo.UpdateTestResult(TestResult.FAIL);

                                PTXSRQ_tmo.UpdateTestDesc("Tester sent SRQ_en with parameter as " + decodedPara.DecodedVal.ToString());
                                // Ties the SRQ/en verdict to that packet's index and timing in the
                                // trace.
                                ModuleHelper.Map_TestResult_Index_Timing(PTXSRQ_tmo, srqEN.GlobalPktIndex, srqEN.dStartTime, srqEN.dStopTime);
                            }
                            else
                            {
                                // The phase was found through a header-0 SRQ, yet this direct
                                // lookup returned nothing; the result is pending.
                                PTXSRQ_tmo.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                PTXSRQ_tmo.UpdateTestDesc("Tester unable to send SRQ/en data packet, Verify the setup and rerun.");
                            }
                            // Response limits come from a fresh QIProtocolTimeParams;
                            // t_Response_min and t_Response_max bound each measured delay.
                            QIProtocolTimeParams prototimeParams = new QIProtocolTimeParams();
                            double protoresdelay = 0;
                            
                            // Iterates over whatever lstSRQreq holds, from none to ten entries, so
                            // the packets of a chain that stopped early are still timed, and an
                            // empty list skips the loop.
                            for (int i = 0; i < lstSRQreq.Count; i++)
                            {
                                // The response is searched for in the whole capture
                                // (qIvalidationhelper.qIMsgs), not only in the negotiation phase.
                                QIMsg PowerControlrspmsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, lstSRQreq[i], MsgDecodedEnum.DISAPATCH);
                                if (PowerControlrspmsg != null)
                                {
                                    // A response the decoder could not classify sets FAIL and ends
                                    // the loop, so the requests after it are not timed.
                                    if (PowerControlrspmsg.msgType == MsgType.QI_NOT_KNOWN)
                                    {
                                        PTXseq.UpdateTestResult(TestResult.FAIL);
                                        PTXseq.UpdateTestDesc("Response obtained for SRQ packet is " + PowerControlrspmsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(lstSRQreq[i].dStartTime, Units._Second));
                                        break;
                                    }

                                    // A loop-local decode of the request header, used only to
                                    // print it in hex.
                                    QIMsgElement decodedParameter = ObjComm.objhelper.GetQIdecodedElement(lstSRQreq[i].iMsgElements, MsgDecodedEnum.REQUEST_HEADER);
                                    PTXseq.UpdateTestDesc("Response for SRQ packet with request as 0x" + decodedParameter.ParamValue.ToString("X") + " is " + PowerControlrspmsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(lstSRQreq[i].dStartTime, Units._Second));

                                    // The delay runs from the end of the request to the start of
                                    // the response. For example, a stop at 1.200 and a response
                                    // start at 1.205 give 0.005, which passes only if it lies
                                    // within t_Response_min to t_Response_max inclusive.
                                    protoresdelay = PowerControlrspmsg.dStartTime - lstSRQreq[i].dStopTime;
                                    // Each timed request sets PTXseq again, so the chain verdict
                                    // set earlier is followed by one call per request;
                                    // QITestResult decides how these calls combine.
                                    if (protoresdelay >= prototimeParams.t_Response_min && protoresdelay <= prototimeParams.t_Response_max)
                                        PTXseq.UpdateTestResult(TestResult.PASS);
                                    else
                                        PTXseq.UpdateTestResult(TestResult.FAIL);

                                    // Records the measured delay next to the request's start time,
                                    // so each timing verdict can be traced.
                                    PTXseq.UpdateTestDesc("T_response for SRQ packet is " + ModuleHelper.FormatTime(protoresdelay, Units._Second) + " at " + ModuleHelper.FormatTime(lstSRQreq[i].dStartTime, Units._Second));
                                }
                                else
                                {
                                    // A missing response sets pending, and the loop moves on to
                                    // the next request.
                                    PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                    PTXseq.UpdateTestDesc("Response is not observed for SRQ packet,Verify the setup and rerun.");
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            // Fewer than 12 SRQ packets in the phase: the chain, SRQ/en and timing
                            // checks do not run.
                            PTXseq.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                            PTXseq.UpdateTestDesc("Tester unable to send SRQ's sequence, Verify the setup and rerun.");
                        }
                        // Both sub-results are attached on either branch of the 12-packet check.
                        qITest.AddTest(PTXseq);
                        qITest.AddTest(PTXSRQ_tmo);
                    }
                    else
                    {
                        // The phase was found but holds fewer than 30 messages.
                        PTXNeg.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                        PTXNeg.UpdateTestDesc("BSUT unable to enter into Negotiation phase with atleat 16 responses", -1);
                        qITest.AddTest(PTXNeg);
                    }
                }
                else
                {
                    // No negotiation phase containing a header-0 SRQ was found, so only PTXNeg is
                    // reported.
                    PTXNeg.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                    PTXNeg.UpdateTestDesc("BSUT could not enter into negotiation Phase with SRQ/en packet, Verify the setup and rerun.", -1);
                    qITest.AddTest(PTXNeg);
                }
            }
            catch (Exception excp)
            {
                // Logs the test id, method name and exception text as an error. No result is set
                // here.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + excp);
            }
            // bRet is never changed, so false is returned; the verdict is carried in qITest.
            return bRet;
        }

        #endregion Public Methods

        #region Public properties

        /// <summary>
        /// ExecuteTestcase appends captures here and ValidateTest reads index 0; assigning a new
        /// list replaces all stored captures.
        /// </summary>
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

        #endregion Public properties

        #region Private Member function

        /// <summary>
        /// Builds what waitforvalidMsgs in ExecuteTestcase waits for: one SRQ element decoded as
        /// DISAPATCH, with texts for the found and not-yet-found cases. A new object is made on
        /// each call.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatus = new List<StatusMessageElement>();
            // The arguments false and 1 are passed to StatusMessageElement as they stand.
            StatusMessageElement statusMsg = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.DISAPATCH);
            statusMsg.strReceivedExpData = "Tester sent sequence of SRQ data packets.";
            // Shown while waiting, prompting the user to adjust the coil until the SRQ traffic is
            // seen.
            statusMsg.strNotreceivedExpData = "Tester yet to send sequence of SRQ data packets, please adjust the coil!";
            lstStatus.Add(statusMsg);
            // Wraps the single element; the 1 is passed to StatusMessage as is.
            return new StatusMessage(lstStatus, 1);
        }

        #endregion Private Member function
    }
}
