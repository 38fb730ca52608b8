// Stand-in for the C3 test controller device: a small TCP server on 127.0.0.1 that speaks the
// controller link framing of TelroTra.Qi_Controller. It is no part of the program and reuses none
// of its code; it only plays what a scenario file lists. It grants no licence: the licence
// fields of its FRAM image are always 0.
//
// Start:  mono C3ControllerStandIn.exe [--port N] [--fw X] [--fpga X] [--serial X] [scenario file]
//         (default port 5002; listens on 127.0.0.1 only; Ctrl-C ends it)
//
// Link (one request, one response; integers little-endian):
//   request  0xA5 | cmd u8 | len u32 | payload
//   response 0x5A | cmd u8 | status u8 (0 OK, 1 unknown command, 2 bad argument) | len u32 | payload
//   0x01 WRITE_REG reg u16, value u32      0x02 READ_REG reg u16 -> u32 (last written, else the
//                                          scenario's "reg" value, else 0)
//   0x03 WRITE_BLOCK reg u16, bytes        0x04 READ_BLOCK reg u16 -> the bytes last written
//   0x10 READ_VERSION -> "FW=<fw>;FPGA=<fpga>"   0x11 READ_SERIAL -> serial (ASCII)
//   0x12 READ_FRAM fram u8 (0 base board, 1 e-load) -> FRAM image (Fram.cs)
//   0x20 READ_DMA dma u8, maxBytes u32 -> one chunk: bytes 0-1 data length LE, byte 2 read
//        counter (1..255), byte 3 overflow count, bytes 4-11 zero, then the data (length 0 when
//        nothing is pending or the stream is off). Register 0x0001: bit0 DMA0, bit1 DMA1, bit2 DMA2.
//   0x21 RESET_DMA dma u8    0x22 READ_TEMPS -> count u8, count x float32 (ambient first)
//   0x30 START_TEST section u16, args -> plays the scenario from its start into DMA0
//        (a capture, DMA0 switched on while no test section runs, plays it from 1 s after the
//        switch-on; CLEAR_TEST or START_TEST before then drops it)
//   0x31 TEST_STATUS -> u8, a TeldeVio.TestStatus value: READY (122) before any test or after a
//        reset, TEST_RUNNING (152) while items remain, TEST_ENDED (147) when all are played,
//        ABORTED (2) after CLEAR_TEST. Register 0x0002 = 2 restarts the time stamp counter.
//   0x32 CLEAR_TEST (stops the scenario, clears DMA0)   0x3F SYSTEM_RESET (registers, DMA, test)
//
// Scenario file: plain text, one item per line, '#' starts a comment. Header lines:
//   version FW=1.2.3 FPGA=4.5.6          serial 201            temps 25.0 31.5 (ambient, coil...)
//   idn <text>                           boards SOM=1 BASE=2 ELOAD=1 NOISE=1   (board revisions)
//   mfg 2025-03 [location]               cal 2025-06-01 due 2026-06-01 [name <text>]
//   adc coilV=2038:1500 coilI=2051:600 rectV=1482 rectI=808 freq=1000   (raw 12-bit mid:amplitude;
//                                        these defaults read 0 V / 0 A sines, 5.0 V and 0.25 A;
//                                        the FRAM's ADC calibration blocks take these levels)
//   code <Table> <Name> <value>          adds a name to the code tables (see codes.txt)
//   reg 0x0043 0x0102                    a register's value at power-on and after SYSTEM_RESET
//                                        (e.g. a read-only one such as the e-load version)
// Timed lines (t = milliseconds after START_TEST; "every=<ms> count=<n>" repeats any of them):
//   t=40 qi 01 80       packet sent by the tester (the emulated receiver, ASK); header byte first,
//                       then payload; the stand-in appends the checksum (XOR). t is the start of
//                       the header (after the preamble). Options: dur=<ms> (default 11 bits per
//                       byte x 0.5 ms, checksum included), pre=<bits> (default 11), badcs.
//   t=60 tx 28 0C 01    packet sent by the DUT (transmitter, FSK), checksum appended; default
//                       2 ms per bit, pre 4.
//   t=61 resp FF        bare FSK response of the DUT (ACK FF, NAK 00, ND 55, ATN 33), no checksum.
//   t=5 action START    TEST_ACTION marker: the name is looked up as TestAction and TestStatus
//                       (status TEST_RUNNING when it is no TestStatus); option status=<name>.
//   t=8 assert ELOAD_ASSERTION value=500   controller assertion: MsgType, 16-bit value, options
//                       action=<TestAction> status=<TestStatus> (default NONE, TEST_RUNNING).
//   t=10 event PING_DETECT dur=1 [value=N]  tester event that is no packet (MsgType).
// Names are resolved through codes.txt (next to the exe) and "code" lines; numbers work too.
// Items are sorted by t (file order for equal t) and enter DMA0 once their stop time has passed.
//
// DMA0 records, in the layout of the program's QImessageDecodeEngine (N payload words, N as 3
// bytes LE, processed-info byte, twelve 0xFF; stamp = 10 ns ticks, high 32 bits LE then low 32
// bits LE, same clock as the ADC timestamps):
//   word0 0x00010000  Qi packet: bytes 4-11 start stamp, 12-19 stop stamp, byte 20 preamble bits,
//                     byte 21 byte count n, 22-23 zero, 24.. the n packet bytes (header, payload,
//                     checksum; one byte for a bare response), zero padded.
//                     processed-info bit0 = sent by the tester.
//   word0 0x00000000  assertion / TEST_ACTION marker, 12 bytes (the reader appends the coil type):
//                     bytes 4-5 MsgType, 6-7 TestAction, 8-9 TestStatus, 10-11 value.
//                     processed-info bit1 = TEST_ACTION marker.
//   word0 0x00040000  tester event (a QIMsg without packet bytes): bytes 4-11 start stamp,
//                     12-19 stop stamp, 20-21 MsgType, 22-23 value.
//   word0 0x00FF0000  filler: bytes 4-11 stamp (now); no message. Sent after every batch of
//                     records, because a record's marker is only found once a byte follows it.
//
// DMA1 (coil) and DMA2 (rectified) chunks: 16-bit LE words, 12-bit values; the channel in bits
// 15-12 (DMA1) or 15-13 (DMA2), as the program's readers take them (timestamp words: bits
// 15-12 = 15, 11-0 value).
// Each chunk starts with a timestamp (four words with channel 15, 12 bits each, low bits first:
// 48 bits of 10 ns ticks), then frames of channel 0 and channel 1 samples every 24 (DMA1: coil
// voltage and current, sines) or 105 (DMA2: rectified voltage and current) ticks x (subsampling
// ratio + 1); the ratio is bits 0-15 of register 0x0011 / 0x0014 when bit 31 is set, else 100.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace C3ControllerStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 5002;
            string scenarioPath = null, fw = null, fpga = null, serial = null;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                if ((a == "--port" || a == "--fw" || a == "--fpga" || a == "--serial") && i + 1 < args.Length)
                {
                    string v = args[++i];
                    if (a == "--port")
                    {
                        if (!int.TryParse(v, NumberStyles.None, CultureInfo.InvariantCulture, out port) || port < 1 || port > 65535)
                        {
                            Console.Error.WriteLine("C3 controller stand-in: bad port '" + v + "'");
                            return 2;
                        }
                    }
                    else if (a == "--fw") fw = v;
                    else if (a == "--fpga") fpga = v;
                    else serial = v;
                }
                else if (a.StartsWith("--"))
                {
                    Console.Error.WriteLine("usage: C3ControllerStandIn [--port N] [--fw X] [--fpga X] [--serial X] [scenario file]");
                    return 2;
                }
                else
                    scenarioPath = a;
            }

            Scenario scenario;
            try
            {
                scenario = scenarioPath == null ? new Scenario() : Scenario.Load(scenarioPath);
            }
            catch (Exception ex) when (ex is FormatException || ex is IOException || ex is UnauthorizedAccessException)
            {
                Console.Error.WriteLine("C3 controller stand-in: " + ex.Message);
                return 2;
            }
            if (fw != null) scenario.FwVersion = fw;
            if (fpga != null) scenario.FpgaVersion = fpga;
            if (serial != null) scenario.Serial = serial;

            Device device = new Device(scenario);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("C3 controller stand-in listening on 127.0.0.1:" + port + " (scenario: " + (scenarioPath ?? "none") + ", " + scenario.Items.Count + " items)");
            Console.Out.Flush();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread t = new Thread(() => Serve(client, device)) { IsBackground = true };
                t.Start();
            }
        }

        /// <summary>Reads requests until the client closes; each is answered under the device lock.</summary>
        private static void Serve(TcpClient client, Device device)
        {
            try
            {
                client.NoDelay = true;
                using (client)
                using (NetworkStream ns = client.GetStream())
                {
                    byte[] head = new byte[6];
                    while (ReadExact(ns, head, 6))
                    {
                        if (head[0] != 0xA5)
                            return; // out of step: drop the connection
                        byte cmd = head[1];
                        uint len = BitConverter.ToUInt32(head, 2);
                        if (len > 16 * 1024 * 1024)
                            return;
                        byte[] payload = new byte[len];
                        if (!ReadExact(ns, payload, (int)len))
                            return;
                        byte status;
                        byte[] answer;
                        // The device hands over an ADC block (DMA1/DMA2) about every 10 ms.
                        if (cmd == 0x20 && len == 5 && (payload[0] == 1 || payload[0] == 2))
                            Thread.Sleep(10);
                        lock (device)
                            answer = device.Handle(cmd, payload, out status);
                        byte[] resp = new byte[7 + answer.Length];
                        resp[0] = 0x5A;
                        resp[1] = cmd;
                        resp[2] = status;
                        BitConverter.GetBytes((uint)answer.Length).CopyTo(resp, 3);
                        answer.CopyTo(resp, 7);
                        ns.Write(resp, 0, resp.Length);
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private static bool ReadExact(Stream s, byte[] buf, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = s.Read(buf, got, count - got);
                if (n <= 0)
                    return false;
                got += n;
            }
            return true;
        }
    }
}
