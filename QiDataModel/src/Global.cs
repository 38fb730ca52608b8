/*
 * Declares the shared vocabulary of the data model: constant table names and enums for test
 * groups, packet symbols and origins, device and port kinds, run status, cables and power
 * profiles. It holds no state or behaviour. Its values matter through their names and numbers,
 * which other code compares, stores or shows. Most enums take implicit values from declaration
 * order, and a few fix them explicitly.
 */
using System;

namespace QiDataModel
{
    /// <summary>
    /// Values are const, so each is copied into every assembly that uses it when that assembly is
    /// built; a changed name here takes effect elsewhere only after those assemblies are rebuilt.
    /// </summary>
    public static class TABLE_NAMES
    {
        //Packet Data/Trace Table Names
        public const string PACKET_LIST = "PacketList";
        public const string PACKET_DETAILS = "PacketDetails";
        public const string BUS_DATA = "BusData";
        public const string BUS_PACKET_INFO = "BusPacketInfo";
        public const string TEST_RESULTS_CONS = "TestResults";
        public const string EYE_DIAGRAM_FILE = "EyeDiagramImageTable";
        public const string TEST_DATA = "TestData";
        public const string STATE_DATA = "StateData";
        public const string TEST_RESULT_PKTS = "TestResultPkts";
        public const string PROP_TABLE_TestExec = "PropertyListAfterTestRun";
    }

    /// <summary>
    /// Implicit values follow declaration order, so inserting a member shifts every later value,
    /// including NONE, which is last rather than 0.
    /// </summary>
    [Serializable]
    public enum TestGroup
    {
        BASE_STATION_TEST_CASES,
        V_1_3_TEST_CASES,
        V_1_3_3_TEST_CASES,
        NONE
    }

    public enum V13_CTS_TestGroup
    {
        /// <summary>
        /// Description holds the display text with its section number and can be read back through
        /// reflection or TypeDescriptor; ToString still returns the member name, such as TD_5_1.
        /// Category is empty for every member.
        /// </summary>
        [System.ComponentModel.Description("5.1 Mechanical tests")]
        [System.ComponentModel.Category("")]
        TD_5_1,
        [System.ComponentModel.Description("5.2 Thermal tests")]
        [System.ComponentModel.Category("")]
        TD_5_2,
        [System.ComponentModel.Description("6.1 Disconnected Load tests")]
        [System.ComponentModel.Category("")]
        TD_6_1,
        [System.ComponentModel.Description("6.2 Connected Load tests")]
        [System.ComponentModel.Category("")]
        TD_6_2,
        [System.ComponentModel.Description("7.1 Load modulation tests")]
        [System.ComponentModel.Category("")]
        TD_7_1,
        [System.ComponentModel.Description("7.2 Frequency-shift keying tests")]
        [System.ComponentModel.Category("")]
        TD_7_2,
        [System.ComponentModel.Description("8.1 Ping phase tests")]
        [System.ComponentModel.Category("")]
        TD_8_1,
        [System.ComponentModel.Description("8.2 Configuration phase tests")]
        [System.ComponentModel.Category("")]
        TD_8_2,
        [System.ComponentModel.Description("8.3 Negotiation phase tests")]
        [System.ComponentModel.Category("")]
        TD_8_3,
        [System.ComponentModel.Description("8.4 Power transfer phase tests")]
        [System.ComponentModel.Category("")]
        TD_8_4,
        [System.ComponentModel.Description("9.2 Authentication tests")]
        [System.ComponentModel.Category("")]
        TD_9_2,
        [System.ComponentModel.Description("10.1 Pre-power transfer tests")]
        [System.ComponentModel.Category("")]
        TD_10_1,
        [System.ComponentModel.Description("10.2 In-power transfer tests")]
        [System.ComponentModel.Category("")]
        TD_10_2
    }

    public enum ErrorType
    {
        DUT_Error,
        Tester_Error,
        TestSetup_Error,
        No_Error,
    }

    public enum PDSymbType
    {
        D_CODE,

        K_CODE,

        /// <summary>
        /// 4b5b error
        /// </summary>
        ERROR
    }

