/*
 * Checks decoded QI packets that the tester sent against the field values a test expects, and
 * records the verdict on a QITestResult. Each Verify method takes one decoded message. When the
 * message is present, it first ties the result to the packet's global index and start and stop
 * times through ModuleHelper.Map_TestResult_Index_Timing. It then looks up each requested field
 * with GetQIdecodedElement and writes PASS or FAIL, plus a description giving the value seen and
 * the value expected. A negative expected value, usually the default -1, means "do not check this
 * field", so callers pass only the fields they care about. The verdict travels only through the
 * QITestResult, and VerifyFODPacket also reads the shared TeldeVio.QIHelper.QIAppmode.
 */
using System;
using System.Xml.Serialization;
using AppFrameWork;



namespace QiDataModel
{
    public partial class QI_Helper
    {
        /// <summary>
        /// Verifies the Reserved, Type and FOD_Value fields of an FOD packet, skipping any field
        /// whose expected value is negative. For example, VerifyFODPacket(t, msg, Reserved: 0,
        /// FOD_Value: 5) checks Reserved against 0 and FOD_Value against 5, and leaves Type
        /// unchecked. A null message is reported as FAIL with a hint to check the setup.
        /// </summary>
        public int VerifyFODPacket(QITestResult testobj, TeldeVio.QIMsg qIMsg, int Reserved = -1, int Type = -1, int FOD_Value = -1)
        {
            // res is assigned only here, so the method returns -1 on every path; callers must read
            // the outcome from testobj, not from the return value.
            int res = -1;

            // Every field lookup below reads qIMsg.iMsgElements, so the whole check sits inside
            // this null test.
            if (qIMsg != null)
            {
                // Ties the result to this packet's index and timing before any verdict is written,
                // so the PASS or FAIL calls below refer to this packet.
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime,qIMsg.dStopTime);

                // Check for Reserved 0x0
                if (Reserved >= 0)
                {
                    // Finds the decoded Reserved element by its enum tag and compares its
                    // ParamValue; the field checks in this file all compare ParamValue, while
                    // VerifySpecificRequest matches the request byte itself on DecodedVal.
                    TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum._RESERVED_);
                    if (qIMsgElement != null && qIMsgElement.ParamValue == Reserved)
                    {
                        // The description repeats the actual and expected values in decimal, so a
                        // matching Reserved of 0 reads "Tester set field :0 Expected : 0".
                        testobj.UpdateTestResult(TestResult.PASS);
                        testobj.UpdateTestDesc("Tester initiated Reserved field , Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected : " + Reserved.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Reserved field, Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected:" + Reserved.ToString());
                    }
                }

                #region "Check 1 through 3 byte of data packet 0x00"
                // In the listed test-case modes (TC3A1, TC6A1, TC7A1, TC8A1, TC10A1, TC11A1,
                // TC12A1) the type is read from the Type_20 element; every other mode reads it
                // from _MODE_. TC12A1 sits outside the inner parentheses, but the whole condition
                // is a chain of ORs, so that grouping does not change the outcome.
                if ((TeldeVio.QIHelper.QIAppmode == QIAppMode.TC3A1 || TeldeVio.QIHelper.QIAppmode == QIAppMode.TC6A1
                || TeldeVio.QIHelper.QIAppmode == QIAppMode.TC7A1 || TeldeVio.QIHelper.QIAppmode == QIAppMode.TC11A1
                || TeldeVio.QIHelper.QIAppmode == QIAppMode.TC8A1 || TeldeVio.QIHelper.QIAppmode == QIAppMode.TC10A1) || TeldeVio.QIHelper.QIAppmode == QIAppMode.TC12A1)
                {
                    // Check for Type
                    if (Type >= 0)
                    {
                        // Type_20 is the element compared against Type in the listed modes; the
                        // comparison and messages are the same as in the other branch, and only
                        // the source element differs.
                        TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.Type_20);
                        if (qIMsgElement != null && qIMsgElement.ParamValue == Type)
                        {
                            testobj.UpdateTestResult(TestResult.PASS);
                            testobj.UpdateTestDesc("Tester initiated Type field , Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected : " + Type.ToString());
                        }
                        else
                        {
                            testobj.UpdateTestResult(TestResult.FAIL);
                            testobj.UpdateTestDesc("Tester initiated invalid Type field, Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected:" + Type.ToString());
                        }
                    }
                }
                else
                {
                    // Outside the listed modes the same Type value is compared against the _MODE_
                    // element, which is the element VerifyRPP reads for its mode check.
                    if (Type >= 0)
                    {
                        TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum._MODE_);
                        if (qIMsgElement != null && qIMsgElement.ParamValue == Type)
                        {
                            testobj.UpdateTestResult(TestResult.PASS);
                            testobj.UpdateTestDesc("Tester initiated Type field , Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected : " + Type.ToString());
                        }
                        else
                        {
                            testobj.UpdateTestResult(TestResult.FAIL);
                            // The null-conditional here means that a missing _MODE_ element leaves
                            // the actual value in the description empty.
                            testobj.UpdateTestDesc("Tester initiated invalid Type field, Tester set field :" + qIMsgElement?.ParamValue.ToString() + " Expected:" + Type.ToString());
                        }
                    }
                }
                #endregion
                #region "Check 4 through 5 byte of data packet Value of FOD"
                // A non-negative FOD_Value is compared against the FOD_Value_0xFF element. When
                // FOD_Value is skipped, the else branch records PASS, so a call that checks only
                // Reserved or Type still ends with a PASS call after those verdicts.
                if (FOD_Value >= 0)
                {
                    TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.FOD_Value_0xFF);
                    if (qIMsgElement != null && qIMsgElement.ParamValue == FOD_Value)
                    {
                        testobj.UpdateTestResult(TestResult.PASS);
                        testobj.UpdateTestDesc("Tester initiated FOD_Value field , Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected : " + FOD_Value.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid FOD_Value field, Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected:" + FOD_Value.ToString());
                    }
                }
                else
                    testobj.UpdateTestResult(TestResult.PASS);

