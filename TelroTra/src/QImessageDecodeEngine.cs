using AppFrameWork;
using Newtonsoft.Json;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TelroTra
{
    /// <summary>
    /// Decodes the records of the Qi packet stream (DMA0) into Qi packets, controller assertion
    /// messages, authentication messages and phase groups.
    ///
    /// QIStreamerData cuts the stream into records (payload, 3-byte word count, processed-info
    /// byte, twelve 0xFF) and hands over the payload and the processed-info byte. Payload layouts
    /// (little-endian):
    ///
    /// Qi packet record, first word 0x00010000:
    ///   bytes 0-3   00 00 01 00
    ///   bytes 4-11  start time, 10 ns ticks (high 32 bits, then low 32 bits)
    ///   bytes 12-19 stop time, same layout
    ///   byte  20    preamble bit count
    ///   byte  21    packet byte count n (header, message, checksum)
    ///   bytes 22-23 0
    ///   bytes 24..  the n packet bytes, zero padded to a multiple of 4
    ///   A packet's msgType is its header byte; a one-byte packet is a PTx response pattern
    ///   (msgType 0x100 + pattern: ACK 0x1FF, NAK 0x100, ND 0x155, ATN 0x133), and so is a packet
    ///   of the DUT (the transmitter) whose 0x100 + header MsgType names (its identification
    ///   0x130 and capability 0x131: the waits and test cases compare them so, while they compare
    ///   the DUT's data transport and other packets by their header byte).
    ///   processed-info bit0 = the tester sent the packet.
    ///
    /// Controller assertion record, first word 0 (12 bytes; QIStreamerData appends the selected
    /// coil type as byte 12):
    ///   bytes 4-5   message type (MsgType value)
    ///   bytes 6-7   TestAction value
    ///   bytes 8-9   TestStatus value
    ///   bytes 10-11 value: the e-load value, operating frequency (kHz), rectified voltage or
    ///               authentication type/status, as the message type's name says (Auth, Freq,
    ///               Volt or LoadCheck: rectified voltage; Resistance: e-load in resistance mode,
    ///               ohms; other Load: e-load in constant current mode, mA)
    ///   processed-info bit1 = TEST_ACTION marker; its description is the TestAction name, or
    ///   the TestStatus name when the action is NONE. In MsgList a marker is a QIMsg of category
    ///   TEST_ACTION; other assertions have category FW_Assert.
    ///   An assertion takes the stop time of the packet decoded before it.
    ///
    /// Tester event record (no packet, e.g. a ping), first word 0x00040000:
    ///   bytes 4-11 start time, 12-19 stop time, 20-21 message type (MsgType value), 22-23 value.
    ///   It is listed with the packets (QIMsg without packet bytes); an analog ping event starts
    ///   a selection phase, another ping event a ping phase, a phase transition event
    ///   (PhaseTransitionInd) the phase its value names. A rectified voltage event carries
    ///   the tester's control error value as its Rect_Voltage element (the rectified voltage
    ///   itself is measured on the ADC).
    ///
    /// Other first words (the controller's filler 0x00FF0000) carry no message.
    ///
    /// Packets of the data transport headers (0x16-0xF7 with low nibble 6 or 7) that follow one
    /// another form one authentication message; its first payload byte gives the message type
    /// (low nibble).
    /// </summary>
    public class QImessageDecodeEngine
    {
        public const double CLOCK_TICK_TIME = 0.00000001;
        public const uint QI_PACKET_RECORD = 0x00010000;
        public const uint ASSERTION_RECORD = 0;
        public const uint EVENT_RECORD = 0x00040000;
        public const byte PROCESSED_TESTER_MSG = 0x01;
        public const byte PROCESSED_TEST_ACTION = 0x02;

        /// <summary>Log every decoded record with its raw bytes.</summary>
        public static bool m_LogBMCDecoded = false;

        public List<QIMsg> QImsgList = new List<QIMsg>();
        public List<AssersionMsg> FWAssersionList = new List<AssersionMsg>();
        public List<QIPhaseControl> qIPhaseList = new List<QIPhaseControl>();
        public List<AuthMsg> AuthenticationMsg = new List<AuthMsg>();
        /// <summary>Packets and assertions in the order they were received.</summary>
        public List<iMsg> MsgList = new List<iMsg>();

        readonly object m_Lock = new object();
        int m_GlobalIndex = 0;
        int m_SubtestIndex = 0;
        double m_LastTime = 0;
        Phase_Type m_CurrentPhase = Phase_Type.Ping_Phase;
        AuthMsg m_CurrentAuth = null;
        AuthenticationPacket m_CurrentAuthPkt = null;

        public QImessageDecodeEngine()
        {
        }

        /// <summary>
        /// Decodes a batch of records and appends the results to the lists.
        /// </summary>
        public void DecodeCClineInfo(CClinerawdata<QiMessageStSpCwInd> rawdata)
        {
            lock (m_Lock)
            {
                foreach (QiMessageStSpCwInd record in rawdata)
                {
                    try
                    {
                        DecodeRecord(record);
                    }
                    catch (Exception ex)
                    {
                        if (FWAppObj.FWHost != null)
                            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "QImessageDecodeEngine : DecodeCClineInfo() " + BitConverter.ToString(record.Rawdatalst.ToArray()) + " -> " + ex);
                    }
                }
            }
        }

        void DecodeRecord(QiMessageStSpCwInd record)
        {
            List<byte> raw = record.Rawdatalst;
            if (raw.Count < 4)
                return;
            uint kind = (uint)(raw[0] | (raw[1] << 8) | (raw[2] << 16) | (raw[3] << 24));
            if (m_LogBMCDecoded && FWAppObj.FWHost != null)
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "QImessageDecodeEngine: record 0x" + record.ProcessedInfo.ToString("X2") + " : " + BitConverter.ToString(raw.ToArray()));
            if (kind == QI_PACKET_RECORD && raw.Count >= 24)
                AddPacket(DecodePacket(record));
            else if (kind == ASSERTION_RECORD && raw.Count >= 12)
                AddAssertion(DecodeAssertion(record));
            else if (kind == EVENT_RECORD && raw.Count >= 24)
                AddPacket(DecodeEvent(record));
            else
                return;
            record.iMsgInd = MsgList[MsgList.Count - 1].iMsgInd;
        }

        static long GetTicks(List<byte> raw, int offset)
        {
            uint high = (uint)(raw[offset] | (raw[offset + 1] << 8) | (raw[offset + 2] << 16) | (raw[offset + 3] << 24));
            uint low = (uint)(raw[offset + 4] | (raw[offset + 5] << 8) | (raw[offset + 6] << 16) | (raw[offset + 7] << 24));
            return (long)(((ulong)high << 32) | low);
        }

        QIMsg DecodePacket(QiMessageStSpCwInd record)
        {
            List<byte> raw = record.Rawdatalst;
            QIMsg msg = new QIMsg();
            msg.dStartTime = GetTicks(raw, 4) * CLOCK_TICK_TIME;
            msg.dStartheaderTime = msg.dStartTime;
            msg.dStopTime = GetTicks(raw, 12) * CLOCK_TICK_TIME;
            msg.PreambleCount = raw[20];
            int count = Math.Min(raw[21], raw.Count - 24);
            msg.PktByteList = raw.GetRange(24, count);
            msg.IsTesterMsg = (record.ProcessedInfo & PROCESSED_TESTER_MSG) != 0;
            if (count == 1)
            {
                msg.msgType = (MsgType)(0x100 + msg.PktByteList[0]);
                msg.msgCategory = MsgCategory.PTX_PACKET;
                msg.iMsgElements.Add(Element(MsgDecodedEnum.TX_PACKET_TYPE, msg.PktByteList[0]));
            }
            else if (count > 1)
            {
                byte header = msg.PktByteList[0];
                msg.msgType = (MsgType)(!msg.IsTesterMsg && Enum.IsDefined(typeof(MsgType), 0x100 + header) ? 0x100 + header : header);
                msg.Checksum = msg.PktByteList[count - 1];
                // A packet of the DUT (the transmitter) answers the tester's packets.
                msg.msgCategory = msg.IsTesterMsg ? MsgCategory.QIPacket : MsgCategory.Response;
                DecodeElements(msg, (int)msg.msgType, msg.PktByteList.GetRange(1, count - 2));
                if (!msg.IsTesterMsg && count == 3)
                    DecodePpdeResponse(msg, header, msg.PktByteList[1]);
                msg.iMsgElements.Add(Element(MsgDecodedEnum.CRC, msg.Checksum));
                if (msg.IsTesterMsg)
                    UpdatePhase(header);
            }
            msg.phaseType = m_CurrentPhase;
            msg.MsgDesc = msg.msgType.ToString();
            return msg;
        }

        QIMsg DecodeEvent(QiMessageStSpCwInd record)
        {
            List<byte> raw = record.Rawdatalst;
            QIMsg msg = new QIMsg();
            msg.dStartTime = GetTicks(raw, 4) * CLOCK_TICK_TIME;
            msg.dStartheaderTime = msg.dStartTime;
            msg.dStopTime = GetTicks(raw, 12) * CLOCK_TICK_TIME;
            msg.msgType = (MsgType)(raw[20] | (raw[21] << 8));
            msg.msgCategory = MsgCategory.TESTER;
            msg.IsTesterMsg = true;
            msg.MsgDesc = msg.msgType.ToString();
            if (NameHas(msg.msgType, "RECTIFIEDVOLTAGE"))
                msg.iMsgElements.Add(Element(MsgDecodedEnum.Rect_Voltage, raw[22] | (raw[23] << 8)));
            if (NameHas(msg.msgType, "ANALOG"))
                m_CurrentPhase = Phase_Type.Selection;
            else if (NameHas(msg.msgType, "PING"))
                m_CurrentPhase = Phase_Type.Ping_Phase;
            else if (msg.msgType == MsgType.PhaseTransitionInd)
                m_CurrentPhase = (Phase_Type)(raw[22] | (raw[23] << 8));
            msg.phaseType = m_CurrentPhase;
            return msg;
        }

        /// <summary>
        /// True when one of the names of the message type (spellings share a value) contains
        /// the word.
        /// </summary>
        static bool NameHas(MsgType msgType, string word)
        {
            foreach (string name in Enum.GetNames(typeof(MsgType)))
                if (name.ToUpperInvariant().Contains(word) && (MsgType)Enum.Parse(typeof(MsgType), name) == msgType)
                    return true;
            return false;
        }

        static QIMsgElement Element(MsgDecodedEnum field, double value)
        {
            QIMsgElement element = new QIMsgElement();
            element.msgDecoded = field;
            element.ParamValue = (int)value;
            element.DecodedVal = value;
            element.ElementDes = field.ToString();
            return element;
        }

        /// <summary>
        /// The fields of the common packets (MsgType values: the tester's header bytes, the DUT's
        /// identification 0x130 and capability 0x131).
        /// </summary>
        static void DecodeElements(QIMsg msg, int header, List<byte> payload)
        {
            if (payload.Count == 0)
                return;
            switch (header)
            {
                case 0x01: msg.iMsgElements.Add(Element(MsgDecodedEnum.SignalStrength, payload[0])); break;
                case 0x02: msg.iMsgElements.Add(Element(MsgDecodedEnum.EndPowerTransferCode, payload[0])); break;
                case 0x03: msg.iMsgElements.Add(Element(MsgDecodedEnum.controlerror, (sbyte)payload[0])); break;
                case 0x04: msg.iMsgElements.Add(Element(MsgDecodedEnum.RP, payload[0])); break;
                case 0x05: msg.iMsgElements.Add(Element(MsgDecodedEnum.ChargeStatus, payload[0])); break;
                case 0x07: msg.iMsgElements.Add(Element(MsgDecodedEnum.GRQ_PKTCOD, payload[0])); break;
                case 0x20:
                    msg.iMsgElements.Add(Element(MsgDecodedEnum.REQUEST_HEADER, payload[0]));
                    if (payload.Count > 1)
                        msg.iMsgElements.Add(Element(MsgDecodedEnum.srq_req_value, payload[1]));
                    break;
                case 0x28: msg.iMsgElements.Add(Element(MsgDecodedEnum.Rx_START_PP_TX, payload[0])); break; // proprietary: request code (PPDE 0x0C = PP_TX)
                case 0x51:
                    if (payload.Count > 4)
                        msg.iMsgElements.Add(Element(MsgDecodedEnum.NEG, payload[4] >> 7));   // configuration: Neg bit (B4 bit 7)
                    break;
                case 0x31:
                    msg.iMsgElements.Add(Element(MsgDecodedEnum.RP_MODE, payload[0] & 0x07));
                    if (payload.Count > 2)
                        msg.iMsgElements.Add(Element(MsgDecodedEnum.RP, (payload[1] << 8) | payload[2]));
                    break;
                case 0x130: // the DUT's identification: version (major, minor nibbles), manufacturer code
                    msg.iMsgElements.Add(Element(MsgDecodedEnum.MAJOR_VERSION, payload[0] >> 4));
                    msg.iMsgElements.Add(Element(MsgDecodedEnum.MINOR_VERSION, payload[0] & 0x0F));
                    if (payload.Count > 2)
                        msg.iMsgElements.Add(Element(MsgDecodedEnum.MANUFACTURE_CODE, (payload[1] << 8) | payload[2]));
                    break;
                case 0x131: // the DUT's capability: power class (B0 bits 7-6), guaranteed and potential power (0.5 W)
                    msg.iMsgElements.Add(Element(MsgDecodedEnum.CFG_POWER_CLASS, payload[0] >> 6));
                    msg.iMsgElements.Add(Element(MsgDecodedEnum.GUAR_POWER_CAP, payload[0] & 0x3F));
                    if (payload.Count > 1)
                        msg.iMsgElements.Add(Element(MsgDecodedEnum.POT_POWER_CAP, payload[1] & 0x3F));
                    break;
                case 0x71:
                    if (payload.Count > 2)
                        msg.iMsgElements.Add(Element(MsgDecodedEnum.ManufacturerCode, (payload[1] << 8) | payload[2]));
                    if (payload.Count > 6)
                        msg.iMsgElements.Add(Element(MsgDecodedEnum.BasicDeviceIdentifier, ((uint)payload[3] << 24) | ((uint)payload[4] << 16) | ((uint)payload[5] << 8) | payload[6]));
                    break;
            }
        }

        /// <summary>
        /// A PPDE response of the DUT is a code and a value, the PC: 0x01 0xB0 answers Request_PPID,
        /// 0x02 0x01 Request_PPTX, 0x0A 0x96 the PP_SET request.
        /// </summary>
        static void DecodePpdeResponse(QIMsg msg, byte code, byte value)
        {
            if (code == 0x01)
                msg.iMsgElements.Add(Element(MsgDecodedEnum.Power_Profile_Definition_Request_PC, value));
            else if (code == 0x02)
                msg.iMsgElements.Add(Element(MsgDecodedEnum.Power_Profile_Power_Control_Request_PC, value));
            else if (code == 0x0A)
                msg.iMsgElements.Add(Element(MsgDecodedEnum.Power_Profile_Session_Parameters_Request_PC, value));
        }

        /// <summary>
        /// Phases follow the receiver's packets: signal strength starts a ping, identification
        /// and configuration follow, a request after configuration is negotiation, control error
        /// and received power are power transfer. Responses keep the current phase.
        /// </summary>
        void UpdatePhase(byte header)
        {
            switch (header)
            {
                case 0x01:
                    m_CurrentPhase = Phase_Type.Ping_Phase;
                    break;
                case 0x71:
                case 0x81:
                case 0x51:
                    m_CurrentPhase = Phase_Type.Identification_and_Configuration;
                    break;
                case 0x20:
                case 0x07:
                    if (m_CurrentPhase == Phase_Type.Identification_and_Configuration)
                        m_CurrentPhase = Phase_Type.Negotiation_Phase;
                    break;
                case 0x03:
                case 0x04:
                case 0x31:
                    m_CurrentPhase = Phase_Type.Power_Transfer_Phase;
                    break;
            }
        }

        static bool IsDataTransport(MsgType msgType)
        {
            int header = (int)msgType;
            return header >= 0x16 && header <= 0xF7 && ((header & 0x0F) == 0x06 || (header & 0x0F) == 0x07);
        }

        void AddPacket(QIMsg msg)
        {
            msg.iMsgInd = QImsgList.Count;
            msg.GlobalPktIndex = m_GlobalIndex++;
            msg.iSubtestmsgind = m_SubtestIndex++;
            if (msg.dStopTime > m_LastTime)
                m_LastTime = msg.dStopTime;
            QImsgList.Add(msg);
            MsgList.Add(msg);
            AddToPhase(msg);
            AddToAuth(msg);
            AddToAuthPacketStore(AddToPacketStore(msg, msg.IsTesterMsg, msg.PktByteList, false));
        }

        /// <summary>
        /// Hands a decoded message on to the data manager's packet store, which the plot's packet
        /// list (GetCCLinePackets) and the sniffer read. Store and message count start over
        /// together when the streamer starts, so the global index is the place in the store.
        /// </summary>
        static QIPktData AddToPacketStore(iMsg msg, bool isTester, List<byte> bytes, bool isAssertion)
        {
            if (FWAppObj.FWHost == null || FWAppObj.FWHost.RTDataManager == null)
                return null;
            string raw = bytes == null ? "" : BitConverter.ToString(bytes.ToArray()).Replace("-", " ");
            HeaderElement header = new HeaderElement { sFieldType = msg.msgCategory.ToString(), sRawData = raw, sDecodedValue = msg.MsgDesc, sDescription = msg.phaseType.ToString() };
            foreach (QIMsgElement e in msg.iMsgElements)
                header.Childelement.Add(new HeaderElement { sFieldType = e.ElementDes, sRawData = e.ParamValue.ToString(), sDecodedValue = e.DecodedVal.ToString(System.Globalization.CultureInfo.InvariantCulture) });
            long start = (long)Math.Round(msg.dStartTime / CLOCK_TICK_TIME), stop = (long)Math.Round(msg.dStopTime / CLOCK_TICK_TIME);
            QIPktData pkt = new QIPktData(msg.GlobalPktIndex, start, stop, isTester, msg.MsgDesc, msg.msgCategory.ToString(), raw, header, isAssertion, null, null);
            FWAppObj.FWHost.RTDataManager.AddQIMsgPkt(pkt, false);
            return pkt;
        }

        /// <summary>
        /// Hands the authentication message being joined on to the data manager's authentication
        /// store, which the plot's authentication list (GetAuthenticationMessages) reads: one entry
        /// per message, its packets as sub-packets.
        /// </summary>
        void AddToAuthPacketStore(QIPktData pkt)
        {
            if (m_CurrentAuth == null || pkt == null)
                return;
            if (m_CurrentAuth.QiMsgs.Count == 1)
            {
                m_CurrentAuthPkt = new AuthenticationPacket { Index = AuthenticationMsg.Count - 1, IsTesterPkt = pkt.IsTesterPkt, startTick = pkt.StartTick };
                FWAppObj.FWHost.RTDataManager.AuthenticationPacketStore.Add(m_CurrentAuthPkt);
            }
            m_CurrentAuthPkt.qIPkts.Add(pkt);
            m_CurrentAuthPkt.stopTick = pkt.StopTick;
            m_CurrentAuthPkt.Authmsgtye = m_CurrentAuth.AuthMsgType.ToString();
        }

        void AddToPhase(QIMsg msg)
        {
            QIPhaseControl last = qIPhaseList.Count > 0 ? qIPhaseList[qIPhaseList.Count - 1] : null;
            if (last == null || last.PhaseType != msg.phaseType)
            {
                last = new QIPhaseControl();
                last.index = qIPhaseList.Count;
                last.PhaseType = msg.phaseType;
                qIPhaseList.Add(last);
            }
            last.qIMsgs.Add(msg);
        }

        void AddToAuth(QIMsg msg)
        {
            if (!IsDataTransport(msg.msgType))
            {
                m_CurrentAuth = null;
                return;
            }
            if (m_CurrentAuth == null)
            {
                m_CurrentAuth = new AuthMsg();
                m_CurrentAuth.dStartTime = msg.dStartTime;
                AuthenticationMsg.Add(m_CurrentAuth);
            }
            m_CurrentAuth.QiMsgs.Add(msg);
            m_CurrentAuth.dStopTime = msg.dStopTime;
            if (msg.PktByteList.Count > 2)
                m_CurrentAuth.Payload.AddRange(msg.PktByteList.GetRange(1, msg.PktByteList.Count - 2));
            if (m_CurrentAuth.Payload.Count > 0)
                m_CurrentAuth.AuthMsgType = GetAuthType(m_CurrentAuth.Payload[0]);
            // DIGESTS: header, slot mask, then one 32-byte digest per populated slot.
            if (m_CurrentAuth.AuthMsgType == AuthenticationMsgType.DIGESTS && m_CurrentAuth.Payload.Count > 2)
            {
                QIMsgElement hash = Element(MsgDecodedEnum.AUTH_MESSAGE_HASH, 0);
                hash.PayloadBytes = m_CurrentAuth.Payload.GetRange(2, m_CurrentAuth.Payload.Count - 2);
                m_CurrentAuth.msgElements.RemoveAll(x => x.msgDecoded == MsgDecodedEnum.AUTH_MESSAGE_HASH);
                m_CurrentAuth.msgElements.Add(hash);
            }
        }

        /// <summary>
        /// Authentication message header: low nibble = message type (requests 0x9-0xB, responses
        /// 0x1-0x3, error 0x7).
        /// </summary>
        static AuthenticationMsgType GetAuthType(byte header)
        {
            string name;
            switch (header & 0x0F)
            {
                case 0x1: name = "DIGESTS"; break;
                case 0x2: name = "CERTIFICATE"; break;
                case 0x3: name = "CHALLENGE_AUTH"; break;
                case 0x7: name = "ERROR"; break;
                case 0x9: name = "GET_DIGESTS"; break;
                case 0xA: name = "GET_CERTIFICATE"; break;
                case 0xB: name = "CHALLENGE"; break;
                default: name = "AUTHENTICATION"; break;
            }
            AuthenticationMsgType type;
            if (!Enum.TryParse(name, out type))
                type = AuthenticationMsgType.AUTHENTICATION;
            return type;
        }

        AssersionMsg DecodeAssertion(QiMessageStSpCwInd record)
        {
            List<byte> raw = record.Rawdatalst;
            AssersionMsg msg = new AssersionMsg();
            msg.msgType = (MsgType)(raw[4] | (raw[5] << 8));
            msg.testAction = (TestAction)(raw[6] | (raw[7] << 8));
            msg.testStatus = (TestStatus)(raw[8] | (raw[9] << 8));
            int value = raw[10] | (raw[11] << 8);
            msg.dStartTime = m_LastTime;
            msg.dStopTime = m_LastTime;
            msg.phaseType = m_CurrentPhase;
            if ((record.ProcessedInfo & PROCESSED_TEST_ACTION) != 0)
            {
                msg.msgCategory = MsgCategory.TEST_ACTION;
                msg.MsgDesc = msg.testAction != TestAction.NONE ? msg.testAction.ToString() : msg.testStatus.ToString();
            }
            else
            {
                msg.msgCategory = MsgCategory.FW_Assert;
                msg.MsgDesc = msg.msgType.ToString();
                if (NameHas(msg.msgType, "AUTH"))
                {
                    msg.AuthPktType = (Auth_Pkt_Type)(value & 0xFF);
                    msg.AuthStat = (Auth_Status)(value >> 8);
                }
                else if (NameHas(msg.msgType, "FREQ"))
                    msg.F_operatingFreq_KHz = value;
                else if (NameHas(msg.msgType, "VOLT") || NameHas(msg.msgType, "LOADCHECK"))
                    msg.RectVoltofSS = value;
                else if (NameHas(msg.msgType, "RESISTANCE"))
                {
                    msg.EloadValue = value;
                    msg.eloadMode = EloadMode.RESISTANCE;
                }
                else if (NameHas(msg.msgType, "LOAD"))
                {
                    msg.EloadValue = value;
                    msg.eloadMode = EloadMode.ConstantCurrent;
                }
            }
            return msg;
        }

        void AddAssertion(AssersionMsg msg)
        {
            msg.iMsgInd = FWAssersionList.Count;
            msg.GlobalPktIndex = m_GlobalIndex++;
            msg.iSubtestmsgind = m_SubtestIndex++;
            FWAssersionList.Add(msg);
            MsgList.Add(ListEntry(msg));
            AddToPacketStore(msg, true, null, true);
        }

        /// <summary>
        /// A TEST_ACTION marker is listed among the assertions (polled for its action and status)
        /// and, in the message stream, as a message of its own between the packets (the test's
        /// capture is cut at the markers); a controller assertion is listed as it is.
        /// </summary>
        static iMsg ListEntry(AssersionMsg msg)
        {
            if (msg.msgCategory != MsgCategory.TEST_ACTION)
                return msg;
            return new QIMsg { msgCategory = MsgCategory.TEST_ACTION, msgType = msg.msgType, MsgDesc = msg.MsgDesc, dStartTime = msg.dStartTime, dStartheaderTime = msg.dStartTime,
                dStopTime = msg.dStopTime, phaseType = msg.phaseType, IsTesterMsg = true, iMsgInd = msg.iMsgInd, GlobalPktIndex = msg.GlobalPktIndex, iSubtestmsgind = msg.iSubtestmsgind };
        }

        /// <summary>
        /// Takes saved packets and assertions as the decoded lists (unit test replay); MsgList
        /// holds both in time order.
        /// </summary>
        public void UpdateDecodeEngine(List<QIMsg> qiMsgs, List<AssersionMsg> assertions)
        {
            lock (m_Lock)
            {
                ResetLists();
                QImsgList.AddRange(qiMsgs);
                FWAssersionList.AddRange(assertions);
                MsgList.AddRange(qiMsgs.Cast<iMsg>().Concat(assertions.Select(ListEntry)).OrderBy(x => x.dStartTime));
                foreach (QIMsg msg in qiMsgs)
                {
                    AddToPhase(msg);
                    AddToAuth(msg);
                }
            }
        }

        void ResetLists()
        {
            QImsgList.Clear();
            FWAssersionList.Clear();
            qIPhaseList.Clear();
            AuthenticationMsg.Clear();
            MsgList.Clear();
            m_CurrentAuth = null;
        }

        public void ResetMsgList()
        {
            lock (m_Lock)
            {
                ResetLists();
                m_CurrentPhase = Phase_Type.Ping_Phase;
                m_LastTime = 0;
            }
        }

        public void ResetAllMsgCount()
        {
            lock (m_Lock)
            {
                m_GlobalIndex = 0;
                m_SubtestIndex = 0;
            }
        }

        /// <summary>Numbers the messages of the next test section from 0.</summary>
        public void ResetSubtestCaseMsgCount()
        {
            lock (m_Lock)
            {
                m_SubtestIndex = 0;
            }
        }

        /// <summary>
        /// Writes the decoded packets and assertions to Report\UnitTestFiles\&lt;test&gt;\_QImsgs.json
        /// and _Assertionmsgs.json, which the unit test replay reads back.
        /// </summary>
        public void JSONfileforPackets(string testName)
        {
            try
            {
                string folder = (FWAppObj.FWHost.AppDataFolder + "Report\\UnitTestFiles\\" + testName + "\\").Replace('\\', Path.DirectorySeparatorChar);
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                lock (m_Lock)
                {
                    File.WriteAllText(folder + "_QImsgs.json", JsonConvert.SerializeObject(QImsgList));
                    File.WriteAllText(folder + "_Assertionmsgs.json", JsonConvert.SerializeObject(FWAssersionList));
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "QImessageDecodeEngine : JSONfileforPackets() " + ex);
            }
        }
    }
}
