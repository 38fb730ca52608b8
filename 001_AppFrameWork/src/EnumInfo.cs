using System.ComponentModel;

namespace AppFrameWork
{
    public enum RP_Mode
    {
        [Description("Mode 0")]
        Mode_0,
        /// <summary>
        /// Set to 4 so the number matches the mode it names, which means NONE takes 5
        /// automatically.
        /// </summary>
        [Description("Mode 4")]
        Mode_4 = 4,
        NONE
    }

    public enum MoiCertification
    {
        [Description("QI Certification")]
        QI_Cert,
        [Description("All Supported Certifications")]
        All_Cert
    }
    /// <summary>
    /// This enum contains all the parameters which would appear in the properties control
    /// </summary>
    public enum PropertyItem
    {
        CS_LicenseList,
        CS_C3IpAddress,
        CS_C3PortNumber,
        CS_TesterStatus,
        CS_FirmwareVersion,
        CS_SerialNumber,
        CS_IPConfigType,
        CS_IPAddressHistory,
        RG_ReportSaveLocation,
        RG_Manufacturer,
        RG_Model_Number,
        RG_Serial_Number,
        RG_Test_Lab,
        RG_Test_Engineer,
        RG_Remarks,
        RG_LabLocation,
        RG_LabManager,
        RG_Lab_PhNo,
        RG_Lab_Email,
        TC_QI_Configuration,
        TC_MOI_Certification,
        P_TemperatureValues,
        C3_CalibrationData,
        C3TesterStatus,
        C3_CalibrationDueData,
        SOURCETYPE,
        LANE0_FILE,
        CC_LINE_CHANNEL,
        REPORT_DUT_MANUFACTURER,
        REPORT_DUT_MODEL_NUM,
        REPORT_DUT_SERIAL_NUM,
        REPORT_TEST_LAB,
        REPORT_TEST_ENGINEER,
        REPORT_TEST_REMARKS,
        UUT_TYPE,
        PROP_NOISEFLOOR_SELECTION,
        PROP_NOISEFLOOR_VALUE,
        ETHERNET_BUFFER_SIZE,
        DEBUG_LOG_READ_COMMAND,
        DEBUG_LOG_WRITE_COMMAND,
        DEBUG_LOG_RAW_LSADC_DATA,
        DEBUG_LOG_READ_COMMAND_QIPACKETS,
        COIL_Subsample,
        RECTIFIED_Subsample,
        DEBUG_LOG_RTDM_DATA_COIL,
        DEBUG_LOG_RTDM_DATA_RECT,
        IsValidCalibrationData,
        DEBUG_RTDM_SELFDIAGNOSIS,
        DEBUG_LOG_RTDM_DATA,
        DEBUG_LOG_CC_LINE_DATA,
        WRITE_TIME_DELAY,
        READ_TIME_DELAY,
        STREAM_BUFFER_SIZE,
        DUT_SerialNumber,
        CUSTOM_MODE_ENABLE,
        ELoadFW_Version,
        DEBUG_PLOT_DATA_TO_BROWSER,
        DEBUG_SIGNALSTRENGTH_VALUE,
        DISABLE_POPUP,
        BPP_124,
        //Test options
        Enable_Load_CC_Mode,
        FOD_RPP_Disable,
        FOD_RPP_Start,
        FOD_RPP_Start_Positive_Negative,
        FOD_RPP_Stop,
        FOD_RPP_Stop_Positive_Negative,
        Enable_CustomMode_Retry,
        Enable_Masked_Packets,
        Enable_Delta_P,
        Enable_LoadinPTphase,
        Skip_Validation,
        InvalidTimeStampLogCompleteData,
        Enable_LossTable,
        Enable_Maximum_Power,
        Enable_Guaranteed_Power,
        Enable_AuthenticationMsg_Log,
        Enable_Calibration_Assertions,
        Enable_UnitTest_Data,
        Disable_CalibrationPhase_Timeout
    }

    /// <summary>
    /// This enum contains different types of properties which has to be defined for each parameter
    /// </summary>
    public enum PropertyType
    {
        INT,
        BOOL,
        DOUBLE,
        FLOAT,
        STRING,
        OBJECT,
        DIRECTORY_PATH,
        FILE_PATH,
        CONTROL
    }
    /// <summary>
    /// This enum contains the valid types of QI and authentication spec versions
    /// </summary>
    public enum QiSpecVersion
    {
        /// <summary>
        /// These numbers are explicit codes, so keep them as they are when adding versions.
        /// </summary>
        [Description("V_1.2.4")]
        V_1_2_4 = 0x02,
        [Description("V_1.3")]
        V_1_3 = 0x03,
        [Description("Authentication")]
        Authentication = 0x06
    }

