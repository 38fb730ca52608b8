using System;
using System.Net.Sockets;
using System.Text;

namespace AppFrameWork
{
    /// <summary>
    /// Instrument I/O over a VISA raw socket resource "TCPIP[n]::host::port::SOCKET": one TCP
    /// connection, text commands out, one line per read. Return codes: 0 = OK, negative = error.
    /// </summary>
    public class BRIVATRAVisaIO
    {
        TcpClient m_Client = null;
        NetworkStream m_Stream = null;
        bool m_TerminationEnabled = true;
        int m_Timeout = 2000;

        public BRIVATRAVisaIO()
        {
        }

        /// <summary>
        /// Opens the resource; 0 when connected within timeoutMs, -1 for a resource that is not a
        /// socket resource, -2 when the instrument does not answer.
        /// </summary>
        public int Open(string resourceName, AccessMode mode, int timeoutMs)
        {
            Close();
            string[] parts = (resourceName ?? "").Split(new string[] { "::" }, StringSplitOptions.None);
            int port;
            if (parts.Length < 4 || !parts[0].StartsWith("TCPIP", StringComparison.OrdinalIgnoreCase)
                || !parts[3].Equals("SOCKET", StringComparison.OrdinalIgnoreCase) || !int.TryParse(parts[2], out port))
                return -1;
            m_Timeout = timeoutMs > 0 ? timeoutMs : 2000;
            TcpClient client = new TcpClient();
            try
            {
                IAsyncResult ar = client.BeginConnect(parts[1], port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(m_Timeout) || !client.Connected)
                {
                    client.Close();
                    return -2;
                }
                client.EndConnect(ar);
                client.ReceiveTimeout = m_Timeout;
                client.SendTimeout = m_Timeout;
                m_Client = client;
                m_Stream = client.GetStream();
                return 0;
            }
            catch (Exception)
            {
                client.Close();
                return -2;
            }
        }

        public int Close()
        {
            if (m_Stream != null) m_Stream.Close();
            if (m_Client != null) m_Client.Close();
            m_Stream = null;
            m_Client = null;
            return 0;
        }

        /// <summary>With termination enabled a missing "\n" is added to every command.</summary>
        public void SetTerminationEnabled(bool enabled)
        {
            m_TerminationEnabled = enabled;
        }

        /// <summary>0 when sent, -1 when not open or the send failed.</summary>
        public int WriteString(string command)
        {
            if (m_Stream == null)
                return -1;
            if (m_TerminationEnabled && !command.EndsWith("\n"))
                command += "\n";
            try
            {
                byte[] bytes = Encoding.ASCII.GetBytes(command);
                m_Stream.Write(bytes, 0, bytes.Length);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>One answer line without its line end; empty on timeout or when not open.</summary>
        public string ReadString()
        {
            if (m_Stream == null)
                return "";
            StringBuilder text = new StringBuilder();
            try
            {
                int b;
                while ((b = m_Stream.ReadByte()) >= 0)
                {
                    if (b == '\n')
                        break;
                    text.Append((char)b);
                }
            }
            catch (Exception)
            {
            }
            return text.ToString().TrimEnd('\r');
        }
    }
}
