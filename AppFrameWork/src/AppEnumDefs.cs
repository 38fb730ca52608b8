/*
 * Declares the shared enumerations and delegate types used across the framework: plot trace modes,
 * host and application states, network settings, error and display formats, device and coil types,
 * debug levels, detection flags and control codes. Several enums mix implicit and explicit values,
 * so a member's number follows from its position until an explicit value pins it, and default(T)
 * is whichever member holds 0, or no member at all where none does. Some enums attach metadata
 * through attributes: Description text on license and version members, and text coil parameters on
 * the first coils of CoilType, which can only be read back through reflection. The delegates fix
 * the signatures of callbacks for logging, grid and view updates, linked displays and remote
 * commands; nothing here holds state.
 */
using System;
using System.Collections.Generic;

namespace AppFrameWork
{
    #region Plot Module
    /// <summary>
    /// 
    /// Histograms : viewing modes
    /// used when ploting histograms
    /// </summary>
    public enum TraceFormatter
    {
        /// <summary>
        /// Members take implicit values 0 to 6 in listed order, so inserting one renumbers every
        /// member after it.
        /// </summary>
        BERT,
        BERT_MOV_AVG,
        BERT_MIN_MAX,
        DIST_PLOT,
        EVS,
        SCBM_PLOT,
        /// <summary>
        /// HISTOGRAM is 6, the last member, so the modes cover 0 to 6 with no gap and
        /// Enum.GetValues returns them in this order.
        /// </summary>
        HISTOGRAM
    };

    /// <summary>
    /// Query is 0, so a default ToolType is Query.
    /// </summary>
    public enum ToolType
    {
        Query,
        /// <summary>
        /// Run is 1. Casting any other int to ToolType still compiles but names no member, so
        /// Enum.IsDefined is the way to reject such a value; the same holds for every enum here.
        /// </summary>
        Run
    }
    #endregion

    #region Host, Module registry, Apphframework, Test Prepartor, Test script runner etc


    /// <summary>
    /// Host events
    /// </summary>
    public enum HostEvents
    {
        RUN_WITHOUT_AUQ = 0, //whether clicking of run will run only the APP EE.So this is for verification purpose. This may not exist in Final product.
        /// <summary>
        /// COUNT must stay last so that its value, 1 here, equals the number of events listed
        /// before it.
        /// </summary>
        COUNT
    }



    /// <summary>
    /// Provides Enumeration of result levels.
    /// </summary>
    public enum HostState
    {
        /// <summary>
        /// READY is 0, so an unset HostState reads as READY.
        /// </summary>
        READY,
        /// <summary>
        /// BUSY is 1 and ERROR is 2 by position; from BusyInRunmode on every value is explicit and
        /// the run 3 to 11 has no gap, so each of 0 to 11 names one member.
        /// </summary>
        BUSY,
        ERROR,
        BusyInRunmode = 3,
        CaptureData = 4,
        Connected = 5,
        Done = 6,
        EXECUTING = 7,
        IDLE = 8,
        INITIALIZED = 9,
        Running = 10,
        WaitingInRunmode = 11
    }
    #endregion


    #region My_Config
    /// <summary>
    /// LOCAL takes 1 by following REMOTE, so the enum has exactly the two values 0 and 1.
    /// </summary>
    public enum BRIVATRAAppState
    {
        /// <summary>
        /// REMOTE is pinned to 0, so a default BRIVATRAAppState is REMOTE, not LOCAL.
        /// </summary>
        REMOTE = 0,   //Remote Control interface.
        LOCAL  //Local control interface
    }

    /// <summary>
    /// APP Execution mode
    /// </summary>
    public enum AppExecutionMode
    {
        /// <summary>
        /// ComplianceMode is 0 and is the default.
        /// </summary>
        ComplianceMode,
        /// <summary>
        /// InformationalMode is 1.
        /// </summary>
        InformationalMode
    }

    /// <summary>
    /// Users mode
    /// </summary>
    public enum AppMode
    {
        /// <summary>
        /// Both members have explicit values and neither is 0, so a default AppMode matches no
        /// named member.
        /// </summary>
        Developer = 10106501,
        /// <summary>
        /// Since AppMode has no member with value 0, a field never assigned holds 0, which
        /// Enum.IsDefined reports as undefined and ToString prints as "0".
        /// </summary>
        User = 30401030
    }

    /// <summary>
    /// APP Standard 
    /// </summary>
    public enum Standard
    {
        /// <summary>
        /// This is the only member, with value 0.
        /// </summary>
        WPC_PHASE1_1_2    //Wireless Power Consortium Phase 1.1.2
    }
    #endregion


    #region TCPIP Server

    /// <summary>
    /// This has the same signature as DelegateExecuteRemoteCommand but is a distinct delegate type,
    /// so neither can be assigned to the other without wrapping.
    /// </summary>
    public delegate System.Collections.Generic.List<string> DetegateRunRemoteCommand(TCPIPServer.TCPIPCommand objCmd);
    /// <summary>
    /// Takes one bool and returns nothing; when several handlers are combined each runs in order,
    /// and an exception thrown by one stops the rest.
    /// </summary>
    public delegate void DelegateForceStopEvents(bool IsInvokeRer);

    /// <summary>
    /// Default, Static and Not_Set take 0, 1 and 2 by position, and Auto is pinned to 3, the next
    /// value anyway, so the values run without a gap and a default IPConfigType is Default.
    /// </summary>
    public enum IPConfigType
    {
        Default,
        Static,
        Not_Set,
        Auto = 3
    }

    /// <summary>
    /// CONNECTED is 0 and is the default; FAILED = 2 and Idle = 3 match what position would give,
    /// so the values run 0 to 3.
    /// </summary>
    public enum EthernetConnectionState
    {
        CONNECTED,
        DISCONNECTED,
        FAILED = 2,
        Idle = 3
    }

    #endregion


    /// <summary>
    /// BER result level criterality level
    /// </summary>
    public enum ErrorLevel
    {
        /// <summary>
        /// Implicit values run from INFORMATION=0 to NO_ERROR=4, so default(ErrorLevel) is
        /// INFORMATION, not NO_ERROR.
        /// </summary>
        INFORMATION, WARNING, FATAL_ERROR, QUESTION, NO_ERROR
    }

    /// <summary>
    /// Bus display formats - display the bus values in this format.
    /// </summary>
    public enum BusDisplayFormat
    {
        /// <summary>
        /// HEXA_DECIMAL is 0 and is the default. Custom is 4.
        /// </summary>
        HEXA_DECIMAL, DECIMAL, BINARY, KorD_Words ,Custom
    }

    /// <summary>
    /// Bus shapes.
    /// </summary>
    /// 
    public enum BusShape
    {
        /// <summary>
        /// RECTANGLE is 0 and is the default; ROUNDED_RECTANGLE is 1 and PENTAGON is 2.
        /// </summary>
        RECTANGLE,
        ROUNDED_RECTANGLE,
        PENTAGON
    }

    /// <summary>
    /// What kind of Edge to show?
    /// </summary>

    public enum EdgeType
    {
        /// <summary>
        /// NO_EDGE is 0, so an unset EdgeType shows no edge; RISING, FALLING and BOTH are 1 to 3,
        /// NA is pinned to 4, the value it would take anyway, and the trailing comma after it is
        /// allowed by C#.
        /// </summary>
        NO_EDGE,
        RISING,
        FALLING,
        BOTH,
        NA = 4,
    }

    /// <summary>
    /// What is the fraework display template?
    /// </summary>
    public enum FrameworkStyle
    {
        /// <summary>
        /// DockStyle is 0 and is the default; FormStyle is 1.
        /// </summary>
        DockStyle, FormStyle
    }

