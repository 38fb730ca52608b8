/*
 * Checks captured protocol message traces against test expectations and produces randomized packet
 * headers and payload bytes for test sequences. The validators read message lists from
 * QIPhaseControl or QIvalidationhelper objects and report through the UpdateTestDesc and
 * UpdateTestResult calls on a QITestResult. ValidateSSCheck and
 * ValidateOptimumCoilCheckForExecution share the static QIHelper.CoilOptimumPosition table and the
 * ssCheckForTestcases flag, so both depend on those being filled first. The grouping helpers split
 * a trace at SS phases or at envelope enter and exit messages. Most random generators keep their
 * picks distinct by redoing a draw that repeats an earlier one.
 */
namespace QiDataModel {
    #region Using Directives

    using AppFrameWork;
    using TeldeVio;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    #endregion
    public partial class QI_Helper {
        /// <summary>
        /// Description     :   Function to validate challange sequence occured in protocol
        /// </summary>
        public bool ValidateChallangeFirstSequence(QITestResult qITest, QIPhaseControl qIPhase) {
            // Becomes true when a later transmitted ADT request closes a challenge sequence. Only
            // the branch for a request with no following ADT data message resets it, so the FAIL
            // branches that break leave whatever an earlier pass through the loop set.
            bool RetStatus = false;
            try {
                // Each transmitted ADT_Request starts a check; received requests and all other
                // message types are passed over.
                for(int i = 0; i < qIPhase.qIMsgs.Count(); i++) {
                    if(qIPhase.qIMsgs[i].msgType == MsgType.ADT_Request && qIPhase.qIMsgs[i].msgCategory == MsgCategory.TxMsg) {
                        // Find scans the whole phase list from its start and returns the first
                        // listed ADT data message whose GlobalPktIndex is above the request's.
                        // When several follow, list order decides which one is taken, not
                        // closeness.
                        var ADT_Challange = qIPhase.qIMsgs.Find(x => (x.msgType == MsgType.ADT_1e || x.msgType == MsgType.ADT_1o || x.msgType == MsgType.ADT_2e || x.msgType == MsgType.ADT_2o || x.msgType == MsgType.ADT_3e || x.msgType == MsgType.ADT_3o || x.msgType == MsgType.ADT_4e || x.msgType == MsgType.ADT_4o || x.msgType == MsgType.ADT_56 || x.msgType == MsgType.ADT_5o || x.msgType == MsgType.ADT_66 || x.msgType == MsgType.ADT_67 || x.msgType == MsgType.ADT_76 || x.msgType == MsgType.ADT_7o) && x.GlobalPktIndex > qIPhase.qIMsgs[i].GlobalPktIndex);
                        if(ADT_Challange != null) {
                            // The Message_Information element of that message holds the selector
                            // that is compared with ADT_SelectorEnum.Challenge.
                            var MsgInfo = GetQIdecodedElement(ADT_Challange.iMsgElements, MsgDecodedEnum.Message_Information);
                            if(MsgInfo != null) {
                                if(MsgInfo.ParamValue == ((int)ADT_SelectorEnum.Challenge)) {
                                    qITest.UpdateTestDesc(string.Format("Challange sequence found in protocol."));
                                    qITest.UpdateTestResult(TestResult.PASS);
                                }
                                else {
                                    qITest.UpdateTestDesc(string.Format("First Request doesn't contains Challange parameter in {0} packet.", ADT_Challange.msgType));
                                    qITest.UpdateTestResult(TestResult.FAIL);
                                }
                                // This search runs whether or not the selector matched, so its
                                // PASS or FAIL update is applied after the selector's result on
                                // the same test.
                                var Certifcate_generation = qIPhase.qIMsgs.Find(x => x.msgType == MsgType.ADT_Request && x.GlobalPktIndex > ADT_Challange.GlobalPktIndex && x.msgCategory == MsgCategory.TxMsg);
                                if(Certifcate_generation != null) {
                                    qITest.UpdateTestDesc(string.Format("End of Challange sequence found in protocol"));
                                    qITest.UpdateTestResult(TestResult.PASS);
                                    RetStatus = true;
                                }
                                else {
                                    qITest.UpdateTestDesc(string.Format("Challange sequence End is not found in protocol"));
                                    qITest.UpdateTestResult(TestResult.FAIL);
                                    // Breaking here keeps this FAIL as the last update; a later
                                    // request in the loop could otherwise overwrite it.
                                    break;
                                }
                            }
                            else {
                                qITest.UpdateTestDesc(string.Format("First ADT message is not CHALLANGE in protocol sequence"));
                                qITest.UpdateTestResult(TestResult.FAIL);
                                break;
                            }
                        }
                        else {
                            // There is no break here, so later requests are still checked and may
                            // replace this FAIL.
                            qITest.UpdateTestDesc(string.Format("Challange sequence start is not found"));
                            qITest.UpdateTestResult(TestResult.FAIL);
                            RetStatus = false;
                        }
                    }

                }
            }
            catch(Exception ex) {
                // Errors are logged and swallowed, and the method returns whatever RetStatus held
                // when the exception was thrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Errors, "QIHelper-> ValidateChallangeFirstSequence()" + ex.ToString());
            }
            return RetStatus;
        }
        /// <summary>
        /// Description     :   Function to Validate caching in flow
        /// </summary>