    public enum QIAppMode
    {
        /// <summary>
        /// Has an empty description, so it shows as a blank entry wherever the description is
        /// displayed.
        /// </summary>
        [Description("")]
        PROTOCOL_DECODE,
        [Description("V_1.2.4")]
        V_1_2_4,
        [Description("V_1.3")]
        V_1_3,
        [Description("BPP Only V1.2.4")]
        BPP_V1_2_4,
        [Description("EPP Only V1.2.4")]
        EPP_V1_2_4,
        [Description("BPP and EPP V1.2.4")]
        BPP_and_EPP_V1_2_4,
        [Description("BPP Only V1.3")]
        BPP_V1_3,
        [Description("EPP Only V1.3")]
        EPP_V1_3,
        [Description("BPP and EPP V1.3")]
        BPP_and_EPP_V1_3,
        [Description("BPP and EPP-5 V1.3")]
        BPP_and_EPP5_V1_3,
        [Description("EPP and EPP-5 V1.3")]
        EPP_and_EPP5_V1_3,
        [Description("EPP-5 Only V1.3")]
        EPP5_V1_3,
        [Description("BPP EPP and EPP-5 V1.3")]
        BPP_EPP_EPP5_V1_3,
        [Description("V_1.3.3")]
        V_1_3_3,
        [Description("Quavilor PPDE V1.1")]
        Quavilor_PPDE,
        [Description("Quavilor PPDE V2.0")]
        Quavilor_PPDE_2_0,
        [Description("BPP Only V1.3.3")]
        BPP_V1_3_3,
        [Description("EPP Only V1.3.3")]
        EPP_V1_3_3,
        [Description("BPP and EPP V1.3.3")]
        BPP_and_EPP_V1_3_3,
        [Description("BPP and EPP-5 V1.3.3")]
        BPP_and_EPP5_V1_3_3,
        [Description("EPP and EPP-5 V1.3.3")]
        EPP_and_EPP5_V1_3_3,
        [Description("EPP-5 Only V1.3.3")]
        EPP5_V1_3_3,
        [Description("BPP EPP and EPP-5 V1.3.3")]
        BPP_EPP_EPP5_V1_3_3,
        /// <summary>
        /// Keep NONE last, because adding a member before it changes its number.
        /// </summary>
        NONE
    }



    /// <summary>
    /// This enum contains valid signal measurement channel names
    /// </summary>
    public enum MeasurementChannels
    {
        Coil_Voltage,
        Coil_Current,
        Rectified_Voltage_UP,
        Rectified_Current_UP,
        /// <summary>
        /// Numbers are assigned out of order and skip 4 and 5, so any new member needs an explicit
        /// value that does not reuse one already taken.
        /// </summary>
        Temperature_Channel1 = 11,
        Temperature_Channel2 = 12,
        /// <summary>
        /// Numbers 6 to 10 cover the external inputs, which fall between the temperature channels
        /// above.
        /// </summary>
        Ext_Coil_Voltage_Plus = 6,
        Ext_Coil_Voltage_Minus = 7,
        Ext_Coil_Current = 8,
        Ext_Rectified_Voltage = 9,
        Ext_Rectified_Current = 10,
        TekScope = 19,
        NONE = 20
    }