    /// <summary>
    /// Takes the stream and frame indices as two ints and returns nothing, so every combined
    /// handler runs and none can return a value.
    /// </summary>
    public delegate void DelegateLinkFrame(int streamIndex, int frameIndex);
    /// <summary>
    /// signalEvent is optional, so an invocation may pass only the first three arguments and then
    /// gets SignalActivity.NONE.
    /// </summary>
    public delegate void DelegateLinkSignal(double startIndex, double endIndex, int BusOffset, SignalActivity signalEvent = SignalActivity.NONE);
    /// <summary>
    /// Takes a single int message index and returns nothing.
    /// </summary>
    public delegate void DelegateUpdateFrmFromImage(int iMsgIndex);
    public delegate void DelegateOnRunButtonClick();
    public delegate void DelegateResultLogger(string strResultInfo);
    public delegate void DelegateStatusLogger(bool IsInvokeRequired, string status);
    public delegate void DelegateStatusMessage(bool IsInvokeRequired);
    /// <summary>
    /// Takes five arguments in fixed order: a bool, a location string, a TestResult, then two
    /// strings; the three string parameters share one type, so passing them in the wrong order
    /// still compiles.
    /// </summary>
    public delegate void DelegateThumbNailViewer(bool IsInvokeRequired, string location, TestResult testResult, string testInformation, string thumbNailDescription);
    /// <summary>
    /// data is typed object, so a value type such as int or double is boxed when passed, and a
    /// handler must cast it back to the exact stored type or get an InvalidCastException.
    /// </summary>
    public delegate void DelegateUpdateCellData(int rowNumber, int cellNumber, object data);
    /// <summary>
    /// Unlike DelegateUpdateCellData it takes no row number, only the cell number and a
    /// System.Drawing.Color, which is a struct and so is passed by value.
    /// </summary>
    public delegate void DelegateUpdateLastRowColor(int cellNumber, System.Drawing.Color cellColor);
    public delegate void DelegateButtonClick(int cellNumber);
    /// <summary>
    /// Has the same parameter list as DelegateEditFlashResult but is a distinct type, so a handler
    /// held as one must be wrapped to be used as the other.
    /// </summary>
    public delegate void DelegateUpdateFlashResult(bool enable, int index);
    public delegate void DelegateEditFlashResult(bool enable, int index);
    /// <summary>
    /// Returns a List&lt;string&gt;; when several handlers are combined, invoking the delegate
    /// returns only the last handler's list and the other lists are discarded.
    /// </summary>
    public delegate List<string> DelegateExecuteRemoteCommand(AppFrameWork.TCPIPServer.TCPIPCommand objCommand);
    /// <summary>
    /// HostEvents.COUNT is itself a member, so it compiles as an argument here too; a handler that
    /// indexes an array of length COUNT by the event would overrun on it.
    /// </summary>
    public delegate void DelegateHostEvents(HostEvents iEventIndex, bool enable);


    /// <summary>
    /// QDWaveForm is 2; the members after it continue from 3.
    /// </summary>
    public enum BRIVATRAWfmType
    {
        /// <summary>
        /// AdcWaveForm is 0 and is the default, ScopeWaveForm is 1; the explicit 3, 4 and 5 below
        /// match what position would give, so the values run 0 to 5 without a gap.
        /// </summary>
        AdcWaveForm,
        ScopeWaveForm,
        QDWaveForm,
        AnalogWaveForm = 3,
        ASDesign = 4,
        DigitalWaveForm = 5
    }

    /// <summary>
    /// Source of the data shown in the super grid
    /// </summary>
    public enum BRIVATRASuperGridSourceMode
    {
        /// <summary>
        /// IRESULT_TABLE is 0 and is the default; the others take 1, 2 and 3 in listed order.
        /// </summary>
        IRESULT_TABLE,
        ARRAYLIST_OF_ROWS,
        BUS_SEGMENT,
        ARRAYLIST_OF_ROW_INDEX
    }

    /// <summary>
    /// How the device type is given
    /// </summary>
    public enum DeviceTypeInput
    {
        /// <summary>
        /// VifFile is 0 and is the default. Unknown is 2.
        /// </summary>
        VifFile,
        /// <summary>
        /// CategorySelection is 1.
        /// </summary>
        CategorySelection,
        Unknown
    }

    /// <summary>
    /// DUT TYPE
    /// </summary>
    public enum DutProfile
    {
        /// <summary>
        /// BPP is 0, so a default DutProfile is BPP, not NONE.
        /// </summary>
        BPP,
        /// <summary>
        /// EPP5 is 1, EPP is 2 and NONE is 3 by position; from _15W the values are explicit,
        /// continue from 4 and run without a gap to TX_TYPE1 = 76.
        /// </summary>
        EPP5,
        EPP,
        NONE,
        /// <summary>
        /// _15W and _5W carry a leading underscore because a C# identifier cannot begin with a
        /// digit.
        /// </summary>
        _15W = 4,
        _5W = 5,
        A2 = 6,
        A6 = 7,
        AccessoryPlusPower = 8,
        Base = 9,
        Base_Extended = 10,
        BASE_POWER = 11,
        Base_Power_Profile = 12,
        BASE_POWER_TX_ENCL = 13,
        Base_Profile_BPP = 14,
        Base_Sta = 15,
        BasePowerProfile3W = 16,
        BaseProfile = 17,
        BaseProfileA1 = 18,
        Basic_Power_Profile = 19,
        BDUT_V1_3_High_Power = 20,
        BDUT_V1_3_Low_Power = 21,
        Bpp_mode = 22,
        DUT_MP_RES = 23,
        DUT_PPDE1_0 = 24,
        DUT_PPDE2_0 = 25,
        EPP_15W = 26,
        EPP_35W = 27,
        EPP_BPP = 28,
        EPP_BSUT = 29,
        EPP_Legacy_Coils = 30,
        EPP_TRANSMITTER = 31,
        EPP_TX = 32,
        EPPClass3 = 33,
        EPPProfile = 34,
        exPP = 35,
        Extended = 36,
        EXTENDED_POWER_PROFILE = 37,
        ExtendedBPP = 38,
        ExtPower = 39,
        ExtProfileA2 = 40,
        Guide = 41,
        HalfBridgeMode = 42,
        MatPad5W = 43,
        Medium_Power = 44,
        Medium_Power_10_00_W = 45,
        MOBILE = 46,
        MP = 47,
        MP1 = 48,
        MP_DUT = 49,
        MP_WPC = 50,
        MPP = 51,
        NA = 52,
        P1 = 53,
        P2 = 54,
        Power_Transmitter = 55,
        PowerOut = 56,
        PowerTxSystem = 57,
        PP_0 = 58,
        PPDE_v1_1_Model = 59,
        PROFILE_0 = 60,
        PROFILE_FIXED_LOAD = 61,
        PROFILE_HEADLESS = 62,
        Profile_MP = 63,
        ProfileEPP = 64,
        PROP_MP_EPP = 65,
        PTx3CPx2 = 66,
        PWR_RX_BPP_BSUT = 67,
        Standard = 68,
        TX = 69,
        Tx_EPP_GT_15W5_BSUT = 70,
        Tx_Profile_EPP = 71,
        Tx_Profile_MP = 72,
        /// <summary>
        /// UnKnown (73), NONE (3) and NA (52) are three different values, so a test against one of
        /// them does not catch the other two.
        /// </summary>
        UnKnown = 73,
        WPC = 74,
        WPC_BaseProfile = 75,
        /// <summary>
        /// TX_TYPE1 = 76 is the highest value; an int above 76 cast to DutProfile names no member.
        /// </summary>
        TX_TYPE1 = 76
    }