        public bool ValidateFlowWithCaching(QITestResult qITest, QIPhaseControl qIPhase) {
            // Returns false without reading either argument.
            bool RetStatus = false;
            return RetStatus;
        }
        public bool ValidateSSCheck(QITestResult testcase, List<QIvalidationhelper> qIvalidationhelpers) {
            // Never changed below, so the method returns false in every case; its effect is the
            // description and result it writes to testcase.
            bool RetStatus = false;
            var testEnum = EnumHelper.GetEnumFromDescription<ComplianceTestEnum>(testcase.TestName);
            var IsSSApplicable = EnumHelper.GetSSCheckfromEnum(testEnum);
            // The check runs only when the test's enum is flagged for the SS check and the test's
            // coil type has an expected voltage in the shared CoilOptimumPosition table.
            var IsAvialableInList = QIHelper.CoilOptimumPosition.ContainsKey(testcase.TestCoilType);
            // The value -1 marks that no LOADCHECK voltage was found. It falls outside the band
            // for any positive expected value, so a missing reading is reported like an
            // out-of-range one.
            double MaxRvalue = -1;
            double maxElementVoltagevalue = -1;
            if(IsSSApplicable)
                if(IsAvialableInList) {

                    if(qIvalidationhelpers.Count > 0) {
                        // Holds the LOADCHECK assertions of the first helper only; they are used
                        // for the fallback maximum.
                        var AssersionMsgs = qIvalidationhelpers[0].FWassersionMsgs.FindAll(x => x.msgType == MsgType.QI_ENVELOPE_LOADCHECK);
                        if(testcase.TestList?.Count > 0) {
                            // The first sub-test that recorded a capture index supplies the
                            // position in allmgs from which to search backwards.
                            QITestResult singleTestdetails = testcase.TestList.Find(x => x.ProtCaptureIndex > 0);
                            if(singleTestdetails?.ProtCaptureIndex > 0) {
                                int ProtPacketIndex = singleTestdetails.ProtCaptureIndex;
                                // Walks back from the capture index toward the start and takes the
                                // nearest earlier LOADCHECK assertion. If none is found, MaxRvalue
                                // stays -1.
                                for(int i = ProtPacketIndex; i > 0; i--) {
                                    if(qIvalidationhelpers[0].allmgs[i].msgCategory == MsgCategory.FW_Assert) {
                                        if(((AssersionMsg)qIvalidationhelpers[0].allmgs[i]).msgType == MsgType.QI_ENVELOPE_LOADCHECK) {
                                            MaxRvalue = ((AssersionMsg)qIvalidationhelpers[0].allmgs[i]).RectVoltofSS;
                                            break;
                                        }
                                    }
                                }
                            }
                            else {
                                // Without a capture index, the largest RectVoltofSS across all
                                // LOADCHECK assertions is used, or -1 when there are none.
                                MaxRvalue = AssersionMsgs.Count > 0 ? AssersionMsgs.Max(x => x.RectVoltofSS) : MaxRvalue;
                            }
                        }
                        else {
                            MaxRvalue = AssersionMsgs.Count > 0 ? AssersionMsgs.Max(x => x.RectVoltofSS) : MaxRvalue;
                        }

                        // The band is the expected value plus or minus 5%, inclusive at both ends.
                        // An expected 20 gives 19 to 21, so 21 passes and 18.9 is reported.
                        if(QIHelper.CoilOptimumPosition.TryGetValue(testcase.TestCoilType, out maxElementVoltagevalue)) {
                            if(MaxRvalue >= (maxElementVoltagevalue - (maxElementVoltagevalue * 5) / 100) && MaxRvalue <= (maxElementVoltagevalue + (maxElementVoltagevalue * 5) / 100)) {

                            }
                            else {
                                // With the shared ssCheckForTestcases flag set, an out-of-band
                                // value fails the test unless it is already IGNORED. With the flag
                                // clear, only a note is added and the result is left untouched.
                                if(QIHelper.ssCheckForTestcases) {
                                    testcase.UpdateTestDesc(string.Format("SS Value is not within 5% of SSVMAX({0})", maxElementVoltagevalue));
                                    if(!(testcase.TestResult == TestResult.IGNORED))
                                        testcase.UpdateTestResult(TestResult.FAIL);
                                } else {
                                    testcase.UpdateTestDesc(string.Format("Note : SS Value is not within 5% of SSVMAX({0})", maxElementVoltagevalue));
                                }
                            }
                        }
                    }
                }
            return RetStatus;
        }

