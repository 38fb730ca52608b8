/*
 * Enums shared by the calibration and FRAM code: calibration measurement kinds, ADC channel
 * indices, external-coil polarity, and two FRAM block-ID layouts.
 */
namespace TelroTra.SysData
{
    /// <summary>
    /// NONE is the zero default, and ADC_Channel_Calibration_Data assigns it before a real type is
    /// chosen.
    /// </summary>
    public enum CalibrationDataType
    {
        NONE,
        ADC_Current,
        ADC_Voltage,
        ADC_Celsius,
    }

    public enum ADC_Channel
    {
        /// <summary>
        /// NONE is -1, so it falls outside the zero-based channel numbering and cannot collide with
        /// a real channel index.
        /// </summary>
        NONE = -1,

        BANK1_Coil_Voltage = 0,

        BANK2_Coil_Current = 1,

        BANK3_Programmable_Gain_0_Rectified_Voltage = 2,

        BANK3_Programmable_Gain_1_Rectified_Voltage = 3,

        BANK3_Programmable_Gain_2_Rectified_Voltage = 4,

        BANK3_Rectified_Current_High_Side = 5,

        BANK4_Fixed_Gain_Rectified_voltage = 6,

        BANK4_Rectified_Current_Low_side = 7,

        BANK5_Coil_Voltage = 8,

        BANK5_Coil_Current = 9,

        BANK5_Rectified_voltage = 10,

        BANK5_Rectified_voltage_Current = 11,

        BANK5_Calibration_Voltage = 12,

        BANK5_Ambient_Temperature = 13,

        BANK5_USB2p5W_Voltage = 14,

        BANK5_USB2p5W_Current = 15,

        /// <summary>
        /// This member is separate from BANK5_Ambient_Temperature (13), so code that compares
        /// against one spelling will not match the other.
        /// </summary>
        BANK5_Ambient_Temprature = 16,

        BANK5_Coil_Temprature = 17,

        BANK6_EXT_Coil_Voltage_Plus = 18,

        BANK6_EXT_Coil_Voltage_Minus = 19,

        BANK6_EXT_Prob_COIL_Voltage = 20,

        BANK6_EXT_Coil_Current = 21,

        /// <summary>
        /// 22 and 23 are declared in reverse order, and each channel is identified by its explicit
        /// value, not by its position in the list.
        /// </summary>
        BANK6_EXT_Rectified_Current = 23,

        BANK6_EXT_Rectified_voltage = 22,

    }

    public enum EXT_Coil_Voltage
    {
        Plus,
        Minus
    }

    public enum FRAM_BLOCKID
    {
        NONE = -1, 
        SYSTEM_DETAILS = 0,
        MANUFACTURING_DETAILS = 1,
        CALIBRATION_DETAILS = 2,
        ADC_BANK1_CALIBRATION = 3,
        ADC_BANK2_CALIBRATION = 4,
        ADC_BANK3_CALIBRATION = 5,
        ADC_BANK4_CALIBRATION = 6,
        ADC_BANK5_CALIBRATION = 7,
        ADC_BANK6_CALIBRATION = 8,
        ADC_BANK7_CALIBRATION = 9,
        ADC_BANK8_CALIBRATION = 10,
        TEMPORARY_LICENSE = 11,
        QI_TPR_REWORK_INFORMATION = 12,
        CABLE_IR_DROP_CALIBRATION = 13,
        SOM_ETHERNET_SETTINGS = 14,
    }

    /// <summary>
    /// The layout matches FRAM_BLOCKID through ADC_BANK7_CALIBRATION but has no ADC_BANK8 block, so
    /// each later ID is one lower: for example, TEMPORARY_LICENSE is 10 here and 11 there.
    /// </summary>
    public enum C3_FRAM_BLOCKID
    {
        NONE = -1,
        SYSTEM_DETAILS = 0,
        MANUFACTURING_DETAILS = 1,
        CALIBRATION_DETAILS = 2,
        ADC_BANK1_CALIBRATION = 3,
        ADC_BANK2_CALIBRATION = 4,
        ADC_BANK3_CALIBRATION = 5,
        ADC_BANK4_CALIBRATION = 6,
        ADC_BANK5_CALIBRATION = 7,
        ADC_BANK6_CALIBRATION = 8,
        ADC_BANK7_CALIBRATION = 9,
        TEMPORARY_LICENSE = 10,
        QI_TPR_REWORK_INFORMATION = 11,
        CABLE_IR_DROP_CALIBRATION = 12,
        SOM_ETHERNET_SETTINGS = 13,
    }
}
