using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using AppFrameWork;

namespace QiDataModel
{
    /// <summary>
    /// One instrument found on the VISA buses.
    /// </summary>
    public class TestEquipmentInfo
    {
        public string VisaName = "";
    }

    /// <summary>
    /// Message-based I/O with an instrument (the scope) through the VISA library installed on the
    /// station (visa32). Without a VISA library no instrument is found and Open fails; every
    /// call reports that through its return value instead of throwing.
    /// </summary>
    public class GRLVisaIO
    {
        private const int VI_SUCCESS = 0;
        private const int VI_ERROR_FAILED = unchecked((int)0xBFFF0000);
        private const int VI_SUCCESS_MAX_CNT = 0x3FFF0006;
        private const int VI_ATTR_TMO_VALUE = 0x3FFF001A;
        private const int VI_ATTR_TERMCHAR_EN = 0x3FFF0038;
        private const int VI_ATTR_TERMCHAR = 0x3FFF0018;

        [DllImport("visa32.dll", EntryPoint = "viOpenDefaultRM")]
        private static extern int viOpenDefaultRM(out int sesn);
        [DllImport("visa32.dll", EntryPoint = "viOpen")]
        private static extern int viOpen(int sesn, string rsrcName, int accessMode, int timeout, out int vi);
        [DllImport("visa32.dll", EntryPoint = "viClose")]
        private static extern int viClose(int vi);
        [DllImport("visa32.dll", EntryPoint = "viFindRsrc")]
        private static extern int viFindRsrc(int sesn, string expr, out int findList, out int retCount, StringBuilder desc);
        [DllImport("visa32.dll", EntryPoint = "viFindNext")]
        private static extern int viFindNext(int findList, StringBuilder desc);
        [DllImport("visa32.dll", EntryPoint = "viWrite")]
        private static extern int viWrite(int vi, byte[] buf, int count, out int retCount);
        [DllImport("visa32.dll", EntryPoint = "viRead")]
        private static extern int viRead(int vi, byte[] buf, int count, out int retCount);
        [DllImport("visa32.dll", EntryPoint = "viSetAttribute")]
        private static extern int viSetAttribute(int vi, int attribute, int attrState);

        /// <summary>
        /// The open instrument session (0 when none).
        /// </summary>
        public int VI = 0;
        /// <summary>
        /// The VISA resource manager session (0 when none).
        /// </summary>
        public int Sesssion = 0;

        private int OpenResourceManager()
        {
            if (Sesssion != 0)
                return VI_SUCCESS;
            try
            {
                return viOpenDefaultRM(out Sesssion);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "GRLVisaIO -> no VISA library: " + ex.Message);
                Sesssion = 0;
                return VI_ERROR_FAILED;
            }
        }

        /// <summary>
        /// Adds the resource name of every instrument VISA finds to list.
        /// </summary>
        public void GetAllVISAInstruments(ref List<TestEquipmentInfo> list)
        {
            if (list == null)
                list = new List<TestEquipmentInfo>();
            if (OpenResourceManager() != VI_SUCCESS)
                return;
            try
            {
                StringBuilder desc = new StringBuilder(256);
                int findList, count;
                if (viFindRsrc(Sesssion, "?*INSTR", out findList, out count, desc) != VI_SUCCESS)
                    return;
                for (int i = 0; i < count; i++)
                {
                    if (i > 0)
                    {
                        desc = new StringBuilder(256);
                        if (viFindNext(findList, desc) != VI_SUCCESS)
                            break;
                    }
                    list.Add(new TestEquipmentInfo { VisaName = desc.ToString() });
                }
                viClose(findList);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "GRLVisaIO -> GetAllVISAInstruments()" + ex.Message);
            }
        }

        /// <summary>
        /// Opens the instrument; 0 on success, a VISA error code otherwise.
        /// </summary>
        public int Open(string resource, AccessMode mode, int timeout)
        {
            int status = OpenResourceManager();
            if (status != VI_SUCCESS)
                return status;
            try
            {
                status = viOpen(Sesssion, resource, (int)mode, timeout, out VI);
                if (status < VI_SUCCESS)
                    VI = 0;
                return status < VI_SUCCESS ? status : VI_SUCCESS;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "GRLVisaIO -> Open()" + ex.Message);
                VI = 0;
                return VI_ERROR_FAILED;
            }
        }

        public void Close()
        {
            try
            {
                if (VI != 0)
                    viClose(VI);
                if (Sesssion != 0)
                    viClose(Sesssion);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "GRLVisaIO -> Close()" + ex.Message);
            }
        }

        public int SetTimeOut(int timeoutMs)
        {
            return SetAttribute(VI_ATTR_TMO_VALUE, timeoutMs);
        }

        /// <summary>
        /// With termination enabled a read ends at a line feed.
        /// </summary>
        public int SetTerminationEnabled(bool enabled)
        {
            int status = SetAttribute(VI_ATTR_TERMCHAR, '\n');
            return status != VI_SUCCESS ? status : SetAttribute(VI_ATTR_TERMCHAR_EN, enabled ? 1 : 0);
        }

        private int SetAttribute(int attribute, int value)
        {
            if (VI == 0)
                return VI_ERROR_FAILED;
            try
            {
                return viSetAttribute(VI, attribute, value);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "GRLVisaIO -> SetAttribute()" + ex.Message);
                return VI_ERROR_FAILED;
            }
        }

        /// <summary>
        /// Sends a command line (a line feed is added); 0 on success.
        /// </summary>
        public int WriteString(string command)
        {
            if (VI == 0)
                return VI_ERROR_FAILED;
            try
            {
                byte[] data = Encoding.ASCII.GetBytes(command.EndsWith("\n") ? command : command + "\n");
                int written;
                int status = viWrite(VI, data, data.Length, out written);
                return status < VI_SUCCESS ? status : VI_SUCCESS;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "GRLVisaIO -> WriteString()" + ex.Message);
                return VI_ERROR_FAILED;
            }
        }

        /// <summary>
        /// Sends a query and returns the answer line without its line end ("" when none came).
        /// </summary>
        public string QueryString(string query)
        {
            if (WriteString(query) != VI_SUCCESS)
                return "";
            List<byte> answer = ReadEndOfLine();
            return answer == null ? "" : Encoding.ASCII.GetString(answer.ToArray()).TrimEnd('\r', '\n');
        }

        /// <summary>
        /// Reads until the instrument ends its message or the timeout runs out; null when nothing
        /// was read.
        /// </summary>
        public List<byte> ReadEndOfLine()
        {
            if (VI == 0)
                return null;
            List<byte> result = new List<byte>();
            byte[] buffer = new byte[4096];
            try
            {
                while (true)
                {
                    int read;
                    int status = viRead(VI, buffer, buffer.Length, out read);
                    for (int i = 0; i < read; i++)
                        result.Add(buffer[i]);
                    // VI_SUCCESS_MAX_CNT: the buffer was filled and more data follows.
                    if (status != VI_SUCCESS_MAX_CNT)
                        break;
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "GRLVisaIO -> ReadEndOfLine()" + ex.Message);
            }
            return result.Count == 0 ? null : result;
        }
    }
}