        public bool CheckPingInTrace(QITestResult testcase, List<QIvalidationhelper> qIvalidationhelpers) {
            bool CheckStatus;
            // Returns true with no changes when there are no helpers or the test is not flagged
            // for the SS check.
            if(qIvalidationhelpers.Count > 0 && EnumHelper.GetSSCheckfromEnum(EnumHelper.GetEnumFromDescription<ComplianceTestEnum>(testcase.TestName))) {
                // No ENVELOPE_ENTER in the first helper's messages means no digital ping was seen.
                // When one is present, a LOADCHECK assertion with a positive RectVoltofSS is also
                // required.
                if(qIvalidationhelpers[0].qIMsgs.Find(x => x.msgType == MsgType.QI_ENVELOPE_ENTER) != null) {
                    if(qIvalidationhelpers[0].FWassersionMsgs.Find(x => x.msgType == MsgType.QI_ENVELOPE_LOADCHECK && x.RectVoltofSS > 0) != null) {
                        CheckStatus = true;
                    }
                    else {
                        testcase.UpdateTestDesc("Power Transmitter does not withstand Digital Ping");
                        testcase.UpdateTestResult(TestResult.IGNORED);
                        // The caller receives false after the test is marked IGNORED.
                        CheckStatus = false;
                    }
                }
                else {
                    // A description that already mentions missing Thermomux data is kept as it is
                    // and the method returns true, so the ping text does not replace it.
                    if (testcase.TestDesc.Contains("Unable to get Thermomux Data"))
                    {
                        return true;
                    }
                    // Unless the result is NA, the earlier description and result are wiped by
                    // direct assignment, bypassing the Update methods, so the ping message becomes
                    // the only text. An NA test keeps its earlier description.
                    if(testcase.TestResult != TestResult.NA)
                    {
                        testcase.TestDesc = "";
                        testcase.TestResult = TestResult.IGNORED;

                    }
                    testcase.UpdateTestDesc("Power Transmitter does not initiate a Digital Ping");
                    testcase.UpdateTestResult(TestResult.IGNORED);
                    
                    CheckStatus = false;

                }
            }
            else {
                CheckStatus = true;
            }
            return CheckStatus;
        }

