using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppFrameWork;
using Newtonsoft.Json.Linq;
using TelroTra;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Qi_Controller over its link against a loopback peer that answers READ_VERSION, READ_SERIAL
    /// and READ_FRAM in the documented framing, and through the server's routes against the
    /// controller stand-in. The link is static, so these tests share one collection.
    /// </summary>
    [Collection("C3 controller link")]
    public class ControllerLinkTests
    {
        /// <summary>
        /// Creates the Host only when none exists, the same check GetHost makes in the other test
        /// class, so whichever class runs first creates it.
        /// </summary>
        static void EnsureHost()
        {
            if (FWAppObj.FWHost == null)
                FWAppObj.FWHost = new Host();
        }

        /// <summary>
        /// Appends a 16-bit value low byte first; for example, 4711 (0x1267) adds 0x67, then 0x12.
        /// </summary>
        static void U16(List<byte> b, int v) { b.Add((byte)v); b.Add((byte)(v >> 8)); }

        /// <summary>Base board image: system details, manufacturing, calibration, temporary licence.</summary>
        static byte[] FramImage(bool endMarker = true)
        {
            // The last two of these four header bytes are placeholders, filled with the image's
            // total length once every block is added.
            List<byte> b = new List<byte> { 0x0A, 0x0A, 0, 0 };
            b.AddRange(new byte[] { 0x0A, 0x0A, 0 });              // SYSTEM_DETAILS
            b.Add(3);                                                // FRAM revision
            U16(b, 4711);                                            // serial
            byte[] idn = new byte[50];
            Encoding.ASCII.GetBytes("QI-TESTER").CopyTo(idn, 0);
            b.AddRange(idn);
            U16(b, 11); b.Add(1);                                    // SOM
            U16(b, 12); b.Add(2);                                    // base board
            U16(b, 13); b.Add(3);                                    // e-load
            U16(b, 14); b.Add(4);                                    // noise board
            U16(b, 0);                                               // licence
            U16(b, 5);                                               // usage
            b.Add((byte)';');
            b.AddRange(new byte[] { 0x0A, 0x0A, 1, 6 }); U16(b, 2024); b.Add(0); b.Add((byte)';');
            b.AddRange(new byte[] { 0x0A, 0x0A, 2, 15, 3 }); U16(b, 2025);
            b.AddRange(new byte[] { 15, 3 }); U16(b, 2026);
            byte[] name = new byte[20];
            Encoding.ASCII.GetBytes("LAB").CopyTo(name, 0);
            b.AddRange(name);
            b.Add((byte)';');
            b.AddRange(new byte[] { 0x0A, 0x0A, 11 });               // TEMPORARY_LICENSE
            U16(b, 0);
            b.AddRange(new byte[] { 1, 2 }); U16(b, 2025);
            b.AddRange(new byte[] { 3, 4 }); U16(b, 2026);
            b.AddRange(new byte[] { 5, 6 }); U16(b, 2025);
            b.AddRange(new byte[20]);
            b.Add((byte)';');
            // Without the end marker the image stops right after the temporary licence block, the
            // case AnImageEndingAfterItsLastBlockIsDecoded checks.
            if (endMarker)
                b.AddRange(new byte[] { 0x0A, 0x0A, 0xFF });         // end of image
            // The total byte count is written little-endian into bytes 2 and 3.
            b[2] = (byte)b.Count; b[3] = (byte)(b.Count >> 8);
            return b.ToArray();
        }

        /// <summary>Answers requests until the client closes.</summary>
        static TcpListener StartPeer(byte[] fram)
        {
            // Port 0 lets the system choose a free port, and callers read it back from
            // LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The peer serves one client on a background thread, so it cannot keep the test
            // process alive after the facts end.
            Thread t = new Thread(() =>
            {
                // When the client disconnects, the next read throws and the empty catch ends the
                // thread quietly; that is how the loop stops.
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream s = client.GetStream();
                        BinaryReader r = new BinaryReader(s);
                        while (true)
                        {
                            // A request is a start byte, a command byte, a 32-bit little-endian
                            // length and that many payload bytes, which are read and ignored.
                            byte start = r.ReadByte();
                            byte cmd = r.ReadByte();
                            uint len = r.ReadUInt32();
                            r.ReadBytes((int)len);
                            byte[] answer;
                            byte status = 0;
                            // Commands 0x10, 0x11 and 0x12 get the version string, the serial text
                            // and the FRAM image. Any other command gets an empty answer with
                            // status 1.
                            if (cmd == 0x10) answer = Encoding.ASCII.GetBytes("FW=1.2.3;FPGA=4.5");
                            else if (cmd == 0x11) answer = Encoding.ASCII.GetBytes("4711.7");
                            else if (cmd == 0x12) answer = fram;
                            else { answer = new byte[0]; status = 1; }
                            // The reply is 0x5A, the echoed command, a status byte, the answer's
                            // length and the answer. A request whose start byte is not 0xA5 gets
                            // status 2, whatever the command.
                            List<byte> resp = new List<byte> { 0x5A, cmd, start == 0xA5 ? status : (byte)2 };
                            resp.AddRange(BitConverter.GetBytes((uint)answer.Length));
                            resp.AddRange(answer);
                            s.Write(resp.ToArray(), 0, resp.Count);
                        }
                    }
                }
                catch (Exception) { }
            });
            t.IsBackground = true;
            t.Start();
            return listener;
        }

        [Fact]
        public void VersionsSerialAndSystemDataAreReadOverTheLink()
        {
            EnsureHost();
            TcpListener peer = StartPeer(FramImage());
            try
            {
                // Connect uses the port the system gave the peer at Start.
                Assert.True(Qi_Controller.EthernetCommunication.Connect("127.0.0.1", ((IPEndPoint)peer.LocalEndpoint).Port));
                Qi_Controller controller = new Qi_Controller();
                // ReadControllerVersion splits "FW=1.2.3;FPGA=4.5" into the two static version
                // strings, and the serial comes back as the exact text the peer sent.
                Assert.True(controller.ReadControllerVersion());
                Assert.Equal("1.2.3", Qi_Controller.FwVersion);
                Assert.Equal("4.5", Qi_Controller.FpgaVersion);
                Assert.Equal("4711.7", controller.GetControllerSerialNo());

                SystemData sys = new SystemData();
                // LoadSysDataFromFRAM fetches the image over the same link. The expected fields
                // repeat values FramImage wrote, such as serial 4711 and e-load 13.
                Assert.True(sys.LoadSysDataFromFRAM());
                Assert.Equal(3, sys.FRAMRev);
                Assert.Equal(4711, sys.Systemdata.SysSerialNumber);
                Assert.Equal("QI-TESTER", sys.Systemdata.IDN);
                Assert.Equal(13, sys.Systemdata.ELoad_SerialNumber);
                Assert.Equal(0, sys.Systemdata.License);
                Assert.Equal(5, sys.Systemdata.Usage);
                Assert.Equal(new DateTime(2024, 6, 1), sys.Systemdata.Manufacturing_Date);
                Assert.Equal(new DateTime(2025, 3, 15), sys.Systemdata.Calibration_Date);
                Assert.Equal(new DateTime(2026, 3, 15), sys.Systemdata.Calibration_Due);
                Assert.Equal("LAB", sys.Systemdata.NAME);
                Assert.Equal(0, sys.Systemdata.TEMP_LICENSE);
                Assert.Equal(3, sys.Systemdata.License_End_Date);
                Assert.Equal(4, sys.Systemdata.License_End_Month);
                Assert.Equal(2026, sys.Systemdata.License_End_Year);
            }
            finally
            {
                // The link is static and shared across this collection, so disconnecting here
                // keeps the next fact's Connect from finding it already open.
                Qi_Controller.EthernetCommunication.Disconnect();
                peer.Stop();
            }
        }

        [Fact]
        public void AnImageEndingAfterItsLastBlockIsDecoded()
        {
            EnsureHost();
            TcpListener peer = StartPeer(FramImage(false));
            try
            {
                Assert.True(Qi_Controller.EthernetCommunication.Connect("127.0.0.1", ((IPEndPoint)peer.LocalEndpoint).Port));
                SystemData sys = new SystemData();
                Assert.True(sys.LoadSysDataFromFRAM());
                // The licence end year is in the last block, so reading it shows decoding reached
                // that block without the end marker.
                Assert.Equal(2026, sys.Systemdata.License_End_Year);
            }
            finally
            {
                Qi_Controller.EthernetCommunication.Disconnect();
                peer.Stop();
            }
        }

        [Fact]
        public void AClosedPortFailsCleanly()
        {
            // Starting and stopping a listener leaves a port that was just free and is now closed,
            // so Connect is refused.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            DateTime start = DateTime.Now;
            Assert.False(Qi_Controller.EthernetCommunication.Connect("127.0.0.1", port));
            // Connect must give up within its own ConnectTimeout_ms plus one second of slack
            // instead of hanging.
            Assert.True((DateTime.Now - start).TotalMilliseconds < Qi_Controller.EthernetCommunication.ConnectTimeout_ms + 1000);
            Assert.False(Qi_Controller.EthernetCommunication.IsConnected);
            // With no link, ReadDMAData returns twelve zero bytes instead of throwing.
            Assert.Equal(new byte[12], new Qi_Controller().ReadDMAData(DMAList.DMA0_QiPacketStream, "test"));
        }

        [Fact]
        public void AClosedPowerSupplyAnswersAsNotOpen()
        {
            EnsureHost();
            TcpListener supply = new TcpListener(IPAddress.Loopback, 0);
            supply.Start();
            try
            {
                TelroTra.Communication.PowerSupply.ResourceName = PowerSupplyType.RigolDP800;
                // The listener accepts the socket connection, so Open can reach something and is
                // expected to return 0.
                Assert.Equal(0, TelroTra.Communication.PowerSupply.Open("TCPIP0::127.0.0.1::" + ((IPEndPoint)supply.LocalEndpoint).Port + "::SOCKET"));
                TelroTra.Communication.PowerSupply.Close();
                // Not open: nothing is written and 0 comes back, as before the first Open.
                Assert.Equal(0, TelroTra.Communication.PowerSupply.SetVoltage("5"));
                Assert.Equal(0, TelroTra.Communication.PowerSupply.PowerSupplyONOFF(true));
                // VerifyVoltage gives false when closed, so no voltage check can pass without an
                // open connection.
                Assert.False(TelroTra.Communication.PowerSupply.VerifyVoltage("0"));
            }
            finally
            {
                supply.Stop();
            }
        }

        /// <summary>The server (InProcessServer) connected through api/ConnectionSetup to the stand-in
        /// playing one of its scenarios on a free port.</summary>
        static Process ConnectStandIn(string scenario)
        {
            InProcessServer.Start();
            int port = InProcessServer.FreePort();
            FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_HWPort, port.ToString());
            Process standIn = TestRun.StartStandIn(scenario, port);
            // The route's JSON must report testerStatus "Connected"; otherwise the helper fails
            // before handing back the process.
            Assert.Equal("Connected", (string)JObject.Parse(InProcessServer.Get("api/ConnectionSetup/127.0.0.1"))["testerStatus"]);
            return standIn;
        }

        [Fact]
        public void GetCapabilitiesAnswersWithTheDutsIdentificationAndCapabilityOnACalibratedController()
        {
            Process standIn = ConnectStandIn("read_capabilities");
            try
            {
                // The stand-in's FRAM carries ADC calibration: the external probe factors follow from it.
                Assert.True(FWAppObj.FWHost.RTDataManager.IsValidCalibrationDataRead);
                Assert.Contains("Rect_V_Voltage_Plus", InProcessServer.Get("api/TestConfiguration/GetMultiplicationfactors"));

                // GetCapabilities waits for the operator's answer to a message box, so it runs on
                // a task while this thread polls GetMessageBox every 200 ms, for at most 30 s.
                Task<string> read = Task.Run(() => InProcessServer.Get("api/TestConfiguration/GetCapabilities"));
                // The route asks the operator to place the coil first.
                Stopwatch sw = Stopwatch.StartNew();
                while (!InProcessServer.Get("api/App/GetMessageBox").Contains("place the Coil") && sw.Elapsed.TotalSeconds < 30)
                    Thread.Sleep(200);
                // OK is sent even if the prompt never showed, and the 60-second wait below then
                // decides the outcome.
                InProcessServer.Put("api/App/PutMessageBoxResponse", "{\"responseButton\":\"OK\"}");
                Assert.True(read.Wait(60000), "GetCapabilities did not answer");
                JObject caps = JObject.Parse(read.Result);
                // Every asserted field is the identification and power data the read_capabilities
                // scenario supplies.
                Assert.Equal(1, (int)caps["majorVersion"]);
                Assert.Equal(3, (int)caps["minorVersion"]);
                Assert.Equal("0x002A", (string)caps["manufacturerCode"]);
                Assert.Equal(5.0, (double)caps["guaranteedPower"]);
                Assert.Equal(15.0, (double)caps["potentialPower"]);
            }
            finally
            {
                TestRun.Stop(standIn);
            }
        }

        [Fact]
        public void APacketsPreambleAndCorruptChecksumSentByTheClientReachTheController()
        {
            Process standIn = ConnectStandIn("generic_ping_id_cfg_pt");
            try
            {
                MiveFen.BrivatraC3Controller client = new MiveFen.BrivatraC3Controller();
                // The client's private strUlr is set by reflection, so its requests go to the
                // in-process server's api/ route.
                typeof(MiveFen.BrivatraC3Controller).GetField("strUlr", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(client, InProcessServer.BaseAddress + "api/");
                // Preamble count 14, a corrupt checksum and packet count 2 are chosen so each one
                // shows up as its own byte in the blocks checked below.
                client.SendMessages(new List<MiveFen.QiPacketInfoModel> { new MiveFen.QiPacketInfoModel { PacketStrength = "Signal Strength (0x01)", PayLoad = "80", PreambleCount = 14, CorruptCheckSumBox = true, PacketCount = 2 } });

                // enable, packet count, then header, payload length, payload, time f64, count,
                // preamble count, checksum mode, checksum value, index, phase, flags.
                foreach (ushort reg in new[] { Qi_Controller.REG_CUSTOM_PREAMBLE, Qi_Controller.REG_CUSTOM_CHECKSUM })
                {
                    // Both registers must hold the same block. Bytes 0–4 are enable 1, count 1,
                    // header 0x01, length 1 and payload 0x80. Bytes 5–12 are the f64 time. Byte 13
                    // is the count 2, byte 14 the preamble count 14 and byte 15 the checksum mode.
                    byte[] block = Qi_Controller.EthernetCommunication.ReadBlock(reg);
                    Assert.Equal(new byte[] { 1, 1, 0x01, 1, 0x80 }, block.Take(5).ToArray());
                    Assert.Equal(2, block[13]);
                    Assert.Equal(14, block[14]);
                    Assert.Equal((byte)TeldeVio.CustomChucksumMode.ToOverride, block[15]);
                }
            }
            finally
            {
                TestRun.Stop(standIn);
            }
        }
    }
}