    /// <summary>
    /// Values are set explicitly and out of declaration order, so members must be matched by value,
    /// not by position; UNKNOWN is 0, the value an unassigned field of this type holds by default.
    /// </summary>
    public enum PD_K_CODES
    {
        SYNC1 = 24,
        SYNC2 = 17,
        RST1 = 7,
        SYNC3 = 6,
        RST2 = 25,
        EOP = 13,
        UNKNOWN = 0
    }



    public enum PacketTypeEnum
    {
        FSK,
        ASK,
        BLE,
        NFC
    }

    public enum LoadStatus
    {
        NoLoad,
        MaxLoad,
    }

    public enum PacketPayloadSize
    {
        /// <summary>
        /// This is the only member and is fixed at 1; any other number cast to this type is still
        /// accepted at runtime but has no name.
        /// </summary>
        EPT_Size = 1,
    }

    public enum OriginOfPacketEnum
    {
        Received,
        Sent,
    }

    public enum QC4DUTTypeEnum
    {
        QC4,
        QC4Plus
    }

    public enum USBPDStateType
    {
        Source,
        Sink,
        DRP,
    }

    public enum TBTPortTypeEnum
    {
        SinglePortDevice,
        TwoPortDevice,
        Unknown
    }

    public enum TBTPowerTypeEnum
    {
        Self_Powered,
        Bus_Powered,
        Unknown
    }
    public enum SPTPortTypeEnum
    {
        SinglePortDevice,
        TwoPortDevice,
        Unknown
    }

    public enum SourceType
    {
        LIVE,
        OFFLINE
    }

    public enum TestRunningStatus
    {
        NOT_STARTED,
        RUNNING,
        COMPLETED
    }

    public enum TestValidationPriority
    {
        TYPE1_DEFAULT,
        TYPE2,
        NONE,
    }

    public enum SelectStatus
    {
        NO,
        YES,
        NONE,
        NULL,
    }

    public enum TriggerSlope
    {
        RISE,
        FALL,
    }

    /// <summary>
    /// Implicit values run 0 through 7 in declaration order and line up with the bit patterns in
    /// the comments, e.g. Passive_Cable is 3, 011b; moving a member breaks that match.
    /// </summary>
    public enum USBPDProductType
    {
        Undefined, //00b
        Hub, //01b
        Peripheral, //10b
        Passive_Cable, //011b
        Active_Cable, //100b
        Alt_Mode_Adaptor, //101b
        Power_Brick, //110b
        Reserved //111b
    }
    public enum DPAltModeDeviceType
    {
        DP_Source,
        DP_Sink,
        TypeC_DP_Adaptor,
        TypeC_Non_DP_Adaptor
    }

    public enum PUTStatus
    {
        PUT_R,
        PUT_C,
        PUT_V
    }

    public enum ValidateEvent
    {
        Validate,
        GetProductCapa
    }


    public enum SupportedPowerProfile
    {
        NONE,//=0
        /// <summary>
        /// BPP_Only is an alias for NONE, both 0, so the two cannot be told apart at runtime and
        /// ToString on 0 may give either name; counting resumes from 0, which gives EPP_Only the
        /// value 1 as noted.
        /// </summary>
        BPP_Only = NONE,//=0
        EPP_Only,//=1
        EPP5_Only,//=2
        BPP_EPP,//=3
        EPP_EPP5,//=4
        BPP_EPP5,//=5
        BPP_EPP_EPP5,//=6
        Not_Implemented,//=7
    }

    public enum TestCableEnum
    {
        /// <summary>
        /// Explicit values keep 0 and 1 stable even if the members are reordered.
        /// </summary>
        BRIVATRA_Spl_Cable = 0,
        USB_Type_C = 1
    }

    public enum TBTDeviceTypeEnum
    {
        Host,
        Device,
        Other
    }

    public enum Qc3DeviceTypeEnum
    {
        /// <summary>
        /// QC2.0
        /// </summary>
        QC2,
        /// <summary>
        /// QC2.0 & QC3.0
        /// </summary>
        QC2_QC3,
        /// <summary>
        /// QC4+
        /// </summary>
        QC4plus,
        Others
    }

    public enum QC3ConnectortypeEnum
    {
        TypeA_TypeC,
        TypeC_TypeC,
        Others
    }

    public enum QC3PDSupportsEnum
    {
        Non_PD_Mode,
        PD_Mode,
        Unknown
    }

    public enum QC3PortEnum
    {
        _1_port,
        _2_port,
        Unknown
    }
}