        /// <summary>
        /// With ssCheckForTestcases clear, every call returns true. With it set, an empty
        /// CoilOptimumPosition gives false, a given test also needs its coil type as a key, and a
        /// null test only needs the table to be non-empty.
        /// </summary>
        public bool ValidateOptimumCoilCheckForExecution(QITestResult testcase = null) {
            bool retStatus = false;
            if(QIHelper.ssCheckForTestcases) {
                if(QIHelper.CoilOptimumPosition.Count > 0 && testcase != null) {
                    retStatus = QIHelper.CoilOptimumPosition.ContainsKey(testcase.TestCoilType);
                }
                else if(QIHelper.CoilOptimumPosition.Count > 0 && testcase == null) {
                    retStatus = true;
                }
            }
            else {
                retStatus = true;
            }
            return retStatus;
        }
        /// <summary>
        /// Description     :   Function to geneate random number based on the input provided
        /// </summary>
        public List<byte> UpdatePayload(int header) {

            List<byte> NewPayload = new List<byte>();
            int number = 0;
            // The header byte decides how many random bytes to produce: 0x27 gives 2 and 0xA4
            // gives 12. Any header not listed leaves number at 0 and returns an empty list.
            if(header == 0x16 || header == 0x17 || header == 0x18 || header == 0x19)
                number = 1;
            else if(header == 0x22 || header == 0x26 || header == 0x27 || header == 0x28 || header == 0x29)
                number = 2;
            else if(header == 0x36 || header == 0x37 || header == 0x38)
                number = 3;
            else if(header == 0x46 || header == 0x47 || header == 0x48)
                number = 4;
            else if(header == 0x56 || header == 0x57 || header == 0x58)
                number = 5;
            else if(header == 0x66 || header == 0x67 || header == 0x68)
                number = 6;
            else if(header == 0x76 || header == 0x77 || header == 0x78)
                number = 7;
            // This chain begins with a fresh if instead of continuing the one above. None of its
            // values overlap those above, so at most one branch sets number.
            if(header == 0x81)
                number = 8;
            else if(header == 0x84)
                number = 8;
            else if(header == 0xA4)
                number = 12;
            else if(header == 0xC4)
                number = 16;
            else if(header == 0xE2)
                number = 20;
            else if(header == 0xE4 || header == 0xE5 || header == 0xE6 || header == 0xE7)
                number = 21;
            else if(header == 0xE8 || header == 0xE9 || header == 0xEA || header == 0xEB)
                number = 22;
            else if(header == 0xEC || header == 0xED || header == 0xEE || header == 0xEF)
                number = 23;
            else if(header == 0xF0 || header == 0xF1 || header == 0xF2)
                number = 24;

            // Draws until number distinct bytes are collected; a repeat decrements i so that step
            // is redone. Random.Next has an exclusive upper bound, so the bytes range from 0 to
            // 254.
            for(int i = 0; i < number; i++) {
                Random rnd = new Random();
                int randomNumber = rnd.Next(0, 255);
                if(NewPayload.Contains((byte)randomNumber))
                    i--;
                else
                    NewPayload.Add((byte)randomNumber);
            }
            return NewPayload;
        }

        public List<QIMsg> GetListofPacketsFromaIndex(List<QIMsg> qIMsgs, double index, int elementstobeinlist) {
            List<QIMsg> ReturnList = new List<QIMsg>();
            // Returns, in list order, up to elementstobeinlist messages whose iMsgInd is above
            // index, without assuming the list is sorted. For iMsgInd values 4, 6, 7, 8 with index
            // 5 and count 2, it returns the messages at 6 and 7.
            for(int i = 0; i < qIMsgs.Count; i++) {
                if(qIMsgs[i].iMsgInd > index) {
                    // For a non-negative count the do-while body runs once per matching message,
                    // because its condition is false for zero or more. A count of zero returns an
                    // empty list at the first match.
                    do {
                        if(elementstobeinlist == 0)
                            return ReturnList;
                        ReturnList.Add(qIMsgs[i]);
                        elementstobeinlist--;
                    } while(elementstobeinlist < 0);
                }
            }
            return ReturnList;
        }

