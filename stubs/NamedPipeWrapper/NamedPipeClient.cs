// Stand-in for the NamedPipeWrapper library's NamedPipeClient<T>, which is not served on NuGet.
// It holds only the members UICommClient uses (constructor, AutoReconnect, Start, PushMessage) and
// does the real work over System.IO.Pipes: each message is sent as a 4-byte big-endian length
// followed by the BinaryFormatter image of the message, as the library's own pipe streams do.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace NamedPipeWrapper
{
    public class NamedPipeClient<TReadWrite> where TReadWrite : class
    {
        private readonly string _pipeName;
        private readonly BlockingCollection<TReadWrite> _outgoing = new BlockingCollection<TReadWrite>();
        private Thread _worker;

        /// <summary>
        /// When set, the client connects again after the server drops the pipe.
        /// </summary>
        public bool AutoReconnect { get; set; }

        public NamedPipeClient(string pipeName)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Starts the background connection that sends the pushed messages.
        /// </summary>
        public void Start()
        {
            if (_worker != null)
                return;
            _worker = new Thread(Run) { IsBackground = true, Name = "NamedPipeClient " + _pipeName };
            _worker.Start();
        }

        /// <summary>
        /// Queues a message for the server; it is sent once the pipe is connected.
        /// </summary>
        public void PushMessage(TReadWrite message)
        {
            _outgoing.Add(message);
        }

        private void Run()
        {
            BinaryFormatter formatter = new BinaryFormatter();
            TReadWrite pending = null;
            do
            {
                try
                {
                    using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
                    {
                        pipe.Connect();
                        while (true)
                        {
                            if (pending == null)
                                pending = _outgoing.Take();
                            byte[] data;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                formatter.Serialize(ms, pending);
                                data = ms.ToArray();
                            }
                            byte[] length = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(data.Length));
                            pipe.Write(length, 0, length.Length);
                            pipe.Write(data, 0, data.Length);
                            pipe.Flush();
                            pending = null;
                        }
                    }
                }
                catch (Exception)
                {
                    // The pipe broke or could not be opened; retried below only with AutoReconnect.
                    if (AutoReconnect)
                        Thread.Sleep(1000);
                }
            } while (AutoReconnect);
        }
    }
}