    public enum Modulation
    {
        /// <summary>
        /// Capacitor entries use single bits from 0x01 to 0x80. Resistor entries combine 0x40000
        /// with one bit from 0x100 upward, so the two groups never share a value.
        /// </summary>
        _22nf = 0x01,
        _10nf = 0x02,
        _100nf = 0x04,
        _47nf = 0x08,
        _4_7nf = 0x10,
        _2_2nf = 0x20,
        _1nf = 0x40,
        _0_4nf = 0x80,
        /// <summary>
        /// 0x40100 is 0x40000 plus 0x100. Each ohm entry sets its own bit above the shared 0x40000
        /// bit.
        /// </summary>
        _33ohms = 0x40100,
        _10ohms = 0x40200,
        _82ohms = 0x40400,
        _100ohms = 0x40800,
        _330ohms = 0x41000,
        _60ohms = 0x42000,
        _68ohms = 0x44000,
        _22ohms = 0x48000,
        _47ohms = 0x50000,
        _220ohms = 0x60000
    }
    /// <summary>
    /// This enum contains the valid transmitter types.
    /// </summary>
    public enum TransmitterType
    {
        [Description("Others")]
        Others,
        [Description("A1")]
        A1,
        [Description("A2")]
        A2,
        [Description("A3")]
        A3,
        [Description("A4")]
        A4,
        [Description("A5")]
        A5,
        [Description("A6")]
        A6,
        [Description("A7")]
        A7,
        [Description("A8")]
        A8,
        [Description("A9")]
        A9,
        [Description("A10")]
        A10,
        [Description("A11")]
        A11,
        [Description("A11a")]
        A11a,
        [Description("A12")]
        A12,
        [Description("A13")]
        A13,
        [Description("A14")]
        A14,
        [Description("A15")]
        A15,
        [Description("A16")]
        A16,
        [Description("A17")]
        A17,
        [Description("A18")]
        A18,
        [Description("A19")]
        A19,
        [Description("A20")]
        A20,
        [Description("A21")]
        A21,
        [Description("A22")]
        A22,
        [Description("A23")]
        A23,
        [Description("A24")]
        A24,
        [Description("A25")]
        A25,
        [Description("A26")]
        A26,
        [Description("A27")]
        A27,
        [Description("A28")]
        A28,
        [Description("A28a")]
        A28a,
        [Description("A28b")]
        A28b,
        [Description("A29")]
        A29,
        [Description("A30")]
        A30,
        [Description("A31")]
        A31,
        [Description("A32")]
        A32,
        [Description("A33")]
        A33,
        [Description("A34")]
        A34,
        [Description("A36")]
        A36,
        [Description("A37")]
        A37,
        [Description("A38")]
        A38,
        [Description("A39")]
        A39,
        [Description("MP-A1")]
        MP_A1,
        [Description("MP-A2")]
        MP_A2,
        [Description("MP-A3")]
        MP_A3,
        [Description("MP-A4")]
        MP_A4,
        [Description("MP-A5")]
        MP_A5,
        [Description("MP-A6")]
        MP_A6,
        [Description("MP-A7")]
        MP_A7,
        [Description("MP-A8")]
        MP_A8,
        [Description("MP-A9")]
        MP_A9,
        [Description("MP-A10")]
        MP_A10,
        [Description("MP-A11")]
        MP_A11,
        [Description("MP-A12")]
        MP_A12,
        [Description("MP-A12a")]
        MP_A12a,
        [Description("MP-A13")]
        MP_A13,
        [Description("MP-A14")]
        MP_A14,
        [Description("MP-A15")]
        MP_A15,
        [Description("MP-A16-12.7mm")]
        MP_A16_12_7mm,
        [Description("MP-A16-15.2mm")]
        MP_A16_15_2mm,
        [Description("MP-A16-17.8mm")]
        MP_A16_17_8mm,
        [Description("MP-A16-20.3mm")]
        MP_A16_20_3mm,
        [Description("MP-A16-22.9mm")]
        MP_A16_22_9mm,
        [Description("MP-A16-25.4mm")]
        MP_A16_25_4mm,
        [Description("MP-A16-27.9mm")]
        MP_A16_27_9mm,
        [Description("MP-A16-30.5mm")]
        MP_A16_30_5mm,
        [Description("MP-A17")]
        MP_A17,
        [Description("MP-A18")]
        MP_A18,
        [Description("MP-A19")]
        MP_A19,
        [Description("MP-A20")]
        MP_A20,
        [Description("MP-A21")]
        MP_A21,
        [Description("MP-A22")]
        MP_A22,
        [Description("MP-A23")]
        MP_A23,
        [Description("MP-B1")]
        MP_B1,
        [Description("B1")]
        B1,
        [Description("B2")]
        B2,
        [Description("B3")]
        B3,
        [Description("B4")]
        B4,
        [Description("B5")]
        B5,
        [Description("B6")]
        B6,
        [Description("B7")]
        B7,
        [Description("B8")]
        B8,
        NONE
    }

    public delegate void UpdateStatus(StatusObject statusObj);

    public enum StatusUpdateEnum
    {
        Rectified_Voltage,
        Rectified_Current,
        Coil_Temperature,
        Ambient_Temperature,
        Status,
        SignalStrengthValue

    }

