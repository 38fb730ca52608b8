using System;

namespace TelroTra.SysData
{
    /// <summary>
    /// System details of the controller as stored in the base board FRAM (SystemData decodes
    /// them). The licence fields are only what the FRAM holds; nothing here grants a licence.
    /// </summary>
    public class SysInfo
    {
        public int SysSerialNumber = 0;
        public string IDN = "";
        public string NAME = "";
        public int SOM_SerialNumber = 0;
        public int SOM_Revision = 0;
        public int BaseBoard_SerialNumber = 0;
        public int BaseBoard_Revision = 0;
        public int ELoad_SerialNumber = 0;
        public int ELoad_Revision = 0;
        public int NoiceBoard_Number = 0;
        public int NoiceBoard_Revision = 0;
        public int License = 0;
        public int Usage = 0;
        public int TEMP_LICENSE = 0;
        public int License_Start_Date = 0;
        public int License_Start_Month = 0;
        public int License_Start_Year = 0;
        public int License_End_Date = 0;
        public int License_End_Month = 0;
        public int License_End_Year = 0;
        public int License_LastRun_Date = 0;
        public int License_LastRun_Month = 0;
        public int License_LastRun_Year = 0;
        public DateTime Manufacturing_Date = DateTime.MinValue;
        public DateTime Calibration_Date = DateTime.MinValue;
        public DateTime Calibration_Due = DateTime.MinValue;
        public ManufacturingLocation MfrLocation = ManufacturingLocation.NONE;
    }

    /// <summary>
    /// Location code byte of the MANUFACTURING_DETAILS block; codes other than 0 are kept as
    /// their number.
    /// </summary>
    public enum ManufacturingLocation
    {
        NONE = 0,
    }

    /// <summary>
    /// Rework codes of the boards (QI_TPR_REWORK_INFORMATION block, one byte each).
    /// </summary>
    public class ReworkInformation
    {
        public int Base_Board_Rework1 = 0;
        public int Base_Board_Rework2 = 0;
        public int Base_Board_Rework3 = 0;
        public int Base_Board_Rework4 = 0;
        public int SOM_Board_Rework1 = 0;
        public int SOM_Board_Rework2 = 0;
        public int Eload_Board_Rework1 = 0;
        public int Eload_Board_Rework2 = 0;
        public int Noise_Board_Rework1 = 0;
        public int Noise_Board_Rework2 = 0;
    }

    /// <summary>
    /// Cable IR drop resistances (CABLE_IR_DROP_CALIBRATION block, two bytes each).
    /// </summary>
    public class CableIRDropCalibration
    {
        public int Cable1_VBUS_IR_Drop_Resistance = 0;
        public int Cable1_PA_CC2_IR_Drop_Resistance = 0;
        public int Cable1_PA_CC1_IR_Drop_Resistance = 0;
        public int Cable2_PB_CC1_IR_Drop_Resistance = 0;
        public int Cable2_PB_CC2_IR_Drop_Resistance = 0;
    }

    /// <summary>
    /// Blocks of a FRAM image (same numbering as FRAM_BLOCKID).
    /// </summary>
    public enum FRAM_Blocks
    {
        NONE = -1,
        SYSTEM_DETAILS = 0,
        MANUFACTURING_DETAILS = 1,
        CALIBRATION_DETAILS = 2,
        TEMPORARY_LICENSE = 11,
        QI_TPR_REWORK_INFORMATION = 12,
        CABLE_IR_DROP_CALIBRATION = 13,
    }

    /// <summary>
    /// Field tags of the FRAM sheets (first column of FramSheet rows).
    /// </summary>
    public enum FRAM_ID
    {
        NONE,
        FRAM_HEADER,
        FRAM_LENGTH,
        BLOCK_START,
        BLOCK_ID,
        BLOCK_END,
        FRAM_REVISION,
        SYSTEM_SERIAL_NUMBER,
        IDN,
        SOM_SERIAL_NUMBER,
        SOM_REVISION,
        BASEBOARD_SERIAL_NUMBER,
        BASEBOARD_REVISION,
        ELOAD_SERIAL_NUMBER,
        ELOAD_REVISION,
        NOISEBOARD_NUMBER,
        NOISEBOARD_REVISION,
        LICENSE,
        USAGE,
        MANUFACTURING_MONTH,
        MANUFACTURING_YEAR,
        MANUFACTURING_LOCATION,
        CALIBRATION_DAY,
        CALIBRATION_MONTH,
        CALIBRATION_YEAR,
        CALIBRATION_DUE_DAY,
        CALIBRATION_DUE_MONTH,
        CALIBRATION_DUE_YEAR,
        CALIBRATION_NAME,
        TEMP_LICENSE,
        LICENSE_START_DATE,
        LICENSE_START_MONTH,
        LICENSE_START_YEAR,
        LICENSE_END_DATE,
        LICENSE_END_MONTH,
        LICENSE_END_YEAR,
        LICENSE_LASTRUN_DATE,
        LICENSE_LASTRUN_MONTH,
        LICENSE_LASTRUN_YEAR,
        REWORK,
        CABLE_IR_DROP,
        RESERVED,
    }

    /// <summary>
    /// Calibration points of one ADC channel: measured value by ADC reading.
    /// </summary>
    public class ChannelBaseClass
    {
        public CalibrationDataType Type { get; set; } = CalibrationDataType.NONE;
        public System.Collections.SortedList CalData { get; set; } = new System.Collections.SortedList();

        /// <summary>
        /// A second point for the same ADC reading replaces the first.
        /// </summary>
        public void AddCalData(int adcValue, double measured)
        {
            CalData[adcValue] = measured;
        }
    }

    /// <summary>
    /// Calibration sheet of the ADC blocks; CalibOutput fills the sheet text it is given.
    /// </summary>
    public class CalibrationBlockSheet
    {
        public CalibrationBlockSheet()
        {
        }
    }
}

namespace TelroTra
{
    /// <summary>
    /// The FRAMs of the controller; the value is the board number sent with READ_FRAM.
    /// </summary>
    public enum FRAM
    {
        C3BaseBoard = 0,
        C3Eload = 1,
    }
}