        public double updateCoilQFactor(CoilType coil) {
            // Default for coil types not listed below; each listed CoilType maps to a fixed value.
            double qFactor = 20;
            if(coil == CoilType.LF)
                qFactor = 141.5;
            else if(coil == CoilType.EFM)
                qFactor = 156.153;
            else if(coil == CoilType.HRA7)
                qFactor = 165.37;
            else if(coil == CoilType.CPR)
                qFactor = 148.96;
            else if(coil == CoilType.B4D)
                qFactor = 126;
            else if(coil == CoilType.StdPad_2015)
                qFactor = 132;
            else if(coil == CoilType.B4B)
                qFactor = 106;
            else if(coil == CoilType.Mestech)
                qFactor = 40.5;
            return qFactor;
        }
        public double updateCoilResonenseFreq(CoilType coil) {
            // Default for coil types not listed below; each listed CoilType maps to a fixed value.
            double resonanceFreq = 90;
            if(coil == CoilType.LF)
                resonanceFreq = 105;
            else if(coil == CoilType.EFM)
                resonanceFreq = 111;
            else if(coil == CoilType.HRA7)
                resonanceFreq = 104;
            else if(coil == CoilType.CPR)
                resonanceFreq = 128;
            else if(coil == CoilType.B4D)
                resonanceFreq = 93;
            else if(coil == CoilType.StdPad_2015)
                resonanceFreq = 127;
            else if(coil == CoilType.B4B)
                resonanceFreq = 110;
            else if(coil == CoilType.Mestech)
                resonanceFreq = 115;
            return resonanceFreq;
        }

        public int nearestNumberToDouble(double D) {
            // Rounds to the nearest integer with an exact .5 going down: 2.5 gives 2 and 2.6 gives
            // 3. For negative input the difference is never above 0.5, so Floor is always taken:
            // -2.3 and -2.7 both give -3.
            if((D - (int)D) > 0.5)
                return (int)Math.Ceiling(D);
            else
                return (int)Math.Floor(D);
        }
        public double getUptoNvaluesInDouble(double num, int digits) {
            double value = -1;
            // Truncates rather than rounds by cutting the text after the '.': 3.14159 with 2
            // digits becomes "3.14" and parses to 3.14. Text with no '.' is parsed back unchanged.
            string[] numbers = num.ToString().Split('.');
            string DataValue = "";
            if(numbers.Length > 1) {
                if(numbers[1].Length > digits)
                    DataValue = numbers[0] + "." + numbers[1].Substring(0, digits);
                else
                    DataValue = numbers[0] + "." + numbers[1];
            } else {
                DataValue = numbers[0];
            }
            value = double.Parse(DataValue);
            return value;
        }

        public void UpdateConsecutivePacketsDescription(QITestResult itest, List<QIMsg> ConnsecutivePktList) {
            if(ConnsecutivePktList != null) {
                // The first message's type names every packet in the list. A list that is not null
                // but is empty makes First throw.
                string packetHeader = EnumHelper.GetEnumDescription(ConnsecutivePktList.First().msgType);
                if(ConnsecutivePktList.Count == 1)
                    itest.UpdateTestDesc("Tester sent 1 " + packetHeader + " packet.");
                else
                    itest.UpdateTestDesc(string.Format("Tester sent {0} consecutive {1} packets.", ConnsecutivePktList.Count, packetHeader));
            }
        }

        public List<MsgType> getRandomPropPacket(int numofElementsTobeinList) {
            // Picks distinct entries by redoing any draw that repeats. Callers must ask for no
            // more entries than the list can supply, or the retry never finishes.
            List<MsgType> propPackets = new List<MsgType>() { MsgType.Proprietary_0x18, MsgType.Proprietary_0x19, MsgType.Proprietary_0x28, MsgType.Proprietary_0x29, MsgType.Proprietary_0x38, MsgType.Proprietary_0x48,
                MsgType.Proprietary_0x58, MsgType.Proprietary_0x68, MsgType.Proprietary_0x78, MsgType.Proprietary_0x84, MsgType.Proprietary_0xA4, MsgType.Proprietary_0xC4, MsgType.Proprietary_0xE2 };
            List<MsgType> NewList = new List<MsgType>();
            for(int i = 0; i < numofElementsTobeinList; i++) {
                Random rnd = new Random();
                int randomNumber = rnd.Next(0, propPackets.Count - 1);
                if(NewList.Contains(propPackets[randomNumber]))
                    i--;
                else
                    NewList.Add(propPackets[randomNumber]);
            }
            return NewList;
        }

