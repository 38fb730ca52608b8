// Stand-in for the C3 test controller device: its state (registers, blocks, streams, the played
// scenario) and the answer to each command of the link (framing in Program.cs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace C3ControllerStandIn
{
    internal class Device
    {
        private const ushort REG_STREAM_ENABLE = 0x0001;      // bit0 DMA0, bit1 DMA1, bit2 DMA2
        private const ushort REG_QI_TIMESTAMP_CTRL = 0x0002;  // 2 = reset the time stamp counter
        private const ushort REG_AC_DMA_SUBSAMPLING = 0x0011; // enable bit 31, ratio bits 0-15
        private const ushort REG_DC_DMA_UP_SUBSAMPLING = 0x0014;
        // TEST_STATUS answers: TeldeVio.TestStatus values as the client casts them.
        private const byte STATUS_ABORTED = 2, STATUS_READY = 122, STATUS_TEST_ENDED = 147, STATUS_TEST_RUNNING = 152;
        private const long TicksPerMs = 100000;            // 10 ns ticks
        private const long CoilTicksPerSample = 24;        // DMA1 base interval, x (subsampling + 1)
        private const long RectTicksPerSample = 105;       // DMA2 base interval, x (subsampling + 1)
        private const int DefaultSubsampling = 100;
        // A capture (DMA0 switched on while no test section runs) plays the scenario from this
        // long after the switch-on; a test run starts its section well within it (CLEAR_TEST,
        // START_TEST), which drops the capture before it has sent anything.
        private const long CaptureHoldOffMs = 1000;

        private readonly Scenario m_Scenario;
        private readonly Stopwatch m_Clock = Stopwatch.StartNew();
        private readonly Dictionary<ushort, uint> m_Regs = new Dictionary<ushort, uint>();
        private readonly Dictionary<ushort, byte[]> m_Blocks = new Dictionary<ushort, byte[]>();
        private readonly List<byte> m_Dma0 = new List<byte>();
        private readonly long[] m_NextSampleTick = new long[3];
        private readonly byte[] m_ReadCounter = new byte[4];
        private readonly byte[] m_Overflow = new byte[3];

        private long m_ClockOrigin;
        private bool m_TestStarted;
        private bool m_TestCleared;
        private bool m_Capture;
        private long m_TestStartTick;
        private int m_NextItem;

        public Device(Scenario scenario)
        {
            m_Scenario = scenario;
            m_NextItem = scenario.Items.Count;
            PowerOn();
        }

        /// <summary>Device time in 10 ns ticks; starts at 1 ms so that no stamp is 0.</summary>
        private long Now()
        {
            return (long)(m_Clock.ElapsedTicks * (1e8 / Stopwatch.Frequency)) - m_ClockOrigin + TicksPerMs;
        }

        private uint StreamBits => m_Regs.TryGetValue(REG_STREAM_ENABLE, out uint v) ? v : 0;

        public byte[] Handle(byte cmd, byte[] p, out byte status)
        {
            status = 0;
            switch (cmd)
            {
                case 0x01: // WRITE_REG
                    if (p.Length != 6) { status = 2; return new byte[0]; }
                    WriteReg(BitConverter.ToUInt16(p, 0), BitConverter.ToUInt32(p, 2));
                    return new byte[0];
                case 0x02: // READ_REG
                    if (p.Length != 2) { status = 2; return new byte[0]; }
                    m_Regs.TryGetValue(BitConverter.ToUInt16(p, 0), out uint value);
                    return BitConverter.GetBytes(value);
                case 0x03: // WRITE_BLOCK
                    if (p.Length < 2) { status = 2; return new byte[0]; }
                    m_Blocks[BitConverter.ToUInt16(p, 0)] = p.Skip(2).ToArray();
                    return new byte[0];
                case 0x04: // READ_BLOCK
                    if (p.Length != 2) { status = 2; return new byte[0]; }
                    return m_Blocks.TryGetValue(BitConverter.ToUInt16(p, 0), out byte[] block) ? block : new byte[0];
                case 0x10: // READ_VERSION
                    return Encoding.ASCII.GetBytes("FW=" + m_Scenario.FwVersion + ";FPGA=" + m_Scenario.FpgaVersion);
                case 0x11: // READ_SERIAL
                    return Encoding.ASCII.GetBytes(m_Scenario.Serial);
                case 0x12: // READ_FRAM
                    if (p.Length != 1 || p[0] > 1) { status = 2; return new byte[0]; }
                    return Fram.Build(m_Scenario, p[0] == 0);
                case 0x20: // READ_DMA
                    if (p.Length != 5 || p[0] > 3) { status = 2; return new byte[0]; }
                    uint max = BitConverter.ToUInt32(p, 1);
                    if (max < 24) { status = 2; return new byte[0]; }
                    return ReadDma(p[0], (int)Math.Min(max, 1 << 20));
                case 0x21: // RESET_DMA
                    if (p.Length != 1 || p[0] > 3) { status = 2; return new byte[0]; }
                    ResetDma(p[0]);
                    return new byte[0];
                case 0x22: // READ_TEMPS
                    {
                        List<byte> t = new List<byte> { (byte)m_Scenario.Temps.Count };
                        foreach (float f in m_Scenario.Temps)
                            t.AddRange(BitConverter.GetBytes(f));
                        return t.ToArray();
                    }
                case 0x30: // START_TEST
                    if (p.Length < 2) { status = 2; return new byte[0]; }
                    m_TestStarted = true;
                    m_TestCleared = false;
                    m_Capture = false;
                    m_TestStartTick = Now();
                    m_NextItem = 0;
                    Console.WriteLine("START_TEST section " + BitConverter.ToUInt16(p, 0) + " (" + (p.Length - 2) + " argument bytes)");
                    return new byte[0];
                case 0x31: // TEST_STATUS
                    Pump();
                    return new[] { !m_TestStarted ? (m_TestCleared ? STATUS_ABORTED : STATUS_READY) : m_NextItem < m_Scenario.Items.Count ? STATUS_TEST_RUNNING : STATUS_TEST_ENDED };
                case 0x32: // CLEAR_TEST
                    ClearTest();
                    m_TestCleared = true;
                    return new byte[0];
                case 0x3F: // SYSTEM_RESET
                    ClearTest();
                    m_TestCleared = false;
                    m_Blocks.Clear();
                    PowerOn();
                    return new byte[0];
                default:
                    status = 1;
                    return new byte[0];
            }
        }

        private void WriteReg(ushort reg, uint value)
        {
            if (reg == REG_STREAM_ENABLE)
            {
                uint rising = value & ~StreamBits;
                // An ADC stream starts sampling at the moment it is switched on.
                for (int d = 1; d <= 2; d++)
                    if ((rising & (1u << d)) != 0)
                        ResetDma(d);
                if ((rising & 1u) != 0 && !m_TestStarted)
                {
                    m_Capture = true;
                    m_TestStartTick = Now() + CaptureHoldOffMs * TicksPerMs;
                    m_NextItem = 0;
                }
            }
            else if (reg == REG_QI_TIMESTAMP_CTRL && value == 2)
            {
                // The counter restarts (at 1 ms); a running scenario keeps its place in time.
                long shift = Now() - TicksPerMs;
                m_ClockOrigin += shift;
                m_TestStartTick -= shift;
                for (int d = 1; d <= 2; d++)
                    m_NextSampleTick[d] = Math.Max(TicksPerMs, m_NextSampleTick[d] - shift);
            }
            m_Regs[reg] = value;
        }

        /// <summary>Ticks between two frames of an ADC stream: base interval x (subsampling + 1).</summary>
        private long FramePeriod(int dma)
        {
            int ratio = DefaultSubsampling;
            if (m_Regs.TryGetValue(dma == 1 ? REG_AC_DMA_SUBSAMPLING : REG_DC_DMA_UP_SUBSAMPLING, out uint v) && (v & 0x80000000u) != 0)
                ratio = (int)(v & 0xFFFF);
            return Math.Max(240, (dma == 1 ? CoilTicksPerSample : RectTicksPerSample) * (ratio + 1));
        }

        /// <summary>Registers as after power-on: the scenario's "reg" values, all others 0.</summary>
        private void PowerOn()
        {
            m_Regs.Clear();
            foreach (KeyValuePair<ushort, uint> r in m_Scenario.PowerOnRegs)
                m_Regs[r.Key] = r.Value;
        }

        private void ClearTest()
        {
            m_TestStarted = false;
            m_Capture = false;
            m_NextItem = m_Scenario.Items.Count;
            m_Dma0.Clear();
        }

        private void ResetDma(int dma)
        {
            if (dma == 0)
                m_Dma0.Clear();
            else if (dma <= 2)
            {
                m_NextSampleTick[dma] = Now();
                m_Overflow[dma] = 0;
            }
        }

        /// <summary>Moves the scenario items that have ended by now into the DMA0 byte queue.</summary>
        private void Pump()
        {
            if (!m_TestStarted && !m_Capture)
                return;
            long now = Now();
            bool added = false;
            while (m_NextItem < m_Scenario.Items.Count)
            {
                ScenarioItem it = m_Scenario.Items[m_NextItem];
                long start = m_TestStartTick + (long)(it.TimeMs * TicksPerMs);
                long stop = start + (long)(it.DurationMs * TicksPerMs);
                if (stop > now)
                    break;
                m_Dma0.AddRange(Records.Item(it, start, stop));
                m_NextItem++;
                added = true;
            }
            if (added)
                m_Dma0.AddRange(Records.Heartbeat(now));
        }

        private byte[] ReadDma(int dma, int maxBytes)
        {
            List<byte> data = new List<byte>();
            byte overflow = 0;
            if ((StreamBits & (1u << dma)) != 0)
            {
                if (dma == 0)
                {
                    Pump();
                    int n = Math.Min(m_Dma0.Count, Math.Min(maxBytes - 12, 65532));
                    data.AddRange(m_Dma0.GetRange(0, n));
                    m_Dma0.RemoveRange(0, n);
                }
                else if (dma <= 2)
                {
                    data = Adc(dma, maxBytes - 12);
                    overflow = m_Overflow[dma];
                    m_Overflow[dma] = 0;
                }
            }
            // Read counter 1..255 (the header's DMA trace index is never 0).
            m_ReadCounter[dma] = (byte)(m_ReadCounter[dma] % 255 + 1);
            byte[] chunk = new byte[12 + data.Count];
            chunk[0] = (byte)(data.Count & 0xFF);
            chunk[1] = (byte)(data.Count >> 8);
            chunk[2] = m_ReadCounter[dma];
            chunk[3] = overflow;
            data.CopyTo(chunk, 12);
            return chunk;
        }

        /// <summary>
        /// ADC words due since the last read: one timestamp, then frames of channel 0 and 1. The
        /// length field is 16 bits, so a chunk carries at most 65532 data bytes.
        /// </summary>
        private List<byte> Adc(int dma, int capacity)
        {
            List<byte> data = new List<byte>();
            long period = FramePeriod(dma);
            long now = Now();
            long next = m_NextSampleTick[dma];
            // More than one second behind: the device buffer overflowed; resume one second back.
            if (now - next > 1000 * TicksPerMs)
            {
                next = now - 1000 * TicksPerMs;
                m_Overflow[dma] = (byte)Math.Min(255, m_Overflow[dma] + 1);
            }
            long due = (now - next) / period;
            long room = (Math.Min(capacity, 65532) - 8) / 4;
            long frames = Math.Min(due, room);
            if (frames <= 0)
            {
                m_NextSampleTick[dma] = next;
                return data;
            }
            for (int w = 0; w < 4; w++)
                AddWord(data, dma, 15, (int)((next >> (12 * w)) & 0xFFF));
            Scenario s = m_Scenario;
            for (long f = 0; f < frames; f++)
            {
                long tick = next + f * period;
                double phase = 2 * Math.PI * s.AdcFreqHz * (tick * 1e-8);
                if (dma == 1)
                {
                    AddWord(data, 1, 0, s.CoilVMid + (int)Math.Round(s.CoilVAmp * Math.Sin(phase)));
                    AddWord(data, 1, 1, s.CoilIMid + (int)Math.Round(s.CoilIAmp * Math.Sin(phase - Math.PI / 6)));
                }
                else
                {
                    AddWord(data, 2, 0, s.RectV);
                    AddWord(data, 2, 1, s.RectI);
                }
            }
            m_NextSampleTick[dma] = next + frames * period;
            return data;
        }

        private static void AddWord(List<byte> data, int dma, int channel, int value)
        {
            value = Math.Max(0, Math.Min(4095, value));
            // DMA1 samples carry their channel in bits 15-12, DMA2 samples in bits 15-13; the
            // timestamp words, channel 15, in bits 15-12 (on DMA2 their top three bits 111 tell
            // them apart).
            int word = channel == 15 || dma == 1 ? (channel << 12) | value : (channel << 13) | value;
            data.Add((byte)(word & 0xFF));
            data.Add((byte)(word >> 8));
        }
    }

    /// <summary>DMA0 records in the framing the reader expects (layout in Program.cs).</summary>
    internal static class Records
    {
        private static readonly byte[] Marker = Enumerable.Repeat((byte)0xFF, 12).ToArray();
        private const byte PROCESSED_TESTER_MSG = 0x01, PROCESSED_TEST_ACTION = 0x02;

        public static byte[] Heartbeat(long now)
        {
            List<byte> p = new List<byte>();
            AddWord(p, 0x00FF0000);
            AddStamp(p, now);
            return Frame(p, 0);
        }

        public static byte[] Item(ScenarioItem it, long start, long stop)
        {
            List<byte> p = new List<byte>();
            byte info = 0;
            switch (it.Kind)
            {
                case "qi":
                case "tx":
                case "resp":
                    AddWord(p, 0x00010000);
                    AddStamp(p, start);
                    AddStamp(p, stop);
                    p.Add((byte)it.Preamble);
                    p.Add((byte)it.Bytes.Length);
                    p.Add(0);
                    p.Add(0);
                    p.AddRange(it.Bytes);
                    if (it.Kind == "qi")
                        info = PROCESSED_TESTER_MSG;
                    break;
                case "action":
                case "assert":
                    AddWord(p, 0x00000000);
                    AddU16(p, it.MsgType);
                    AddU16(p, it.Action);
                    AddU16(p, it.Status);
                    AddU16(p, it.Value);
                    if (it.Kind == "action")
                        info = PROCESSED_TEST_ACTION;
                    break;
                default: // event
                    AddWord(p, 0x00040000);
                    AddStamp(p, start);
                    AddStamp(p, stop);
                    AddU16(p, it.MsgType);
                    AddU16(p, it.Value);
                    break;
            }
            while (p.Count % 4 != 0)
                p.Add(0);
            return Frame(p, info);
        }

        private static byte[] Frame(List<byte> payload, byte processedInfo)
        {
            int words = payload.Count / 4;
            List<byte> r = new List<byte>(payload);
            r.Add((byte)(words & 0xFF));
            r.Add((byte)((words >> 8) & 0xFF));
            r.Add((byte)((words >> 16) & 0xFF));
            r.Add(processedInfo);
            r.AddRange(Marker);
            return r.ToArray();
        }

        private static void AddWord(List<byte> p, uint w)
        {
            p.AddRange(BitConverter.GetBytes(w));
        }

        private static void AddU16(List<byte> p, int v)
        {
            p.Add((byte)(v & 0xFF));
            p.Add((byte)((v >> 8) & 0xFF));
        }

        private static void AddStamp(List<byte> p, long ticks)
        {
            ticks = Math.Max(0, ticks);
            p.AddRange(BitConverter.GetBytes((uint)((ulong)ticks >> 32)));
            p.AddRange(BitConverter.GetBytes((uint)((ulong)ticks & 0xFFFFFFFF)));
        }
    }
}
