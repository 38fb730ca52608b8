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
        HISTOGRAM
    };

    /// <summary>
    /// Query is 0, so a default ToolType is Query.
    /// </summary>
    public enum ToolType
    {
        Query,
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
        BUSY,
        ERROR
    }
    #endregion


    #region My_Config
    /// <summary>
    /// License types available in the current framework.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// Not_Licensed is 0, so default(LicenseType) means unlicensed. Unknown_License is 10, and
        /// inserting a member shifts every later value.
        /// </summary>
        Not_Licensed,
        BronzeTimeEvaluation,
        Ver_1_2_4_BPP,
        Ver_1_2_4_EPP,
        Ver_1_3_BPP,
        Ver_1_3_EPP,
        Ver_1_3_EPP5,
        Ver_1_2_4_BPP_User_Port,
        Ver_1_2_4_EPP_User_Port,
        QUAVILOR_V1_1_PPDE,
        Unknown_License
    }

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
    public delegate void DelegateForceStopEvents(bool IsInvokeRer);

    public enum IPConfigType
    {
        Default,
        Static,
        Not_Set
    }

    public enum EthernetConnectionState
    {
        CONNECTED,
        DISCONNECTED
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
        RECTANGLE,
        ROUNDED_RECTANGLE,
        PENTAGON
    }

    /// <summary>
    /// What kind of Edge to show?
    /// </summary>

    public enum EdgeType
    {
        NO_EDGE,
        RISING,
        FALLING,
        BOTH
    }

    /// <summary>
    /// What is the fraework display template?
    /// </summary>
    public enum FrameworkStyle
    {
        DockStyle, FormStyle
    }

    public delegate void DelegateLinkFrame(int streamIndex, int frameIndex);
    /// <summary>
    /// signalEvent is optional, so an invocation may pass only the first three arguments and then
    /// gets SignalActivity.NONE.
    /// </summary>
    public delegate void DelegateLinkSignal(double startIndex, double endIndex, int BusOffset, SignalActivity signalEvent = SignalActivity.NONE);
    public delegate void DelegateUpdateFrmFromImage(int iMsgIndex);
    public delegate void DelegateOnRunButtonClick();
    public delegate void DelegateResultLogger(string strResultInfo);
    public delegate void DelegateStatusLogger(bool IsInvokeRequired, string status);
    public delegate void DelegateStatusMessage(bool IsInvokeRequired);
    public delegate void DelegateThumbNailViewer(bool IsInvokeRequired, string location, TestResult testResult, string testInformation, string thumbNailDescription);
    public delegate void DelegateUpdateCellData(int rowNumber, int cellNumber, object data);
    public delegate void DelegateUpdateLastRowColor(int cellNumber, System.Drawing.Color cellColor);
    public delegate void DelegateButtonClick(int cellNumber);
    public delegate void DelegateUpdateFlashResult(bool enable, int index);
    public delegate void DelegateEditFlashResult(bool enable, int index);
    public delegate List<string> DelegateExecuteRemoteCommand(AppFrameWork.TCPIPServer.TCPIPCommand objCommand);
    public delegate void DelegateHostEvents(HostEvents iEventIndex, bool enable);


    /// <summary>
    /// The trailing comma after QDWaveForm is legal and adds no member.
    /// </summary>
    public enum BRIVATRAWfmType
    {
        AdcWaveForm,
        ScopeWaveForm,
        QDWaveForm,

    }

    /// <summary>
    /// Source of the data shown in the super grid
    /// </summary>
    public enum BRIVATRASuperGridSourceMode
    {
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
        EPP5,
        EPP,
        NONE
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
        [System.ComponentModel.Description("Qi-V1.2.4_EPP")]
        QI_V1_2_4_EPP = 2,
        [System.ComponentModel.Description("Qi-V1.3_BPP")]
        QI_V1_3_BPP = 4,
        [System.ComponentModel.Description("Qi-V1.3_EPP5")]
        QI_V1_3_EPP5 = 8,
        [System.ComponentModel.Description("Qi-V1.3_EPP")]
        QI_V1_3_EPP = 16,
        [System.ComponentModel.Description("QUAVILOR-V1.1_PPDE")]
        Quavilor_V1_1_PPDE = 32,
        [System.ComponentModel.Description("QUAVILOR-FWC2.0_PPDE")]
        Quavilor_PPDE_V2_0 = 64,
        NONE = 65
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
        [System.ComponentModel.Description("TPR_1B"), AppFrameWork.CoilVoltage("7"), AppFrameWork.CoilModulation("33ohms"), AppFrameWork.CoilLoad("32"), AppFrameWork.PTPhaseLoad("8.7"), AppFrameWork.RPOffset("175")]
        TPR_1B = 2,
        [System.ComponentModel.Description("TPR_1C"), AppFrameWork.CoilVoltage("4.2"), AppFrameWork.CoilModulation("10nF"), AppFrameWork.CoilLoad("127"), AppFrameWork.PTPhaseLoad("10"), AppFrameWork.RPOffset("175")]
        TPR_1C = 3,
        [System.ComponentModel.Description("TPR_1D"), AppFrameWork.CoilVoltage("7.5"), AppFrameWork.CoilModulation("10nF"), AppFrameWork.CoilLoad("255"), AppFrameWork.PTPhaseLoad("255"), AppFrameWork.RPOffset("175")]
        TPR_1D = 4,
        [System.ComponentModel.Description("TPR_1E"), AppFrameWork.CoilVoltage("5"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("32"), AppFrameWork.PTPhaseLoad("5"), AppFrameWork.RPOffset("175")]
        TPR_1E = 5,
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
        [System.ComponentModel.Description("TPR_5"), AppFrameWork.CoilVoltage("5"), AppFrameWork.CoilModulation("33ohms"), AppFrameWork.CoilLoad("84.8"), AppFrameWork.PTPhaseLoad("5"), AppFrameWork.RPOffset("35")]
        TPR_5 = 10,
        [System.ComponentModel.Description("TPR_6"), AppFrameWork.CoilVoltage("5"), AppFrameWork.CoilModulation("33ohms"), AppFrameWork.CoilLoad("84.8"), AppFrameWork.PTPhaseLoad("5"), AppFrameWork.RPOffset("-115")]
        TPR_6 = 11,
        [System.ComponentModel.Description("TPR_7"), AppFrameWork.CoilVoltage("5"), AppFrameWork.CoilModulation("33ohms"), AppFrameWork.CoilLoad("100"), AppFrameWork.PTPhaseLoad("5"), AppFrameWork.RPOffset("15:335")]
        TPR_7 = 12,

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
        [System.ComponentModel.Description("TPR_MP3"), AppFrameWork.CoilVoltage("12"), AppFrameWork.CoilModulation("60ohms"), AppFrameWork.CoilLoad("100"), AppFrameWork.PTPhaseLoad("9.6"), AppFrameWork.RPOffset("-115:175,250,375")]
        TPR_MP3 = 17,
        [System.ComponentModel.Description("TPR_THERMAL_5W"), AppFrameWork.CoilVoltage("4.2"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("32"), AppFrameWork.PTPhaseLoad("3.5"), AppFrameWork.RPOffset("175")]
        TPR_THERMAL_5W = 18,
        [System.ComponentModel.Description("TPR_THERMAL_15W"), AppFrameWork.CoilVoltage("12"), AppFrameWork.CoilModulation("60ohms"), AppFrameWork.CoilLoad("96"), AppFrameWork.PTPhaseLoad("9.6"), AppFrameWork.RPOffset("350:175,250,375")]
        TPR_THERMAL_15W = 19,
        [System.ComponentModel.Description("TPR_MP4"), AppFrameWork.CoilVoltage("9"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("100"), AppFrameWork.PTPhaseLoad("5"), AppFrameWork.RPOffset("375:175,250,375")]
        TPR_MP4 = 20,
        [System.ComponentModel.Description("TPR_PP1A"), AppFrameWork.CoilVoltage("10"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("10"), AppFrameWork.PTPhaseLoad("4.2"), AppFrameWork.RPOffset("160:175,250,375")]
        TPR_PP1A = 21,
        [System.ComponentModel.Description("TPR_THERMAL_PP"), AppFrameWork.CoilVoltage("10"), AppFrameWork.CoilModulation("22nF"), AppFrameWork.CoilLoad("10"), AppFrameWork.PTPhaseLoad("3.5"), AppFrameWork.RPOffset("175")]
        TPR_THERMAL_PP = 22,
        [System.ComponentModel.Description("TPR_THERMAL_PP_15W"), AppFrameWork.CoilVoltage("11"), AppFrameWork.CoilModulation("60ohms"), AppFrameWork.CoilLoad("96"), AppFrameWork.PTPhaseLoad("9.6"), AppFrameWork.RPOffset("350:175,250,375")]
        TPR_THERMAL_PP_15W = 23,
        /// <summary>
        /// Unknown is 24, one past the last coil.
        /// </summary>
        Unknown = 24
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
        RF_Value = 5
    }

    /// <summary>
    /// Flag to determine the debug mode in .NET
    /// </summary>
    public enum DebugModeType
    {
        DEBUG,
        STATUS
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
        Not_Connected
    }
    public enum CustomModeVersion
    {
        /// <summary>
        /// Description gives the dotted version text. V_1_2_4 is 0 and V_1_3 is 1.
        /// </summary>
        [System.ComponentModel.Description("V_1.2.4")]
        V_1_2_4,
        [System.ComponentModel.Description("V_1.3")]
        V_1_3 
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
        Product_Unit_Certificate_Data = 1
    }

    /// <summary>
    /// Indicates the use of table being populated by the Signal Binner application.
    /// </summary>
    public enum Certificate_Fields
    {
        Status_polling = 0,
        Read_API = 1,
        Clear_Status = 2
    }


    public enum CC
    {
        /// <summary>
        /// Values are explicit and each fits in one byte, though the underlying type of the enum is
        /// int.
        /// </summary>
        FILLER = 0x3C, MARKER_1 = 0x7C, MARKER_0 = 0xBC, MARKER_2 = 0xDC
    }

}
