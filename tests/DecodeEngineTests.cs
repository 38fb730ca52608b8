/*
 * Tests of Qi stream decoding that build records in code, cut them into DMA chunks and feed them
 * to QIStreamerData.AddCClineRawData. DecodeCClineData then turns the buffered bytes into results
 * on objpdDecode: packets and events in QImsgList, firmware assertions in FWAssersionList, both
 * together in MsgList, and phases in qIPhaseList. A second test calls decode between chunks to
 * show that a record is decoded only once all of its bytes have arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using TelroTra;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Qi packet stream (DMA0): records framed as payload, 3-byte word count, processed-info
    /// byte and twelve 0xFF, read in DMA chunks (2-byte length, 12-byte header, payload).
    /// </summary>
    public class DecodeEngineTests
    {
        /// <summary>
        /// Writes the high 32 bits and then the low 32, each in the machine's byte order. The
        /// asserts show 1e8 ticks per second: 99000000 reads back as 0.99.
        /// </summary>
        static void AddTicks(List<byte> bytes, long ticks)
        {
            bytes.AddRange(BitConverter.GetBytes((uint)((ulong)ticks >> 32)));
            bytes.AddRange(BitConverter.GetBytes((uint)((ulong)ticks & 0xFFFFFFFF)));
        }

        static void AddRecord(List<byte> stream, List<byte> payload, byte processedInfo)
        {
            // The record length is counted in 4-byte words, so the payload is padded. A 3-byte
            // packet gives 4+8+8+4+3 = 27 bytes, padded to 28, which is 7 words.
            while (payload.Count % 4 != 0)
                payload.Add(0);
            stream.AddRange(payload);
            int words = payload.Count / 4;
            // Word count as three bytes, lowest first.
            stream.Add((byte)words);
            stream.Add((byte)(words >> 8));
            stream.Add((byte)(words >> 16));
            stream.Add(processedInfo);
            stream.AddRange(Enumerable.Repeat((byte)0xFF, 12));
        }

        static List<byte> PacketRecord(long start, long stop, params byte[] packet)
        {
            // The third byte is 0x01 here and 0x04 in EventRecord, which is what separates the two
            // record kinds.
            List<byte> payload = new List<byte> { 0x00, 0x00, 0x01, 0x00 };
            AddTicks(payload, start);
            AddTicks(payload, stop);
            // Read back as PreambleCount.
            payload.Add(25);
            // Length of the packet, header and checksum included.
            payload.Add((byte)packet.Length);
            payload.Add(0);
            payload.Add(0);
            payload.AddRange(packet);
            return payload;
        }

        static List<byte> EventRecord(long start, long stop, MsgType type)
        {
            List<byte> payload = new List<byte> { 0x00, 0x00, 0x04, 0x00 };
            AddTicks(payload, start);
            AddTicks(payload, stop);
            // Event type as a 16-bit value; an event record carries no packet bytes.
            payload.AddRange(BitConverter.GetBytes((ushort)type));
            payload.AddRange(new byte[2]);
            return payload;
        }

        static List<byte> AssertionRecord(MsgType type, TestAction action, TestStatus status, int value)
        {
            // An assertion record has no ticks of its own, only four 16-bit values.
            List<byte> payload = new List<byte> { 0, 0, 0, 0 };
            payload.AddRange(BitConverter.GetBytes((ushort)type));
            payload.AddRange(BitConverter.GetBytes((ushort)action));
            payload.AddRange(BitConverter.GetBytes((ushort)status));
            payload.AddRange(BitConverter.GetBytes((ushort)value));
            return payload;
        }

        static byte[] Chunk(List<byte> payload)
        {
            // Bytes 2 to 11 of the header stay zero; only the 16-bit little-endian length is
            // filled.
            byte[] chunk = new byte[12 + payload.Count];
            chunk[0] = (byte)payload.Count;
            chunk[1] = (byte)(payload.Count >> 8);
            payload.CopyTo(chunk, 12);
            return chunk;
        }

        [Fact]
        public void StreamRecordsBecomePacketsAndAssertions()
        {
            List<byte> stream = new List<byte>();
            AddRecord(stream, EventRecord(99000000, 99100000, MsgType.Digital_Ping), 0);
            AddRecord(stream, PacketRecord(100000000, 100250000, 0x01, 0x80, 0x81), 0x01);
            AddRecord(stream, PacketRecord(100300000, 100550000, 0x03, 0xFB, 0xF8), 0x01);
            AddRecord(stream, AssertionRecord(MsgType.Assersion, TestAction.START, TestStatus.START, 0), QImessageDecodeEngine.PROCESSED_TEST_ACTION);
            stream.AddRange(new byte[] { 0, 0, 0, 0 });

            QIStreamerData data = new QIStreamerData();
            // Two chunks, split inside the second record.
            Assert.True(data.AddCClineRawData(Chunk(stream.GetRange(0, 90))));
            Assert.True(data.AddCClineRawData(Chunk(stream.GetRange(90, stream.Count - 90))));
            data.DecodeCClineData();

            QImessageDecodeEngine engine = data.objpdDecode;
            Assert.Equal(3, engine.QImsgList.Count);
            Assert.Equal(MsgType.Digital_Ping, engine.QImsgList[0].msgType);
            // 99000000 ticks give 0.99 s.
            Assert.Equal(0.99, engine.QImsgList[0].dStartTime, 6);
            QIMsg ss = engine.QImsgList[1];
            Assert.Equal(MsgType.SignalStrength, ss.msgType);
            Assert.Equal(1.0, ss.dStartTime, 6);
            Assert.Equal(1.0025, ss.dStopTime, 6);
            Assert.True(ss.IsTesterMsg);
            Assert.Equal(25, ss.PreambleCount);
            Assert.Equal(new byte[] { 0x01, 0x80, 0x81 }, ss.PktByteList.ToArray());
            // The checksum is the packet's last byte, equal to 0x01 XOR 0x80 = 0x81.
            Assert.Equal(0x81, ss.Checksum);
            Assert.Equal(0x80, ss.iMsgElements.First(x => x.msgDecoded == MsgDecodedEnum.SignalStrength).ParamValue);
            Assert.Equal(Phase_Type.Ping_Phase, ss.phaseType);

            QIMsg ce = engine.QImsgList[2];
            Assert.Equal(MsgType.ControlError, ce.msgType);
            // Payload byte 0xFB read as a signed byte is -5, and 0x03 XOR 0xFB gives the 0xF8
            // checksum.
            Assert.Equal(-5, ce.iMsgElements.First(x => x.msgDecoded == MsgDecodedEnum.controlerror).ParamValue);
            Assert.Equal(Phase_Type.Power_Transfer_Phase, ce.phaseType);

            AssersionMsg start = Assert.Single(engine.FWAssersionList);
            Assert.Equal(TestAction.START, start.testAction);
            Assert.Equal(MsgCategory.TEST_ACTION, start.msgCategory);
            Assert.Equal("START", start.MsgDesc);
            // The assertion takes the stop time of the packet before it, 100550000 ticks, or
            // 1.0055 s.
            Assert.Equal(1.0055, start.dStartTime, 6);

            // Three Qi messages plus one assertion.
            Assert.Equal(4, engine.MsgList.Count);
            Assert.Equal(2, engine.qIPhaseList.Count);
            // The ping event and the SignalStrength packet share the first phase.
            Assert.Equal(2, engine.qIPhaseList[0].qIMsgs.Count);
        }

        [Fact]
        public void RecordsArrivingInSmallPiecesAreAllDecoded()
        {
            List<byte> stream = new List<byte>();
            AddRecord(stream, EventRecord(99000000, 99100000, MsgType.Digital_Ping), 0);
            AddRecord(stream, PacketRecord(100000000, 100250000, 0x01, 0x80, 0x81), 0x01);
            stream.AddRange(new byte[] { 0, 0, 0, 0 });

            // The decode timer runs while the first record is still incomplete.
            QIStreamerData data = new QIStreamerData();
            // The first record takes 40 bytes (24 of payload and 16 of trailer), so the first
            // three chunks all end inside it.
            int[] cuts = { 0, 20, 30, 38, stream.Count };
            for (int i = 1; i < cuts.Length; i++)
            {
                Assert.True(data.AddCClineRawData(Chunk(stream.GetRange(cuts[i - 1], cuts[i] - cuts[i - 1]))));
                data.DecodeCClineData();
            }

            QImessageDecodeEngine engine = data.objpdDecode;
            Assert.Equal(2, engine.QImsgList.Count);
            Assert.Equal(MsgType.Digital_Ping, engine.QImsgList[0].msgType);
            Assert.Equal(MsgType.SignalStrength, engine.QImsgList[1].msgType);
        }

        [Fact]
        public void AChunkWithoutPayloadIsAnError()
        {
            QIStreamerData data = new QIStreamerData();
            // A bare 12-byte header and a 4-byte chunk are both rejected, and each adds one to
            // m_ErrorCnt.
            Assert.False(data.AddCClineRawData(new byte[12]));
            Assert.False(data.AddCClineRawData(new byte[4]));
            Assert.Equal(2, data.m_ErrorCnt);
        }
    }
}
