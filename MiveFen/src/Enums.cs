/*
 * Declares the enums the controller and its callers share. Several carry Description attributes
 * that give display text for each member. Some member names leave the process as strings:
 * UrlAppMode names become URL path segments, and CoilType names are sent as the coil type.
 * Renaming those members changes what the server receives. Explicit numbers fix the wire or stored
 * values where they appear, and members without one continue from the previous value.
 */
using System;
using System.ComponentModel;


namespace MiveFen
{
    #region EnumType
    /// <summary>
    /// Values are not contiguous: they jump from 3 to 11 and 12, and NONE is 20 with no
    /// Description.
    /// </summary>
    public enum MeasurementChannels
    {
        [Description("Coil Voltage")]
        Coil_Voltage = 0,
        [Description("Coil Current")]
        Coil_Current = 1,
        [Description("Rectified Voltage")]
        Rectified_Voltage_UP = 2,
        [Description("Rectified Current")]
        Rectified_Current_UP = 3,
        [Description("Ambient Temperature")]
        Temperature_Channel1 = 11,
        [Description("Coil Temperature")]
        Temperature_Channel2 = 12,
        NONE = 20,
    }
    /// <summary>
    /// SendMessages routes only the first two values; Runtimemessage packets go through
    /// SendRuntimeMessages.
    /// </summary>
    public enum PhaseType
    {
        IDandConfigurationPhase = 0,
        PowerTransferPhase = 1,
        Runtimemessage = 2,
    }

    public enum LicenseType
    {
        [Description("Demo")]
        DEMO = 0,
        [Description("Evaluation")]
        EVAL = 1,
        [Description("Permanent")]
        PERM = 2,
        [Description("Expired")]
        EXPIRED = 3,
        [Description("Developer Demo")]
        DEMO_DEVELOPER = 4,
        [Description("Developer Permanent")]
        PERM_DEVELOPER = 5,
        [Description("Unlicensed")]
        UNLICENSED = 6
    }
    /// <summary>
    /// GetRxCoilValues sends these names as strings via ToString and assigns a voltage to only some
    /// of them.
    /// </summary>
    public enum CoilType
    {
        TPR_1A = 1,
        TPR_1B = 2,
        TPR_1C = 3,
        TPR_1D = 4,
        TPR_1E = 5,
        TPR_1F = 6,
        TPR_2 = 7,
        TPR_3 = 8,
        TPR_4 = 9,
        TPR_5 = 10,
        TPR_6 = 11,
        TPR_7 = 12,
        TPR_MP1A = 13,
        TPR_MP1B = 14,
        TPR_MP1C = 15,
        TPR_MP2 = 16,
        TPR_MP3 = 17,
        TPR_THERMAL_5W = 18,
        TPR_THERmAL_15W = 19,
        Unknown = 20
    }

    /// <summary>
    /// The first three members are implicitly 0, 1 and 2; explicit numbering starts at 3.
    /// </summary>
    public enum HostState
    {
        READY,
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

    /// <summary>
    /// Members without a value take the previous value plus one, so the three unnumbered errors are
    /// 1, 2 and 3.
    /// </summary>
    [Serializable]
    public enum Error
    {
        Connection_Success = 0,
        Controller_Connection_Error,
        Error_in_Reading_Calibration_Data,
        Error_In_QC3_Mode,
        Over_Current_Error = 4,
        Unknown_Error = 100,
        NONE = 101
    }

    /// <summary>
    /// Members are numbered 0 to 5 in order. SetLoad treats only CC_Mode as non-CR.
    /// </summary>
    public enum EloadMode
    {
        CC_Mode = 0,
        CR_Mode,
        CP_Mode,
        CV_Mode,
        Disable,
        Others
    }

    public enum EthernetConnectionState
    {
        CONNECTED = 0,
        DISCONNECTED,
        FAILED = 2,
        Idle = 3
    }

    /// <summary>
    /// Members are used by name as the first path segment after /api/, so their spelling must match
    /// the server's routes.
    /// </summary>
    internal enum UrlAppMode
    {
        App,
        ConnectionSetup,
        TestConfiguration,
        ReportsGeneration,
        CustomAPIConfiguration,
        Results,
        Plot
    }


    #endregion
}
