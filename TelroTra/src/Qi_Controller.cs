using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TelroTra
{
    /// <summary>
    /// The C3 test controller API. Every member sends its command over the controller link
    /// (EthernetCommunication) and reads the answer. Configuration members write registers,
    /// readers read registers, DMA chunks, versions, serial number, FRAM image and temperatures.
    /// The ThermoMux (TC-08) members hand on to ThermoMuxLogger.
    /// </summary>
    public partial class Qi_Controller
    {
        /// <summary>
        /// The controller link: one TCP connection carrying one request and exactly one response
        /// at a time. All integers little-endian.
        ///
        /// Request : 0xA5 | cmd (u8) | len (u32) | payload (len bytes)
        /// Response: 0x5A | cmd (u8, echoed) | status (u8: 0 = OK, 1 = unknown command,
        ///           2 = bad argument) | len (u32) | payload
        ///
        /// Commands
        /// - 0x01 WRITE_REG   payload: reg (u16), value (u32)            -> empty
        /// - 0x02 READ_REG    payload: reg (u16)                          -> value (u32)
        /// - 0x03 WRITE_BLOCK payload: reg (u16), bytes...                -> empty
        /// - 0x04 READ_BLOCK  payload: reg (u16)                          -> the bytes last written
        ///                                                                   to that block reg
        /// - 0x10 READ_VERSION                                            -> ASCII "FW=..;FPGA=.."
        /// - 0x11 READ_SERIAL                                             -> ASCII serial number
        /// - 0x12 READ_FRAM   payload: fram (u8: 0 = C3BaseBoard, 1 = C3Eload) -> FRAM image
        /// - 0x20 READ_DMA    payload: dma (u8: DMAList value), maxBytes (u32) -> one chunk
        ///                    (bytes 0-1 payload length, 12-byte header, payload)
        /// - 0x21 RESET_DMA   payload: dma (u8)                           -> empty
        /// - 0x22 READ_TEMPS                                              -> count (u8), then count
        ///                                                                   x float32 (ambient first)
        /// - 0x30 START_TEST  payload: section (u16), then the command's own argument bytes -> empty
        /// - 0x31 TEST_STATUS                                             -> status (u8, TestStatus)
        /// - 0x32 CLEAR_TEST                                              -> empty
        /// - 0x3F SYSTEM_RESET                                            -> empty
        ///
        /// Register numbers are the REG_* constants of Qi_Controller. Default port 5002.
        /// </summary>
        public static class EthernetCommunication
        {
            public const int DefaultPort = 5002;
            public const byte REQUEST_START = 0xA5;
            public const byte RESPONSE_START = 0x5A;

            public const byte CMD_WRITE_REG = 0x01;
            public const byte CMD_READ_REG = 0x02;
            public const byte CMD_WRITE_BLOCK = 0x03;
            public const byte CMD_READ_BLOCK = 0x04;
            public const byte CMD_READ_VERSION = 0x10;
            public const byte CMD_READ_SERIAL = 0x11;
            public const byte CMD_READ_FRAM = 0x12;
            public const byte CMD_READ_DMA = 0x20;
            public const byte CMD_RESET_DMA = 0x21;
            public const byte CMD_READ_TEMPS = 0x22;
            public const byte CMD_START_TEST = 0x30;
            public const byte CMD_TEST_STATUS = 0x31;
            public const byte CMD_CLEAR_TEST = 0x32;
            public const byte CMD_SYSTEM_RESET = 0x3F;

            public const byte STATUS_OK = 0;
            public const byte STATUS_UNKNOWN_COMMAND = 1;
            public const byte STATUS_BAD_ARGUMENT = 2;
            /// <summary>Not sent by the controller: the link failed or is not open.</summary>
            public const byte STATUS_LINK_ERROR = 0xFF;

            /// <summary>Largest DMA chunk asked for in one read, header included.</summary>
            public static int m_databuffersize = 4096;
            /// <summary>Log every response read from the controller.</summary>
            public static bool m_DebugRead = false;
            /// <summary>Log every request written to the controller.</summary>
            public static bool m_DebugWrite = false;
            /// <summary>Log the ADC DMA chunks (DMA1, DMA2).</summary>
            public static bool m_DebugRead_Lsadc = false;
            /// <summary>Log the Qi packet DMA chunks (DMA0).</summary>
            public static bool m_DebugRead_QIPkts = false;
            /// <summary>Set by the host's force stop; cleared when the controller's test is cleared.</summary>
            public static bool IsForcestopeventcalled = false;

            public static int ConnectTimeout_ms = 2000;
            public static int ReadTimeout_ms = 5000;

            static TcpClient m_Client = null;
            static NetworkStream m_Stream = null;
            static readonly object m_LinkLock = new object();

            public static string IPAddress { get; private set; } = "";
            public static int Port { get; private set; } = DefaultPort;

            public static bool IsConnected
            {
                get { return m_Client != null && m_Client.Connected && m_Stream != null; }
            }

            /// <summary>
            /// Opens the link. A closed port or an address that does not answer within
            /// ConnectTimeout_ms gives false.
            /// </summary>
            public static bool Connect(string ipAddress, int port = DefaultPort)
            {
                lock (m_LinkLock)
                {
                    Close();
                    IPAddress = ipAddress;
                    Port = port;
                    TcpClient client = new TcpClient();
                    try
                    {
                        IAsyncResult ar = client.BeginConnect(ipAddress, port, null, null);
                        if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeout_ms) || !client.Connected)
                        {
                            client.Close();
                            return false;
                        }
                        client.EndConnect(ar);
                        client.NoDelay = true;
                        client.ReceiveTimeout = ReadTimeout_ms;
                        client.SendTimeout = ReadTimeout_ms;
                        m_Client = client;
                        m_Stream = client.GetStream();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        client.Close();
                        Log("EthernetCommunication : Connect(" + ipAddress + ":" + port + ") -> " + ex.Message);
                        return false;
                    }
                }
            }

            public static void Disconnect()
            {
                lock (m_LinkLock)
                {
                    Close();
                }
            }

            static void Close()
            {
                if (m_Stream != null)
                    m_Stream.Close();
                if (m_Client != null)
                    m_Client.Close();
                m_Stream = null;
                m_Client = null;
            }

            /// <summary>
            /// Sends one request and reads its response. Returns the response status; a broken
            /// or missing link gives STATUS_LINK_ERROR and closes the link.
            /// </summary>
            public static byte SendCommand(byte cmd, byte[] payload, out byte[] response)
            {
                response = new byte[0];
                if (payload == null)
                    payload = new byte[0];
                lock (m_LinkLock)
                {
                    if (!IsConnected)
                        return STATUS_LINK_ERROR;
                    try
                    {
                        byte[] request = new byte[6 + payload.Length];
                        request[0] = REQUEST_START;
                        request[1] = cmd;
                        BitConverter.GetBytes((uint)payload.Length).CopyTo(request, 2);
                        payload.CopyTo(request, 6);
                        if (m_DebugWrite)
                            Log("C3 Write: " + BitConverter.ToString(request));
                        m_Stream.Write(request, 0, request.Length);

                        byte[] header = ReadExactly(7);
                        if (header[0] != RESPONSE_START || header[1] != cmd)
                            throw new IOException("Unexpected response header " + BitConverter.ToString(header));
                        uint length = BitConverter.ToUInt32(header, 3);
                        response = ReadExactly((int)length);
                        if (m_DebugRead && !(cmd == CMD_READ_DMA && payload.Length > 0 && IsStreamLogOff(payload[0])))
                            Log("C3 Read: " + BitConverter.ToString(header) + " " + BitConverter.ToString(response));
                        return header[2];
                    }
                    catch (Exception ex)
                    {
                        Log("EthernetCommunication : SendCommand(0x" + cmd.ToString("X2") + ") -> " + ex.Message);
                        Close();
                        response = new byte[0];
                        return STATUS_LINK_ERROR;
                    }
                }
            }

            /// <summary>
            /// DMA chunks are logged only when their own flag is set.
            /// </summary>
            static bool IsStreamLogOff(byte dma)
            {
                if (dma == (byte)DMAList.DMA0_QiPacketStream)
                    return !m_DebugRead_QIPkts;
                if (dma == (byte)DMAList.DMA1_AC_ADC || dma == (byte)DMAList.DMA2_DC_ADC)
                    return !m_DebugRead_Lsadc;
                return false;
            }

            static byte[] ReadExactly(int count)
            {
                byte[] buffer = new byte[count];
                int read = 0;
                while (read < count)
                {
                    int n = m_Stream.Read(buffer, read, count - read);
                    if (n <= 0)
                        throw new IOException("Connection closed by the controller");
                    read += n;
                }
                return buffer;
            }

            public static bool WriteReg(ushort reg, uint value)
            {
                byte[] payload = new byte[6];
                BitConverter.GetBytes(reg).CopyTo(payload, 0);
                BitConverter.GetBytes(value).CopyTo(payload, 2);
                byte[] response;
                return SendCommand(CMD_WRITE_REG, payload, out response) == STATUS_OK;
            }

            public static bool ReadReg(ushort reg, out uint value)
            {
                value = 0;
                byte[] response;
                if (SendCommand(CMD_READ_REG, BitConverter.GetBytes(reg), out response) != STATUS_OK || response.Length < 4)
                    return false;
                value = BitConverter.ToUInt32(response, 0);
                return true;
            }

            public static bool WriteBlock(ushort reg, IEnumerable<byte> bytes)
            {
                List<byte> payload = new List<byte>(BitConverter.GetBytes(reg));
                if (bytes != null)
                    payload.AddRange(bytes);
                byte[] response;
                return SendCommand(CMD_WRITE_BLOCK, payload.ToArray(), out response) == STATUS_OK;
            }

            public static byte[] ReadBlock(ushort reg)
            {
                byte[] response;
                if (SendCommand(CMD_READ_BLOCK, BitConverter.GetBytes(reg), out response) != STATUS_OK)
                    return new byte[0];
                return response;
            }

            static void Log(string text)
            {
                if (FWAppObj.FWHost != null)
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, text);
            }
        }

        #region Register numbers (u16), written with WRITE_REG / WRITE_BLOCK
        /// <summary>bit0 = DMA0 Qi packets, bit1 = DMA1 AC ADC, bit2 = DMA2 DC ADC.</summary>
        public const ushort REG_STREAM_ENABLE = 0x0001;
        /// <summary>1 = start the Qi packet timer, 2 = reset the timestamp.</summary>
        public const ushort REG_QI_TIMESTAMP_CTRL = 0x0002;
        public const ushort REG_TIMESTAMP_SYNC = 0x0003;
        /// <summary>bit0 = stream Qi packets, bit1 = stream controller messages.</summary>
        public const ushort REG_QI_PKT_STREAM_CFG = 0x0004;
        /// <summary>bit0 = temperature sensor ADC on, bit1 = stream it.</summary>
        public const ushort REG_TEMP_SENSOR_ADC = 0x0005;
        public const ushort REG_STREAMER_BUFFER_SIZE = 0x0006;
        public const ushort REG_COIL_FRAM_CFG = 0x0007;
        public const ushort REG_AC_DMA_TIMESTAMP = 0x0010;
        public const ushort REG_AC_DMA_SUBSAMPLING = 0x0011;
        /// <summary>Bit n set = channel n (MeasurementChannels value) streamed.</summary>
        public const ushort REG_AC_ADC_CHANNELS = 0x0012;
        public const ushort REG_DC_DMA_TIMESTAMP = 0x0013;
        public const ushort REG_DC_DMA_UP_SUBSAMPLING = 0x0014;
        public const ushort REG_DC_DMA_LOW_SUBSAMPLING = 0x0015;
        public const ushort REG_DC_ADC_CHANNELS = 0x0016;
        /// <summary>Base of the packet timers; the timer is REG_PACKET_TIMER + (int)Packet_Timers.</summary>
        public const ushort REG_PACKET_TIMER = 0x0020;
        /// <summary>Read only: last signal strength value.</summary>
        public const ushort REG_SIGNAL_STRENGTH = 0x0040;
        /// <summary>Read only: last received power value.</summary>
        public const ushort REG_RECEIVED_POWER = 0x0041;
        /// <summary>Read only: coil type byte of the connected coil.</summary>
        public const ushort REG_CONNECTED_COIL = 0x0042;
        /// <summary>Read only: e-load firmware version (major &lt;&lt; 8 | minor).</summary>
        public const ushort REG_ELOAD_VERSION = 0x0043;
        /// <summary>Read only: ADC register of channel n is REG_LSADC_BASE + n.</summary>
        public const ushort REG_LSADC_BASE = 0x0080;
        #endregion

        /// <summary>Firmware version read by ReadControllerVersion.</summary>
        public static string FwVersion = "";
        /// <summary>FPGA version read by ReadControllerVersion.</summary>
        public static string FpgaVersion = "";
        /// <summary>Duration of one FOD load step, sent with ControlFODtestCaseLoad.</summary>
        public static int mConfigFODtesttimeDuration_mS = 600;
        /// <summary>Load step of the FOD ramp, sent with ControlFODtestCaseLoad.</summary>
        public static int mFODStepSize_mA = 10;
        /// <summary>Log every signal strength value read.</summary>
        public static bool mDebugSSvalue = false;

        public Qi_Controller()
        {
        }

        #region Helpers
        /// <summary>Enable flag in bit 31, value in bits 0-30.</summary>
        static uint Pack(bool enable, int value)
        {
            return (enable ? 0x80000000u : 0u) | ((uint)value & 0x7FFFFFFFu);
        }

        /// <summary>Two 16-bit values: first in bits 0-15, second in bits 16-30, enable in bit 31.</summary>
        static uint Pack(bool enable, int low, int high)
        {
            return (enable ? 0x80000000u : 0u) | (((uint)high & 0x7FFFu) << 16) | ((uint)low & 0xFFFFu);
        }

        static bool SetStreamBit(int bit, bool enable)
        {
            uint value;
            if (!EthernetCommunication.ReadReg(REG_STREAM_ENABLE, out value))
                return false;
            if (enable)
                value |= (1u << bit);
            else
                value &= ~(1u << bit);
            return EthernetCommunication.WriteReg(REG_STREAM_ENABLE, value);
        }

        static void LogError(string where, Exception ex)
        {
            if (FWAppObj.FWHost != null)
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "Qi_Controller : " + where + " -> " + ex);
        }
        #endregion

        #region Controller identity
        /// <summary>
        /// Reads the firmware and FPGA versions, then the calibration data of the base board
        /// FRAM. True when the versions were read.
        /// </summary>
        public bool ReadControllerVersion()
        {
            byte[] response;
            if (EthernetCommunication.SendCommand(EthernetCommunication.CMD_READ_VERSION, null, out response) != EthernetCommunication.STATUS_OK)
                return false;
            string text = Encoding.ASCII.GetString(response);
            foreach (string part in text.Split(';'))
            {
                string[] kv = part.Split(new char[] { '=' }, 2);
                if (kv.Length != 2) continue;
                if (kv[0].Trim() == "FW") FwVersion = kv[1].Trim();
                else if (kv[0].Trim() == "FPGA") FpgaVersion = kv[1].Trim();
            }
            bool calibRead = CalibrationHelper.BoardCaliData.LoadSysDataFromFRAM();
            // The licences are the ones the controller's FRAM reports; nothing else grants one.
            SysData.SysInfo sys = CalibrationHelper.BoardCaliData.Systemdata;
            QIHelper.LicenseInfo.UpdateLicense(sys.License);
            QIHelper.LicenseInfo.UpdateTemporaryLicense(sys.TEMP_LICENSE, sys.License_End_Date, sys.License_End_Month, sys.License_End_Year);
            if (FWAppObj.FWHost != null && FWAppObj.FWHost.RTDataManager != null)
            {
                FWAppObj.FWHost.RTDataManager.IsValidCalibrationDataRead = calibRead && CalibrationHelper.BoardCaliData.ADC_BANK_CalData.Count > 0;
                foreach (KeyValuePair<SysData.ADC_Channel, MeasurementChannels> probe in ExtProbeChannels)
                    if (CalibrationHelper.BoardCaliData.ADC_BANK_CalData.ContainsKey(probe.Key))
                        FWAppObj.FWHost.RTDataManager.ChannelCalibrationInfo[probe.Value] = ToCalibrationData(probe.Value, CalibrationHelper.BoardCaliData.ADC_BANK_CalData[probe.Key]);
            }
            return FwVersion.Length > 0;
        }

        /// <summary>
        /// The external probe inputs whose FRAM calibration the data manager's table takes, under
        /// the channels the engine reads their multiplication factors from after a valid
        /// calibration read (QI_Engine.UpdateExtProbing). The coil current factor is read from
        /// the coil current channel, which keeps the data manager's default calibration.
        /// </summary>
        static readonly Dictionary<SysData.ADC_Channel, MeasurementChannels> ExtProbeChannels = new Dictionary<SysData.ADC_Channel, MeasurementChannels>
        {
            { SysData.ADC_Channel.BANK6_EXT_Coil_Voltage_Plus, MeasurementChannels.CoilVoltPlus },
            { SysData.ADC_Channel.BANK6_EXT_Coil_Voltage_Minus, MeasurementChannels.CoilVoltMinus },
            { SysData.ADC_Channel.BANK6_EXT_Rectified_voltage, MeasurementChannels.RectVoltPlus },
            { SysData.ADC_Channel.BANK6_EXT_Rectified_Current, MeasurementChannels.RectAMPMinus },
        };

        /// <summary>
        /// FRAM calibration points (ADC reading -> measured value) as gradient segments between
        /// neighbouring points, in the form of the data manager's default table: ADC counts per
        /// unit, keyed by the segment's first measured value.
        /// </summary>
        static CalibrationData ToCalibrationData(MeasurementChannels channel, SysData.Data.ADC_Channel_Calibration_Data fram)
        {
            CalibrationData data = new CalibrationData(channel, 0);
            for (int i = 0; i + 1 < fram.CalData.Count; i++)
            {
                double adc = (int)fram.CalData.GetKey(i), nextAdc = (int)fram.CalData.GetKey(i + 1);
                double measured = (double)fram.CalData.GetByIndex(i), nextMeasured = (double)fram.CalData.GetByIndex(i + 1);
                if (nextMeasured == measured)
                    continue;
                double gradient = (nextAdc - adc) / (nextMeasured - measured);
                data.Gradient[(int)measured] = new Gradientinfo(gradient, adc, nextAdc, adc - gradient * measured);
            }
            return data;
        }

        public string GetControllerSerialNo()
        {
            byte[] response;
            if (EthernetCommunication.SendCommand(EthernetCommunication.CMD_READ_SERIAL, null, out response) != EthernetCommunication.STATUS_OK)
                return "";
            return Encoding.ASCII.GetString(response).Trim('\0', ' ');
        }

        /// <summary>
        /// The e-load firmware version as "major.minor"; empty when it cannot be read.
        /// </summary>
        public string ReadEloadVersion()
        {
            uint value;
            if (!EthernetCommunication.ReadReg(REG_ELOAD_VERSION, out value))
                return "";
            return ((value >> 8) & 0xFF).ToString() + "." + (value & 0xFF).ToString();
        }

        /// <summary>
        /// The FRAM image of one board; empty when the link fails.
        /// </summary>
        public List<byte> ReadFRAM(FRAM fram)
        {
            byte[] response;
            if (EthernetCommunication.SendCommand(EthernetCommunication.CMD_READ_FRAM, new byte[] { (byte)fram }, out response) != EthernetCommunication.STATUS_OK)
                return new List<byte>();
            return new List<byte>(response);
        }

        public bool System_Reset()
        {
            byte[] response;
            return EthernetCommunication.SendCommand(EthernetCommunication.CMD_SYSTEM_RESET, null, out response) == EthernetCommunication.STATUS_OK;
        }

        /// <summary>
        /// Sets the DMA chunk size: the number of 16-bit samples per chunk plus the 12-byte
        /// header gives m_databuffersize.
        /// </summary>
        public bool SetStreamerBufferSize(STREAMER_BUFFER_SIZE size)
        {
            EthernetCommunication.m_databuffersize = (int)size * 2 + 12;
            return EthernetCommunication.WriteReg(REG_STREAMER_BUFFER_SIZE, (uint)size);
        }

        public bool CoilFRAMConfiguration(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_COIL_FRAM_CFG, enable ? 1u : 0u);
        }
        #endregion

        #region Streams and DMA
        public bool Configure_Temp_Sensor_ADC(bool enable, bool stream)
        {
            return EthernetCommunication.WriteReg(REG_TEMP_SENSOR_ADC, (enable ? 1u : 0u) | (stream ? 2u : 0u));
        }

        public bool SynchronizeTimeStamp(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_TIMESTAMP_SYNC, enable ? 1u : 0u);
        }

        public bool ConfigQIPktStreaming_TimeStartStop(Config_QI_Timestamp config)
        {
            return EthernetCommunication.WriteReg(REG_QI_TIMESTAMP_CTRL, config == Config_QI_Timestamp.Start_Timer ? 1u : 2u);
        }

        /// <summary>
        /// Starts or stops the Qi packet stream (DMA0); the second flag also streams the
        /// controller's own messages.
        /// </summary>
        public bool ConfigQIPktStreamMsg_StartStop(bool start, bool controllerMessages)
        {
            bool ok = EthernetCommunication.WriteReg(REG_QI_PKT_STREAM_CFG, (start ? 1u : 0u) | (controllerMessages ? 2u : 0u));
            return SetStreamBit(0, start) && ok;
        }

        /// <summary>Timestamp word inserted every interval samples in the AC ADC stream.</summary>
        public bool Config_AC_DMA_TimeStamp_insertion(int interval)
        {
            return EthernetCommunication.WriteReg(REG_AC_DMA_TIMESTAMP, Pack(true, interval));
        }

        public bool Config_AC_DMA_SubSampling(bool enable, int ratioCh0, int ratioCh1)
        {
            return EthernetCommunication.WriteReg(REG_AC_DMA_SUBSAMPLING, Pack(enable, ratioCh0, ratioCh1));
        }

        /// <summary>Port A channels go to the AC DMA (DMA1).</summary>
        public bool Config_AC_ADC_DMA(bool enable, ADC_Configuration config)
        {
            bool ok = EthernetCommunication.WriteReg(REG_AC_ADC_CHANNELS, enable ? ADC_Configuration.ChannelMask(config.PortA_Channels) : 0u);
            return SetStreamBit(1, enable && config.PortA_Channels.Count > 0) && ok;
        }

        public bool Config_DC_DMA_TimeStamp_insertion(bool enable, int interval)
        {
            return EthernetCommunication.WriteReg(REG_DC_DMA_TIMESTAMP, Pack(enable, interval));
        }

        public bool Config_DC_DMA_UP_SubSampling(bool enable, int ratioCh2, int ratioCh3)
        {
            return EthernetCommunication.WriteReg(REG_DC_DMA_UP_SUBSAMPLING, Pack(enable, ratioCh2, ratioCh3));
        }

        public bool Config_DC_DMA_LOW_SubSampling(bool enable, int ratioCh2, int ratioCh3)
        {
            return EthernetCommunication.WriteReg(REG_DC_DMA_LOW_SUBSAMPLING, Pack(enable, ratioCh2, ratioCh3));
        }

        /// <summary>Port B channels go to the DC DMA (DMA2).</summary>
        public bool Config_DC_ADC_DMA(bool enable, ADC_Configuration config)
        {
            bool ok = EthernetCommunication.WriteReg(REG_DC_ADC_CHANNELS, enable ? ADC_Configuration.ChannelMask(config.PortB_Channels) : 0u);
            return SetStreamBit(2, enable && config.PortB_Channels.Count > 0) && ok;
        }

        public bool PacketTimerConfiguration(Packet_Timers timer, bool enable, double value_ms)
        {
            return EthernetCommunication.WriteReg((ushort)(REG_PACKET_TIMER + (int)timer), Pack(enable, (int)Math.Round(value_ms)));
        }

        public bool ResetDMAData(DMAList dma)
        {
            byte[] response;
            return EthernetCommunication.SendCommand(EthernetCommunication.CMD_RESET_DMA, new byte[] { (byte)dma }, out response) == EthernetCommunication.STATUS_OK;
        }

        /// <summary>
        /// Reads one DMA chunk of at most m_databuffersize bytes: bytes 0-1 the payload length,
        /// a 12-byte header, then the payload. When the link fails the result is an empty chunk
        /// (12 zero bytes), as the controller answers when nothing is pending. The caption names
        /// the read in the debug log.
        /// </summary>
        public byte[] ReadDMAData(DMAList dma, string caption)
        {
            byte[] payload = new byte[5];
            payload[0] = (byte)dma;
            BitConverter.GetBytes((uint)EthernetCommunication.m_databuffersize).CopyTo(payload, 1);
            byte[] response;
            byte status = EthernetCommunication.SendCommand(EthernetCommunication.CMD_READ_DMA, payload, out response);
            if (status != EthernetCommunication.STATUS_OK || response.Length < 12)
            {
                if (status == EthernetCommunication.STATUS_LINK_ERROR)
                    Thread.Sleep(10);
                return new byte[12];
            }
            return response;
        }
        #endregion

        #region Test execution
        /// <summary>
        /// Reads the controller's test state: byte 0 the TestStatus value; when the controller
        /// sends more, byte 1 the TestAction, byte 2 the EventType, byte 3 test case number,
        /// byte 4 sub test number, byte 5 step id, byte 6 user action pending.
        /// </summary>
        public TestExecutionStatus GetTestStatus()
        {
            TestExecutionStatus status = new TestExecutionStatus();
            byte[] response;
            if (EthernetCommunication.SendCommand(EthernetCommunication.CMD_TEST_STATUS, null, out response) != EthernetCommunication.STATUS_OK || response.Length < 1)
                return status;
            status.testStatus = (TestStatus)response[0];
            if (response.Length > 1) status.testAction = (TestAction)response[1];
            if (response.Length > 2) status.eventType = (EventType)response[2];
            if (response.Length > 3) status.TestCaseNo = response[3];
            if (response.Length > 4) status.SubTestCaseNo = response[4];
            if (response.Length > 5) status.TestStepId = response[5];
            if (response.Length > 6) status.IsUserActionpending = response[6] != 0;
            return status;
        }

        /// <summary>
        /// Stops the controller's running test section and clears the Qi packet DMA; this also
        /// ends a host force stop.
        /// </summary>
        public bool ClearPrevTestCase()
        {
            byte[] response;
            bool ok = EthernetCommunication.SendCommand(EthernetCommunication.CMD_CLEAR_TEST, null, out response) == EthernetCommunication.STATUS_OK;
            EthernetCommunication.IsForcestopeventcalled = false;
            return ok;
        }

        /// <summary>
        /// Starts test section 'section' in the controller with the given argument bytes.
        /// </summary>
        public bool StartSection(int section, IEnumerable<byte> arguments)
        {
            List<byte> payload = new List<byte>(BitConverter.GetBytes((ushort)section));
            if (arguments != null)
                payload.AddRange(arguments);
            byte[] response;
            return EthernetCommunication.SendCommand(EthernetCommunication.CMD_START_TEST, payload.ToArray(), out response) == EthernetCommunication.STATUS_OK;
        }
        #endregion

        #region Temperatures
        /// <summary>
        /// The controller's own temperature channels (ambient first, then the coil), read after
        /// waiting settleTime_ms.
        /// </summary>
        public List<float> GetCurrentTemperature(int settleTime_ms = 0)
        {
            List<float> values = new List<float>();
            if (settleTime_ms > 0)
                Thread.Sleep(settleTime_ms);
            byte[] response;
            if (EthernetCommunication.SendCommand(EthernetCommunication.CMD_READ_TEMPS, null, out response) != EthernetCommunication.STATUS_OK || response.Length < 1)
                return values;
            int count = response[0];
            for (int i = 0; i < count && 1 + i * 4 + 4 <= response.Length; i++)
                values.Add((float)Math.Round(BitConverter.ToSingle(response, 1 + i * 4), 2));
            return values;
        }

        /// <summary>
        /// Opens the ThermoMux (TC-08) and configures its channels; the channel list adds
        /// channels to the two base channels. True when the ThermoMux delivers data.
        /// </summary>
        public bool ConfigureThermoMux(bool enable = true, List<int> channels = null)
        {
            try
            {
                ThermoMuxLogger logger = ThermoMuxLogger.GetThermoLoggerObject();
                if (!enable)
                {
                    ThermoMuxLogger.CloseThermoMux();
                    return false;
                }
                List<ThermoMuxChannel> extra = new List<ThermoMuxChannel>();
                if (channels != null)
                    foreach (int ch in channels)
                        if (ch != (int)ThermoMuxChannel.ThermoMuxChannel1 && ch != (int)ThermoMuxChannel.ThermoMuxChannel2)
                            extra.Add((ThermoMuxChannel)ch);
                logger.UpdateThermoMuxChannels(extra);
                logger.ConfigureThermoMux(true);
                if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                    logger.ConfigureStreamValues();
                return FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled;
            }
            catch (Exception ex)
            {
                LogError("ConfigureThermoMux()", ex);
                return false;
            }
        }

        public bool CloseThermoMux()
        {
            ThermoMuxLogger.CloseThermoMux();
            return true;
        }

        /// <summary>Current ThermoMux readings of channels 1 to 8, in channel order.</summary>
        public List<float> GetCurrentTempValues()
        {
            return ThermoMuxLogger.GetThermoLoggerObject().GetCurrentTempVales();
        }

        /// <summary>Buffered ThermoMux readings per channel (channel index, readings).</summary>
        public List<Tuple<float, List<float>>> GetStreamTemperaturevalues()
        {
            return ThermoMuxLogger.GetThermoLoggerObject().GetTemperatureVals();
        }
        #endregion
    }
}
