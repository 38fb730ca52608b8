/*
 * Drives the program's HTTP API groups end to end: each test starts the in-process server, often
 * launches a controller process on a free loopback port, and checks both the JSON the routes
 * answer and the registers and blocks the controller then holds. The routes, the client library
 * and the console share static state (FWAppObj.FWHost, the Qi_Controller statics, ModuleHelper and
 * InProcessServer), so the tests sit in one xUnit collection, which keeps them from running in
 * parallel with each other. Controller tests follow one order: pick a port, start the process,
 * connect, act, and disconnect and kill the process in a finally block. Tests that change shared
 * flags or versions restore them in the same finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using AppFrameWork;
using MiveFen;
using Newtonsoft.Json.Linq;
using QiDataModel;
using TelroTra;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The API groups through the in-process server (InProcessServer, free loopback port),
    /// the client library and the console pointed at it, and ModuleHelper against the controller
    /// stand-in on a free loopback port.
    /// </summary>
    [Collection("C3 controller link")]
    public class ApiGroupsTests
    {
        /// <summary>The client's base address is fixed to the program's port 3003; point it at the test server.</summary>
        static BrivatraC3Controller Client()
        {
            // Start comes before the address is read so that BaseAddress is set.
            InProcessServer.Start();
            BrivatraC3Controller client = new BrivatraC3Controller();
            // Sets the private strUlr field by reflection to the test server's address plus
            // "api/", so every client call goes to the in-process server and not to port 3003.
            typeof(BrivatraC3Controller).GetField("strUlr", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(client, InProcessServer.BaseAddress + "api/");
            return client;
        }

        static Process StartStandIn(out int port, string scenario = "")
        {
            // The test server's free-port helper also picks the controller's port, so several
            // processes can each have their own loopback port.
            port = InProcessServer.FreePort();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "C3ControllerStandIn.exe");
            // The exe is run under mono. Its path is quoted because the base directory may hold
            // spaces, and the scenario argument goes after --port as given, already quoted by the
            // caller when it is a file path.
            Process p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port " + port + " " + scenario)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Blocks until the process prints its first line, so no test connects before the
            // socket listens. The ?? "" turns a closed output stream into a failed assert instead
            // of a null argument.
            Assert.Contains("listening", p.StandardOutput.ReadLine() ?? "");
            return p;
        }

        [Fact]
        public void UtilitiesAnswerAndAnInvalidProjectFolderNameIsIgnored()
        {
            // Both utility routes only need to answer, and the URL extension is expected to begin
            // with "v".
            Assert.False(string.IsNullOrEmpty(InProcessServer.Get("api/App/GetSoftwareVersion")));
            Assert.StartsWith("v", InProcessServer.Get("api/App/GetURLVersionExtension"));

            // A valid name is accepted first, so the later checks can show that the bad names
            // leave it unchanged.
            InProcessServer.Put("api/App/PutProjectFolderName/ApiGroupsProject", "");
            Assert.Equal("ApiGroupsProject", ModuleHelper.Foldername);
            // %3C decodes to "<", so this name holds a character that is not allowed in a folder
            // name.
            InProcessServer.Put("api/App/PutProjectFolderName/bad%3Cname", "");
            // %5C decodes to a backslash, so this name is "..\..\out", a path that leads out of
            // the projects folder; it must be ignored like the one before.
            InProcessServer.Put("api/App/PutProjectFolderName/..%5C..%5Cout", "");
            Assert.Equal("ApiGroupsProject", ModuleHelper.Foldername);

            // The active flag is switched both ways, so the test does not depend on its starting
            // value.
            InProcessServer.Put("api/App/PutApplicationActiveStatus/false", "");
            Assert.False(FWAppObj.FWHost.IsApplicationActive);
            InProcessServer.Put("api/App/PutApplicationActiveStatus/true", "");
            Assert.True(FWAppObj.FWHost.IsApplicationActive);
        }

        [Fact]
        public void PlotRoutesAnswerWithoutACapture()
        {
            // With nothing captured, the plot routes still answer JSON arrays, and the file status
            // answers a quoted JSON string, not an error.
            Assert.StartsWith("[", InProcessServer.Get("api/Plot/GetChannelList"));
            Assert.StartsWith("[", InProcessServer.Get("api/Plot/GetAuthenticationMessages"));
            Assert.StartsWith("[", InProcessServer.Get("api/Plot/GetFilteredPackets"));
            Assert.Contains("\"", InProcessServer.Get("api/Plot/GetFileReadStatus"));
        }

        /// <summary>
        /// Serializes the body with Json.NET and POSTs it as application/json; the server is
        /// started first, so the helper works in any test order.
        /// </summary>
        static string Post(string path, object body)
        {
            InProcessServer.Start();
            using (WebClient c = new WebClient())
            {
                c.Headers[HttpRequestHeader.ContentType] = "application/json";
                return c.UploadString(InProcessServer.BaseAddress + path, "POST", Newtonsoft.Json.JsonConvert.SerializeObject(body));
            }
        }

        /// <summary>
        /// Unlike Post, the JSON is passed as already built text, so a test controls the exact
        /// property names and number forms.
        /// </summary>
        static string Put(string path, string json)
        {
            InProcessServer.Start();
            using (WebClient c = new WebClient())
            {
                c.Headers[HttpRequestHeader.ContentType] = "application/json";
                return c.UploadString(InProcessServer.BaseAddress + path, "PUT", json);
            }
        }

        /// <summary>
        /// Reads a private static sample field of AuthenticationApiTests by reflection, so both
        /// test classes check the same certificate chain, root, nonce and challenge bytes.
        /// </summary>
        static T AuthSample<T>(string name) => (T)typeof(AuthenticationApiTests).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        [Fact]
        public void AuthenticationPanelValidatesTheChainAndTheChallengeAndRejectsABadSignature()
        {
            List<byte> chain = AuthSample<List<byte>>("Chain");
            // The routes take bytes as space-separated hex pairs: BitConverter gives "0A-1B-2C",
            // and the dash replacement turns it into "0A 1B 2C".
            string chainHex = BitConverter.ToString(chain.ToArray()).Replace("-", " ");
            string root = AuthSample<string>("RootHex");
            JObject cert = JObject.Parse(Post("api/AuthenticationPanel/certbytes", new { CertBytes = chainHex, WPCCCertBytes = root }));
            Assert.Equal("PASS", (string)cert["rootCertificate"]["certificateStatus"]["result"]);
            Assert.False(string.IsNullOrEmpty((string)cert["certificateDigest"]));

            byte[] tampered = chain.ToArray();
            // Flips the lowest bit of one byte near the end of a copy of the chain, so the signed
            // data no longer matches and the root check must not answer PASS.
            tampered[tampered.Length - 5] ^= 0x01;
            cert = JObject.Parse(Post("api/AuthenticationPanel/certbytes", new { CertBytes = BitConverter.ToString(tampered).Replace("-", " "), WPCCCertBytes = root }));
            Assert.NotEqual("PASS", (string)cert["rootCertificate"]["certificateStatus"]["result"]);

            List<byte> nonce = AuthSample<List<byte>>("Nonce");
            string challenge = BitConverter.ToString(AuthSample<List<byte>>("ChallengeAuth").ToArray()).Replace("-", " ");
            JObject ok = JObject.Parse(Post("api/AuthenticationPanel/validatechallengeauth", new { CertBytes = chainHex, Nonce = BitConverter.ToString(nonce.ToArray()).Replace("-", " "), ChallengeAuth = challenge }));
            Assert.Equal("PASS", (string)ok["validationResult"]["result"]);
            // ToList makes a new list, so changing the first byte does not alter the shared static
            // Nonce sample that other tests read.
            nonce = nonce.ToList();
            // A changed nonce no longer matches the signed challenge response, so validation must
            // answer FAIL with the same chain and challenge.
            nonce[0] = 0xFF;
            JObject bad = JObject.Parse(Post("api/AuthenticationPanel/validatechallengeauth", new { CertBytes = chainHex, Nonce = BitConverter.ToString(nonce.ToArray()).Replace("-", " "), ChallengeAuth = challenge }));
            Assert.Equal("FAIL", (string)bad["validationResult"]["result"]);
        }

        [Fact]
        public void ClientCallsReachTheirRoutesAndTheConsoleUpdatesTheDebugValues()
        {
            BrivatraC3Controller client = Client();
            // The status and API mode calls only check that each client method reaches a route
            // that answers.
            StatusModel status = client.ControllerStatus();
            Assert.NotNull(status);
            // The expected answers are fixed: state 1 at first, 0 after enabling API mode, and 1
            // after disabling it.
            Assert.Equal(1, client.GetAPIstate());
            Assert.Equal(0, client.SetAPIMode(true));
            Assert.Equal(1, client.SetAPIMode(false));

            RunScripts.DebugValueUpdate console = new RunScripts.DebugValueUpdate();
            // Sets the console's private teldeVio field to the redirected client by reflection, so
            // its commands go to the test server.
            typeof(RunScripts.DebugValueUpdate).GetField("teldeVio", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(console, client);
            TextReader stdin = Console.In;
            try
            {
                // Run reads its commands from standard input. One line with three settings (two
                // true, one false) is given, and standard input is restored in finally so later
                // tests keep the real console.
                Console.SetIn(new StringReader("ReadFW true;QIADC true;packetRaw false\n"));
                console.Run();
            }
            finally
            {
                Console.SetIn(stdin);
            }
            // The three asserts check the flags that the line's settings changed: two set true and
            // one set false.
            Assert.True(Qi_Controller.EthernetCommunication.m_DebugRead);
            Assert.True(Qi_Controller.EthernetCommunication.m_DebugRead_QIPkts);
            Assert.False(QImessageDecodeEngine.m_LogBMCDecoded);
        }

        [Fact]
        public void StartCaptureStreamsTheScenarioIntoTheCCLinePackets()
        {
            BrivatraC3Controller client = Client();
            // The scenario's port goes into the program's settings before Initialize, so the
            // connection route finds the controller.
            Process standIn = StartScenario("generic_ping_id_cfg_pt");
            try
            {
                Assert.Equal("Connected", client.Initialize("127.0.0.1").TesterStatus);
                client.StartCapture();
                // The scenario's identification packet (v1.3, manufacturer 0x005A), checksum 0x39.
                CClinePacket id = null;
                Stopwatch sw = Stopwatch.StartNew();
                // Polls every 200 ms for up to 20 seconds, since packets arrive asynchronously
                // from the controller's scenario timing.
                while (id == null && sw.Elapsed.TotalSeconds < 20)
                {
                    System.Threading.Thread.Sleep(200);
                    id = client.GetAllQIMessages(true).Find(p => p.Header_Payload.sRawData == "71 13 00 5A 00 00 00 01 39");
                }
                client.StopCapture();
                Assert.NotNull(id);
                // The packet must be flagged as a tester packet and not only be present.
                Assert.True(id.IsTesterPkt);
            }
            finally
            {
                TestRun.Stop(standIn);
            }
            // The validator grades the capture with a test's validation (the test tables loaded
            // as the test list loads them) and keeps the result for the exerciser-mode report.
            ModuleHelper.Get_All_C3Tests_V1_3(true);
            // The test's enum name gives both the route argument and the file names: with "TD_"
            // removed, TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040 becomes
            // 8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040.
            string test = ComplianceTestEnum.TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040.ToString();
            // The result text must start with that shortened name followed by two spaces, a dash
            // and two spaces.
            Assert.StartsWith(test.Replace("TD_", "") + "  -  ", InProcessServer.Get("api/TestConfiguration/GetValidatorTestExecutionResult/" + test));
            // Paths are built with backslashes, as the program builds them, and then converted to
            // the platform's separator so they resolve on mono as well.
            string unit = (FWAppObj.FWHost.AppDataFolder + "Report\\UnitTestFiles").Replace('\\', Path.DirectorySeparatorChar);
            string em = Path.Combine(unit, "EMUnitTestOutFiles", test.Replace("TD_", "") + "_EC.json");
            // The automatic-mode result the report sets it against is put there by hand.
            Directory.CreateDirectory(Path.Combine(unit, "AutoModeTestOutFiles"));
            // Overwrites any earlier copy, so repeated runs compare against this capture's result.
            File.Copy(em, Path.Combine(unit, "AutoModeTestOutFiles", Path.GetFileName(em)), true);
            // Old reports are deleted so the Single() read below finds only the report that this
            // PUT writes, and fails if none or several exist.
            foreach (string old in Directory.GetFiles(unit, "ExerciserModeUnitTestReport_*.html"))
                File.Delete(old);
            InProcessServer.Put("api/TestConfiguration/PutAutomationTestResult", "");
            string report = File.ReadAllText(Directory.GetFiles(unit, "ExerciserModeUnitTestReport_*.html").Single());
            Assert.Contains("TEST_PTX_CPX_PNG_S01_ILL_040", report);
            // The ">OK<" text is checked as it would appear in the report's HTML.
            Assert.Contains(">OK<", report);
        }

        [Fact]
        public void ASavedCaptureLoadsBackAndPlotsAChannel()
        {
            BrivatraC3Controller client = Client();
            Process standIn = StartScenario("generic_ping_id_cfg_pt");
            try
            {
                Assert.Equal("Connected", client.Initialize("127.0.0.1").TesterStatus);
                // The plot page polls the file status, which starts the plot's data store.
                InProcessServer.Get("api/Plot/GetFileReadStatus");
                client.StartCapture();
                Stopwatch sw = Stopwatch.StartNew();
                // Waits for a packet starting "51 0A" from the scenario before stopping, so the
                // saved capture holds its earlier packets too; after 20 seconds the test goes on
                // and the asserts below fail instead.
                while (!client.GetAllQIMessages(true).Exists(p => p.Header_Payload.sRawData.StartsWith("51 0A")) && sw.Elapsed.TotalSeconds < 20)
                    System.Threading.Thread.Sleep(200);
                // Stopping the capture saves it as the capture's trace file and moves the packet
                // log into the folder it answers.
                string folder = InProcessServer.Get("api/TestConfiguration/GetStopStreamer");
                // The log file is named by QIHelper.LoadConfigJSON_FileName plus ".log" and must
                // hold the decoded identification packet.
                Assert.Contains("Identification", File.ReadAllText(folder + "\\" + TeldeVio.QIHelper.LoadConfigJSON_FileName + ".log"));
                // The live packet log must have been moved out of LogFiles by the stop.
                Assert.False(File.Exists(FWAppObj.FWHost.AppDataFolder + "LogFiles\\packetData.log"));
                // The packets shown after the load come from the file, as in a server started afresh.
                FWAppObj.FWHost.RTDataManager.ResetDataManager();
            }
            finally
            {
                TestRun.Stop(standIn);
            }
            // This is where the stop saved the capture; the same path is loaded both times, so the
            // second load reads the second capture that overwrote it.
            string trace = (ModuleHelper.DirSignalPath + "QiSignalCapture.grltrace").Replace('\\', Path.DirectorySeparatorChar);
            LoadAndPlotChannel0(trace);
            // The packets of the capture came back with it: the identification packet.
            string loaded = InProcessServer.Get("api/Plot/GetCCLinePackets?stopTime=0&lastPacketIndex=0");
            Assert.Contains("71 13 00 5A 00 00 00 01 39", loaded);
            // Each packet type prints one name: the scenario's first packets.
            Assert.Equal(new[] { "SignalStrength", "Identification", "Configuration" },
                JArray.Parse(loaded).Where(p => (string)p["description"] == "QIPacket").Select(p => (string)p["pktType"]).Take(3));
            // The packet filter picks one packet type.
            JArray filtered = JArray.Parse(InProcessServer.Get("api/Plot/GetFilteredPackets?Filteredpacket=Identification"));
            // On failure the assert message prints the whole filtered array, so the wrong count or
            // type shows in the test output.
            Assert.True(filtered.Count == 1 && (string)filtered[0]["pktType"] == "Identification", filtered.ToString());
            // The loaded trace downloads again as a zip holding the packets (a zip names its entries in plain text).
            using (WebClient c = new WebClient())
                Assert.Contains("CClineData.bin", System.Text.Encoding.ASCII.GetString(c.DownloadData(InProcessServer.BaseAddress + "api/Plot/GetSaveTraceFile")));

            // A capture started right after the load (another DUT: manufacturer 0x005B) is saved
            // with its own packets and channels, and loads again.
            standIn = ConnectServer("t=0 qi 01 80\nt=30 qi 71 13 00 5B 00 00 00 01\nt=90 qi 51 0A 00 00 00 00\n");
            // The second capture uses the same client and a new controller process on its own
            // port.
            try
            {
                client.StartCapture();
                Stopwatch sw = Stopwatch.StartNew();
                // Waits up to 20 seconds for the second device's identification packet, which
                // starts "71 13 00 5B".
                while (!client.GetAllQIMessages(true).Exists(p => p.Header_Payload.sRawData.StartsWith("71 13 00 5B")) && sw.Elapsed.TotalSeconds < 20)
                    System.Threading.Thread.Sleep(200);
                client.StopCapture();
            }
            finally
            {
                // Disconnect closes the link before killing the process, so the next test can
                // connect anew.
                Disconnect(standIn);
            }
            LoadAndPlotChannel0(trace);
            string packets = InProcessServer.Get("api/Plot/GetCCLinePackets?stopTime=0&lastPacketIndex=0");
            // The expected checksum 0x38 is the XOR of 71 13 00 5B 00 00 00 01; the first
            // capture's 5A in place of 5B gives 0x39.
            Assert.Contains("71 13 00 5B 00 00 00 01 38", packets);
            // No packet of the first capture may remain after the second load, so the load
            // replaces the packets and does not add to them.
            Assert.DoesNotContain("71 13 00 5A", packets);
        }

        /// <summary>The trace goes back as the plot page uploads one; channel 0 (the coil
        /// voltage: the stand-in's sine) plots from it.</summary>
        static void LoadAndPlotChannel0(string trace)
        {
            using (var http = new System.Net.Http.HttpClient())
            using (var form = new System.Net.Http.MultipartFormDataContent())
            {
                // The file goes in a multipart form field named "WaveformFile" with a .grltrace
                // file name, as the upload route reads it.
                form.Add(new System.Net.Http.ByteArrayContent(File.ReadAllBytes(trace)), "WaveformFile", "capture.grltrace");
                // The .Result call blocks until the upload completes, so the channel list below
                // reads the loaded trace.
                Assert.True(http.PutAsync(InProcessServer.BaseAddress + "api/Plot/PutWaveformFile", form).Result.IsSuccessStatusCode);
            }
            JArray channels = JArray.Parse(InProcessServer.Get("api/Plot/GetChannelList"));
            // JSON numbers are cast to int so Contains compares integers and not JTokens.
            Assert.Contains(0, channels.Select(c => (int)c));
            // Coil current is channel 1 (the DMA1 words carry the channel in bits 12-15).
            Assert.Contains(1, channels.Select(c => (int)c));
            // The start time is given in seconds, the stop time in 10 ns ticks.
            double start = double.Parse(InProcessServer.Get("api/Plot/GetWaveformStartTime"), System.Globalization.CultureInfo.InvariantCulture);
            // Multiplying by 1e-8 turns 10 ns ticks into seconds: 5,000,000 ticks gives 0.05 s,
            // the same unit as the start time.
            double stop = double.Parse(InProcessServer.Get("api/Plot/GetWaveformStopTime"), System.Globalization.CultureInfo.InvariantCulture) * 1e-8;
            // The times are formatted in invariant culture, so the query never carries a comma as
            // a decimal separator.
            JObject plot = JObject.Parse(InProcessServer.Get(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "api/Plot/GetPlotData?startTime={0}&stopTime={1}&numberOfSamples=100&channelNumber=0", start, stop)));
            List<double> values = plot["displayDataChunk"].Select(v => (double)v).ToList();
            // The samples must swing above +1 and below -1, which a sine does and a flat line or
            // empty channel does not; the plot JSON is printed when the assert fails.
            Assert.True(values.Count > 10 && values.Max() > 1 && values.Min() < -1, plot.ToString());
        }

        [Fact]
        public void ReadCertificateVerifiesTheChainAndTheChallengeTheControllerCaptured()
        {
            InProcessServer.Start();
            Process standIn = StartScenario("certificate_read_chain");
            try
            {
                // Connects through the route, which reads the port from the settings that
                // StartScenario wrote.
                Assert.Equal("Connected", (string)JObject.Parse(InProcessServer.Get("api/ConnectionSetup/127.0.0.1"))["testerStatus"]);
                // The read runs on another task because the route waits for the operator's answer
                // to a message box and would otherwise block the test.
                System.Threading.Tasks.Task<string> read = System.Threading.Tasks.Task.Run(() => InProcessServer.Get("api/TestConfiguration/GetReadCertificate?Dutname=ApiGroups"));
                // The route asks the operator to replace the coil.
                Stopwatch sw = Stopwatch.StartNew();
                // Polls the message box for up to 30 seconds until the Read Certificates prompt
                // appears, then answers OK so the route can go on.
                while (!InProcessServer.Get("api/App/GetMessageBox").Contains("Read Certificates") && sw.Elapsed.TotalSeconds < 30)
                    System.Threading.Thread.Sleep(200);
                InProcessServer.Put("api/App/PutMessageBoxResponse", "{\"responseButton\":\"OK\"}");
                // The .Result call waits for the read route to finish now that the prompt has been
                // answered.
                JObject cert = JObject.Parse(read.Result);
                // Property names are matched without regard to case, so the assert does not depend
                // on the JSON naming style.
                Assert.True((bool)cert.GetValue("CCvalidSigned", StringComparison.OrdinalIgnoreCase));
                Assert.True((bool)cert.GetValue("IsChallengeSigValid", StringComparison.OrdinalIgnoreCase));
                // The DIGESTS response carries the chain's hash, which the hash route computes.
                string hash = InProcessServer.Get("api/TestConfiguration/GetCertificateChainHashBytes");
                // The hash route answers 32 space-separated values, one for each byte of the hash.
                Assert.Equal(32, hash.Split(' ').Length);
                // Turns the hash route's form into the Digest form: "0x12 0x34 0x56" becomes
                // "0x12-34-56", and the Digest ends with a newline.
                Assert.Equal(hash.Replace(" 0x", "-") + "\n", (string)cert.GetValue("Digest", StringComparison.OrdinalIgnoreCase));
                Assert.StartsWith("41 0x", InProcessServer.Get("api/TestConfiguration/GetTBSCalculationBytes"));
                // The plot's authentication list holds the four messages of the capture.
                JArray auth = JArray.Parse(InProcessServer.Get("api/Plot/GetAuthenticationMessages"));
                // The authentication messages must come in this order, each pktType name parsed
                // back to the enum.
                Assert.Equal(new[] { TeldeVio.AuthenticationMsgType.DIGESTS, TeldeVio.AuthenticationMsgType.CERTIFICATE, TeldeVio.AuthenticationMsgType.CHALLENGE, TeldeVio.AuthenticationMsgType.CHALLENGE_AUTH },
                    auth.Select(a => (TeldeVio.AuthenticationMsgType)Enum.Parse(typeof(TeldeVio.AuthenticationMsgType), (string)a["pktType"])).ToArray());
                // The packet log holds the read's packets.
                Assert.Contains("#### Read Certificate", InProcessServer.Get("api/Plot/GetPacketlogFile"));
            }
            finally
            {
                TestRun.Stop(standIn);
            }
        }

        [Fact]
        public void LoadRampConfiguresTheControllerAndSetsTheRampFlags()
        {
            InProcessServer.Start();
            int port;
            Process standIn = StartStandIn(out port);
            try
            {
                // This test talks to the controller directly through EthernetCommunication instead
                // of through a connection route.
                Assert.True(Qi_Controller.EthernetCommunication.Connect("127.0.0.1", port));
                // LoadRamp is called with the step size at 50, and the value is set to 10 again
                // right after the call.
                Qi_Controller.mFODStepSize_mA = 50;
                ModuleHelper.LoadRamp(1000, 100, 500, 50);
                Qi_Controller.mFODStepSize_mA = 10;

                uint value;
                Assert.True(Qi_Controller.EthernetCommunication.ReadReg(Qi_Controller.REG_LOAD_RAMP_MODE, out value));
                // The load ramp mode register must hold exactly bit 31 set, with nothing else.
                Assert.Equal(0x80000000u, value);
                Assert.True(Qi_Controller.EthernetCommunication.ReadReg(Qi_Controller.REG_MAXIMUM_LOAD, out value));
                // Only the low 16 bits carry the maximum load, so the upper bits are masked off
                // before comparing with 1000.
                Assert.Equal(1000u, value & 0xFFFF);
                // e-load mode (u16), step (u32), step time (u32)
                byte[] fod = Qi_Controller.EthernetCommunication.ReadBlock(Qi_Controller.REG_FOD_LOAD_CONTROL);
                // The step is the 32-bit value after the 16-bit e-load mode (offset 2), and the
                // step time is the one after it (offset 6).
                Assert.Equal(50, BitConverter.ToInt32(fod, 2));
                Assert.Equal(500, BitConverter.ToInt32(fod, 6));
                Assert.True(TeldeVio.QIHelper.IsLoadHandleEnabled);
                Assert.True(ModuleHelper.btnClickHelper.LoadRamp);
                // The FOD test time is expected to become 600 ms after this ramp.
                Assert.Equal(600, Qi_Controller.mConfigFODtesttimeDuration_mS);
            }
            finally
            {
                // The static flags set by LoadRamp are cleared, so later tests in the collection
                // start with the ramp and FOD handling off.
                TeldeVio.QIHelper.IsLoadHandleEnabled = false;
                TeldeVio.QIHelper.IsFODTestEnabled = false;
                ModuleHelper.btnClickHelper.LoadRamp = false;
                Qi_Controller.EthernetCommunication.Disconnect();
                standIn.Kill();
                standIn.WaitForExit();
            }
        }

        /// <summary>Starts the stand-in with the given scenario lines and connects the server to it through api/ConnectionSetup.</summary>
        /// <summary>The stand-in with one of the scenario files, on a free port the program's
        /// settings point at.</summary>
        static Process StartScenario(string scenario)
        {
            // The port is written to C2_HWPort before the process starts, so any later connection
            // route uses it.
            int port = InProcessServer.FreePort();
            FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_HWPort, port.ToString());
            return TestRun.StartStandIn(scenario, port);
        }

        /// <summary>
        /// Writes the scenario lines to a temporary file, starts the controller with that file's
        /// quoted path, stores its port in the settings and connects through api/ConnectionSetup.
        /// It asserts Connected, so callers can rely on a live link.
        /// </summary>
        static Process ConnectServer(string scenarioLines)
        {
            InProcessServer.Start();
            string scenario = Path.GetTempFileName();
            File.WriteAllText(scenario, scenarioLines);
            int port;
            Process standIn = StartStandIn(out port, "\"" + scenario + "\"");
            FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_HWPort, port.ToString());
            Assert.Equal("Connected", (string)JObject.Parse(InProcessServer.Get("api/ConnectionSetup/127.0.0.1"))["testerStatus"]);
            return standIn;
        }

        /// <summary>
        /// WaitForExit makes sure the process has ended before the next test starts its own.
        /// </summary>
        static void Disconnect(Process standIn)
        {
            Qi_Controller.EthernetCommunication.Disconnect();
            standIn.Kill();
            standIn.WaitForExit();
        }

        [Fact]
        public void ManualControlSetsTheControllerAndReadsBackWhatItReports()
        {
            // Signal strength, received power (mW), coil voltage and current (mV, mA).
            Process standIn = ConnectServer("reg 0x0040 87\nreg 0x0041 12500\nreg 0x0080 5200\nreg 0x0081 250\n");
            try
            {
                // The property names are spelled as the route binds them, so they are kept with
                // their spelling.
                InProcessServer.Put("api/CustomAPIConfiguration/PutSetVoltageValues", "{\"ThresholdVolatge\":600,\"UnderVoltageLimit\":1100,\"OverVoltageDcLimit\":0,\"CoilVolatge\":5000}");
                // IsCRMode=false chooses constant current, and the load of 0.5 reads back as 500
                // below, a factor of 1000.
                InProcessServer.Put("api/CustomAPIConfiguration/PutSetELoad?loadValue=0.5&IsCRMode=false", "");
                uint value;
                Assert.True(Qi_Controller.EthernetCommunication.ReadReg(Qi_Controller.REG_PING_THRESHOLD, out value));
                Assert.Equal(600u, value);
                Assert.True(Qi_Controller.EthernetCommunication.ReadReg(Qi_Controller.REG_SET_RECTIFIED_VOLTAGE, out value));
                // The rectified voltage register holds bit 31 set together with the coil voltage
                // 5000 in the low bits.
                Assert.Equal(0x80000000u | 5000u, value);
                // e-load (u8), mode (u16), value (u32)
                byte[] eload = Qi_Controller.EthernetCommunication.ReadBlock(Qi_Controller.REG_SET_ELOAD);
                // The mode follows the one-byte e-load field (offset 1), and the value follows the
                // two-byte mode (offset 3).
                Assert.Equal((int)TeldeVio.EloadMode.ConstantCurrent, BitConverter.ToUInt16(eload, 1));
                Assert.Equal(500, BitConverter.ToInt32(eload, 3));
                // The coil's rectified voltage: TPR_1B's 7 V.
                InProcessServer.Put("api/CustomAPIConfiguration/PutRxCoil", "{\"CoilType\":\"TPR_1B\"}");
                Assert.True(Qi_Controller.EthernetCommunication.ReadReg(Qi_Controller.REG_RECTIFIED_VOLT, out value));
                // The coil type sets the rectified voltage register to 7000, TPR_1B's 7 V in mV.
                Assert.Equal(7000u, value);

                // Register 0x0041 reported 12500 mW, which the route answers as "12.5" W.
                Assert.Equal("12.5", InProcessServer.Get("api/CustomAPIConfiguration/GetReceivedPowerValue"));
                Assert.Equal(87, (int)JObject.Parse(InProcessServer.Get("api/CustomAPIConfiguration/GetReadSignalstrength"))["signalStrengthValue"]);
                JObject readings = JObject.Parse(InProcessServer.Get("api/CustomAPIConfiguration/GetRxCoilRectifiedReadings"));
                // 5200 mV gives 5.2 V, and with 250 mA the power is 5.2 × 0.25 = 1.3 W.
                Assert.Equal(5.2, (double)readings["rectifiedVoltage"]);
                Assert.Equal(1.3, (double)readings["rxPower"]);
            }
            finally
            {
                Disconnect(standIn);
            }
        }

        /// <summary>Selected run-time rows (labels as the packet table writes them) go to the
        /// controller in groups that each end with a Control Error; the last group gets one
        /// appended when it has none.</summary>
        [Theory]
        [InlineData("Charge Status (0x05)", "05 03")]
        [InlineData("Charge Status (0x05)|Control Error (0x03)|General Request (0x07)", "05 03 07 03")]
        public void SelectedRunTimeRowsAreSentWithAControlErrorClosingEachGroup(string rows, string headers)
        {
            Process standIn = ConnectServer("");
            try
            {
                // Each selected label becomes one RunTime row with the same timing and preamble
                // values, so only the packet types differ between the cases.
                string body = "{\"RunTime\":[" + string.Join(",", rows.Split('|').Select(r =>
                    "{\"PacketStrength\":\"" + r + "\",\"T_Start\":20,\"T_Interval\":250,\"PreambleCount\":11}")) + "]}";
                // The PUT runs on another task with a 20-second limit, so a route that never ends
                // fails the test instead of hanging it.
                System.Threading.Tasks.Task<string> put = System.Threading.Tasks.Task.Run(() => Put("api/CustomAPIConfiguration/PutSelectedRowQiPacketInformation", body));
                Assert.True(put.Wait(TimeSpan.FromSeconds(20)), "the request did not end");
                // Flags, packet count, then per packet: header, payload length, payload, time (8),
                // count, preamble, checksum mode and value, index (2), phase (2), flags.
                byte[] sent = Qi_Controller.EthernetCommunication.ReadBlock(Qi_Controller.REG_RUNTIME_PACKETS);
                List<string> sentHeaders = new List<string>();
                // Records start after the flags and count bytes (offset 2), and sent[1] gives the
                // number of headers to collect. Each record is 19 fixed bytes plus its payload
                // length at at+1: with a one-byte payload the next header sits 20 bytes on.
                for (int at = 2; sentHeaders.Count < sent[1]; at += 19 + sent[at + 1])
                    sentHeaders.Add(sent[at].ToString("X2"));
                // For one Charge Status row the expected headers are "05 03", since a Control
                // Error closes the group; three rows that already end a group with a Control Error
                // give "05 03 07 03".
                Assert.Equal(headers, string.Join(" ", sentHeaders));
            }
            finally
            {
                Disconnect(standIn);
            }
        }

        [Fact]
        public void FodRunConfiguresTheLoadAndTheTemperatureRoutesReadTheThermoMux()
        {
            // Cold junction, then channel 1 (ambient) and channel 2 (coil).
            string temps = Path.GetTempFileName();
            // The readings file holds the cold junction first, then channels 1 and 2; its path is
            // passed through USBTC08_TEMPS and cleared in finally.
            File.WriteAllText(temps, "20.0 24.5 37.25");
            Environment.SetEnvironmentVariable("USBTC08_TEMPS", temps);
            Process standIn = ConnectServer("");
            try
            {
                // Before any FOD run the temperature route reads the thermo mux.
                JObject before = JObject.Parse(InProcessServer.Get("api/TestConfiguration/GetAmbientandCoilTemperatures"));
                Assert.Equal(24.5, (double)before["ambientTemp"]);
                Assert.Equal(37.25, (double)before["coilTemp"]);

                // Selecting both channels answers their readings, and channel 2 must be the coil's
                // 37.25.
                JObject selected = JObject.Parse(Put("api/TestConfiguration/PutCurrentTemperatureReadings", "{\"ThermoMuxChannel1\":1,\"ThermoMuxChannel2\":1}"));
                Assert.Equal(37.25, (double)selected["ThermoMuxChannel2"]);

                // Loads are sent as strings in the JSON body, and MaxLoad and RampLoad are
                // expected back in the registers below.
                InProcessServer.Put("api/TestConfiguration/PutFodTestExecutionStart", "{\"selectedCoil\":\"TPR_1A\",\"MaxLoad\":\"1000\",\"MinLoad\":\"100\",\"RampLoad\":\"50\",\"TestDuration\":\"10\"}");
                uint value;
                Assert.True(Qi_Controller.EthernetCommunication.ReadReg(Qi_Controller.REG_MAXIMUM_LOAD, out value));
                Assert.Equal(1000u, value & 0xFFFF);
                // e-load mode (u16), step (u32), step time (u32)
                byte[] fod = Qi_Controller.EthernetCommunication.ReadBlock(Qi_Controller.REG_FOD_LOAD_CONTROL);
                // Unlike the manual e-load, the FOD load control block starts with the FOD mode at
                // offset 0.
                Assert.Equal((int)TeldeVio.EloadMode.FOD, BitConverter.ToUInt16(fod, 0));
                Assert.Equal(50, BitConverter.ToInt32(fod, 2));
                // While the run streams, the temperature routes read the thermo mux too.
                Stopwatch running = Stopwatch.StartNew();
                // Polls every 200 ms until the coil reading shows up while the run streams, and
                // fails after 10 seconds.
                while ((double)JObject.Parse(InProcessServer.Get("api/TestConfiguration/GetAmbientandCoilTemperatures"))["coilTemp"] != 37.25)
                {
                    Assert.True(running.Elapsed < TimeSpan.FromSeconds(10), "no temperatures while the FOD run streams");
                    System.Threading.Thread.Sleep(200);
                }
                InProcessServer.Get("api/TestConfiguration/GetFodTestExecutionStop");

                JObject t = JObject.Parse(InProcessServer.Get("api/TestConfiguration/GetAmbientandCoilTemperatures"));
                Assert.Equal(24.5, (double)t["ambientTemp"]);
                Assert.Equal(37.25, (double)t["coilTemp"]);
                // maxTemp must equal the highest coil reading seen, 37.25.
                Assert.Equal(37.25, (double)t["maxTemp"]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("USBTC08_TEMPS", null);
                Disconnect(standIn);
            }
        }

        [Fact]
        public void TemperatureRoutesKeepEachReadingOnItsChannelWhenOneIsBelowZero()
        {
            // Cold junction, then channel 1 (ambient, a cold chamber) and channel 2 (coil).
            string temps = Path.GetTempFileName();
            // The ambient reading is below zero, to check that a negative value stays on channel 1
            // and that the following value is not moved onto it.
            File.WriteAllText(temps, "20.0 -4.5 30.0");
            Environment.SetEnvironmentVariable("USBTC08_TEMPS", temps);
            Process standIn = ConnectServer("");
            try
            {
                JObject t = JObject.Parse(InProcessServer.Get("api/TestConfiguration/GetAmbientandCoilTemperatures"));
                Assert.Equal(-4.5, (double)t["ambientTemp"]);
                Assert.Equal(30.0, (double)t["coilTemp"]);

                JObject selected = JObject.Parse(Put("api/TestConfiguration/PutCurrentTemperatureReadings", "{\"ThermoMuxChannel1\":1,\"ThermoMuxChannel2\":1}"));
                Assert.Equal(-4.5, (double)selected["ThermoMuxChannel1"]);
                Assert.Equal(30.0, (double)selected["ThermoMuxChannel2"]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("USBTC08_TEMPS", null);
                Disconnect(standIn);
            }
        }

        [Fact]
        public void FirmwareUpdateFlashesTheEloadOnlyWhenTheControllerReportsAnOlderVersionAndPowerCyclesAfterAFailedUpdate()
        {
            // The controller reports e-load firmware 1.2; the program's bundled one is 1.5.
            Process standIn = ConnectServer("reg 0x0043 0x0102\n");
            // The bundled e-load version is saved and set to 1.5, so the controller's 0x0102 (1.2)
            // counts as older; it is restored in finally.
            double bundled = ModuleHelper.EloadVersion;
            ModuleHelper.EloadVersion = 1.5;
            try
            {
                // The update route blocks on several operator prompts, so it runs on a task while
                // the loop below answers them.
                System.Threading.Tasks.Task<string> update = System.Threading.Tasks.Task.Run(() => InProcessServer.Get("api/App/GetUpdateFirmware"));
                List<string> prompts = new List<string>();
                int last = 0;
                Stopwatch sw = Stopwatch.StartNew();
                while (!update.IsCompleted && sw.Elapsed < TimeSpan.FromSeconds(60))
                {
                    System.Threading.Thread.Sleep(100);
                    // Read in process: a GET api/App/GetMessageBox that races with the creation of a
                    // prompt marks the new prompt invalid.
                    WebUIMessage box = FWAppObj.FWHost.UIMessage;
                    // Skips states with no prompt, with a prompt not yet valid, or with one
                    // already answered, which is told apart by its Index.
                    if (box == null || !box.IsValid || box.Index == last)
                        continue;
                    last = box.Index;
                    prompts.Add(box.Message);
                    // The prompt is published before its reply is reset.
                    System.Threading.Thread.Sleep(100);
                    // Cancel the choice of the e-load's serial port: the update fails and the
                    // operator is asked to power cycle.
                    InProcessServer.Put("api/App/PutMessageBoxResponse", box.Message.Contains("select eload's COM port") ? "{\"responseButton\":\"Cancel\"}" : "{\"responseButton\":\"OK\"}");
                }
                // On timeout, the assert message lists every prompt seen, which shows where the
                // update stopped.
                Assert.True(update.Wait(TimeSpan.FromSeconds(5)), string.Join(" | ", prompts));
                // No controller SD card here; the e-load update starts because 1.2 < 1.5.
                Assert.Contains(prompts, m => m.StartsWith("Unable to access the controller"));
                Assert.Contains(prompts, m => m.StartsWith("Eload firmware update failed"));
                // No prompt may say the firmware is already available, since 1.2 is older than
                // 1.5.
                Assert.DoesNotContain(prompts, m => m.Contains("is already available"));
                uint value;
                Assert.True(Qi_Controller.EthernetCommunication.ReadReg(Qi_Controller.REG_CONTROLLER_CONFIGURATION, out value));
                // After the failed update the controller configuration register must hold REBOOT,
                // the power cycle the operator was asked for.
                Assert.Equal((uint)ControllerConfigEnum.REBOOT, value);
            }
            finally
            {
                ModuleHelper.EloadVersion = bundled;
                Disconnect(standIn);
            }
        }
    }
}
