/*
 * Runs a TCP server where each connection carries one request: it reads a single message, decodes
 * it as a TCPIPCommand, dispatches on the command's first entry and answers with one UTF-8 string
 * before closing the socket. RunServerThread starts a thread running StartServer. StartServer
 * picks the address and port, builds a second instance bound to them, keeps it in oServer and
 * starts it. Start arms the socket accept loop: AcceptSocketCallback re-arms the accept, then
 * ReceiveCompleted handles the request. A parallel TcpClient path (AcceptTcpClientCallback,
 * ReadCallback, Write) keeps long-lived clients in a list guarded by locking that list.
 * CloseServerThread sets the listening instance's Disposed flag, then stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;

using System.Threading;
using System.Management;

namespace AppFrameWork.TCPIPServer
{
    /// <summary>
    /// An instance plays one of two roles: a controller holding the address, port and thread
    /// fields, or the listening instance that StartServer creates and stores in the controller's
    /// oServer.
    /// </summary>
    public class FWTCPIPServer
    {
    //Utilities Only on GUI mode -->
        //Use of TCPIP Server for REmote Access by end users
        private Thread RunThread = null;        
        public string strIPAddress = "0.0.0.0";
        /// <summary>
        /// Default port, used unless StartServer finds a PORTNO entry in the config file.
        /// </summary>
        public int iPortNo = 53355;
        /// <summary>
        /// When true, StartServer skips the config file and uses iPortNo as given; the string
        /// constructor sets it.
        /// </summary>
        public bool OverideIP = false;
        

        /// <summary>
        /// Acquires ThreadMux, aborts any earlier server thread, then starts a fresh thread on
        /// StartServer. StartServer does not block once the listener is started, so listening
        /// continues in async callbacks rather than on this thread.
        /// </summary>
        public void RunServerThread()
        {
            try
            {
                ThreadMux.WaitOne();

                if (RunThread != null)
                {
                    RunThread.Abort();
                }
                RunThread = new Thread(StartServer);
                RunThread.Start();
            }
            catch (Exception revalue)
            {
                // Any failure shows a desktop message box, then is rethrown as
                // AppFrameworkException so the caller learns that startup failed.
                FWAppObj.FWHost.ShowMessage("Error in opening TCPIP Port. You can only run one instance of BRIVATRA Test Application at a time.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                throw new AppFrameworkException("Error in loading TCPIP Port.");
            }

        }
        Mutex ThreadMux = new Mutex();

        /// <summary>
        /// Builds the listening instance from strIPAddress and a port. Unless OverideIP is set, the
        /// port comes from the first config line of the form key=value whose trimmed, upper-cased
        /// key contains PORTNO. For example "PortNo = 6000" splits into "PortNo " and " 6000",
        /// giving port 6000. A line such as "a=b=c" splits into three parts and is skipped. A bad
        /// address or a non-numeric port lands in the inner catch, which shows "Unable to open
        /// port".
        /// </summary>
        public void StartServer()
        {
            try
            {
                try
                {
                    IPAddress localAddr = IPAddress.Parse(strIPAddress);
                    int Port = iPortNo;
                    if (!OverideIP)
                    {
                        if (System.IO.File.Exists("C:\\BRIVATRA\\BRIVATRAFramework\\bin\\AppConfig.cfg"))
                        {
                            System.IO.StreamReader oConfigfile = new System.IO.StreamReader("C:\\BRIVATRA\\BRIVATRAFramework\\bin\\AppConfig.cfg");
                            while (oConfigfile.Peek() != -1)
                            {
                                string strLine = oConfigfile.ReadLine();
                                string[] strSplitLine = strLine.Split('=');
                                if (strSplitLine.Length == 2)
                                {
                                    string strParam = strSplitLine[0];
                                    string strValue = strSplitLine[1];
                                    if (strParam.Trim().ToUpper().Contains("PORTNO"))
                                    {
                                        Port = int.Parse(strValue.Trim());
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // This constructor chains to the parameterless one, so the new instance gets
                    // its encoding and client lists as well as its listener.
                    oServer = new FWTCPIPServer(localAddr, Port);

                    oServer.Start();
                    // AcceptSocketCallback discards connections while Disposed is true, so this
                    // flag must be cleared on the listening instance for requests to be served.
                    oServer.Disposed = false;
                }
                catch (Exception)
                {
                    FWAppObj.FWHost.ShowMessage("Error: Unable to open port", "Open Server", MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                }

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Disposed is set before Stop, so the accept callback that fires when the listener stops
        /// returns without re-arming and the accept loop ends. Stop clears the oServer field of the
        /// listening instance, not this one, so this field still refers to the stopped server.
        /// Clearing RunThread stops the next RunServerThread call from aborting it. If no server
        /// was started, oServer is null and the exception is swallowed.
        /// </summary>
        public void CloseServerThread()
        {
            try
            {
                oServer.Disposed = true;
                oServer.Stop();
                RunThread = null;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Set only on the controller, by StartServer, to the instance that actually listens.
        /// </summary>
        FWTCPIPServer oServer = null;
        /// <summary>
        /// Starts true, so a new listening instance ignores connections until StartServer clears
        /// it.
        /// </summary>
        bool Disposed = true;

        //Udpate list/ remove stale sockets
        List<System.Net.Sockets.Socket> lSocket = new List<System.Net.Sockets.Socket>();

        /// <summary>
        /// ReceiveCompleted declares a local of the same name and does not use this field.
        /// </summary>
        string strData = "";

        /// <summary>
        /// Static, so shared by every instance; Start sets it after the listener starts and Stop
        /// clears it.
        /// </summary>
        public static bool ServerStarted;
        /// <summary>
        /// Stores only the address and port and sets OverideIP. It does not chain to the
        /// parameterless constructor, so this instance gets no listener, encoding or client lists
        /// of its own; the listener lives in the instance StartServer creates.
        /// </summary>
        public FWTCPIPServer(string localaddr, int port)
        {
            OverideIP = true;
            strIPAddress = localaddr;
            iPortNo = port;
        }
        /// <summary>
        /// Creating a TcpListener does not bind the port; binding happens in Start. The constructor
        /// rejects a null address or a port outside 0–65535, and such errors show a message box and
        /// leave tcpListener null.
        /// </summary>
        public FWTCPIPServer(IPAddress localaddr, int port) : this()
        {
            try
            {
                tcpListener = new TcpListener(localaddr, port);                
            }
            catch (Exception)
            {
                FWAppObj.FWHost.ShowMessage("Error in opening TCPIP Listener", "TCP/IP Server",
                 MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                 MessageBoxOptions.DefaultDesktopOnly, true);
            }
        }
        /// <summary>
        /// Same as the address/port constructor, but construction errors are swallowed without a
        /// message.
        /// </summary>
        public FWTCPIPServer(IPEndPoint localEP) : this()
        {
            try
            {
                tcpListener = new TcpListener(localEP);
            }
            catch(Exception e)
            {

            }
        }
        /// <summary>
        /// Encoding.Default is the system's default code page; both lists start empty.
        /// </summary>
        public FWTCPIPServer()
        {
            try
            {
                Encoding = Encoding.Default;
                clients = new List<Client>();
                SocketClients = new List<Socket>();
            }
            catch(Exception e)
            {

            }
        }

        /// <summary>
        /// Used by the string Write overloads and ReadCallback. ReceiveCompleted decodes with
        /// Encoding.Default and replies in UTF-8, independent of this property.
        /// </summary>
        public Encoding Encoding { get; set; }
        private TcpListener tcpListener;
        private List<Client> clients;
        private List<Socket> SocketClients;
        /// <summary>
        /// Evaluated lazily each time it is enumerated. Only clients accepted through
        /// AcceptTcpClientCallback appear; sockets from the AcceptSocketCallback path are kept in
        /// lSocket instead.
        /// </summary>
        public IEnumerable<TcpClient> TcpClients
        {
            get
            {
                foreach (var client in clients)
                {
                    var tcpClient = client.TcpClient;
                    yield return tcpClient;
                }
            }
        }
        /// <summary>
        /// If tcpListener.Start throws, for example because the port is already bound, the
        /// exception is swallowed before ServerStarted is set, so the flag keeps its previous
        /// value.
        /// </summary>
        public void Start()
        {
            try
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server Start");
                tcpListener.Start();
                // Only the socket-based accept loop is armed here; each AcceptSocketCallback call
                // arms the next accept.
                tcpListener.BeginAcceptSocket(AcceptSocketCallback, tcpListener);
                ServerStarted = true;

                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server Start-Exit");
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Stopping the listener makes any pending accept complete. Sockets in SocketClients are
        /// closed and the list emptied under the lock on clients, the same lock the TcpClient path
        /// uses.
        /// </summary>
        public void Stop()
        {
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server Stop");
            try
            {
                tcpListener.Stop();
                lock (clients)
                {
                    foreach (System.Net.Sockets.Socket i in SocketClients)
                    {
                        i.Close();
                    }
                    SocketClients.Clear();
                }
                oServer = null;
                ServerStarted = false;
            }
            catch(Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server Stop- Exception",e);
            }
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server Exit");
        }
        /// <summary>
        /// Encodes with the Encoding property, then hands the bytes to the byte overload for an
        /// asynchronous send.
        /// </summary>
        public void Write(TcpClient tcpClient, string data)
        {            
            try
            {
                byte[] bytes = Encoding.GetBytes(data);
                Write(tcpClient, bytes);
            }
            catch(Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS,"TCP/IP Server Write ",e);
            }
        }
        /// <summary>
        /// Sends to each client in clients. The per-client overload catches its own errors, so one
        /// failing client does not stop the rest.
        /// </summary>
        public void Write(string data)
        {
            try
            {
                foreach (var client in clients)
                {
                    Write(client.TcpClient, data);
                }
            }
            catch(Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server Write ", e);
            }
        }
        /// <summary>
        /// Byte counterpart of the broadcast above, with the same per-client error isolation.
        /// </summary>
        public void Write(byte[] bytes)
        {
            try
            {
                foreach (var client in clients)
                {
                    Write(client.TcpClient, bytes);
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server Write", e);
            }
        }
        /// <summary>
        /// BeginWrite returns before the data is sent. The TcpClient is passed as state so
        /// WriteCallback can find the same stream to finish the write.
        /// </summary>
        public void Write(TcpClient tcpClient, byte[] bytes)
        {
            try
            {
                var stream = tcpClient.GetStream();
                stream.BeginWrite(bytes, 0, bytes.Length, WriteCallback, tcpClient);
            }
            catch(Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server Write", e);
            }
        }
        /// <summary>
        /// EndWrite completes the send and raises any network error from it, which is then logged.
        /// </summary>
        private void WriteCallback(IAsyncResult result)
        {
            try
            {
                var tcpClient = result.AsyncState as TcpClient;

                var stream = tcpClient.GetStream();
                stream.EndWrite(result);
            }
            catch(Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server WriteCallBack", e);
            }
        }
        /// <summary>
        /// Proceeds only when the async state is non-null. It wraps the accepted TcpClient in a
        /// Client, registers it under the lock, starts its read loop and then arms the next accept.
        /// </summary>
        private void AcceptTcpClientCallback(IAsyncResult result)
        {

            try
            {
                if (result.AsyncState == null)
                {
                    return;
                }
                var tcpClient = tcpListener.EndAcceptTcpClient(result);
                // The buffer is sized to the socket's receive buffer, so one read can fill what
                // the socket has queued.
                var buffer = new byte[tcpClient.ReceiveBufferSize];
                var client = new Client(tcpClient, buffer);
                
                lock (clients) { clients.Add(client); }
                
                var networkStream = client.NetworkStream;
                networkStream.BeginRead(client.Buffer, 0, client.Buffer.Length, ReadCallback, client);

                tcpListener.BeginAcceptTcpClient(AcceptTcpClientCallback, null);
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server AcceptTcpClientCallback", e);
            }
        }
        /// <summary>
        /// When Disposed is set it returns without arming another accept, which ends the loop.
        /// Otherwise it completes the accept, tracks the socket in lSocket and starts one receive.
        /// The finally block re-arms the accept even if EndAcceptSocket threw, so one failed accept
        /// does not stop listening; that exception still reaches the outer catch and is logged.
        /// </summary>
        private void AcceptSocketCallback(IAsyncResult result)
        {
            try
            {
                if (Disposed)
                {
                    return;
                }
                Socket s;
                SocketAsyncEventArgs ReceiveArgs;
                try
                {
                    s = tcpListener.EndAcceptSocket(result);
                    s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    if (!lSocket.Contains(s))
                    {
                        lSocket.Add(s);
                    }
                }
                finally
                {
                    tcpListener.BeginAcceptSocket(AcceptSocketCallback, tcpListener);
                    tcpListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                }

                ReceiveArgs = new SocketAsyncEventArgs();
                ReceiveArgs.Completed += ReceiveCompleted;

                // Each connection gets exactly one receive, so ReceiveCompleted processes only
                // what this single call delivers, up to 65536 bytes.
                ReceiveArgs.SetBuffer(new byte[65536], 0, 65536);

                // A false return means the receive finished synchronously and Completed will not
                // fire, so the handler is called directly. Both paths pass the accepted socket as
                // sender.
                if (!s.ReceiveAsync(ReceiveArgs))
                {
                    ReceiveCompleted(s, ReceiveArgs);
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server AcceptTcpClientCallback", e);
            }
        }

        /// <summary>
        /// Handles the one request of a connection: decode, dispatch on Command[0], then reply and
        /// close in the finally block.
        /// </summary>
        private void ReceiveCompleted(object sender, SocketAsyncEventArgs e)
        {
            System.Net.Sockets.Socket s = (System.Net.Sockets.Socket)sender;
            string strReturn = "";
            int numBytesRecieved = e.BytesTransferred;

            // A zero-byte receive means the peer closed without sending. The return sits before
            // the try, so no reply is sent and the finally cleanup does not run for this socket.
            if (numBytesRecieved == 0)
            {
                return;
            }
            try
            {
                byte[] dataIn = new byte[numBytesRecieved];
                // Copies only the bytes received, so decoding ignores the unused tail of the 64
                // KiB buffer.
                Array.Copy(e.Buffer, dataIn, numBytesRecieved);

                string strData = System.Text.Encoding.Default.GetString(dataIn);
                TCPIPCommand oCommand = TCPIPCommand.Deserialize(strData);
                // Only the first command entry selects the branch; later entries matter only to
                // the HOST delegation below.
                if (oCommand.Command.Count != 0)
                {
                    switch (oCommand.Command[0].ToString())
                    {
                        // Connection handshake; replies "True".
                        case "ClientConnect":
                            {
                                strReturn = "True";
                                break;
                            }
                        // Replies with an empty string, which the finally block turns into
                        // "VoidDataType". The FWAppControl, ResultReport and Equipment cases reply
                        // the same way.
                        case "FWAppObj":
                            {
                                try
                                {
                                    strReturn = "";
                                }
                                catch (Exception ex)
                                {
                                    throw (ex);
                                }
                                break;
                            }
                        case "FWAppControl":
                            break;
                        case "ResultReport":
                            {                                

                                break;
                            }
                        case "Equipment":
                            break;
                        default:
                            {
                                // Matching is case-insensitive because the text is upper-cased.
                                // The text is split on a single backslash, so
                                // "host\main\getstatus" gives three parts and a quick status
                                // reply. The reply is RemoteAPIStatus, or HostState when
                                // RemoteAPIStatus is READY.
                                if (oCommand.Command[0].ToString().ToUpper().StartsWith("HOST"))
                                {
                                    string[] strReq = oCommand.Command[0].ToString().ToUpper().Split('\\');
                                    bool QuickReturn = false;
                                    if (strReq.Length == 3)
                                    {
                                        if (strReq[2].Contains("GETSTATUS"))
                                        {
                                            QuickReturn = true;
                                            HostState eStatus = FWAppObj.FWHost.RemoteAPIStatus;
                                            if (FWAppObj.FWHost.RemoteAPIStatus == HostState.READY)
                                                eStatus = FWAppObj.FWHost.HostState;
                                            strReturn = eStatus.ToString();
                                        }
                                        else if (strReq[2].ToUpper().Contains("GETERROR"))
                                        {
                                            QuickReturn = true;
                                            strReturn = FWAppObj.FWHost.RemoteErrDescription;
                                        }
                                    }
                                    // Delegates to the host when the request is not a quick one or
                                    // carries more than one command entry; the delegated result
                                    // then replaces any quick result. Each returned line is
                                    // followed by "\n", so ["A","B"] becomes "A\nB\n".
                                    if (!QuickReturn || oCommand.Command.Count > 1)
                                    {
                                        List<string> lsReturn = FWAppObj.FWHost.DetegateRemoteCommand(oCommand);
                                        strReturn = "";
                                        foreach (string s1 in lsReturn)
                                            strReturn += s1 + "\n";
                                        HostState eStatus = FWAppObj.FWHost.RemoteAPIStatus;
                                        if (FWAppObj.FWHost.RemoteAPIStatus == HostState.READY)
                                            eStatus = FWAppObj.FWHost.HostState;
                                    }
                                }
                                else
                                {
                                    // Reflection dispatch: the first dot-separated segment must
                                    // occur in a loaded assembly's full name, and the last segment
                                    // must occur in a type's name. For "Mod.Sub.Meter" that is
                                    // "Mod" and "Meter"; text without dots uses the whole string
                                    // for both. Each matching type's result overwrites the
                                    // previous one, so the last match wins.
                                    Assembly[] LoadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                                    string strField = oCommand.Command[0].ToString().Split('.')[0];
                                    for (int iLoaded = 0; iLoaded < LoadedAssemblies.Length; iLoaded++)
                                    {
                                        if (LoadedAssemblies[iLoaded].FullName.Contains(strField))
                                        {
                                            string strType = oCommand.Command[0].ToString().Split('.')[oCommand.Command[0].ToString().Split('.').Length - 1];
                                            Type[] modules = LoadedAssemblies[iLoaded].GetTypes();
                                            if (modules != null)
                                            {
                                                for (int j = 0; j < modules.Length; j++)
                                                {
                                                    if (modules[j].Name.Contains(strType))
                                                    {
                                                        // Only a public static SendCommand taking exactly
                                                        // one TCPIPCommand qualifies; its result is cast to
                                                        // string as the reply.
                                                        MethodInfo MI = modules[j].GetMethod("SendCommand", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(TCPIPCommand) }, null);
                                                        if (MI != null)
                                                        {
                                                            strReturn = (string)MI.Invoke(null, new object[] { oCommand });
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception e1)
            {
                // Errors from decoding, dispatch or reflection, such as a type-load failure in
                // GetTypes, are logged. The finally block still replies with whatever strReturn
                // holds at that point.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server AcceptTcpClientCallback", e1);
            }
            finally
            {
                UTF8Encoding encoding = new System.Text.UTF8Encoding();
                Console.WriteLine("\nSending Acknowledgement.\n");
                // An empty reply becomes "VoidDataType", so the client always receives at least
                // one byte.
                if (strReturn == "")
                {
                    strReturn = "VoidDataType";
                }

                encoding = new System.Text.UTF8Encoding();
                Byte[] sendBytes = encoding.GetBytes(strReturn);
                // The reply is sent synchronously, then the socket is disconnected, closed and
                // dropped from lSocket, so each connection serves one request.
                s.Send(sendBytes, sendBytes.Length, SocketFlags.None);
                s.Disconnect(true);
                s.Close();
                if (lSocket.Contains(s))
                {
                    lSocket.Remove(s);
                }
            }
        }

        /// <summary>
        /// Casts the sender to Socket and takes no action on it.
        /// </summary>
        private void SendSync_Completed(object sender, SocketAsyncEventArgs e)
        {
            System.Net.Sockets.Socket s = (System.Net.Sockets.Socket)sender;
            if (s != null)
            {
            }
        }

        /// <summary>
        /// Each completed read arms the next read into the same buffer, so reading continues until
        /// the peer closes. A zero-byte read means the peer closed, and the client is removed under
        /// the lock. An exception is logged and no further read is started for that client.
        /// </summary>
        private void ReadCallback(IAsyncResult result)
        {

            try
            {
                var client = result.AsyncState as Client;
                if (client == null) return;

                var networkStream = client.NetworkStream;
                var numberOfReadBytes = networkStream.EndRead(result);

                if (numberOfReadBytes == 0)
                {
                    lock (clients)
                    {
                        clients.Remove(client);
                    }

                    return;
                }

                var receivedData = Encoding.GetString(client.Buffer, 0, numberOfReadBytes);


                networkStream.BeginRead(client.Buffer, 0, client.Buffer.Length, ReadCallback, client);
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Server ReadCallBAck", e);
            }
        }
        /// <summary>
        /// Holds a reference to one Socket and exposes nothing.
        /// </summary>
        internal class SocketClient
        {
            Socket TCPSocket = null;
            public SocketClient(Socket s)
            {
                TCPSocket = s;
            }
        }
        /// <summary>
        /// Pairs a TcpClient with the buffer its reads fill. A null argument throws inside the
        /// constructor's own try, where it is caught and logged, leaving both properties null.
        /// </summary>
        internal class Client
        {
            public Client(TcpClient tcpClient, byte[] buffer)
            {
                try
                {
                    if (tcpClient == null) throw new ArgumentNullException("tcpClient");
                    if (buffer == null) throw new ArgumentNullException("buffer");

                    TcpClient = tcpClient;
                    Buffer = buffer;
                }
                catch (Exception e)
                {
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "TCP/IP Client Initialize", e);
                }
            }

            public TcpClient TcpClient { get; private set; }
            public byte[] Buffer { get; private set; }
            /// <summary>
            /// Asks the TcpClient for its stream on every access instead of storing it.
            /// </summary>
            public NetworkStream NetworkStream { get { return TcpClient.GetStream(); } }
        }
    }
}