    /// <summary>
    /// Hardware License Type
    /// </summary>
    public enum C3_hardwareLicense
    {
        /// <summary>
        /// Each member up to Quavilor_PPDE_V2_0 is a distinct single bit (1, 2, 4, up to 64). The
        /// Description text uses dots where the member names use underscores.
        /// </summary>
        [System.ComponentModel.Description("Qi-V1.2.4_BPP")]
        QI_V1_2_4_BPP = 1,
        /// <summary>
        /// ToString() returns the member name, QI_V1_2_4_EPP here; the dotted text "Qi-V1.2.4_EPP"
        /// comes back only by reading the field's DescriptionAttribute through reflection.
        /// </summary>
        [System.ComponentModel.Description("Qi-V1.2.4_EPP")]
        QI_V1_2_4_EPP = 2,
        /// <summary>
        /// The enum has no [Flags] attribute, so a combined value such as QI_V1_2_4_BPP |
        /// QI_V1_3_BPP = 1 | 4 = 5 prints as "5" from ToString, and testing for one license inside
        /// it takes a mask such as (value &amp; QI_V1_3_BPP) != 0.
        /// </summary>
        [System.ComponentModel.Description("Qi-V1.3_BPP")]
        QI_V1_3_BPP = 4,
        [System.ComponentModel.Description("Qi-V1.3_EPP5")]
        QI_V1_3_EPP5 = 8,
        [System.ComponentModel.Description("Qi-V1.3_EPP")]
        QI_V1_3_EPP = 16,
        [System.ComponentModel.Description("QUAVILOR-V1.1_PPDE")]
        Quavilor_V1_1_PPDE = 32,
        /// <summary>
        /// Quavilor_PPDE_V2_0 = 64 is the last member with a Description; the three that follow
        /// have none, so a description lookup on them finds no attribute.
        /// </summary>
        [System.ComponentModel.Description("QUAVILOR-FWC2.0_PPDE")]
        Quavilor_PPDE_V2_0 = 64,
        NONE = 65,
        /// <summary>
        /// EPDE_1_1 = 128 and PTC_1_3_3 = 256 continue the single-bit pattern at bits 7 and 8; 256
        /// does not fit in a byte, so this enum cannot be narrowed to byte.
        /// </summary>
        EPDE_1_1 = 128,
        PTC_1_3_3 = 256
    }