    /// <summary>
    /// This enum contains valid QI message byte numbers for OB, PC and CO packets.
    /// </summary>
    public enum K
    {
        /// <summary>
        /// Each value equals the first number plus 32 times the second; for example K28_1 is 28 +
        /// 32 = 60 and K23_7 is 23 + 224 = 247.
        /// </summary>
        K28_0 = 28,
        K28_1 = 60,
        K28_2 = 92,
        K28_3 = 124,
        K28_4 = 156,
        K28_5 = 188,
        K28_6 = 220,
        K28_7 = 252,
        K23_7 = 247,
        K27_7 = 251,
        K29_7 = 253,
        K30_7 = 254
    }
    /// <summary>
    /// This enum contains valid V 1.3 message byte numbers for OB packets.
    /// </summary>
    public enum V_1_3_Type
    {
        Mechanical = 1,
        Thermal = 2,
        User_Interface = 3,
        Disconnected_Load = 4,
        Connected_Load = 5,
        Load_Modulation = 6,
        Ping_Phase = 7,
        Configuration_Phase = 8,
        Negotiation_Phase = 9,
        Powertransfer_Phase = 10,
        Authentication = 11,
        Pre_Power_Transfer = 12,
        In_Power_Transfer = 13,
        Reserved = 14
    }
    /// <summary>
    /// This enum contains valid EPP-5 message byte numbers for PC packets.
    /// </summary>
    public enum SYNC
    {
        /// <summary>
        /// Values follow the same rule, the first number plus 32 times the second; for example
        /// S10_2 is 10 + 64 = 74 and S21_5 is 21 + 160 = 181.
        /// </summary>
        S10_2 = 74,
        S21_5 = 181,
        S2_2 = 66,
        S4_2 = 68,
        S21_0 = 21,
        S21_4 = 149,
        S31_2 = 95,
        S5_2 = 69,
        S9_2 = 73,
        S10_5 = 170,
        S10_6 = 202,
        S21_1 = 53,
        S21_2 = 85,
        S22_5 = 182,
        S26_5 = 186,
        S1_2 = 65,
        S2_5 = 162,
        S2_6 = 194,
        S4_5 = 164,
        S4_6 = 196,
        S10_0 = 10,
        S10_4 = 138,
        S15_2 = 79,
        S16_2 = 80,
        S21_7 = 245,
        S22_0 = 22,
        S22_4 = 150,
        S23_5 = 183,
        S26_0 = 26,
        S26_4 = 154,
        S27_5 = 187,
        S29_5 = 189,
        S31_5 = 191,
        S31_6 = 223,
        S2_0 = 2,
        S2_4 = 130,
        S4_0 = 4,
        S4_4 = 132,
        S5_5 = 165,
        S5_6 = 197,
        S6_2 = 70,
        S9_5 = 169,
        S9_6 = 201,
        S10_1 = 42,
        S11_5 = 171,
        S12_2 = 76,
        S13_5 = 173,
        S18_2 = 82,
        S19_5 = 179,
        S20_2 = 84,
        S21_3 = 117,
        S21_6 = 213,
        S22_1 = 54,
        S22_2 = 86,
        S25_5 = 185,
        S26_1 = 58,
        S26_2 = 90,
        S31_0 = 31,
        S31_4 = 159,
    }

