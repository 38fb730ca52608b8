/*
 * Runs a negotiation-phase test on the HCP coil that sends six SRQ_rpr packets in a row and then
 * checks each packet and its reply in the capture. The first four packets carry request values
 * from getRandomSrqRequest, the last two values from getUnsupportedSRQPropPacketList.
 * ExecuteTestcase fills both value lists that validation later searches for, so it must run first.
 * ValidateTest() passes the first stored capture to ValidateTest(qITest, helper). That check walks
 * the six packets in send order, and the first packet it cannot find stops the walk and marks the
 * sequence TEST_ERROR. Four result rows are reported, or only the negotiation row when no
 * negotiation phase is found.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_25_TEST_PTX_CPX_NEG_S08_SRP_007 : iTestCase
    {
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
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

        /// <summary>
        /// Holds the four request values placed in the first four packets. ValidateTest reads
        /// indexes 0 to 3, so the list needs at least four entries.
        /// </summary>
        List<byte> randomSrqReservedHeaders = new List<byte>();
        /// <summary>
        /// Holds the two request values placed in the fifth and sixth packets. ExecuteTestcase
        /// checks that there are at least two, and ValidateTest() reads the count again to tell a
        /// skipped run from a missing capture.
        /// </summary>
        List<byte> randomSrqPropHeaders = new List<byte>();
        /// <summary>
        /// Takes the shared tester object from GetTesterCommCfgObject and starts an empty capture
        /// list that ExecuteTestcase appends to.
        /// </summary>
        public TD_8_3_25_TEST_PTX_CPX_NEG_S08_SRP_007()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bIsPassed = false;
            ObjComm.Start_Service(testCase.TestId);

            // Asks for two values. With fewer than two, nothing is built or sent and the case is
            // marked PASS in the else branch.
            randomSrqPropHeaders = ObjComm.objhelper.getUnsupportedSRQPropPacketList(QIHelper.supportedSRQProps, 2);
            if (randomSrqPropHeaders.Count > 1)
            {
                List<byte> arbitrarySRQpacket = new List<byte>();
                // Fetched only after the count check passes, so in the skipped case this list
                // stays empty.
                randomSrqReservedHeaders = ObjComm.objhelper.getRandomSrqRequest(4);
                // One generator fills the fourth byte of all six entries; Next(0, 255) gives
                // values 0 through 254.
                Random rnd = new Random();
                // Each entry is four bytes: the SRQ_rpr type byte, the constant 2, the request
                // value and a random byte. Example: for value h and random byte r, the entry is
                // SRQ_rpr, 2, h, r. The four random-request entries go first.
                for (int i = 0; i < 4; i++)
                {
                    arbitrarySRQpacket.Add((byte)MsgType.SRQ_rpr);
                    arbitrarySRQpacket.Add((byte)2);
                    arbitrarySRQpacket.Add(randomSrqReservedHeaders[i]);
                    arbitrarySRQpacket.Add((byte)rnd.Next(0, 255));
                }

                // The two values from getUnsupportedSRQPropPacketList follow, giving six entries
                // and 24 bytes in total.
                for (int i = 0; i < 2; i++)
                {
                    arbitrarySRQpacket.Add((byte)MsgType.SRQ_rpr);
                    arbitrarySRQpacket.Add((byte)2);
                    arbitrarySRQpacket.Add(randomSrqPropHeaders[i]);
                    arbitrarySRQpacket.Add((byte)rnd.Next(0, 255));
                }
                // Selection is checked only after the packet list is built. An unselected case
                // sends nothing and stores no capture, but still reaches Stop_Service.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // Passes test number 25 and the 24-byte list; the 6 here equals the number of
                    // entries built above.
                    ObjComm.StartTestCase_V_1_3(25, CoilType.HCP_Coil, SectionID.Negotiation, false, true, arbitrarySRQpacket, true, 6, true);
                    // Ping, then WaitFor(500), then remove run in this order before the capture is
                    // collected.
                    ObjComm.Pol_UserInteractions(TestAction.UserAction_Ping, CoilType.HCP_Coil, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.UserAction_Remove, CoilType.HCP_Coil, true);
                    // Waits with 180 where the other test passes a named delay. AddStatusMsgs
                    // supplies the prompt that watches for SRQ_rpr packets.
                    ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // The capture is stored as the first helper, which ValidateTest() reads at
                    // index 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
                }
            }
            else
            {
                // With fewer than two values the case is set to PASS, not TEST_ERROR, and no
                // capture is stored; ValidateTest() then leaves this result in place.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("BSUT does not supports atleast 2 SRQ/Prop packets", -1);
            }
            // Stop_Service runs after the selected, the unselected and the skipped paths alike.
            ObjComm.Stop_Service(testCase.TestId);
            return bIsPassed;
        }
        public bool ValidateTest()
        {
            bool bIsPassed = false;
            if (!ModuleHelper.IsManualMode)
            {
                #region Validation
                // An empty list means no capture was stored. For an unselected case the result
                // becomes Test_Error; with too few proprietary headers the result is kept.
                if (qIvalidationhelpers.Count > 0)
                {
                    // The detailed check adds its rows to the case's result object. The case's
                    // overall result is then re-applied through UpdateTestResult.
                    bIsPassed = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (randomSrqPropHeaders.Count > 1)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
                #endregion Validation
            }
            return bIsPassed;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // bIsPassed is never set to true in this method, so callers read the outcome from the
            // rows added to qITest.
            bool bIsPassed = false;
            try
            {
                #region Logic
                // The four rows are numbered 1 to 4 and are all added together at the end of the
                // branch where a phase is found.
                QITestResult qITestNegotiation = new QITestResult("TD_8_3_25 : Verify Negotiation Phase", 1);
                QITestResult qITestpktSeq = new QITestResult("TD_8_3_25 : Verify the packet sequence", 2);
                QITestResult qITestResult = new QITestResult("TD_8_3_25 : Verify the inserted packets ", 3);
                QITestResult qITestResponseResult = new QITestResult("TD_8_3_25 : Verify Responses of the inserted packets ", 4);
                
                QIPhaseControl qiCurrentPhaseNegotiation;
                // Looks up the negotiation phase for SRQ_rpr. If it returns null, only the
                // negotiation row is reported, as TEST_ERROR.
                qiCurrentPhaseNegotiation = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper: qIvalidationhelper, Phase_Type.Negotiation_Phase, MsgType.SRQ_rpr);

                if (qiCurrentPhaseNegotiation != null)
                {
                    // The negotiation row passes as soon as a phase is found, before any packet in
                    // it is examined.
                    qITestNegotiation.UpdateTestResult(TestResult.PASS);

                    #region Packet Insertion
                    QIMsg expectedQImessageInsert1 = null;
                    QIMsg lastInsertedpktNfc = null;
                    QIMsg lastInsertedpktProp1 = null;

                    QIMsg lastInsertedpktProp2 = null;

                    QIMsg lastInsertedpktNfc1 = null;
                    QIMsg lastInsertedpktProp = null;
                    QIMsg lastInsertedpktProp11 = null;
                    // Requires an SRQ_rpr in the phase with Byte_4 request value 2 before any sent
                    // packet is searched. Without one, only the sequence row is updated, and the
                    // other two rows are turned into TEST_ERROR by the defaulting after the walk.
                    expectedQImessageInsert1 = ObjComm.objhelper.GetExpectedQIMessage(qiCurrentPhaseNegotiation.qIMsgs, MsgType.SRQ_rpr, MsgDecodedEnum.Byte_4_Request_Field_Value, 2.0);
                    if (expectedQImessageInsert1 != null)
                    {
                        // Searches the phase for an SRQ_rpr whose Byte_4 value equals the first
                        // random request value. The result must be non-null and of type SRQ_rpr to
                        // count.
                        lastInsertedpktNfc = ObjComm.objhelper.GetExpectedLastQIMessage(qiCurrentPhaseNegotiation.qIMsgs, MsgType.SRQ_rpr, MsgDecodedEnum.Byte_4_Request_Field_Value, randomSrqReservedHeaders[0], -1);
                        if (lastInsertedpktNfc != null && lastInsertedpktNfc.msgType == MsgType.SRQ_rpr)
                        {
                            //Reserved for futurre use request fild values
                            QIMsgElement ReservedReq1 = ObjComm.objhelper.GetQIdecodedElement(lastInsertedpktNfc.iMsgElements, MsgDecodedEnum.Byte_4_Request_Field_Value);
                            if (ReservedReq1.DecodedVal >= 0 && ReservedReq1.DecodedVal <= 6 && ReservedReq1.DecodedVal >= 240 && ReservedReq1.DecodedVal <= 255)
                            {
                                qITestResult.UpdateTestResult(TestResult.TEST_ERROR);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                            }
                            // The description shows ParamValue in hex and the packet's start time
                            // in milliseconds.
                            qITestResult.UpdateTestDesc("Tester sent SRQ data packet with request field as 0x" + ReservedReq1.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(lastInsertedpktNfc.dStartTime, Units.MILLI_SEC));
                            //validating Response
                            QIMsg Prop1Response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, lastInsertedpktNfc, MsgDecodedEnum.Byte_3_Request_Field_Value);
                            // Grades the reply found by Byte_3_Request_Field_Value: NAK passes and
                            // ACK, ACK_Complete or EPP_ATN fail. Any other type leaves the row as
                            // it was, and a missing reply sets TEST_ERROR. All six packets update
                            // this same response row.
                            if (Prop1Response != null)
                            {
                                if (Prop1Response.msgType == MsgType.NAK)
                                    qITestResponseResult.UpdateTestResult(TestResult.PASS);
                                else if (Prop1Response.msgType == MsgType.ACK || Prop1Response.msgType == MsgType.ACK_Complete || Prop1Response.msgType == MsgType.EPP_ATN)
                                {
                                    qITestResponseResult.UpdateTestResult(TestResult.FAIL);
                                }
                                qITestResponseResult.UpdateTestDesc("Response for SRQ_1 packet is " + Prop1Response.msgType.ToString());
                            }
                            else
                            {
                                qITestResponseResult.UpdateTestResult(TestResult.TEST_ERROR);
                                qITestResponseResult.UpdateTestDesc("No response was generated for SRQ_1 packet, verify the setup and rerun");
                            }
                            // Second random request value. It is only searched once the first
                            // packet was found, so each search depends on all earlier ones.
                            lastInsertedpktNfc1 = ObjComm.objhelper.GetExpectedLastQIMessage(qiCurrentPhaseNegotiation.qIMsgs, MsgType.SRQ_rpr, MsgDecodedEnum.Byte_4_Request_Field_Value, randomSrqReservedHeaders[1], -1);
                            if (lastInsertedpktNfc1 != null && lastInsertedpktNfc1.msgType == MsgType.SRQ_rpr)
                            {
                                //Reserved for futurre use request fild values
                                ReservedReq1 = ObjComm.objhelper.GetQIdecodedElement(lastInsertedpktNfc1.iMsgElements, MsgDecodedEnum.Byte_4_Request_Field_Value);
                                if (ReservedReq1.DecodedVal >= 0 && ReservedReq1.DecodedVal <= 6 && ReservedReq1.DecodedVal >= 240 && ReservedReq1.DecodedVal <= 255)
                                {
                                    qITestResult.UpdateTestResult(TestResult.TEST_ERROR);
                                }
                                else
                                {
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                }
                                qITestResult.UpdateTestDesc("Tester sent SRQ data packet with request field as 0x" + ReservedReq1.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(lastInsertedpktNfc1.dStartTime, Units.MILLI_SEC));
                                Prop1Response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, lastInsertedpktNfc1, MsgDecodedEnum.Byte_3_Request_Field_Value);
                                if (Prop1Response != null)
                                {
                                    if (Prop1Response.msgType == MsgType.NAK)
                                        qITestResponseResult.UpdateTestResult(TestResult.PASS);
                                    else if (Prop1Response.msgType == MsgType.ACK || Prop1Response.msgType == MsgType.ACK_Complete || Prop1Response.msgType == MsgType.EPP_ATN)
                                    {
                                        qITestResponseResult.UpdateTestResult(TestResult.FAIL);
                                    }
                                    qITestResponseResult.UpdateTestDesc("Response for SRQ_2 packet is " + Prop1Response.msgType.ToString());
                                    // The SRQ_2 reply is the only reply whose index and timing are
                                    // mapped onto the response row.
                                    ModuleHelper.Map_TestResult_Index_Timing(qITestResponseResult, Prop1Response.GlobalPktIndex, Prop1Response.dStartTime, Prop1Response.dStopTime);
                                    
                                }
                                else
                                {
                                    qITestResponseResult.UpdateTestResult(TestResult.TEST_ERROR);
                                    qITestResponseResult.UpdateTestDesc("No response was generated for SRQ_2 packet, verify the setup and rerun");
                                }
                                // Third random request value, graded the same way as the first
                                // two.
                                lastInsertedpktProp = ObjComm.objhelper.GetExpectedLastQIMessage(qiCurrentPhaseNegotiation.qIMsgs, MsgType.SRQ_rpr, MsgDecodedEnum.Byte_4_Request_Field_Value, randomSrqReservedHeaders[2], -1);
                                if (lastInsertedpktProp != null && lastInsertedpktProp.msgType == MsgType.SRQ_rpr)
                                {
                                    //Reserved for futurre use request fild values
                                    ReservedReq1 = ObjComm.objhelper.GetQIdecodedElement(lastInsertedpktProp.iMsgElements, MsgDecodedEnum.Byte_4_Request_Field_Value);
                                    if (ReservedReq1.DecodedVal >= 0 && ReservedReq1.DecodedVal <= 6 && ReservedReq1.DecodedVal >= 240 && ReservedReq1.DecodedVal <= 255)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.TEST_ERROR);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                    }
                                    qITestResult.UpdateTestDesc("Tester sent SRQ data packet with request field as 0x" + ReservedReq1.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(lastInsertedpktProp.dStartTime, Units.MILLI_SEC));
                                    Prop1Response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, lastInsertedpktProp, MsgDecodedEnum.Byte_3_Request_Field_Value);
                                    if (Prop1Response != null)
                                    {
                                        if (Prop1Response.msgType == MsgType.NAK)
                                            qITestResponseResult.UpdateTestResult(TestResult.PASS);
                                        else if (Prop1Response.msgType == MsgType.ACK || Prop1Response.msgType == MsgType.ACK_Complete || Prop1Response.msgType == MsgType.EPP_ATN)
                                        {
                                            qITestResponseResult.UpdateTestResult(TestResult.FAIL);
                                        }
                                        qITestResponseResult.UpdateTestDesc("Response for SRQ_3 packet is " + Prop1Response.msgType.ToString());
                                    }
                                    else
                                    {
                                        qITestResponseResult.UpdateTestResult(TestResult.TEST_ERROR);
                                        qITestResponseResult.UpdateTestDesc("No response was generated for SRQ_3 packet, verify the setup and rerun");
                                    }

                                    // Fourth and last random request value; finding it moves the
                                    // walk on to the two values from
                                    // getUnsupportedSRQPropPacketList.
                                    lastInsertedpktProp1 = ObjComm.objhelper.GetExpectedLastQIMessage(qiCurrentPhaseNegotiation.qIMsgs, MsgType.SRQ_rpr, MsgDecodedEnum.Byte_4_Request_Field_Value, randomSrqReservedHeaders[3], -1);
                                    if (lastInsertedpktProp1 != null && lastInsertedpktProp1.msgType == MsgType.SRQ_rpr)
                                    {
                                        //Reserved for futurre use request fild values
                                        ReservedReq1 = ObjComm.objhelper.GetQIdecodedElement(lastInsertedpktProp1.iMsgElements, MsgDecodedEnum.Byte_4_Request_Field_Value);
                                        if (ReservedReq1.DecodedVal >= 0 && ReservedReq1.DecodedVal <= 6 && ReservedReq1.DecodedVal >= 240 && ReservedReq1.DecodedVal <= 255)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.TEST_ERROR);
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                        }
                                        qITestResult.UpdateTestDesc("Tester sent SRQ data packet with request field as 0x" + ReservedReq1.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(lastInsertedpktProp1.dStartTime, Units.MILLI_SEC));
                                        Prop1Response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, lastInsertedpktProp1, MsgDecodedEnum.Byte_3_Request_Field_Value);
                                        if (Prop1Response != null)
                                        {
                                            if (Prop1Response.msgType == MsgType.NAK)
                                                qITestResponseResult.UpdateTestResult(TestResult.PASS);
                                            else if (Prop1Response.msgType == MsgType.ACK || Prop1Response.msgType == MsgType.ACK_Complete || Prop1Response.msgType == MsgType.EPP_ATN)
                                            {
                                                qITestResponseResult.UpdateTestResult(TestResult.FAIL);
                                            }
                                            qITestResponseResult.UpdateTestDesc("Response for SRQ_4 packet is " + Prop1Response.msgType.ToString());
                                        }
                                        else
                                        {
                                            qITestResponseResult.UpdateTestResult(TestResult.TEST_ERROR);
                                            qITestResponseResult.UpdateTestDesc("No response was generated for SRQ_4 packet, verify the setup and rerun");
                                        }
                                        // First value from getUnsupportedSRQPropPacketList. From
                                        // here on, a request value from 240 to 255 counts as PASS
                                        // and any other value as TEST_ERROR. Example: 0xF3 decodes
                                        // to 243, which is in range, so the row passes.
                                        lastInsertedpktProp2 = ObjComm.objhelper.GetExpectedLastQIMessage(qiCurrentPhaseNegotiation.qIMsgs, MsgType.SRQ_rpr, MsgDecodedEnum.Byte_4_Request_Field_Value, randomSrqPropHeaders[0], -1);
                                        if (lastInsertedpktProp2 != null && lastInsertedpktProp2.msgType == MsgType.SRQ_rpr)
                                        {
                                            ReservedReq1 = ObjComm.objhelper.GetQIdecodedElement(lastInsertedpktProp2.iMsgElements, MsgDecodedEnum.Byte_4_Request_Field_Value);
                                            if (ReservedReq1.DecodedVal >= 240 && ReservedReq1.DecodedVal <= 255)
                                            {
                                                qITestResult.UpdateTestResult(TestResult.PASS);
                                            }
                                            else
                                            {
                                                qITestResult.UpdateTestResult(TestResult.TEST_ERROR);
                                            }
                                            qITestResult.UpdateTestDesc("Tester sent SRQ data packet with request field as 0x" + ReservedReq1.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(lastInsertedpktProp2.dStartTime, Units.MILLI_SEC));
                                            Prop1Response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, lastInsertedpktProp2, MsgDecodedEnum.Byte_3_Request_Field_Value);
                                            if (Prop1Response != null)
                                            {
                                                if (Prop1Response.msgType == MsgType.NAK)
                                                    qITestResponseResult.UpdateTestResult(TestResult.PASS);
                                                else if (Prop1Response.msgType == MsgType.ACK || Prop1Response.msgType == MsgType.ACK_Complete || Prop1Response.msgType == MsgType.EPP_ATN)
                                                {
                                                    qITestResponseResult.UpdateTestResult(TestResult.FAIL);
                                                }
                                                qITestResponseResult.UpdateTestDesc("Response for SRQ_5 packet is " + Prop1Response.msgType.ToString());
                                            }
                                            else
                                            {
                                                qITestResponseResult.UpdateTestResult(TestResult.TEST_ERROR);
                                                qITestResponseResult.UpdateTestDesc("No response was generated for SRQ_5 packet, verify the setup and rerun");
                                            }

                                            // Second value from getUnsupportedSRQPropPacketList;
                                            // finding it completes the six-packet walk.
                                            lastInsertedpktProp11 = ObjComm.objhelper.GetExpectedLastQIMessage(qiCurrentPhaseNegotiation.qIMsgs, MsgType.SRQ_rpr, MsgDecodedEnum.Byte_4_Request_Field_Value, randomSrqPropHeaders[1], -1);
                                            if (lastInsertedpktProp11 != null && lastInsertedpktProp11.msgType == MsgType.SRQ_rpr)
                                            {
                                                ReservedReq1 = ObjComm.objhelper.GetQIdecodedElement(lastInsertedpktProp11.iMsgElements, MsgDecodedEnum.Byte_4_Request_Field_Value);
                                                if (ReservedReq1.DecodedVal >= 240 && ReservedReq1.DecodedVal <= 255)
                                                {
                                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                                    // The sequence row passes only here: the sixth
                                                    // packet was found and its value is between 240 and
                                                    // 255. Both the sequence row and the inserted-packet
                                                    // row get that packet's index and timing.
                                                    qITestpktSeq.UpdateTestResult(TestResult.PASS);
                                                    ModuleHelper.Map_TestResult_Index_Timing(qITestpktSeq, lastInsertedpktProp11.GlobalPktIndex, lastInsertedpktProp11.dStartTime, lastInsertedpktProp11.dStopTime);
                                                    
                                                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult, lastInsertedpktProp11.GlobalPktIndex, lastInsertedpktProp11.dStartTime, lastInsertedpktProp11.dStopTime);
                                                    
                                                }
                                                else
                                                {
                                                    // When the sixth packet's value is out of range, the
                                                    // sequence row is not updated, so the defaulting
                                                    // after the walk turns it into TEST_ERROR if it is
                                                    // still NOT_TESTED.
                                                    qITestResult.UpdateTestResult(TestResult.TEST_ERROR);
                                                }
                                                qITestResult.UpdateTestDesc("Tester sent SRQ data packet with request field as 0x" + ReservedReq1.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(lastInsertedpktProp11.dStartTime, Units.MILLI_SEC));
                                                Prop1Response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, lastInsertedpktProp11, MsgDecodedEnum.Byte_3_Request_Field_Value);
                                                if (Prop1Response != null)
                                                {
                                                    if (Prop1Response.msgType == MsgType.NAK)
                                                        qITestResponseResult.UpdateTestResult(TestResult.PASS);
                                                    else if (Prop1Response.msgType == MsgType.ACK || Prop1Response.msgType == MsgType.ACK_Complete || Prop1Response.msgType == MsgType.EPP_ATN)
                                                    {
                                                        qITestResponseResult.UpdateTestResult(TestResult.FAIL);
                                                    }
                                                    qITestResponseResult.UpdateTestDesc("Response for SRQ_6 packet is " + Prop1Response.msgType.ToString());
                                                }
                                                else
                                                {
                                                    qITestResponseResult.UpdateTestResult(TestResult.TEST_ERROR);
                                                    qITestResponseResult.UpdateTestDesc("No response was generated for SRQ_6 packet, verify the setup and rerun");
                                                }
                                            }
                                            else
                                            {
                                                // When a packet is missing from the walk, both the
                                                // sequence row and the inserted-packet row become
                                                // TEST_ERROR. The same handling repeats at each
                                                // earlier level, so later packets are never
                                                // searched.
                                                qITestpktSeq.UpdateTestResult(TestResult.TEST_ERROR);
                                                qITestResult.UpdateTestResult(TestResult.TEST_ERROR);
                                                qITestResult.UpdateTestDesc("Tester unable to send sequence of messages, Verify the setup and rerun");
                                            }
                                        }
                                        else
                                        {
                                            qITestpktSeq.UpdateTestResult(TestResult.TEST_ERROR);
                                            qITestResult.UpdateTestResult(TestResult.TEST_ERROR);
                                            qITestResult.UpdateTestDesc("Tester unable to send sequence of messages, Verify the setup and rerun");
                                        }
                                    }
                                    else
                                    {
                                        qITestpktSeq.UpdateTestResult(TestResult.TEST_ERROR);
                                        qITestResult.UpdateTestResult(TestResult.TEST_ERROR);
                                        qITestResult.UpdateTestDesc("Tester unable to send sequence of messages, Verify the setup and rerun");
                                    }
                                }
                                else
                                {
                                    qITestpktSeq.UpdateTestResult(TestResult.TEST_ERROR);
                                    qITestResult.UpdateTestResult(TestResult.TEST_ERROR);
                                    qITestResult.UpdateTestDesc("Tester unable to send sequence of messages, Verify the setup and rerun");
                                }
                            }
                            else
                            {
                                qITestpktSeq.UpdateTestResult(TestResult.TEST_ERROR);
                                qITestResult.UpdateTestResult(TestResult.TEST_ERROR);
                                qITestResult.UpdateTestDesc("Tester unable to send sequence of messages, Verify the setup and rerun");
                            }
                        }
                        else
                        {
                            qITestpktSeq.UpdateTestResult(TestResult.TEST_ERROR);
                            qITestResult.UpdateTestResult(TestResult.TEST_ERROR);
                            qITestResult.UpdateTestDesc("Tester unable to send sequence of messages, Verify the setup and rerun");
                        }
                    }
                    else
                    {
                        // Without the SRQ_rpr with value 2, only the sequence row gets a
                        // description; the other rows are left to the defaulting below.
                        qITestpktSeq.UpdateTestResult(TestResult.TEST_ERROR);
                        qITestpktSeq.UpdateTestDesc("Tester unable to send SRQ/rpr packet, Verify the setup and rerun.");
                    }
                    #endregion Packet Insertion
                    // Any row still NOT_TESTED is reported as TEST_ERROR. TestResult is set
                    // directly here instead of through UpdateTestResult.
                    if (qITestNegotiation.TestResult == TestResult.NOT_TESTED)
                        qITestNegotiation.TestResult = TestResult.TEST_ERROR;
                    if (qITestpktSeq.TestResult == TestResult.NOT_TESTED)
                        qITestpktSeq.TestResult = TestResult.TEST_ERROR;
                    if (qITestResult.TestResult == TestResult.NOT_TESTED)
                        qITestResult.TestResult = TestResult.TEST_ERROR;
                    if (qITestResponseResult.TestResult == TestResult.NOT_TESTED)
                        qITestResponseResult.TestResult = TestResult.TEST_ERROR;
                    // Rows are added in their numbered order, 1 to 4.
                    qITest.AddTest(qITestNegotiation);
                    qITest.AddTest(qITestpktSeq);
                    qITest.AddTest(qITestResult);
                    qITest.AddTest(qITestResponseResult);
                }
                else
                {
                    qITestNegotiation.UpdateTestResult(TestResult.TEST_ERROR);
                    qITestNegotiation.UpdateTestDesc("BSUT could not able to enter into Negotiation phase with expected messages, Verify the setup and rerun.");
                    qITest.AddTest(qITestNegotiation);
                }
                #endregion Logic
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id, for example an index past the end of a
                // value list. Rows not yet added to qITest are lost, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ShowInMessageBox, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bIsPassed;
        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();

            // The prompt watches for SRQ_rpr packets keyed by Byte_3_Request_Field_Value, where
            // the other test keys on Byte_4. It holds one element, and the StatusMessage is built
            // with 1.
            StatusMessageElement statusMsg = new StatusMessageElement(MsgType.SRQ_rpr,
                                                                      false,
                                                                      1,
                                                                      MsgDecodedEnum.Byte_3_Request_Field_Value);
            statusMsg.strReceivedExpData = "Tester sent sequence of SRQ data packets.";
            statusMsg.strNotreceivedExpData = "Tester yet to send sequence of SRQ data packets, please adjust the coil!";
            statusMsgElements.Add(statusMsg);
            return (new StatusMessage(statusMsgElements, 1));
        }
    }
}