        /// <summary>
        /// Defaults to one entry and uses the same distinct-retry scheme as getRandomPropPacket,
        /// applied to the reserved types.
        /// </summary>
        public List<MsgType> getRandomReservedPacket(int numofElementsTobeinList = 1) {
            List<MsgType> reservedPackets = new List<MsgType>() { MsgType.Reserved_E4, MsgType.Reserved_E5, MsgType.Reserved_E6, MsgType.Reserved_E7, MsgType.Reserved_E8, MsgType.Reserved_E9, MsgType.Reserved_EA,
                MsgType.Reserved_EB, MsgType.Reserved_EC, MsgType.Reserved_ED, MsgType.Reserved_EE, MsgType.Reserved_EF, MsgType.Reserved_F0, MsgType.Reserved_F1, MsgType.Reserved_F2 };
            List<MsgType> NewList = new List<MsgType>();
            for(int i = 0; i < numofElementsTobeinList; i++) {
                Random rnd = new Random();
                int randomNumber = rnd.Next(0, reservedPackets.Count - 1);
                if(NewList.Contains(reservedPackets[randomNumber]))
                    i--;
                else
                    NewList.Add(reservedPackets[randomNumber]);
            }
            return NewList;
        }
        /// <summary>
        /// Description     :   Function to generate srq request packet in range 07-238 or 240-254
        /// </summary>

        public List<byte> getRandomSrqRequest(int numofElementsTobeinList, bool isReserved = false) {
            List<byte> NewList = new List<byte>();
            // One Random instance serves every draw here. isReserved true selects the lower range
            // and false the upper one; repeats are redone, so each byte appears once.
            Random rnd = new Random();
            for(int i = 0; i < numofElementsTobeinList; i++) {
                int randomNumber = 0;
                if(isReserved) {
                    randomNumber = (byte)rnd.Next(7, 239); ;//we need to include 0x07-07, as 0x00-07 are supported.
                } else {
                    randomNumber = (byte)rnd.Next(240, 255); ;
                }
                if(NewList.Contains((byte)randomNumber))
                    i--;
                else
                    NewList.Add((byte)randomNumber);
            }
            return NewList;
        }
      
        public List<byte> getGrqProps(int numofElementsTobeinList) {
            List<byte> CoilPackets = new List<byte>();
            // Distinct picks from this fixed byte list, with any repeated draw redone.
            List<byte> packets = new List<byte>() { 0x1E, 0x1F, 0x2E, 0x2F, 0x3F, 0x4F, 0x5F, 0x6F, 0x7F, 0x8F };
            Random rnd = new Random();
            for(int i = 0; i < numofElementsTobeinList; i++) {
                int randomNumber = rnd.Next(0, packets.Count - 1);
                if(CoilPackets.Contains(packets[randomNumber]))
                    i--;
                else
                    CoilPackets.Add(packets[randomNumber]);
            }
            return CoilPackets;
        }
        /// <summary>
        /// Description     :   Function to generate list of unsupported packets to be used in Reserved Tx packets sequenece test.
        /// </summary>
        public List<byte> getReservedPowerTransmitterPackets(int numofElementsTobeinList) {
            List<byte> ReservedPackets = new List<byte>();
            // Bytes listed here are excluded. A draw that hits this list or an earlier pick is
            // redone, so the result holds distinct bytes outside it.
            List<byte> UsedPackets = new List<byte>() { 0x00, 0x16, 0x17, 0x1E, 0x1F, 0x25, 0x26, 0x27, 0x2E, 0x2F, 0x30, 0x31, 0x32, 0x36, 0x37,
                0x3F, 0x46, 0x47, 0x4F, 0x56, 0x57, 0x5F, 0x66, 0x67, 0x6F, 0x76, 0x77, 0x7F, 0x8F };

            Random rnd = new Random();
            for(int i = 0; i < numofElementsTobeinList; i++) {
                int randomNumber = rnd.Next(0, 255);
                if(UsedPackets.Contains((byte)randomNumber))
                    i--;
                else if(ReservedPackets.Contains((byte)randomNumber))
                    i--;
                else
                    ReservedPackets.Add((byte)randomNumber);
            }
            return ReservedPackets;
        }
        /// <summary>
        /// Description         : function added to get the Random Packet register in a input 
        /// </summary>
        public byte getEPTRandomPayload() {
            byte payload = 0xFF;
            List<byte> ElectronicNameplate = new List<byte>() { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E };
            Random rnd = new Random();
            // Up to 15 draws look for a byte outside ElectronicNameplate, and the first such byte
            // is returned at once. If all 15 land in the list, the method returns 0xFF.
            int GoThroughCount = 15;
            do {
                int randomPayload = rnd.Next(0, 255);
                if(!ElectronicNameplate.Contains((byte)randomPayload)) {
                    payload = (byte)randomPayload;
                    return payload;
                }
                GoThroughCount--;
            } while(GoThroughCount > 0);
            return payload;
        }

