using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AppFrameWork;
using C3WebApp;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json.Linq;
using TelroTra;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The server as Program builds it (Startup, ControllerHelper, QI_Engine), on a free loopback
    /// port, started once for all tests of the collection.
    /// </summary>
    public static class InProcessServer
    {
        static readonly object s_lock = new object();
        static IWebHost s_host;
        public static string BaseAddress;

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static void Start()
        {
            lock (s_lock)
            {
                if (s_host == null)
                {
                    // The program writes its C:\... folders into the
                    // working folder; a fresh one per run keeps them out of the test folder (with
                    // MONO_IOMAP=all, Mono 6.8 creates them with backslashes in their names but
                    // looks them up with separators, and its file watchers and directory scans
                    // trip over such names, hence also a content root of its own).
                    string workDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Server-" + Guid.NewGuid().ToString("N"))).FullName;
                    Environment.CurrentDirectory = workDir;
                    // Startup serves its report folder through a provider that needs the mapped
                    // form of the path (C:/...). Under the test host Mono does not create a
                    // path with a drive-like "C:" part, so mkdir makes it.
                    Process.Start("mkdir", "-p C:/GRL/GRL-WP-TPR-C3/Report/CurrentReport").WaitForExit();
                    int port = FreePort();
                    s_host = WebHost.CreateDefaultBuilder(new string[0])
                        .UseContentRoot(Directory.CreateDirectory(Path.Combine(workDir, "content")).FullName)
                        .UseUrls("http://127.0.0.1:" + port)
                        .UseStartup<Startup>()
                        .Build();
                    s_host.Start();
                    BaseAddress = "http://127.0.0.1:" + port + "/";
                }
            }
        }

        public static string Get(string path)
        {
            Start();
            using (WebClient c = new WebClient())
                return c.DownloadString(BaseAddress + path);
        }

        public static void Put(string path, string json)
        {
            Start();
            using (WebClient c = new WebClient())
            {
                c.Headers[HttpRequestHeader.ContentType] = "application/json";
                c.UploadString(BaseAddress + path, "PUT", json);
            }
        }
    }

    [Collection("C3 controller link")]
    public class ServerTests
    {
        [Fact]
        public void StartedServerAnswersEveryControllerAndListsThemInSwagger()
        {
            JObject state = JObject.Parse(InProcessServer.Get("api/App/GetAppState"));
            Assert.NotNull(state["appState"]);
            Assert.Equal("false", InProcessServer.Get("api/ConnectionSetup/GetAPIMode"));
            Assert.Equal(16, C3WebApp.Helpers.ControllerHelper.GetbytesFromString(InProcessServer.Get("api/AuthenticationPanel/random-nonce").Trim('"')).Count);
            Assert.StartsWith("[", InProcessServer.Get("api/Plot/GetCCLinePackets?stopTime=0&lastPacketIndex=0"));
            Assert.StartsWith("{", InProcessServer.Get("api/ReportViewer/GetJsonFilesTree"));
            Assert.Equal(5, JArray.Parse(InProcessServer.Get("api/TestConfiguration/GetAppModeList")).Count);
            Assert.Equal("<5W", (string)JObject.Parse(InProcessServer.Get("api/CustomAPIConfiguration/GetTxCoil")).GetValue("Selected_PP_Value", StringComparison.OrdinalIgnoreCase));
            // A Qi packet in the body.
            InProcessServer.Put("api/CustomAPIConfiguration/PutPacketConfiguration", "{\"Time\":40,\"PacketCount\":0,\"Header\":1,\"payload\":[128]}");

            JObject swagger = JObject.Parse(InProcessServer.Get("swagger/v0.1/swagger.json"));
            string paths = string.Join(" ", ((JObject)swagger["paths"]).Properties().Select(p => p.Name));
            foreach (string controller in new[] { "App", "Plot", "ReportViewer", "AuthenticationPanel", "ConnectionSetup", "TestConfiguration", "CustomAPIConfiguration" })
                Assert.Contains("/api/" + controller + "/", paths);
        }

        [Fact]
        public void UpdateDebugValueSetsTheLinkAndDecoderFlags()
        {
            InProcessServer.Put("api/App/PutUpdateDebugValue", "{\"ReadFromFw\":true,\"ReadQIpacketsDatafromFW\":false,\"packetDecodeRawdata\":true}");
            Assert.True(Qi_Controller.EthernetCommunication.m_DebugRead);
            Assert.False(Qi_Controller.EthernetCommunication.m_DebugRead_QIPkts);
            Assert.True(QImessageDecodeEngine.m_LogBMCDecoded);
        }
    }

    /// <summary>
    /// GET api/ConnectionSetup/127.0.0.1 through QI_Engine.InitializeC2HWComm, on a free loopback
    /// port given as the C2_HWPort setting: once with the controller stand-in listening there,
    /// once with nothing listening.
    /// </summary>
    [Collection("C3 controller link")]
    public class ConnectionSetupTests
    {
        static Process StartStandIn(int port)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "C3ControllerStandIn.exe") + "\" --port " + port + " --serial 4711 --fw 9.8.7")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            Process p = Process.Start(psi);
            // The stand-in prints one line once it listens.
            string line = p.StandardOutput.ReadLine();
            Assert.Contains("listening", line ?? "");
            return p;
        }

        static int UseFreePort()
        {
            InProcessServer.Start();
            int port = InProcessServer.FreePort();
            FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_HWPort, port.ToString());
            return port;
        }

        [Fact]
        public void ConnectsToTheStandInAndReportsItsSerialAndVersions()
        {
            Process standIn = StartStandIn(UseFreePort());
            try
            {
                JObject info = JObject.Parse(InProcessServer.Get("api/ConnectionSetup/127.0.0.1"));
                Assert.Equal("Connected", (string)info["testerStatus"]);
                Assert.StartsWith("9.8.7 / ", (string)info["firmwareVersion"]);
                Assert.EndsWith("4711", (string)info["serialNumber"]);
                // The stand-in grants no licence.
                Assert.All(info["licenseInfo"], l => Assert.NotEqual("PERM", (string)l["moduleStatus"]));

                JObject state = JObject.Parse(InProcessServer.Get("api/App/GetAppState"));
                Assert.Equal("INITIALIZED", (string)state["appState"]);
                Assert.Equal("CONNECTED", (string)state["connectionState"]);
                Assert.Contains("127.0.0.1", InProcessServer.Get("api/ConnectionSetup/GetIPAddressHistory"));
                // Without a licence no test group is listed.
                Assert.Empty(JArray.Parse(InProcessServer.Get("api/TestConfiguration/GetTestCaseList/EPP")));
            }
            finally
            {
                Qi_Controller.EthernetCommunication.Disconnect();
                standIn.Kill();
                standIn.WaitForExit();
            }
        }

        [Fact]
        public void ClosedPortAnswersDisconnectedWithoutHanging()
        {
            UseFreePort();
            Stopwatch sw = Stopwatch.StartNew();
            JObject info = JObject.Parse(InProcessServer.Get("api/ConnectionSetup/127.0.0.1"));
            Assert.True(sw.Elapsed < TimeSpan.FromSeconds(20));
            Assert.Equal("Disconnected", (string)info["testerStatus"]);
            Assert.Equal("NA", (string)info["serialNumber"]);
            JObject state = JObject.Parse(InProcessServer.Get("api/App/GetAppState"));
            Assert.NotEqual("INITIALIZED", (string)state["appState"]);
            Assert.Equal("DISCONNECTED", (string)state["connectionState"]);
        }
    }
}