                #endregion
            }
            else
            {
                // A null message is reported as the tester not sending the FOD packet, and no
                // index or timing is mapped because there is no packet to point at.
                testobj.UpdateTestResult(TestResult.FAIL);
                testobj.UpdateTestDesc("Tester failed to send FOD Packet , verify setup and rerun.");
            }
            return res;
        }

        /// <summary>
        /// Verifies the segment and CRC fields of a WPID packet, each skipped when its expected
        /// value is negative. Values are printed in hexadecimal: a segment of 10 against an
        /// expected 11 reads "Tester set field : 0xA Expected:B", because the mismatch text puts no
        /// 0x before the expected value.
        /// </summary>
        public int VerifyWPIDPacket(QITestResult testobj, TeldeVio.QIMsg qIMsg, int WPIDSegment = -1, int CRC = -1)
        {
            int res = -1;

            if (qIMsg != null)
            {
                // Maps index and timing before the checks, as the other verifiers do; the same
                // mapping is repeated after the checks below.
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);

                // Check for WPIDSegment
                if (WPIDSegment >= 0)
                {
                    // The FAIL branch is an else-if that also requires a non-null element, so when
                    // the decoded packet has no WPIDSegment element, neither PASS nor FAIL is
                    // recorded for this field.
                    TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.WPIDSegment);
                    if (qIMsgElement != null && qIMsgElement.ParamValue == WPIDSegment)
                    {
                        testobj.UpdateTestResult(TestResult.PASS);
                        testobj.UpdateTestDesc("Tester initiated WPIDSegment field , Tester set field : 0x" + qIMsgElement.ParamValue.ToString("X") + " Expected : 0x" + WPIDSegment.ToString("X"));
                    }
                    else if (qIMsgElement != null && qIMsgElement.ParamValue != WPIDSegment)
                    {
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid WPIDSegment field, Tester set field : 0x" + qIMsgElement.ParamValue.ToString("X") + " Expected:" + WPIDSegment.ToString("X"));
                    }
                }
                // Check for CRC
                if (CRC >= 0)
                {
                    // CRC follows the same pattern: a missing CRC element leaves the result
                    // untouched, and only a present but different value records FAIL.
                    TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.CRC);
                    if (qIMsgElement != null && qIMsgElement.ParamValue == CRC)
                    {
                        testobj.UpdateTestResult(TestResult.PASS);
                        testobj.UpdateTestDesc("Tester initiated CRC field , Tester set field : 0x" + qIMsgElement.ParamValue.ToString("X") + " Expected : 0x" + CRC.ToString("X"));
                    }
                    else if (qIMsgElement != null && qIMsgElement.ParamValue != CRC)
                    {
                        testobj.UpdateTestResult(TestResult.FAIL);
                        // Unlike the segment mismatch text, this message prefixes the expected CRC
                        // with 0x as well.
                        testobj.UpdateTestDesc("Tester initiated invalid CRC field, Tester set field : 0x" + qIMsgElement.ParamValue.ToString("X") + " Expected: 0x" + CRC.ToString("X"));
                    }
                }
                else
                    testobj.UpdateTestResult(TestResult.PASS);
                // Maps the packet's index and timing again after the field checks, passing the
                // same values as the first call.
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);

            }
            else
            {
                testobj.UpdateTestResult(TestResult.FAIL);
                testobj.UpdateTestDesc("Tester failed to send WPID Packet , verify setup and rerun.");
            }
            return res;
        }

        /// <summary>
        /// Verifies the request field of a general request packet. Unlike most verifiers, request
        /// has no default, but a negative value still skips the check, leaving only the index and
        /// timing mapping and no PASS or FAIL.
        /// </summary>
        public int VerifyGeneralRequestPacket(QITestResult testobj, TeldeVio.QIMsg qIMsg, int request)
        {
            int res = -1;

            if (qIMsg != null)
            {
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);

                // Check for request field
                if (request >= 0)
                {
                    // Reads RequestField and compares its ParamValue; VerifyADCPacket uses the
                    // same element and comparison for its request argument.
                    TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.RequestField);

                    if (qIMsgElement != null && qIMsgElement.ParamValue == request)
                    {
                        testobj.UpdateTestResult(TestResult.PASS);
                        // Descriptions here are decimal, so a request byte of 0x07 is shown as 7.
                        testobj.UpdateTestDesc("Tester initiated request field , Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected : " + request.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid request field, Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected:" + request.ToString());
                    }
                }
            }
            else
            {
                testobj.UpdateTestResult(TestResult.FAIL);
                // The null-message case is reported with the packet name GRQ so that it can be
                // told apart from the other verifiers' setup failures.
                testobj.UpdateTestDesc("Tester failed to send GRQ Packet , verify setup and rerun.");
            }
            return res;
        }

        /// <summary>
        /// Verifies the mode field of an RP packet against imode, using the _MODE_ element that
        /// VerifyFODPacket falls back to outside its listed modes. A negative imode records nothing
        /// beyond the timing mapping.
        /// </summary>
        public int VerifyRPP(QITestResult testobj, TeldeVio.QIMsg qIMsg, int imode)
        {
            int res = -1;

            if (qIMsg != null)
            {
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);

                if (imode >= 0)
                {
                    TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum._MODE_);
                    // A match records PASS; any other present value records FAIL with the seen and
                    // expected modes in decimal.
                    if (qIMsgElement != null && qIMsgElement.ParamValue == imode)
                    {
                        testobj.UpdateTestResult(TestResult.PASS);
                        testobj.UpdateTestDesc("Tester initiated mode field , Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected : " + imode.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated mode field, Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected:" + imode.ToString());
                    }
                }


            }
            else
            {
                testobj.UpdateTestResult(TestResult.FAIL);
                testobj.UpdateTestDesc("Tester failed to send RP Packet , verify setup and rerun.");
            }
            return res;
        }

        /// <summary>
        /// Verifies a specific request packet in two stages. First the decoded request byte must
        /// equal Request; then field_1 to field_3 are read according to that byte, and each is
        /// skipped when negative. For example, Request 3 with field_1 0, field_2 1 and field_3 -1
        /// checks Reserved = 0 and polarity = 1 and leaves depth unchecked, while Request 2 with
        /// field_1 40 checks ReceivedPower = 40.
        /// </summary>
        public int VerifySpecificRequest(QITestResult testobj, TeldeVio.QIMsg qIMsg, int Request, int field_1 = -1, int field_2 = -1, int field_3 = -1)
        {
            int res = -1;

            if (qIMsg != null)
            {
                // Timing is mapped before the request byte is checked, so a mismatched request is
                // still tied to this packet.
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);

                // The request element is fetched once; every branch below tests its DecodedVal,
                // while the fields they check compare ParamValue.
                TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.RequestField);

                // DecodedVal is reached through a null-conditional, so a missing RequestField
                // makes this lifted comparison false and falls through to the FAIL that names the
                // expected Request.
                if (qIMsgElement?.DecodedVal == Request)
                {
                    #region "0x00 change counter request"
                    // Only one of the following blocks can match, because each tests a distinct
                    // value or range of DecodedVal: 0 to 6 one at a time, then 7 to 239, then 240
                    // to 255. A Request outside 0 to 255 that still equals DecodedVal reaches none
                    // of them and records no field verdict.
                    if (qIMsgElement?.DecodedVal == 0) // 0x00
                    {
                        // check field 1
                        int change_counter_value = field_1;
                        // For request 0, field_1 carries the expected change counter, and field_2
                        // and field_3 are ignored.
                        if (change_counter_value >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_cc = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.ChangeCounter);
                            // This null-conditional comparison is false both when the
                            // ChangeCounter element is absent and when its value differs, so both
                            // cases go to the else branch.
                            if (qIMsgElement_cc?.ParamValue == change_counter_value)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                // Descriptions in this method also append the packet start time,
                                // formatted by ModuleHelper.FormatTime in nanosecond units, which
                                // places each field check on the trace timeline.
                                testobj.UpdateTestDesc("Tester initiated Change count field , Tester set field :" + qIMsgElement_cc.ParamValue.ToString() + " Expected : " + change_counter_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated Change count field, Tester set field :" + qIMsgElement_cc.ParamValue.ToString() + " Expected:" + change_counter_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }
                    }
                    #endregion

                    #region "0x01 Requested Power Level request"
                    // Request 1 uses field_1 for the Reserved field and field_2 for
                    // Requested_Load_Power; the two are checked independently, and each writes its
                    // own verdict.
                    if (qIMsgElement?.DecodedVal == 1) // 0x01 // Requested Power Level
                    {
                        // check field 1    
                        int reserved_value = field_1;
                        if (reserved_value >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_reserved = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum._RESERVED_);
                            if (qIMsgElement_reserved?.ParamValue == reserved_value)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated Reserved field , Tester set field :" + qIMsgElement_reserved.ParamValue.ToString() + " Expected : " + reserved_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated Reserved field, Tester set field :" + qIMsgElement_reserved.ParamValue.ToString() + " Expected:" + reserved_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }

                        // check field 2    
                        int Requested_Load_Power = field_2;
                        // Checked after Reserved, so when both are given, the Requested_Load_Power
                        // verdict is the later UpdateTestResult call.
                        if (Requested_Load_Power >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_Requested_Load_Power = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.Requested_Load_Power);
                            if (qIMsgElement_Requested_Load_Power?.ParamValue == Requested_Load_Power)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated Requested Load Power field , Tester set field :" + qIMsgElement_Requested_Load_Power.ParamValue.ToString() + " Expected : " + Requested_Load_Power.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated Requested Load Power field, Tester set field :" + qIMsgElement_Requested_Load_Power.ParamValue.ToString() + " Expected:" + Requested_Load_Power.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }
                    }
                    #endregion

                    #region "0x02 Received Power"
                    // Request 2 uses only field_1, matched against the ReceivedPower element;
                    // field_2 and field_3 are ignored.
                    if (qIMsgElement?.DecodedVal == 2) // 0x02 Received Power
                    {
                        // check field 1    
                        int Received_Power = field_1;
                        if (Received_Power >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgReceivedPower = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.ReceivedPower);
                            if (qIMsgReceivedPower?.ParamValue == Received_Power)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated Received Power field , Tester set field :" + qIMsgReceivedPower.ParamValue.ToString() + " Expected : " + Received_Power.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated Received Power field, Tester set field :" + qIMsgReceivedPower.ParamValue.ToString() + " Expected:" + Received_Power.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }
                    }
                    #endregion

                    #region "0x03 multiple function request"
                    // Request 3 uses all three fields, checked in order: Reserved from field_1,
                    // polarity from field_2 and depth from field_3.
                    if (qIMsgElement?.DecodedVal == 3) // 0x03
                    {
                        // check field 1    
                        int reserved_value = field_1;
                        if (reserved_value >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_reserved = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum._RESERVED_);
                            if (qIMsgElement_reserved?.ParamValue == reserved_value)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated Reserved field , Tester set field :" + qIMsgElement_reserved.ParamValue.ToString() + " Expected : " + reserved_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated Reserved field, Tester set field :" + qIMsgElement_reserved.ParamValue.ToString() + " Expected:" + reserved_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }

                        // check field 2
                        int polarity_value = field_2;
                        // field_2 is compared with the polarity element's ParamValue, in the same
                        // form as the Reserved check above.
                        if (polarity_value >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_polarity = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.polarity);
                            if (qIMsgElement_polarity?.ParamValue == polarity_value)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated polarity field , Tester set field :" + qIMsgElement_polarity.ParamValue.ToString() + " Expected : " + polarity_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated polarity field, Tester set field :" + qIMsgElement_polarity.ParamValue.ToString() + " Expected:" + polarity_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }

                        // check field 3
                        int depth_value = field_3;
                        // field_3 is compared with the depth element, the last check, so with all
                        // three fields given, depth writes the final verdict.
                        if (depth_value >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_depth = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.depth);
                            if (qIMsgElement_depth?.ParamValue == depth_value)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated depth field , Tester set field :" + qIMsgElement_depth.ParamValue.ToString() + " Expected : " + depth_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated depth field, Tester set field :" + qIMsgElement_depth.ParamValue.ToString() + " Expected:" + depth_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }
                    }
                    #endregion

                    #region "0x04 alternate request"
                    // Request 4 checks Reserved from field_1 and matches field_2 against the
                    // alternateReferencePower element, which the descriptions call New Reference
                    // Power.
                    if (qIMsgElement?.DecodedVal == 4) // 0x04
                    {
                        // check field 1    
                        int reserved_value = field_1;
                        if (reserved_value >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_reserved = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum._RESERVED_);
                            if (qIMsgElement_reserved?.ParamValue == reserved_value)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated Reserved field , Tester set field :" + qIMsgElement_reserved.ParamValue.ToString() + " Expected : " + reserved_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated Reserved field, Tester set field :" + qIMsgElement_reserved.ParamValue.ToString() + " Expected:" + reserved_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }

                        // check field 2
                        int new_reference_power_value = field_2;
                        if (new_reference_power_value >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_new_reference_power = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.alternateReferencePower);
                            if (qIMsgElement_new_reference_power?.ParamValue == new_reference_power_value)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated New Reference Power field , Tester set field :" + qIMsgElement_new_reference_power.ParamValue.ToString() + " Expected : " + new_reference_power_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated New Reference Power field, Tester set field :" + qIMsgElement_new_reference_power.ParamValue.ToString() + " Expected:" + new_reference_power_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }
                    }
                    #endregion

                    #region "0x05 reserved request"
                    // Request 5 checks Reserved from field_1 and matches field_2 against the
                    // Re_Ping element.
                    if (qIMsgElement?.DecodedVal == 5) // 0x05
                    {
                        // check field 1    
                        int reserved_value = field_1;
                        if (reserved_value >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_reserved = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum._RESERVED_);
                            if (qIMsgElement_reserved?.ParamValue == reserved_value)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated Reserved field , Tester set field :" + qIMsgElement_reserved.ParamValue.ToString() + " Expected : " + reserved_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated Reserved field, Tester set field :" + qIMsgElement_reserved.ParamValue.ToString() + " Expected:" + reserved_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }

                        // check field 2
                        int Re_Ping_value = field_2;
                        if (Re_Ping_value >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_Re_Ping = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.Re_Ping);
                            if (qIMsgElement_Re_Ping?.ParamValue == Re_Ping_value)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated Re-Ping field , Tester set field :" + qIMsgElement_Re_Ping.ParamValue.ToString() + " Expected : " + Re_Ping_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated Re-Ping field, Tester set field :" + qIMsgElement_Re_Ping.ParamValue.ToString() + " Expected:" + Re_Ping_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }


                    }
                    #endregion

                    #region "0x06 reserved request"
                    // Request 6 checks only Reserved, from field_1; field_2 and field_3 are
                    // ignored.
                    if (qIMsgElement?.DecodedVal == 6) // 0x06
                    {
                        // check field 1    
                        int reserved_value = field_1;
                        if (reserved_value >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_reserved = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum._RESERVED_);
                            if (qIMsgElement_reserved?.ParamValue == reserved_value)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated Reserved field , Tester set field :" + qIMsgElement_reserved.ParamValue.ToString() + " Expected : " + reserved_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated Reserved field, Tester set field :" + qIMsgElement_reserved.ParamValue.ToString() + " Expected:" + reserved_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }


                    }
                    #endregion

                    #region "0x07-0xEF reserved request"
                    // Request values 7 through 239 share one branch that checks only Reserved from
                    // field_1. For example, Request 100 with field_1 0 records PASS when the
                    // decoded Reserved is 0.
                    if (qIMsgElement?.DecodedVal > 6 && qIMsgElement?.DecodedVal < 240) // 0x07 - 0xEF
                    {
                        // check field 1    
                        int reserved_value = field_1;
                        if (reserved_value >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_reserved = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum._RESERVED_);
                            if (qIMsgElement_reserved?.ParamValue == reserved_value)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated Reserved field , Tester set field :" + qIMsgElement_reserved.ParamValue.ToString() + " Expected : " + reserved_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated Reserved field, Tester set field :" + qIMsgElement_reserved.ParamValue.ToString() + " Expected:" + reserved_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }
                    }
                    #endregion

                    #region "0xF0 - 0xFF proprietary request"
                    // Request values 240 through 255 match field_1 against the proprietary element
                    // rather than a Reserved field.
                    if (qIMsgElement?.DecodedVal >= 240 && qIMsgElement?.DecodedVal <= 255) // 0xF0 - 0xFF
                    {
                        // check field 1    
                        int proprietary_value = field_1;
                        if (proprietary_value >= 0)
                        {
                            TeldeVio.QIMsgElement qIMsgElement_proprietary = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.proprietary);
                            if (qIMsgElement_proprietary?.ParamValue == proprietary_value)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Tester initiated Proprietary field , Tester set field :" + qIMsgElement_proprietary.ParamValue.ToString() + " Expected : " + proprietary_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Tester initiated Proprietary field, Tester set field :" + qIMsgElement_proprietary.ParamValue.ToString() + " Expected:" + proprietary_value.ToString() + " at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.NanoSeconds));
                            }
                        }
                    }
                    #endregion
                }
                else
                {
                    // Reached when the request byte is missing or differs from Request. The
                    // description names the expected request, so a packet of the wrong request
                    // type reads differently from a null message.
                    testobj.UpdateTestResult(TestResult.FAIL);
                    testobj.UpdateTestDesc("Tester failed to send SRQ Packet with Request field " + Request.ToString() + " , verify setup and rerun.");
                }
            }
            else
            {
                testobj.UpdateTestResult(TestResult.FAIL);
                testobj.UpdateTestDesc("Tester failed to send SRQ Packet , verify setup and rerun.");
            }
            return res;
        }

        /// <summary>
        /// Verifies the request and parameter fields of an ADC packet. Both default to -1 and are
        /// checked independently, request first, so when both are given the parameter verdict is
        /// the later UpdateTestResult call.
        /// </summary>
        public int VerifyADCPacket(QITestResult testobj, TeldeVio.QIMsg qIMsg, int request = -1, int parameter = -1)
        {
            int res = -1;

            if (qIMsg != null)
            {
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);

                if (request >= 0)
                {
                    // The request is read from RequestField by ParamValue, in the same way as
                    // VerifyGeneralRequestPacket.
                    TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.RequestField);
                    if (qIMsgElement != null && qIMsgElement.ParamValue == request)
                    {
                        testobj.UpdateTestResult(TestResult.PASS);
                        testobj.UpdateTestDesc("Tester initiated request field , Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected : " + request.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid request field, Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected:" + request.ToString());
                    }
                }

                if (parameter >= 0)
                {

                    // ParameterField is looked up on its own, separately from RequestField, so the
                    // two fields can pass or fail independently.
                    TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(qIMsg.iMsgElements, TeldeVio.MsgDecodedEnum.ParameterField);
                    if (qIMsgElement != null && qIMsgElement.ParamValue == parameter)
                    {
                        testobj.UpdateTestResult(TestResult.PASS);
                        testobj.UpdateTestDesc("Tester initiated parameter field , Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected : " + parameter.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid parameter field, Tester set field :" + qIMsgElement.ParamValue.ToString() + " Expected:" + parameter.ToString());
                    }

                }



            }
            else
            {
                testobj.UpdateTestResult(TestResult.FAIL);
                // A null message is reported as FAIL with a setup hint that names the ADC packet.
                testobj.UpdateTestDesc("Tester failed to send ADC Packet , verify setup and rerun.");
            }
            return res;
        }


        /// <summary>
        /// Verifies the Reserved, TPS, TDE and TDS fields of an XCAP packet, each skipped when
        /// negative. Unlike the other verifiers, a mismatch records TestResult.NONE instead of
        /// FAIL. A null packet writes nothing to testobj and returns -1.
        /// </summary>
        public int VerifyXCAP(QITestResult testobj, TeldeVio.QIMsg xcap, int reserved = -1, int tps = -1, int tde = -1, int tds = -1)
        {
            int res = -1;

            if (xcap != null)
            {
                ModuleHelper.Map_TestResult_Index_Timing(testobj, xcap.GlobalPktIndex, xcap.dStartTime, xcap.dStopTime);

                if (reserved >= 0)
                {
                    // IsSet holds the decoded Reserved element; the verdict is chosen from it
                    // first, and the description is written afterwards whether or not it matched.
                    TeldeVio.QIMsgElement IsSet = GetQIdecodedElement(xcap.iMsgElements, TeldeVio.MsgDecodedEnum._RESERVED_);
                    if (IsSet?.ParamValue == reserved)
                        testobj.UpdateTestResult(TestResult.PASS);
                    else
                        testobj.UpdateTestResult(TestResult.NONE);
                    // The same wording is used for a match and a mismatch, so only the two values
                    // in the text show which one occurred; for example, "Reserved field set to :1
                    // Expected : 0" goes with NONE.
                    testobj.UpdateTestDesc("Reserved field set to :" + IsSet.ParamValue.ToString() + " Expected : " + reserved.ToString());
                }

                if (tps >= 0)
                {

                    // Field checks run in the order Reserved, TPS, TDE, TDS, so with several
                    // fields given, the last checked field writes the final verdict and
                    // description.
                    TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(xcap.iMsgElements, TeldeVio.MsgDecodedEnum.TPS);
                    if (qIMsgElement?.ParamValue == tps)
                        testobj.UpdateTestResult(TestResult.PASS);
                    else
                        testobj.UpdateTestResult(TestResult.NONE);
                    testobj.UpdateTestDesc("TPS field set to :" + qIMsgElement.ParamValue.ToString() + " Expected : " + tps.ToString());
                }

                if (tde >= 0)
                {

                    // TDE is compared against the TDE element with the same PASS-or-NONE rule as
                    // TPS.
                    TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(xcap.iMsgElements, TeldeVio.MsgDecodedEnum.TDE);
                    if (qIMsgElement?.ParamValue == tde)
                        testobj.UpdateTestResult(TestResult.PASS);
                    else
                        testobj.UpdateTestResult(TestResult.NONE);
                    testobj.UpdateTestDesc("TDE field set to :" + qIMsgElement.ParamValue.ToString() + " Expected : " + tde.ToString());
                }

                if (tds >= 0)
                {

                    // TDS is compared against the TDS element, again recording NONE when the
                    // values differ.
                    TeldeVio.QIMsgElement qIMsgElement = GetQIdecodedElement(xcap.iMsgElements, TeldeVio.MsgDecodedEnum.TDS);
                    if (qIMsgElement?.ParamValue == tds)
                        testobj.UpdateTestResult(TestResult.PASS);
                    else
                        testobj.UpdateTestResult(TestResult.NONE);
                    testobj.UpdateTestDesc("TDS field set to :" + qIMsgElement.ParamValue.ToString() + " Expected : " + tds.ToString());
                }

                // Maps the index and timing again after all field checks, as VerifyWPIDPacket
                // does.
                ModuleHelper.Map_TestResult_Index_Timing(testobj, xcap.GlobalPktIndex, xcap.dStartTime, xcap.dStopTime);

            }
            // Returns the untouched res of -1, as every method in this file does.
            return res;
        }
    }

}