    public enum RD
    {
        ERROR,
        RDN,
        RDP,
        NEUTRAL
    }
    /// <summary>
    /// This enum contains valid units
    /// </summary>
    public enum Units
    {
        /// <summary>
        /// Magnitude prefixes and base units share this one list. Members are numbered in
        /// declaration order, so insert new ones only at the end.
        /// </summary>
        GIGA, MEGA, KILO, BASE_UNIT, SECONDS, VOLTS, MILLI, MICRO, NANO, PICO, FEMTO, THROUGPUT, AMPERE, WATT
    }
    /// <summary>
    /// This enum contains valid number formats used to display the packet values
    /// </summary>
    public enum NumberFormat
    {
        HEX, Decimal, Binary, Octal, ASCII
    }
    /// <summary>
    /// This enum contains valid values for sequence states
    /// </summary>
    public enum SequenceState
    {
        SINGLE,
        CONTINUOUS,
        STOP
    }
    /// <summary>
    /// This enum contains valid panel types of a sequence runtime display
    /// </summary>
    public enum PanelType
    {
        PRE_REQUISITE,
        INSTRUMENT,
        TEST_CONDITION,
        TEST_SELECTION,
        CUSTOM,
        PROPERTIES,
        LIMITS,
        OPTIONS,
        TRIGGER,
        RUN,
        RESULT,
        EXPORT,
        REPORT,
        CUSTOM_RESULTS,
        SEARCH
    }
    /// <summary>
    /// This enum contains valid values for toast notification types
    /// </summary>
    public enum ToastNotificationType
    {
        Success,
        Error,
        Warning,
        Information
    }
    /// <summary>
    /// This enum contains valid logging types
    /// </summary>
    public enum LogType
    {
        Info,
        Warning,
        Error,
        Wait,
        None
    }
    /// <summary>
    /// This enum contains valid response buttons to be displayed on the response dialog
    /// </summary>
    public enum ResponseButton
    {
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No
    }
    /// <summary>
    /// This enum contains valid debug modes for time stamp calculation algorithm accuracy calculation
    /// </summary>
    public enum TimeStampDebugMode
    {
        CreateFile,
        WriteDataInFile
    }
    /// <summary>
    /// This enum contains valid values for marker pair types
    /// </summary>
    public enum MarkerPair
    {
        SINGLE,
        PAIR
    }
    /// <summary>
    /// This enum contains valid values for marker types
    /// </summary>
    public enum MarkerType
    {
        HORIZONTAL,
        VERTICAL
    }
    /// <summary>
    /// This enum contains valid signal activities which can be performed on signal plots
    /// </summary>
    public enum SignalActivity
    {
        ZOOM_IN,
        ZOOM_OUT,
        PAN,
        FIT,
        UNDO,
        MOVE,
        SCREEN_SHOT,
        UpdateMarkerH,
        UpdateMarkerV,
        NONE
    }
    /// <summary>
    /// This enum contains valid signal plot zoom options
    /// </summary>
    public enum SignalPlotZoomOptions
    {
        Horizontal,
        Vert_Scale,
        Vert_Pan
    }
    /// <summary>
    /// This enum contains valid references units
    /// </summary>
    public enum ReferenceType
    {
        ABSOLUTE,
        PERCENTAGE
    }
    /// <summary>
    /// This enum contains valid edge reference types
    /// </summary>
    public enum RefType
    {
        /// <summary>
        /// Same members as ReferenceType but a separate type, so values need an explicit cast or
        /// mapping to pass between them.
        /// </summary>
        ABSOLUTE,
        PERCENTAGE
    }
    /// <summary>
    /// This enum contains valid lock types of a license
    /// </summary>
    public enum LicenseLock
    {
        /// <summary>
        /// Single-bit values, so several lock kinds can be combined into one mask with bitwise OR.
        /// </summary>
        SYSTEM = 0x1,
        USB = 0x2,
        INST = 0x4,
        VOLATILE = 0x8
    }
    /// <summary>
    /// This enum contains valid license types
    /// </summary>
    public enum LicenseType
    {
        [Description("Demo")]
        DEMO,
        [Description("Evaluation")]
        EVAL,
        [Description("Permanent")]
        PERM,
        [Description("Expired")]
        EXPIRED,
        [Description("Developer Demo")]
        DEMO_DEVELOPER,
        [Description("Developer Permanent")]
        PERM_DEVELOPER,
        [Description("Unlicensed")]
        UNLICENSED
    }
    /// <summary>
    /// This enum contains valid test results
    /// </summary>
    public enum TestResult
    {
        /// <summary>
        /// The codes are explicit and not in member order; PASS is 4 and NA is 5, and 3 and 10 are
        /// unused. Comparisons must use the names, not the ordering.
        /// </summary>
        FAIL = 0x00000000,
        INCOMPLETE = 0x00000001,
        SKIPPED = 0x00000002,
        NA = 0x00000005,
        PASS = 0x00000004,
        RUNNING = 0x00000006,
        RESERVED = 0x00000007,
        NOT_RUN = 0x00000009,
        /// <summary>
        /// NOT_EXECUTED is 8 and NOT_RUN is 9, so these two are listed in reverse of their numeric
        /// order.
        /// </summary>
        NOT_EXECUTED = 0x00000008,
        INCONCLUSIVE = 0x0000000B
    }

    /// <summary>
    /// This enum contains valid results table variable types
    /// </summary>
    public enum ResultsTableField
    {
        STRING,
        PASS_FAIL_ICON,
        INT,
        DOUBLE,
        BOOL,
        BYTE,
        INT16,
        SUB_TABLE,
        CUSTOM_BUTTON,
        CUSTOM_CHECKBOX,
        CUSTOM_COMBOBOX,
        CUSTOM_PROGRESSBAR
    }

    public enum TestNotification
    {
        New,
        BetaVersion,
        ScopeRequired,
        None
    }
    /// <summary>
    /// This enum contains valid test run states
    /// </summary>
    public enum TestRunStatus
    {
        NOT_EXECUTING,
        EXECUTING,
        DONE
    }
    /// <summary>
    /// This enum contains valid pacm port numbers
    /// </summary>
    public enum PortNumber
    {
        /// <summary>
        /// Numbering starts at 1, so a default, zero-filled PortNumber matches no member.
        /// </summary>
        [Description("PortA")]
        PortA = 1,
        [Description("PortB")]
        PortB = 2
    }
}