    /// <summary>
    /// Coil Type
    /// </summary>
    public enum CoilType
    {
        /// <summary>
        /// Every attribute argument is stored as text, not as a number. This covers plain values
        /// like "4.2" and forms like "150:175" or "160:175,250,375". Values run contiguously from 1
        /// to 24.
        /// </summary>
        [System.ComponentModel.Description("TPR_1A"), AppFrameWork.CoilVoltage("4.2"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("32"), AppFrameWork.PTPhaseLoad("3.5"), AppFrameWork.RPOffset("175")]
        TPR_1A = 1,
        /// <summary>
        /// CoilModulation here reads "33ohms" where TPR_1A's reads "22nF", so the unit is part of
        /// the stored string and a plain numeric parse of it fails.
        /// </summary>
        [System.ComponentModel.Description("TPR_1B"), AppFrameWork.CoilVoltage("7"), AppFrameWork.CoilModulation("33ohms"), AppFrameWork.CoilLoad("32"), AppFrameWork.PTPhaseLoad("8.7"), AppFrameWork.RPOffset("175")]
        TPR_1B = 2,
        [System.ComponentModel.Description("TPR_1C"), AppFrameWork.CoilVoltage("4.2"), AppFrameWork.CoilModulation("10nF"), AppFrameWork.CoilLoad("127"), AppFrameWork.PTPhaseLoad("10"), AppFrameWork.RPOffset("175")]
        TPR_1C = 3,
        [System.ComponentModel.Description("TPR_1D"), AppFrameWork.CoilVoltage("7.5"), AppFrameWork.CoilModulation("10nF"), AppFrameWork.CoilLoad("255"), AppFrameWork.PTPhaseLoad("255"), AppFrameWork.RPOffset("175")]
        TPR_1D = 4,
        [System.ComponentModel.Description("TPR_1E"), AppFrameWork.CoilVoltage("5"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("32"), AppFrameWork.PTPhaseLoad("5"), AppFrameWork.RPOffset("175")]
        TPR_1E = 5,
        /// <summary>
        /// Every attribute matches TPR_1B except RPOffset, which is "150:175" instead of "175"; a
        /// plain numeric parse of RPOffset fails on this colon form.
        /// </summary>
        [System.ComponentModel.Description("TPR_1F"), AppFrameWork.CoilVoltage("7"), AppFrameWork.CoilModulation("33ohms"), AppFrameWork.CoilLoad("32"), AppFrameWork.PTPhaseLoad("8.7"), AppFrameWork.RPOffset("150:175")]
        TPR_1F = 6,

        /// <summary>
        /// TPR_2 carries no attributes, so a Description or CoilVoltage lookup on it finds none.
        /// </summary>
        TPR_2 = 7,

        [System.ComponentModel.Description("TPR_3"), AppFrameWork.CoilVoltage("8.5"), AppFrameWork.CoilModulation("82ohms"), AppFrameWork.CoilLoad("28.7"), AppFrameWork.PTPhaseLoad("28.7"), AppFrameWork.RPOffset("175")]
        TPR_3 = 8,
        [System.ComponentModel.Description("TPR_4"), AppFrameWork.CoilVoltage(""), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("255"), AppFrameWork.PTPhaseLoad("255"), AppFrameWork.RPOffset("175")]
        TPR_4 = 9,
        /// <summary>
        /// TPR_5 and TPR_6 differ only in RPOffset, "35" against "-115", so the text can carry a
        /// minus sign.
        /// </summary>
        [System.ComponentModel.Description("TPR_5"), AppFrameWork.CoilVoltage("5"), AppFrameWork.CoilModulation("33ohms"), AppFrameWork.CoilLoad("84.8"), AppFrameWork.PTPhaseLoad("5"), AppFrameWork.RPOffset("35")]
        TPR_5 = 10,
        [System.ComponentModel.Description("TPR_6"), AppFrameWork.CoilVoltage("5"), AppFrameWork.CoilModulation("33ohms"), AppFrameWork.CoilLoad("84.8"), AppFrameWork.PTPhaseLoad("5"), AppFrameWork.RPOffset("-115")]
        TPR_6 = 11,
        /// <summary>
        /// TPR_7's RPOffset "15:335" holds two plain numbers either side of the colon.
        /// </summary>
        [System.ComponentModel.Description("TPR_7"), AppFrameWork.CoilVoltage("5"), AppFrameWork.CoilModulation("33ohms"), AppFrameWork.CoilLoad("100"), AppFrameWork.PTPhaseLoad("5"), AppFrameWork.RPOffset("15:335")]
        TPR_7 = 12,

        /// <summary>
        /// This RPOffset adds a comma-separated list after the colon; TPR_MP1B, TPR_MP1C, TPR_MP3,
        /// TPR_THERMAL_15W, TPR_MP4, TPR_PP1A and TPR_THERMAL_PP_15W share the same ",175,250,375"
        /// tail and differ only before the colon.
        /// </summary>
        [System.ComponentModel.Description("TPR_MP1A"), AppFrameWork.CoilVoltage("5.8"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("42"), AppFrameWork.PTPhaseLoad("4.2"), AppFrameWork.RPOffset("160:175,250,375")]
        TPR_MP1A = 13,
        [System.ComponentModel.Description("TPR_MP1B"), AppFrameWork.CoilVoltage("12"), AppFrameWork.CoilModulation("60ohms"), AppFrameWork.CoilLoad("96"), AppFrameWork.PTPhaseLoad("9.6"), AppFrameWork.RPOffset("300:175,250,375")]
        TPR_MP1B = 14,
        [System.ComponentModel.Description("TPR_MP1C"), AppFrameWork.CoilVoltage("12"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("120"), AppFrameWork.PTPhaseLoad("12"), AppFrameWork.RPOffset("240:175,250,375")]
        TPR_MP1C = 15,
        /// <summary>
        /// Like TPR_2, TPR_MP2 carries no attributes.
        /// </summary>
        TPR_MP2 = 16,
        /// <summary>
        /// The part before the colon is "-115", the same figure as TPR_6's plain value, so that
        /// leading number can be negative too.
        /// </summary>
        [System.ComponentModel.Description("TPR_MP3"), AppFrameWork.CoilVoltage("12"), AppFrameWork.CoilModulation("60ohms"), AppFrameWork.CoilLoad("100"), AppFrameWork.PTPhaseLoad("9.6"), AppFrameWork.RPOffset("-115:175,250,375")]
        TPR_MP3 = 17,
        /// <summary>
        /// Every attribute except Description is equal to TPR_1A's.
        /// </summary>
        [System.ComponentModel.Description("TPR_THERMAL_5W"), AppFrameWork.CoilVoltage("4.2"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("32"), AppFrameWork.PTPhaseLoad("3.5"), AppFrameWork.RPOffset("175")]
        TPR_THERMAL_5W = 18,
        /// <summary>
        /// Matches TPR_MP1B in every parameter except the RPOffset prefix, "350" here against
        /// "300".
        /// </summary>
        [System.ComponentModel.Description("TPR_THERMAL_15W"), AppFrameWork.CoilVoltage("12"), AppFrameWork.CoilModulation("60ohms"), AppFrameWork.CoilLoad("96"), AppFrameWork.PTPhaseLoad("9.6"), AppFrameWork.RPOffset("350:175,250,375")]
        TPR_THERMAL_15W = 19,
        [System.ComponentModel.Description("TPR_MP4"), AppFrameWork.CoilVoltage("9"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("100"), AppFrameWork.PTPhaseLoad("5"), AppFrameWork.RPOffset("375:175,250,375")]
        TPR_MP4 = 20,
        /// <summary>
        /// Shares RPOffset "160:175,250,375" and PTPhaseLoad "4.2" with TPR_MP1A, but CoilVoltage
        /// is "10" instead of "5.8" and CoilLoad "10" instead of "42".
        /// </summary>
        [System.ComponentModel.Description("TPR_PP1A"), AppFrameWork.CoilVoltage("10"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("10"), AppFrameWork.PTPhaseLoad("4.2"), AppFrameWork.RPOffset("160:175,250,375")]
        TPR_PP1A = 21,
        /// <summary>
        /// Keeps TPR_PP1A's CoilVoltage, CoilModulation and CoilLoad but takes TPR_1A's plain
        /// RPOffset "175" and PTPhaseLoad "3.5".
        /// </summary>
        [System.ComponentModel.Description("TPR_THERMAL_PP"), AppFrameWork.CoilVoltage("10"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("10"), AppFrameWork.PTPhaseLoad("3.5"), AppFrameWork.RPOffset("175")]
        TPR_THERMAL_PP = 22,
        /// <summary>
        /// Equal to TPR_THERMAL_15W except CoilVoltage, "11" here against "12".
        /// </summary>
        [System.ComponentModel.Description("TPR_THERMAL_PP_15W"), AppFrameWork.CoilVoltage("11"), AppFrameWork.CoilModulation("60ohms"), AppFrameWork.CoilLoad("96"), AppFrameWork.PTPhaseLoad("9.6"), AppFrameWork.RPOffset("350:175,250,375")]
        TPR_THERMAL_PP_15W = 23,
        /// <summary>
        /// Unknown is 24, one past the last coil.
        /// </summary>
        Unknown = 24,
        /// <summary>
        /// Members below are named by the test cases and the web API; values continue after Unknown (24). The ranges read by
        /// GetDUTProfilebasedonCoil and StartTestCase (BRIVATRA_C2EVK..METO3_7W, BRIVATRA_C4_15_5W..METO2boostC11CoilA51VerCal,
        /// DX2DY2HybPlus..CtypeA17, ToleranceTestCoilA6..CtypeA7S1S10T2_4) hold the coils they name.
        /// </summary>
        BRIVATRA_C2EVK = 25,
        /// <summary>
        /// No member from BRIVATRA_C2EVK = 25 through the end carries an attribute, so the coil
        /// parameters exist only for values 1 to 23 other than TPR_2 and TPR_MP2.
        /// </summary>
        BRIVATRA_C20 = 26,
        BRIVATRA_C21 = 27,
        METO2_5W = 28,
        METO3_7W = 29,
        BRIVATRA_C4_15_5W = 30,
        METO4 = 31,
        METO4EVK = 32,
        METO45W = 33,
        METO2boostC10CoilA52Cal = 34,
        METO2boostC11CoilA51Cal = 35,
        METO2boostC11CoilA51VerCal = 36,
        DX2DY2HybPlus = 37,
        DX2DY2HybPlusA6 = 38,
        DX1DY2HybPlus = 39,
        DX2DY1HybPlus = 40,
        Ctyp1 = 41,
        Ctyp2 = 42,
        Ctype5n = 43,
        CtypeA17 = 44,
        ToleranceTestCoilA6 = 45,
        CtypeA7S1S10T2_2 = 46,
        CtypeA7S1S10T2_4 = 47,
        /// <summary>
        /// _15W_BC needs its leading underscore because identifiers cannot begin with a digit.
        /// </summary>
        _15W_BC = 48,
        _Origin = 49,
        A10mm = 50,
        A11 = 51,
        A11_Proximity = 52,
        A13 = 53,
        A4WP = 54,
        A5 = 55,
        A6 = 56,
        AC_1 = 57,
        AC_Biased_0008 = 58,
        ACCESSORY5maxcoil = 59,
        Active_PTx_Coil = 60,
        ACTIVE_TESTER = 61,
        ACU = 62,
        aFE1 = 63,
        AirCoreMediumCoreBSUT = 64,
        AirCoreSmallCoreBSUT = 65,
        Alien_Current_Limit = 66,
        ALIGNMENT_10_DISK = 67,
        ALIGNMENT_6_DISK = 68,
        ALIGNMENT_POWER = 69,
        Alliance = 70,
        APP1 = 71,
        Approved = 72,
        APTx = 73,
        ASCII_MODE_1 = 74,
        ASCII_MODE_2 = 75,
        AUTO = 76,
        B1 = 77,
        B3 = 78,
        B4B = 79,
        B4D = 80,
        B7 = 81,
        B9 = 82,
        Base_Coil = 83,
        Baseline = 84,
        BasePower = 85,
        BaseStation = 86,
        Binary_Positive_Null = 87,
        BLOCKED = 88,
        BPD220 = 89,
        /// <summary>
        /// BPP is 90 here, while DutProfile.BPP is 0; the same holds for other names found in both
        /// enums, such as EPP, EPP5, MP, MP1, TX, WPC, NONE and Power_Transmitter, so casting a
        /// number from one enum to the other gives an unrelated member, and only a conversion by
        /// name keeps the meaning.
        /// </summary>
        BPP = 90,
        BPP5W = 91,
        BPPCoil = 92,
        BPPQA = 93,
        BPPQIPWM = 94,
        BRIVATRA_C2QIEVK = 95,
        BrivatraResonant = 96,
        BRIVATRAResonant5Pole = 97,
        BSDUT_7_EPP2 = 98,
        BSDUT_FOD_EPP2 = 99,
        BSS = 100,
        BSSCoil = 101,
        BSUT = 102,
        BSUT_1_0 = 103,
        BSUT_2_0 = 104,
        BSUT_SPEC_277_MM = 105,
        C2 = 106,
        C4 = 107,
        C5 = 108,
        C7 = 109,
        C8 = 110,
        CallibratedUser_PrimaryCoil = 111,
        Capability_4 = 112,
        CFICP1011 = 113,
        CHARGING_ELEMENT = 114,
        CLM_32mm = 115,
        CLP1_Spread_Test_Coil_CLPS = 116,
        CM_RFC_I_EFF = 117,
        /// <summary>
        /// Coil25 = 124 jumps from CM_RFC_I_EFF = 117, so 118 to 123 name no member and
        /// Enum.IsDefined returns false for them.
        /// </summary>
        Coil25 = 124,
        /// <summary>
        /// Further gaps follow: 125 to 131 here, then 133 and 134, 136, 140, and 143 to 145 before
        /// COIL_A1.
        /// </summary>
        Coil_1F = 132,
        Coil_24_0mm = 135,
        Coil_34 = 137,
        Coil_34_Coil_73 = 138,
        Coil_38x12 = 139,
        COIL_5_35 = 141,
        Coil_5pnt0mm = 142,
        /// <summary>
        /// From COIL_A1 = 146 the values run without a gap up to D_Btp = 683.
        /// </summary>
        COIL_A1 = 146,
        COIL_A11 = 147,
        Coil_A2 = 148,
        Coil_A3 = 149,
        Coil_A4 = 150,
        Coil_A5 = 151,
        COIL_A6 = 152,
        Coil_A8 = 153,
        Coil_A_11_Alien = 154,
        COIL_ALL_33_78MM = 155,
        COIL_ANY = 156,
        COIL_AT_PING = 157,
        COIL_BPP = 158,
        Coil_CPX_CLASS_0 = 159,
        Coil_E = 160,
        Coil_FO_4 = 161,
        COIL_ID_1 = 162,
        COIL_ID_6 = 163,
        COIL_INSERTED = 164,
        COIL_L12_V_1_3 = 165,
        Coil_LITZ_350mm_40X7X0_1_15X10_QUASI = 166,
        COIL_LOW_POWER = 167,
        COIL_MID = 168,
        Coil_MPP1 = 169,
        COIL_NOT_DEFINED = 170,
        COIL_NOTSELECTED = 171,
        COIL_PTX = 172,
        COIL_RESOURCENOTAVAILABLE = 173,
        COIL_RPP = 174,
        COIL_TPR = 175,
        COIL_TX = 176,
        COIL_TYPE_1 = 177,
        COIL_TYPE_6 = 178,
        COIL_Y1 = 179,
        CoilA = 180,
        CoilAll = 181,
        CoilID0012 = 182,
        CoilInvalid = 183,
        CoilK = 184,
        CoilType_1_93Mhz = 185,
        CoilType_4_25mm = 186,
        CoilType_5 = 187,
        CoilType_6_78Mhz = 188,
        CoilType_6_78mm = 189,
        CoilType_A11 = 190,
        CoilType_NA = 191,
        CoilTypeFODGrade2 = 192,
        CoilX = 193,
        CoilX_XS_18_34XS = 194,
        Common = 195,
        ComplaintPP = 196,
        CPR = 197,
        CPT = 198,
        CPX = 199,
        CtypeA17S1T2 = 200,
        CtypeA17S1T3 = 201,
        CtypeA7S1S10T3_3 = 202,
        CTypeTpr = 203,
        dcPrimaryCoil = 204,
        DD15 = 205,
        /// <summary>
        /// Default is 206, while default(CoilType) is 0, which names no member because the
        /// numbering starts at TPR_1A = 1.
        /// </summary>
        Default = 206,
        DefaultCoil = 207,
        Design_A = 208,
        Design_B = 209,
        Distance_Customer = 210,
        DUT_4_POINT_COIL = 211,
        DutCoil_Position1 = 212,
        DWPRx = 213,
        DWPTx = 214,
        EFM = 215,
        eLoadC_T16_R1_2_Ext = 216,
        eLoadC_T16_R4_Ext = 217,
        eMP_1 = 218,
        Ensemble_FO = 219,
        eObject = 220,
        EPP = 221,
        EPP057 = 222,
        EPP10 = 223,
        EPP15 = 224,
        EPP5 = 225,
        EPP_15W_CoilA12_REV_1p = 226,
        EPP_5W_Coil12_REV_1p2 = 227,
        EPP_MAX = 228,
        EPP_PRMC = 229,
        EPPCoil = 230,
        EPT3 = 231,
        EPT6 = 232,
        ERROR_COIL = 233,
        eTPT = 234,
        ETT = 235,
        ExportCoil = 236,
        ExtA11 = 237,
        EXTENDED_7_13_1 = 238,
        ExtPT = 239,
        FatMaxRx = 240,
        FieldCoil = 241,
        FiveWindingFODRFO1 = 242,
        FOD = 243,
        FOD_TESTCASE = 244,
        FODcoil_5_0 = 245,
        FODTuneCoil = 246,
        FOM__09 = 247,
        Foreign_ObjectA = 248,
        FPP1 = 249,
        Free = 250,
        FST15_TESTCOIL = 251,
        FST_TESTCOIL = 252,
        FTT = 253,
        Full_Power = 254,
        FULL_SIZE_COIL = 255,
        FullPowerTestCoil = 256,
        fullsize_changingHpath_pos = 257,
        GetDefaultProductCoil = 258,
        GIFW_A11 = 259,
        GOOD = 260,
        GPP = 261,
        GRLC10 = 262,
        H2 = 263,
        HCP_Coil = 264,
        HFAI = 265,
        HP = 266,
        HPP = 267,
        HPP_Coil = 268,
        HPP_Reliability_Alt = 269,
        HPP_TestCoil = 270,
        HPP_V2_CalibrationCoil = 271,
        HRA7 = 272,
        HST1_TESTCOIL = 273,
        IEC_Coil = 274,
        ILC = 275,
        Inactive_TX = 276,
        IncapableCPP = 277,
        InductionCoil = 278,
        INITIAL_POWER_15W = 279,
        INITIAL_POWER_5W = 280,
        INTERFACE_A = 281,
        Itp = 282,
        k_4dot1Wl_Coil = 283,
        Kitchen = 284,
        L06 = 285,
        Large = 286,
        LargeCapacitance = 287,
        LargeCoil = 288,
        LargeFixedPowered = 289,
        LbHPA1427 = 290,
        LCK3154_BOTTOM = 291,
        LeftCoil = 292,
        LF = 293,
        LIFTING = 294,
        LOAD_EPP_FAR = 295,
        LOAD_NEAR = 296,
        LoadOnlyTX = 297,
        LoadOnlyTX_MP = 298,
        LONGCOIL = 299,
        LowCapacitance = 300,
        LowPower = 301,
        LowPower_CoilTypeDefinition = 302,
        LowpowerCoil = 303,
        LPP = 304,
        LR_TEST_COIL = 305,
        Ltx = 306,
        LWPC_V11 = 307,
        Magnavox = 308,
        Main = 309,
        MAIN_COIL = 310,
        Manual_Coil = 311,
        MAX_FOD_HOTSPOT = 312,
        MAXW = 313,
        MBJAMA2BG1EVK = 314,
        MCEL1 = 315,
        mcl = 316,
        MCoil = 317,
        Medium = 318,
        MEDIUM_POWER_TEST_COIL_FIXTURE = 319,
        MediumPower_CoilTypeDefinition = 320,
        Mestech = 321,
        MFC3 = 322,
        MFG_Receiver_Coil = 323,
        MFIOP76x76 = 324,
        MFIX_T07 = 325,
        MFIX_T09 = 326,
        MFIXT01 = 327,
        MFIXT02 = 328,
        MFP_TX_S11_NO_SHORTING_PNTS_3 = 329,
        MID_SIZED = 330,
        MIN_A = 331,
        MobileHoTypeA1 = 332,
        MobileHoTypeA2 = 333,
        ModeTPR = 334,
        ModuleA1_Power5W = 335,
        ModuleA2_Power15W = 336,
        ModuleA3_Power41W = 337,
        MOVING_6_78 = 338,
        MP = 339,
        MP0 = 340,
        MP1 = 341,
        MP1A = 342,
        MP1ACoil = 343,
        MP1B = 344,
        MP1B_RFO4_60 = 345,
        MP2 = 346,
        MP3 = 347,
        MP3Coil = 348,
        MP4_LOAD_Coil = 349,
        MP_5W = 350,
        MP_A1 = 351,
        MP_A11 = 352,
        MP_A12 = 353,
        MP_A18 = 354,
        MP_BSUT = 355,
        MP_Load_Coil = 356,
        MP_PO_BPP_2 = 357,
        MP_Primary_CoilX = 358,
        MP_PTU_Class2 = 359,
        MP_PTU_Class3 = 360,
        MP_TC4 = 361,
        MP_TX = 362,
        MPNTA = 363,
        MPNTB = 364,
        MPNTC = 365,
        MPNTD = 366,
        MPP1 = 367,
        MPP_Mid_Power_EPP2 = 368,
        MPT1_CoilA11 = 369,
        MPT2_CoilA5 = 370,
        MPT4_CoilB3 = 371,
        MPW_B10 = 372,
        MPW_B11 = 373,
        MPW_B12 = 374,
        MPW_B13 = 375,
        MPW_B14 = 376,
        MPW_B15 = 377,
        MPW_B17 = 378,
        MPW_B18 = 379,
        MPW_B19 = 380,
        MPW_B20 = 381,
        MPW_B21 = 382,
        MPW_B2120__100KHz205KHz = 383,
        MPW_B2120__30KHz100KHz = 384,
        MPW_B22 = 385,
        MPW_B23 = 386,
        MPW_B2B10__30KHz100KHz = 387,
        MPW_B3RX = 388,
        MPW_B3TX = 389,
        MPW_B4 = 390,
        MPW_B8 = 391,
        MPW_B9 = 392,
        MSTester = 393,
        Mutual = 394,
        mutualKitTx = 395,
        N5_Coil = 396,
        NCGT4 = 397,
        NEGOTIATION_COIL = 398,
        NoCoil = 399,
        NoLoad = 400,
        NOM_A = 401,
        NomEffCoil = 402,
        Nominal = 403,
        /// <summary>
        /// NONE (404) is distinct from Unknown (24), CoilInvalid, COIL_NOT_DEFINED and
        /// NOTAPPLICABLE, so a check against one of these misses the others.
        /// </summary>
        NONE = 404,
        NONSPECIFIC = 405,
        NORMAL = 406,
        NormalPrim = 407,
        NOTAPPLICABLE = 408,
        OBJECT = 409,
        OPEN = 410,
        Oscillator = 411,
        OverVolt_12V = 412,
        P1u = 413,
        P2_22_Base = 414,
        P9035 = 415,
        PARAMETER1 = 416,
        PARAMETER2 = 417,
        PhaETXControlValve = 418,
        PIMA = 419,
        Ping = 420,
        PING_TX_USB = 421,
        Power = 422,
        Power_Transmitter = 423,
        POWER_TX = 424,
        PowerCoil = 425,
        PowerSupply = 426,
        PowerTransmit = 427,
        PP1a = 428,
        PPDE_Coil = 429,
        PPDEcoil_PD1_4_2CoilArray_Type = 430,
        PPTX_Coil1_Type = 431,
        PRC = 432,
        PRI = 433,
        PriActive = 434,
        Priamry_Tx_Coil = 435,
        PRIMARY = 436,
        Primary_2 = 437,
        Primary_BPP_Coil_A1 = 438,
        Primary_BPP_Coil_GA = 439,
        Primary_Cell = 440,
        PRIMARY_CHARGING_COIL = 441,
        PRIMARY_COIL = 442,
        Primary_EPP_Coil_GB = 443,
        PrimaryTestCoil = 444,
        PRMA_A2 = 445,
        PRMC = 446,
        PRMC_30mm = 447,
        PRMC_A9 = 448,
        PRMC_COIL = 449,
        PRMRY_COIL_DUT = 450,
        PRMTX = 451,
        Proc300 = 452,
        Profile6 = 453,
        Proprietary = 454,
        PRU = 455,
        PRU_15W_main_coil_for_16L = 456,
        PRU_CAL = 457,
        PRU_CAL_COIL = 458,
        PRU_COIL = 459,
        PRU_DiskCoilType1_SPP = 460,
        PRx_BPP = 461,
        PTC = 462,
        PTC_CPC = 463,
        PTU_COIL_10 = 464,
        PTU_COIL_12 = 465,
        PTU_SPEC_277_MM = 466,
        PTX = 467,
        PTx01 = 468,
        Ptx50 = 469,
        PTx60Cf = 470,
        PTX_2_0_CUSTOM = 471,
        PTx_A11 = 472,
        PTx_A14 = 473,
        PTx_AFACoil = 474,
        PTx_BPP = 475,
        PTX_Coil = 476,
        PTx_COIL1 = 477,
        PTX_Lower = 478,
        PTx_Small = 479,
        PTX_V1_3 = 480,
        PTxA1 = 481,
        PTXDefaultCoil = 482,
        QI15_DPM1 = 483,
        QI24_DPM2 = 484,
        QI24_DPM3 = 485,
        QI24_DPM4_A1 = 486,
        QiCoil_BPP47 = 487,
        QiCoil_Guide = 488,
        QiCoil_QI21 = 489,
        QiLowPower = 490,
        QiMPTX = 491,
        QiNBPTX = 492,
        QiNBTX_1 = 493,
        QiStaticLoadCoil_5W = 494,
        QiUndefined = 495,
        Quavilor = 496,
        QuavilorFreeRange = 497,
        RECEIVE_COIL = 498,
        REDUCED_POWER = 499,
        Ref128 = 500,
        REF_COIL = 501,
        REF_COIL_A11 = 502,
        REF_COIL_A9 = 503,
        RefAT = 504,
        Reference = 505,
        Reference1 = 506,
        REFERENCE_COIL = 507,
        Reference_Coil_HB = 508,
        Reference_Coil_LB = 509,
        Reference_Coil_MP_1 = 510,
        Reference_Coil_PRU6 = 511,
        ReferenceCoil_A11 = 512,
        ReferenceCoilMP_B16 = 513,
        RFCoil = 514,
        RFO1_2 = 515,
        RFO4 = 516,
        RFO_1 = 517,
        RFO_Specified_Test_Coil = 518,
        RFO_TxCoil = 519,
        RFOFMTB = 520,
        RHO_1 = 521,
        RightCoil = 522,
        RS232_Tester = 523,
        Rtp = 524,
        Run = 525,
        RX = 526,
        Rx10D = 527,
        RX_C = 528,
        RX_TPR1 = 529,
        RX_TPR7_Application = 530,
        RXCLASS1 = 531,
        RXCLASS4 = 532,
        RXcoil = 533,
        sCoilType33W = 534,
        SECONDARY = 535,
        Simulated_PTx_PTU_2 = 536,
        Simulator = 537,
        Single = 538,
        SMALL = 539,
        SMALL_TPR_EPP = 540,
        SMALL_TPR_LEGACY = 541,
        SmallCoil = 542,
        SmallSprung = 543,
        SMSA = 544,
        SPC = 545,
        SPC03 = 546,
        SPC05 = 547,
        SPC15 = 548,
        Spec_3b_primary_Coil = 549,
        SPECIAL_CEILING_CENTERED = 550,
        SPP = 551,
        spreeTPRG2 = 552,
        SS_A56 = 553,
        STANDARD = 554,
        StandardCoil = 555,
        STD = 556,
        STD_TPR = 557,
        StdPad_2015 = 558,
        SubCompact_PrimaryCoil = 559,
        Subject_3 = 560,
        SUT_A11 = 561,
        SUT_A3WPC10 = 562,
        SUT_COIL = 563,
        T10_COIL = 564,
        TAC = 565,
        TargetProfileCoil = 566,
        TEST_A33 = 567,
        TEST_BPP = 568,
        TEST_COIL_1 = 569,
        TEST_COIL_Case1ab = 570,
        TEST_COIL_Case2 = 571,
        TEST_COIL_HPP_1_HR_EXT = 572,
        TEST_POWER = 573,
        Test_PTU = 574,
        TestCoil = 575,
        TestCoil2 = 576,
        TestCoil3 = 577,
        TestCoil_10 = 578,
        TestCoil_5 = 579,
        TestCoil_6 = 580,
        TestCoil_63 = 581,
        TestCoil_7 = 582,
        TestCoil_8 = 583,
        TestCoil_Of_PowerClass_0 = 584,
        TESTER = 585,
        Tester_Coil = 586,
        Tester_Default_Coil = 587,
        Tester_HPTx_Req = 588,
        Tester_MF5W_Req = 589,
        TESTERTX = 590,
        ToleranceTestCoil2Turns = 591,
        TP0d = 592,
        TPR = 593,
        TPR1 = 594,
        TPR1DirectSpacer5 = 595,
        TPR5_RFO1 = 596,
        TPR5_Vref_BPP_2 = 597,
        TPR_15Watt_Coil_3 = 598,
        TPR_3Watt_Coil_2 = 599,
        TPR_5_0 = 600,
        TPR_COIL = 601,
        TPR_EXTENTENDED = 602,
        TPR_MP1 = 603,
        TPR_MP3_CC = 604,
        TPR_MP3_PWR_MP3_PRX_14mm_Spacer = 605,
        TPR_MP3_PWR_MP3_PRX_NoSpacer = 606,
        TPR_PP1A_MK1_RevA = 607,
        TPR_PP1A_MK1_RevA_Current_Tolerance = 608,
        TPRCoil2 = 609,
        Transmitter = 610,
        TST1 = 611,
        Tuned = 612,
        TX = 613,
        TX1 = 614,
        Tx10Ref = 615,
        TX2 = 616,
        TX_6 = 617,
        TX_A1 = 618,
        TX_A11 = 619,
        TX_BPP = 620,
        TX_COIL = 621,
        TX_COIL1 = 622,
        TX_OTP = 623,
        Tx_Pad = 624,
        TX_SPEC_COIL = 625,
        TX_Standard = 626,
        TX_TW160_RevB1_TPR_5_RFO_3 = 627,
        TX_USER = 628,
        TxDUT = 629,
        Type0_Expt = 630,
        Type1 = 631,
        Type1_Exact = 632,
        TYPE3 = 633,
        TYPE_42 = 634,
        TYPE_A1 = 635,
        Type_A11 = 636,
        TYPE_A6 = 637,
        TYPEA = 638,
        UI80_DR_STD = 639,
        Undetermined = 640,
        UnknownA6 = 641,
        uTX_COIL_TYPE_15 = 642,
        uTX_COIL_TYPE_3 = 643,
        UUT_1 = 644,
        V1_3_RC3_PRC = 645,
        V6SpecialCoil = 646,
        V_12 = 647,
        V_5 = 648,
        Val5V = 649,
        ValA2 = 650,
        ValA9 = 651,
        VALIDATION_COIL = 652,
        Vrect_5_8 = 653,
        VRX = 654,
        WCL_TPR_PTC = 655,
        WPC = 656,
        WPC6765Coil = 657,
        WPC_Adaptive_Power_Coil = 658,
        WPC_BPP = 659,
        WPC_BPP3 = 660,
        WPC_Coil = 661,
        WPC_Coil_3 = 662,
        WPC_CoilA11 = 663,
        WPC_CUSTOM_COIL = 664,
        WPC_DH124_T41_015_V02 = 665,
        WPC_DV194_T41_041_R01 = 666,
        WPC_EPP = 667,
        WPC_H = 668,
        WPC_NormalFilling = 669,
        WPC_PRMC = 670,
        WPC_Reference_RX = 671,
        WPC_RESONANT_1912311909 = 672,
        WPC_STD_COIL = 673,
        WPC_Type_A = 674,
        WPCRefCoil1v2 = 675,
        WPT_0 = 676,
        X42mm_Ver_1_2_3 = 677,
        xBPP = 678,
        Z43_2mm = 679,
        Z43_4mm = 680,
        Z43_6mm = 681,
        D_BTm_S = 682,
        /// <summary>
        /// D_Btp = 683 is the highest value; an int above 683 cast to CoilType names no member.
        /// </summary>
        D_Btp = 683
    }

    /// <summary>
    /// Configuration items list
    /// </summary>
    public enum ConfigurationItem
    {
        /// <summary>
        /// Values are explicit and run 0 to 5 in listed order.
        /// </summary>
        RPOffsetValue = 0,
        Maximum_Power_Value = 1,
        Guaranteed_Power_Value = 2,
        Enable_Qf_Valfrom_UI = 3,
        QF_Value = 4,
        /// <summary>
        /// RF_Value = 5 is the last of six items, so the values 0 to 5 can index an array of length
        /// 6.
        /// </summary>
        RF_Value = 5
    }

    /// <summary>
    /// Flag to determine the debug mode in .NET
    /// </summary>
    public enum DebugModeType
    {
        /// <summary>
        /// DEBUG is 0 and so is the default, not NONE (119) or DebugOff (51).
        /// </summary>
        DEBUG,
        STATUS,
        /// <summary>
        /// Explicit values begin at 2, continuing from STATUS = 1, and run without a gap to
        /// WriteMsgToFile = 151.
        /// </summary>
        _MinmalErrorMsging = 2,
        ActualDebugger = 3,
        ADHOC = 4,
        All = 5,
        ALL_DEBUG_AND_ERROR = 6,
        All_Messages = 7,
        AllErrors = 8,
        AllLogs = 9,
        AllMsgs = 10,
        ALWAYS = 11,
        AppDebug = 12,
        APPLICATION = 13,
        APPS = 14,
        AppToDebugDataPath = 15,
        AUTOMATIONDEBUG = 16,
        BASELINE = 17,
        BASIC_LOGS = 18,
        BOTH = 19,
        BURST_MODE = 20,
        CatchMe = 21,
        CEC_Debug = 22,
        CommandDetails = 23,
        CommErrors = 24,
        CONSOLE = 25,
        CONTINUE_MODE = 26,
        CreateTestCaseConsoleMessage = 27,
        CriticalError = 28,
        Current = 29,
        DBG_ERROR = 30,
        DEBUG_ERROR_MESSAGE = 31,
        DEBUG_LEVEL = 32,
        DEBUG_LEVEL_1 = 33,
        DEBUG_MODE = 34,
        Debug_Mode_Basic = 35,
        DEBUG_MODE_ERROR = 36,
        DEBUG_MODE_INFORMATION = 37,
        debug_print = 38,
        DEBUG_SAVELOG = 39,
        Debug_UI = 40,
        Debug_withSummary = 41,
        DEBUG_WRT_FILE = 42,
        DebugError = 43,
        DEBUGGER = 44,
        DebugInfo = 45,
        DebugLog = 46,
        DEBUGMODE_CASE = 47,
        DebugModeAlways = 48,
        DebugModeDetail = 49,
        DebugModeString = 50,
        DebugOff = 51,
        DEEP_DEBUGGING = 52,
        Default = 53,
        Details = 54,
        DiagMsg = 55,
        DIAGNOSTIC = 56,
        DMT_Exceptions = 57,
        Dump = 58,
        eDetail = 59,
        Elaborated = 60,
        EnableAll = 61,
        ERROR = 62,
        Error_0 = 63,
        Error_highlevel = 64,
        ERROR_LEVEL = 65,
        ERROR_LOG = 66,
        ERROR_QICONTROLLER = 67,
        ERROR_QIDATAMODEL = 68,
        ErrorLogging = 69,
        ErrorMessage = 70,
        ErrorMessages = 71,
        ErrorMode = 72,
        ErrorMsg = 73,
        Errors = 74,
        EXCEPTION = 75,
        EXCEPTION_LOG = 76,
        ExceptionData = 77,
        Exceptions = 78,
        FAIL = 79,
        FILE = 80,
        FileELdebugger = 81,
        FileLog = 82,
        FILEONLY = 83,
        FIT = 84,
        FLOW = 85,
        Forced = 86,
        FRAMEWORKUI = 87,
        Full_Mode = 88,
        FW = 89,
        FWCoreObjects = 90,
        FWEvents = 91,
        GENERAL_ERROR_INFO = 92,
        IMPORTANT_INFORMATION = 93,
        INFO = 94,
        InfoLog = 95,
        Information = 96,
        INFORMATIONAL = 97,
        k_Normal = 98,
        LINKDETECT = 99,
        LOG = 100,
        LOG_ERROR = 101,
        LogAndConsole = 102,
        LogAsInformation = 103,
        LogFile = 104,
        LOGGING_ENABLED = 105,
        LogToFile = 106,
        M_Error = 107,
        Manual = 108,
        MEASURE = 109,
        MES = 110,
        MessageBox = 111,
        MessageLogging = 112,
        Minimal = 113,
        MSG_BOX = 114,
        MsgCategory = 115,
        MsgLog = 116,
        NetFilePath = 117,
        Nilgiris = 118,
        NONE = 119,
        Normal = 120,
        On = 121,
        Output = 122,
        Prefix = 123,
        Printf = 124,
        Prioritize_Debug = 125,
        Production = 126,
        PROTOCOL = 127,
        QiCmnLib = 128,
        QiDebug = 129,
        REGULAR = 130,
        RELEASE = 131,
        Runmode = 132,
        RUNTIME = 133,
        ShowInMessageBox = 134,
        SQL = 135,
        STABILITY = 136,
        Stack = 137,
        StackInfo = 138,
        Standard = 139,
        STEP = 140,
        System = 141,
        Test = 142,
        Testcase = 143,
        TestCasesDebugging = 144,
        Tester = 145,
        TraceDebug = 146,
        TSTALERT = 147,
        Verbose = 148,
        WRITE_DEBUG = 149,
        WriteErrorLogMessage = 150,
        WriteMsgToFile = 151
    }

    /// <summary>
    /// "D" Flags for Qi V1.2.4 Detection
    /// </summary>
    public enum D
    {
        /// <summary>
        /// There are eight blocks of 32 members with implicit numbering, so Dn_k has the value
        /// k*32+n. For example, D5_2 is 2*32+5 = 69 and D31_7 is 7*32+31 = 255.
        /// </summary>
        D0_0,
        D1_0,
        D2_0,
        D3_0,
        D4_0,
        D5_0,
        D6_0,
        D7_0,
        D8_0,
        D9_0,
        D10_0,
        D11_0,
        D12_0,
        D13_0,
        D14_0,
        D15_0,
        D16_0,
        D17_0,
        D18_0,
        D19_0,
        D20_0,
        D21_0,
        D22_0,
        D23_0,
        D24_0,
        D25_0,
        D26_0,
        D27_0,
        D28_0,
        D29_0,
        D30_0,
        D31_0,

        /// <summary>
        /// The _1 block starts at value 32.
        /// </summary>
        D0_1,
        /// <summary>
        /// Dividing a value by 32 gives the block and the remainder gives the index: 45 / 32 is 1
        /// remainder 13, which is D13_1.
        /// </summary>
        D1_1,
        D2_1,
        D3_1,
        D4_1,
        D5_1,
        D6_1,
        D7_1,
        D8_1,
        D9_1,
        D10_1,
        D11_1,
        D12_1,
        D13_1,
        D14_1,
        D15_1,
        D16_1,
        D17_1,
        D18_1,
        D19_1,
        D20_1,
        D21_1,
        D22_1,
        D23_1,
        D24_1,
        D25_1,
        D26_1,
        D27_1,
        D28_1,
        D29_1,
        D30_1,
        D31_1,

        /// <summary>
        /// D0_2 is 2*32 = 64.
        /// </summary>
        D0_2,
        D1_2,
        D2_2,
        D3_2,
        D4_2,
        D5_2,
        D6_2,
        D7_2,
        D8_2,
        D9_2,
        D10_2,
        D11_2,
        D12_2,
        D13_2,
        D14_2,
        D15_2,
        D16_2,
        D17_2,
        D18_2,
        D19_2,
        D20_2,
        D21_2,
        D22_2,
        D23_2,
        D24_2,
        D25_2,
        D26_2,
        D27_2,
        D28_2,
        D29_2,
        D30_2,
        D31_2,

        /// <summary>
        /// D0_3 is 96, so D16_3 is 96 + 16 = 112.
        /// </summary>
        D0_3,
        D1_3,
        D2_3,
        D3_3,
        D4_3,
        D5_3,
        D6_3,
        D7_3,
        D8_3,
        D9_3,
        D10_3,
        D11_3,
        D12_3,
        D13_3,
        D14_3,
        D15_3,
        D16_3,
        D17_3,
        D18_3,
        D19_3,
        D20_3,
        D21_3,
        D22_3,
        D23_3,
        D24_3,
        D25_3,
        D26_3,
        D27_3,
        D28_3,
        D29_3,
        D30_3,
        D31_3,
        /// <summary>
        /// D0_4 is 4*32 = 128. Numbering continues without a gap.
        /// </summary>
        D0_4,
        D1_4,
        D2_4,
        D3_4,
        D4_4,
        D5_4,
        D6_4,
        D7_4,
        D8_4,
        D9_4,
        D10_4,
        D11_4,
        D12_4,
        D13_4,
        D14_4,
        D15_4,
        D16_4,
        D17_4,
        D18_4,
        D19_4,
        D20_4,
        D21_4,
        D22_4,
        D23_4,
        D24_4,
        D25_4,
        D26_4,
        D27_4,
        D28_4,
        D29_4,
        D30_4,
        D31_4,

        /// <summary>
        /// D0_5 is 5*32 = 160.
        /// </summary>
        D0_5,
        D1_5,
        D2_5,
        D3_5,
        D4_5,
        D5_5,
        D6_5,
        D7_5,
        D8_5,
        D9_5,
        D10_5,
        D11_5,
        D12_5,
        D13_5,
        D14_5,
        D15_5,
        D16_5,
        D17_5,
        D18_5,
        D19_5,
        D20_5,
        D21_5,
        D22_5,
        D23_5,
        D24_5,
        D25_5,
        D26_5,
        D27_5,
        D28_5,
        D29_5,
        D30_5,
        D31_5,

        /// <summary>
        /// D0_6 is 6*32 = 192.
        /// </summary>
        D0_6,
        D1_6,
        D2_6,
        D3_6,
        D4_6,
        D5_6,
        D6_6,
        D7_6,
        D8_6,
        D9_6,
        D10_6,
        D11_6,
        D12_6,
        D13_6,
        D14_6,
        D15_6,
        D16_6,
        D17_6,
        D18_6,
        D19_6,
        D20_6,
        D21_6,
        D22_6,
        D23_6,
        D24_6,
        D25_6,
        D26_6,
        D27_6,
        D28_6,
        D29_6,
        D30_6,
        D31_6,

        /// <summary>
        /// D0_7 is 224, the start of the last block; each value from 0 to 255 names exactly one
        /// member, so every value fits in a byte.
        /// </summary>
        D0_7,
        D1_7,
        D2_7,
        D3_7,
        D4_7,
        D5_7,
        D6_7,
        D7_7,
        D8_7,
        D9_7,
        D10_7,
        D11_7,
        D12_7,
        D13_7,
        D14_7,
        D15_7,
        D16_7,
        D17_7,
        D18_7,
        D19_7,
        D20_7,
        D21_7,
        D22_7,
        D23_7,
        D24_7,
        D25_7,
        D26_7,
        D27_7,
        D28_7,
        D29_7,
        D30_7,
        D31_7
    }


    /// <summary>
    /// Object used for connection with DUT
    /// </summary>
    public enum C2HWConnStatus
    {
        /// <summary>
        /// Connected is 0, so a default C2HWConnStatus reads as Connected.
        /// </summary>
        Connected,
        /// <summary>
        /// Not_Connected is 1; the trailing comma after it is allowed by C#.
        /// </summary>
        Not_Connected,
    }
    /// <summary>
    /// ToString gives the underscore names V_1_2_4 and V_1_3; the dotted form is reachable only by
    /// reading the DescriptionAttribute through reflection.
    /// </summary>
    public enum CustomModeVersion
    {
        /// <summary>
        /// Description gives the dotted version text. V_1_2_4 is 0 and V_1_3 is 1.
        /// </summary>
        [System.ComponentModel.Description("V_1.2.4")]
        V_1_2_4,
        [System.ComponentModel.Description("V_1.3")]
        V_1_3,
    }

    /// <summary>
    /// Indicates the use of table being populated by the Signal Binner application.
    /// </summary>
    public enum Certificate_Data_Type
    {
        /// <summary>
        /// Values are explicit: 0 for manufacturer data and 1 for product unit data.
        /// </summary>
        Manufacturer_Certificate_Data = 0,
        /// <summary>
        /// The values are pinned, so reordering these two members would not change them.
        /// </summary>
        Product_Unit_Certificate_Data = 1
    }

    /// <summary>
    /// Indicates the use of table being populated by the Signal Binner application.
    /// </summary>
    public enum Certificate_Fields
    {
        /// <summary>
        /// Status_polling is 0 and is the default; Read_API is 1 and Clear_Status is 2.
        /// </summary>
        Status_polling = 0,
        Read_API = 1,
        Clear_Status = 2
    }


    /// <summary>
    /// Every value is explicit, so reordering the members changes nothing; default(CC) is 0, which
    /// names no member.
    /// </summary>
    public enum CC
    {
        /// <summary>
        /// Values are explicit and each fits in one byte, though the underlying type of the enum is
        /// int.
        /// </summary>
        FILLER = 0x3C, MARKER_1 = 0x7C, MARKER_0 = 0xBC, MARKER_2 = 0xDC
    }

}