        public List<Byte> getrandomData(int numofElementsTobeinList) {
            List<byte> ReservedPackets = new List<byte>();
            Random rnd = new Random();
            for(int i = 0; i < numofElementsTobeinList; i++) {
                // Distinct random bytes with no exclusions; the count must not exceed the 255
                // values Next(0, 255) can return.
                int randomNumber = rnd.Next(0, 255);
                if(ReservedPackets.Contains((byte)randomNumber))
                    i--;
                else
                    ReservedPackets.Add((byte)randomNumber);
            }
            return ReservedPackets;
        }

        public List<Byte> getrandomADCReserved(int numofelements) {
            List<byte> Payload = new List<byte>();
            List<byte> ADCPacket = new List<byte>() { 0x00, 0x02, 0x05, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F };
            Random rnd = new Random();
            for(int i = 0; i < numofelements; i++) {
                // Draws from 0 to 30 and redoes any value found in ADCPacket, leaving 1, 3, 4 and
                // 6 to 15 as possible outputs. Unlike the other generators here, accepted values
                // may repeat.
                int randomNumber = rnd.Next(0, 31);
                if(ADCPacket.Contains((byte)randomNumber))
                    i--;
                else
                    Payload.Add((byte)randomNumber);
            }
            return Payload;
        }
        public List<byte> getrandomFromListOfBytes(int numberofelements, List<byte> unsupportedList) {
            List<byte> Payload = new List<byte>();
            Random rnd = new Random();
            for(int i = 0; i < numberofelements; i++) {
                // Picks with replacement, so the same byte can appear more than once. An empty
                // unsupportedList makes Next throw, because its upper bound would be below the
                // lower.
                int randomNumber = rnd.Next(0, unsupportedList.Count - 1);
                Payload.Add(unsupportedList[randomNumber]);
            }
            return Payload;
        }


        public QIPhaseControl GetMaxPhaseMsgs(QIvalidationhelper qIvalidationhelper, Phase_Type phase_Type, MsgType type = MsgType.NONE) {
            // Starts from an empty phase, so any phase with at least one message replaces it; if
            // nothing qualifies, this empty instance is returned.
            QIPhaseControl qIPhase = new QIPhaseControl();
            // Among phases of the requested type, keeps the one with the most messages; when type
            // is given, only phases containing that message type count. Ties keep the earlier
            // phase because the comparison is strict, and the stored phase object itself is
            // returned.
            var ListPhases = qIvalidationhelper.QIPhaseControl.FindAll(x => x.PhaseType == phase_Type);
            foreach(var element in ListPhases) {
                if(type != MsgType.NONE) {
                    if(element.qIMsgs.Find(x => x.msgType == type) != null)
                        if(element.qIMsgs.Count > qIPhase.qIMsgs.Count)
                            qIPhase = element;
                }
                else {
                    if(element.qIMsgs.Count > qIPhase.qIMsgs.Count)
                        qIPhase = element;
                }
            }
            return qIPhase;
        }

        public List<List<QIMsg>> GetAttachToShutdownGroups(QIvalidationhelper qIvalidationhelper, out List<QIMsg> MaxMessages) {
            List<List<QIMsg>> retList = new List<List<QIMsg>>();
            MaxMessages = new List<QIMsg>();
            try {
                List<QIMsg> tempList = new List<QIMsg>();
                // Joins the messages of consecutive phases and closes a group after each SS phase,
                // with that phase's messages at its end. For phases A, B, SS, C, SS, D the groups
                // are A+B+SS, C+SS and D.
                foreach(var phases in qIvalidationhelper.QIPhaseControl) {
                    if(phases.PhaseType == Phase_Type.SS) {
                        tempList.AddRange(phases.qIMsgs);
                        retList.Add(tempList);
                        // A new list is created rather than clearing the old one, because retList
                        // still holds the old one.
                        tempList = new List<QIMsg>();
                    }
                    else
                        tempList.AddRange(phases.qIMsgs);
                }
                if(tempList.Count > 0)
                    retList.Add(tempList);
                // MaxMessages ends as the largest group, the first one on ties, and is the same
                // list object that retList holds.
                foreach(var elements in retList)
                    if(elements.Count > MaxMessages.Count)
                        MaxMessages = elements;
            }
            catch(Exception ex) {
                // On error, the groups built so far are returned, and MaxMessages keeps whatever
                // it held at that point.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "GetAttachToShutdownGroups" + ex);
            }
            return retList;
        }

