using AppFrameWork;
using System;
using System.Collections.Generic;
using System.IO;

namespace TelroTra
{
    /// <summary>
    /// Keeps the raw Qi stream records of a capture and writes them to SignalFiles\pktdata.gpkt
    /// (per record: processed-info byte, payload length u16 little-endian, payload) with a
    /// summary in SignalFiles\mdata.gdat; DataStore puts both into a saved trace.
    /// </summary>
    public class WritePacketDatatoFile
    {
        public List<QiMessageStSpCwInd> QIPktFiledata = new List<QiMessageStSpCwInd>();
        int m_WrittenCount = 0;
        FileStream m_PacketFile = null;

        string PacketFileName { get { return NativePath(FWAppObj.FWHost.AppDataFolder + @"SignalFiles\pktdata.gpkt"); } }
        string MetaFileName { get { return NativePath(FWAppObj.FWHost.AppDataFolder + @"SignalFiles\mdata.gdat"); } }

        /// <summary>
        /// The path with the platform's separator, so that directory and file calls agree where
        /// '\\' is not a separator.
        /// </summary>
        static string NativePath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        public WritePacketDatatoFile()
        {
        }

        /// <summary>
        /// Appends the records not yet written and rewrites the summary.
        /// </summary>
        public void WriteEnddatatoFile()
        {
            lock (this)
            {
                if (m_PacketFile == null)
                {
                    string dir = Path.GetDirectoryName(PacketFileName);
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    m_PacketFile = new FileStream(PacketFileName, m_WrittenCount > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                }
                for (; m_WrittenCount < QIPktFiledata.Count; m_WrittenCount++)
                {
                    QiMessageStSpCwInd record = QIPktFiledata[m_WrittenCount];
                    m_PacketFile.WriteByte(record.ProcessedInfo);
                    m_PacketFile.WriteByte((byte)(record.Rawdatalst.Count & 0xFF));
                    m_PacketFile.WriteByte((byte)(record.Rawdatalst.Count >> 8));
                    m_PacketFile.Write(record.Rawdatalst.ToArray(), 0, record.Rawdatalst.Count);
                }
                m_PacketFile.Flush();
                File.WriteAllText(MetaFileName, "Records=" + m_WrittenCount + ";Bytes=" + m_PacketFile.Length + ";Written=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>Forgets the records of the previous capture.</summary>
        public void Resetpreviousdata()
        {
            lock (this)
            {
                CloseFile();
                QIPktFiledata.Clear();
                m_WrittenCount = 0;
            }
        }

        public void DeletFilesifExits()
        {
            lock (this)
            {
                CloseFile();
                if (File.Exists(PacketFileName))
                    File.Delete(PacketFileName);
                if (File.Exists(MetaFileName))
                    File.Delete(MetaFileName);
                m_WrittenCount = 0;
            }
        }

        public void CloseFile()
        {
            lock (this)
            {
                if (m_PacketFile != null)
                {
                    m_PacketFile.Close();
                    m_PacketFile = null;
                }
            }
        }
    }
}
