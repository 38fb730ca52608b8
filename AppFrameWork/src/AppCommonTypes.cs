/*
 * Declares the enumerations shared across the framework: device capabilities, DUT and cable
 * selections, ADC channel indexes and hardware licences. None of them carries behavior. Several
 * members have DescriptionAttribute text that differs from the member name, so code that shows the
 * description and code that uses ToString() will produce different strings. Members without
 * explicit values are numbered from 0 in declaration order. An uninitialized field of any of these
 * types except C2_hardwareLicense therefore holds its first member, not a Not_Set or Unknown
 * member where one exists.
 */
using System.ComponentModel;

namespace AppFrameWork

{
    #region ChangeStatus

    public enum VifValueSource
    {
        VifFileInput,
        DeviceReturnedInput

    }

    /// <summary>
    /// Device type supports for the Device Capabilities.
    /// </summary>
    public enum DPALtModeDeviceCaps
    {
        UFP_Source = 0,
        UFP_Sink = 1,
        DFP_Source = 2,
        DFP_Sink = 3

    }

    /// <summary>
    /// Device type indicates the Device is Source or sink.
    /// </summary>
    public enum DPAltModeDeviceType
    {
        DP_Source = 0,
        DP_Sink = 1

    }

    /// <summary>
    /// Type C sink adaptor: DP or non-DP adaptor.
    /// </summary>
    public enum DPAltModeSinkType
    {
        TypeC_DP_Adaptor = 0,
        TypeC_Non_DP_Adaptor = 1
    }

    #endregion ChangeStatus

    /// <summary>
    /// Noise type: Two Tone or Square Wave
    /// </summary>
    public enum PD2NoiseType
    {
        [Description("Two Tone Noise")]
        Two_Tone,
        [Description("Square Wave Noise")]
        Square_Wave

    }

    public enum PortCount
    {
        Single_Port,
        Two_Port,
        Unknown
    }

    /// <summary>
    /// PortCount and QC3PortEnum describe the same choice, and QC3PortEnum's Description strings
    /// match PortCount's member names rather than its own.
    /// </summary>
    public enum QC3PortEnum
    {
        [Description("Single_Port")]
        _1_port,
        [Description("Two_Port")]
        _2_port,
        Unknown
    }

    /// <summary>
    /// QC 4 DUT type selection
    /// </summary>
    public enum QC4DUTTypeEnum
    {
        /// <summary>
        /// Not_Set is declared last, so an unassigned QC4DUTTypeEnum reads as QC4, not Not_Set.
        /// </summary>
        QC4,
        QC4Plus,
        Not_Set

    }

    /// <summary>
    /// PD Supported or not selection for QC
    /// </summary>
    public enum QCDUTSuppots
    {
        [Description("Non-PD")]
        Non_PD_Mode,
        [Description("PD")]
        PD_Mode,
        Unknown
    }

    /// <summary>
    /// QC3 DUT type selection
    /// </summary>
    public enum QCDUTtype
    {
        [Description("Power_Adaptor")]
        Power_Adaptor,
        [Description("Power_bank")]
        Power_bank,
        Unknown
    }

    /// <summary>
    /// QC legacy DUT type selection
    /// </summary>
    public enum QCLegacy_DUT_Type
    {
        /// <summary>
        /// Descriptions differ from the names for QC2_QC3 ("QC2_3") and QC4plus ("QC4Plus"), so a
        /// lookup by description must use those exact strings.
        /// </summary>
        [Description("QC2")]
        QC2,
        [Description("QC2_3")]
        QC2_QC3,
        [Description("QC4Plus")]
        QC4plus,
        Others

    }

    public enum QCconnectorType
    {
        [Description("TypeA_TypeC")]
        TypeA_TypeC,
        [Description("TypeC_TypeC")]
        TypeC_TypeC,
        Others
    }

    public enum TBTDeviceType
    {
        Host,
        Device,
        Other
    }

    public enum TBTPoweredtype
    {
        Self_Powered,
        Bus_Powered,
        Unknown
    }

    /// <summary>
    /// CC Cable selection
    /// </summary>
    public enum TestCable
    {
        [Description("BRIVATRA-SPL Cable")]
        BRIVATRA_SPL_CABLE,
        [Description("Type-C Cable")]
        TYPE_C_CABLE,
        [Description("No Cable")]
        NO_CABLE,
        [Description("Captive Cable")]
        CAPTIVE_CABLE,
        /// <summary>
        /// Not_Set is declared last, so an unassigned TestCable reads as BRIVATRA_SPL_CABLE.
        /// </summary>
        [Description("Not Set")]
        Not_Set

    }

    #region UserInput

    public enum VconnVoltage
    {
        /// <summary>
        /// The members run 5.75, 2.75, 4.25, 4.75 V in declaration order, so their numeric values 0
        /// to 3 do not rank the voltages.
        /// </summary>
        _5_75V, _2_75V, _4_25V, _4_75V
    }

    #endregion UserInput

    #region LSADC Channels

    public enum LSADC_Channel
    {
        PORTA_VBUS_CURRENT,    //0
        PORTA_CC2_CURRENT,     //1 
        PORTA_CC1_CURRENT,     //2
        PORTA_VBUS_VOLTAGE,    //3
        PORTA_CC2_VOLTAGE,     //4
        PORTA_CC1_VOLTAGE,     //5
        PORTA_D_PLUS,     //6
        PORTA_D_MINUS,     //7
        /// <summary>
        /// This member has no index comment but takes 8 by position, which keeps the comments from
        /// 9 onward correct; inserting or removing any member above shifts every later implicit
        /// value.
        /// </summary>
        PORTA_D_PLUS_CURRENT,
        PortB_VBUS_CURRENT,    //9
        PortB_CC2_CURRENT,     //10 
        PortB_CC1_CURRENT,     //11
        PortB_VBUS_VOLTAGE,    //12
        PortB_CC2_VOLTAGE,     //13
        PortB_CC1_VOLTAGE,     //14
        PORTA_QC_D_PLUS_CURRENT_FUNC_TEST,       //15
        PortB_RES,    //16
        PortB_TEST,   //17
        P3_CH0,         //18
        P3_CH1, //19
        P3_CH2,
        P3_CH3,
        P3_CH4,
        P3_CH5,
        P3_CH6,
        P3_CH7,
        /// <summary>
        /// NONE follows P3_CH7 (25) and so has value 26.
        /// </summary>
        NONE,
        /// <summary>
        /// HSADC_CCLine is set to 40 explicitly, which leaves 27 to 39 unnamed; a member added
        /// after it would take 41.
        /// </summary>
        HSADC_CCLine = 40

    }

    #endregion LSADC Channels

    public enum C2_hardwareLicense
    {
        /// <summary>
        /// The values are explicit and skip 0 and 2, so default(C2_hardwareLicense) and a cast of 2
        /// give unnamed values for which Enum.IsDefined returns false.
        /// </summary>
        [Description("Qi-V1.2.4_BPP")]
        QI_V1_2_4_BPP = 1,
        [Description("Qi-V1.3_BPP")]
        QI_V1_3_BPP = 3,
        [Description("Qi-V1.3_EPP5")]
        QI_V1_3_EPP5 = 4,
        [Description("Qi-V1.3_EPP")]
        QI_V1_3_EPP = 5,
        NONE = 6,
        C2_IC_UNKNOWN = 7
    }
}