        public List<List<QIMsg>> GetAttachToShutdownGroups(List<QIMsg> listQImsgs) {
            List<List<QIMsg>> attach_phase_list = new List<List<QIMsg>>();
            List<QIMsg> message_list = new List<QIMsg>();
            bool attach = false;
            // Collects each ENVELOPE_ENTER through the next ENVELOPE_EXIT, both included, and
            // drops messages outside such a span. For X, ENTER, a, EXIT, b the result is one
            // group: ENTER, a, EXIT.
            for (int i = 0; i < listQImsgs.Count; i++)
            {
                if (listQImsgs[i].msgType == MsgType.QI_ENVELOPE_ENTER) attach = true; 
                if (attach) message_list.Add(listQImsgs[i]);
                // An EXIT seen while not collecting still adds the current list, which is then
                // empty, so a stray EXIT yields an empty group. A second ENTER before an EXIT
                // simply continues the open group.
                if (listQImsgs[i].msgType == MsgType.QI_ENVELOPE_EXIT)
                {
                    attach = false;
                    attach_phase_list.Add(message_list);
                    message_list = new List<QIMsg>();
                }
            }
            // A span still open at the end of the trace is kept as the last group.
            if (message_list.Count>0)
            {
                attach_phase_list.Add(message_list);
            }
          
            return attach_phase_list;
        }
        /// <summary>
        /// Description         : function to compare Eload value with the exisitng and tol
        /// </summary>
        public AssersionMsg getEloadValue(List<AssersionMsg> mainList,double expectedLoad,int tol=-1) {

            AssersionMsg elements = null;
            
            // A tol of -1 asks for an exact EloadValue match; any other tol is a percentage band
            // that excludes both ends.
            if(tol == -1) {
                elements = mainList.Find(x => x.EloadValue == expectedLoad);

            } else {
                // For expectedLoad 2.0 and tol 10 the band is 1.8 to 2.2, and neither end itself
                // matches. The first message in list order inside the band is returned, or null if
                // none is.
                double toleranceMinLoad = (expectedLoad - expectedLoad * tol / 100);
                double toleranceMaxLoad = (expectedLoad + expectedLoad * tol / 100);
                foreach(var asserMsg in mainList) {
                    if(asserMsg.EloadValue > toleranceMinLoad && asserMsg.EloadValue < toleranceMaxLoad) {
                        elements = asserMsg;
                        break;
                    }
                }
            }
            return elements;
        }

        /// <summary>
        /// Description         : function to validate the authentication certificate fields
        /// </summary>
        public void validateAuthenticationCertificateFields(QITestResult qITest,ManufacturerCACert manCert=null, ProductCACert productCert = null, List<MsgDecodedEnum> checkElements = null) {
            // Each certificate field with an ErrorMessage other than "" sets FAIL and adds its
            // text, then the certificate's own ErrorMessage is applied the same way. With
            // productCert null, the test is left unchanged.
            if(productCert != null) {
                // A null ErrorMessage also differs from "", so it counts as an error: the test is
                // failed and an empty description is passed on through the ?? fallback.
                var qCerts = productCert.certificateFields.FindAll(x => x.ErrorMessage != "");
                foreach(var qCert in qCerts) {
                    qITest.UpdateTestResult(TestResult.FAIL);
                    if(qCert.ErrorMessage != "")
                        qITest.UpdateTestDesc(qCert.ErrorMessage ?? "");

                }
                if(productCert.ErrorMessage != "") {
                    qITest.UpdateTestResult(TestResult.FAIL);
                    if(productCert.ErrorMessage != "")
                        qITest.UpdateTestDesc(productCert.ErrorMessage ?? "");
                }
            }
        }

    }
}
