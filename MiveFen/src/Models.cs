/*
 * Plain field-only models that BrivatraC3Controller turns into JSON request bodies or fills from
 * JSON responses with Newtonsoft.Json. Request models are built with their parameterless
 * constructor, and only the fields a sender cares about are then set, so the constructor defaults
 * go out for the rest. Response models get their defaults first, and Json.NET then overwrites the
 * fields present in the body, so a missing field keeps its default. Types that have only a
 * parameterized constructor are created by binding JSON names to those parameters.
 */
using System;
using System.Collections.Generic;


namespace MiveFen
{
    #region ClassType

    /// <summary>
    /// Read back as a list from GetIPAddressHistory. GetIpAddress keeps only the IPAddress of the
    /// last element and never looks at IsActive.
    /// </summary>
    public class C2AddressModel
    {
        public string IPAddress;
        public bool IsActive;
        public C2AddressModel(string ipAddress, bool isActive)
        {
            IPAddress = ipAddress;
            IsActive = isActive;
        }
    }
    public class LicenseInfo
    {
        public string ModuleName;
        /// <summary>
        /// Parsed into LicenseType, so the status values the service sends have to match that
        /// enum's members.
        /// </summary>
        public LicenseType ModuleStatus;
        public LicenseInfo(string moduleName, LicenseType moduleStatus)
        {
            ModuleName = moduleName;
            ModuleStatus = moduleStatus;
        }
    }

    /// <summary>
    /// Constructor values are the placeholders shown when the controller cannot be reached.
    /// </summary>
    public class ConnectionSetupInfo
    {
        public bool DefaultIpConfig;
        public string FirmwareVersion;
        public List<LicenseInfo> LicenseInfo;
        public string PortInfo;
        public string SerialNumber;
        public string TesterIpAddress;
        public string TesterStatus;
        public string CalibrationStartDate;
        public string CalibrationEndDate;
        public ConnectionSetupInfo()
        {
            DefaultIpConfig = true;
            TesterStatus = "Disconnected";
            FirmwareVersion = "NA";
            SerialNumber = "NA";
            // Same as the default argument of Initialize. A fallback built after a request to
            // another address still shows this one.
            TesterIpAddress = "192.168.255.1";
            PortInfo = "NA";
            // Created empty so that the fallback returned by Initialize can be iterated without a
            // null check.
            LicenseInfo = new List<LicenseInfo>();
            CalibrationStartDate = "NA";
            CalibrationEndDate = "NA";
        }
    }

    /// <summary>
    /// Serves two roles. It is the GetRectifiedReadings response, where the zeros are the failure
    /// fallback. It is also the SetRectifiedVoltage request, where RxPower and RectifiedCurrent go
    /// out as 0 beside the set voltage.
    /// </summary>
    public class RxCoilRectifiedReadingsModel
    {
        public double RxPower;
        public double RectifiedCurrent;
        public double RectifiedVoltage;
        public RxCoilRectifiedReadingsModel()
        {
            RxPower = 0;
            RectifiedCurrent = 0;
            RectifiedVoltage = 0;
        }
    }

    /// <summary>
    /// Defaults to BPP selected; SetDUTPowerProfile always overrides it.
    /// </summary>
    public class TxCoilModel
    {
        public bool BppSelected;
        public TxCoilModel()
        {
            BppSelected = true;
        }
    }
    public class DigitalPingModel
    {
        /// <summary>
        /// SetDigitalPing always overwrites this default with its argument before sending.
        /// </summary>
        public bool EnableDigitalPing;
        public DigitalPingModel()
        {
            EnableDigitalPing = false;
        }
    }
    public class SetLoadValues
    {
        public double InitialLoad = 0.0;
        public double Load = 0.0;

        public SetLoadValues()
        { }
    }


    /// <summary>
    /// A recursive tree of decoded packet fields: each element may hold child elements of the same
    /// type. Every string starts as "", so a fresh instance carries no null strings.
    /// </summary>
    public class HeaderElement
    {
        public string sBitIndex = "";
        public string sFieldType = "";
        public string sRawData = "";
        public string sDecodedValue = "";
        public string sDescription = "";
        /// <summary>
        /// The constructor replaces this null with an empty list, so children are never null after
        /// construction.
        /// </summary>
        public List<HeaderElement> Childelement = null;
        public HeaderElement()
        {
            sBitIndex = "";
            sFieldType = "";
            sRawData = "";
            sDecodedValue = "";
            sDescription = "";
            Childelement = new List<HeaderElement>();
        }
    }
    /// <summary>
    /// One captured packet returned by GetCCLinePackets; IsFWTestermessage decides whether the
    /// Qi-only filter drops it.
    /// </summary>
    public class CClinePacket
    {
        public int Channel;
        public string Description;
        public HeaderElement Header_Payload;
        /// <summary>
        /// Assigned by the service. GetUpdatedQIMessages advances its request index by the packet
        /// count, not by this value.
        /// </summary>
        public int Index;
        /// <summary>
        /// Separate from IsFWTestermessage. The Qi-only filter looks at IsFWTestermessage alone and
        /// ignores this flag.
        /// </summary>
        public bool IsTesterPkt;
        public string PktType;
        public string SOPType;
        public double StartTime;
        public double StopTime;
        public double XaxisLocation;
        public bool IsFWTestermessage;
        public string Value;
        public CClinePacket()
        {
            Index = 0;
            StartTime = 0.0;
            StopTime = 0.0;
            Channel = 0;
            IsTesterPkt = false;
            PktType = "";
            Description = "";
            SOPType = "";
            XaxisLocation = 0.0;
            Header_Payload = new HeaderElement();
            IsFWTestermessage = false;
            Value = "";
        }
    }

    /// <summary>
    /// No parameterless constructor, so Newtonsoft.Json binds JSON properties to the constructor
    /// parameters by name.
    /// </summary>
    public class StatusModel
    {
        /// <summary>
        /// ControllerStatus reads both enums from GetAppState. In HostState, READY, BUSY and ERROR
        /// have no explicit values and take 0, 1 and 2.
        /// </summary>
        public HostState AppState;
        public EthernetConnectionState ConnectionState;
        public StatusModel(HostState appState, EthernetConnectionState connectionState)
        {
            AppState = appState;
            ConnectionState = connectionState;
        }
    }

    public class RxCoilModel
    {
        /// <summary>
        /// Filled with CoilType.ToString(); e.g. TPR_1B goes out as "TPR_1B" with CoilVolatge
        /// 7000.0. GetRxCoilValues never sets ThresholdVolatge, so SetCoilType always sends it as
        /// 0.0.
        /// </summary>
        public string CoilType;
        public double ThresholdVolatge;
        public double CoilVolatge;
        public RxCoilModel()
        {
            CoilType = "";
            ThresholdVolatge = 0.0;
            CoilVolatge = 0.0;

        }
    }
    public class QiPacketInfoModel
    {
        public string PacketStrength;
        /// <summary>
        /// Sent to the service as is. SendMessages sorts packets by phasetype, not by this string.
        /// </summary>
        public string PacketPhase;
        public double T_Start;
        public double T_Interval;
        public double PreambleCount;
        public double T_Silent;
        [Newtonsoft.Json.JsonProperty("CorruptCheckSum")] // the server's name of the flag
        public bool CorruptCheckSumBox;
        public double T_Wake;
        public double PacketCount;
        public string PayLoad;
        public int Id;
        /// <summary>
        /// Decides which list SendMessages puts the packet in; the default puts it in the
        /// configuration phase.
        /// </summary>
        public PhaseType phasetype = PhaseType.IDandConfigurationPhase;
        public int repetmsgindex;
        public int Checksum_Value;
        public QiPacketInfoModel()
        {
            PacketStrength = "";
            PacketPhase = "";
            T_Start = 0;
            T_Silent = 0;
            T_Interval = 0;
            T_Wake = 0;
            PreambleCount = 0;
            CorruptCheckSumBox = false;
            PacketCount = 0;
            PayLoad = "";
            Id = 0;
            repetmsgindex = 0;
            Checksum_Value = 0;

        }

    }

    /// <summary>
    /// GetSignalStrengthValue returns null on a failed request, so these zeros only fill fields
    /// that a successful response leaves out.
    /// </summary>
    public class SignalStrengthModel
    {
        public int SignalStrengthValue = 0;
        public double SignalStrengthVoltage = 0.0;
        public SignalStrengthModel()
        {
            SignalStrengthValue = 0;
            SignalStrengthVoltage = 0;
        }
    }
    /// <summary>
    /// All three lists start empty so the senders can add to them directly, and empty lists
    /// serialize as [] rather than null.
    /// </summary>
    public class QiControllerInfoModel
    {
        public List<QiPacketInfoModel> ConfigPhase;
        public List<QiPacketInfoModel> PowerTxPhase;
        public List<QiPacketInfoModel> RunTime;
        public QiControllerInfoModel()
        {
            ConfigPhase = new List<QiPacketInfoModel>();
            PowerTxPhase = new List<QiPacketInfoModel>();
            RunTime = new List<QiPacketInfoModel>();
        }
    }

    public class UpdateDebugData
    {
        public bool DebugSignalStrength = false;
        public bool WritetoFW = false;
        public bool ReadFromFw = false;
        public bool ReadQIpacketsDatafromFW = false;
        public bool ReadADCDatafromFW = false;
        public bool packetDecodeRawdata = false;
        public bool CoilChunkingRawData = false;
        public bool RectifiedChuckingRawData = false;
        /// <summary>
        /// All eight flags start false, so a fresh instance passed to EnableDebugValue sends true
        /// only for the flags set before the call.
        /// </summary>
        public UpdateDebugData()
        {

            DebugSignalStrength = false;  // default false
            WritetoFW = false;  //default false
            ReadFromFw = false; //default false
            ReadQIpacketsDatafromFW = false;//default false;
            ReadADCDatafromFW = false;
            packetDecodeRawdata = false;
            CoilChunkingRawData = false;
            RectifiedChuckingRawData = false;
        }

    }

    /// <summary>
    /// ReferencePowerCalibratorFreqData overwrites both fields before sending, so these zeros never
    /// reach the service on that path.
    /// </summary>
    public class ReferenceCalibratorFrequencyData
    {
       
        public double DutyCycle = 0.0;
        public double PWM_Freq = 0;
        public ReferenceCalibratorFrequencyData()
        {
            DutyCycle = 0;
            PWM_Freq = 0;

        }
    }

    /// <summary>
    /// ReferencePowerCalibratorConfig copies each of its five arguments into these fields, so no
    /// default is sent on that path.
    /// </summary>
    public class ReferenceCalibratorConfig
    {
        public int DeadTime = 0;
        public int DeadTime1 = 0;
        public bool IsHalfBridge = false;
        public bool IsPWMStart = false;
        public bool IsPWMReload = false;
        public ReferenceCalibratorConfig()
        {
            DeadTime = 0;
            DeadTime1 = 0;
            IsHalfBridge = false;
            IsPWMStart = false;
            IsPWMReload = false;

        }
    }
    public class CustomBytes
    {
        /// <summary>
        /// Replaced by an empty list in the constructor, so WriteDatatoController can AddRange into
        /// it directly without a null check.
        /// </summary>
        public List<byte> ControllerBytes = null;
        public CustomBytes()
        {
            ControllerBytes = new List<byte>();
        }
    }
    #endregion


}
