namespace TelroTra.SysData
{
    /// <summary>
    /// Default FRAM sheets read by FramReadDecoder: rows separated by '|', fields by ','
    /// (tag, address (hex), length, data type, description, mandatory). The rows follow the
    /// FRAM image layout that SystemData decodes: header 0x0A0A, image length, then blocks of
    /// 0x0A0A, block id, fields and ';'. A mandatory row of type ';' is read as one character, a
    /// mandatory row with a longer type as text of its length; other rows read 1 or 2 byte
    /// numbers, skip the 0x0A0A marker or skip 10 reserved bytes.
    /// </summary>
    public class FramSheet
    {
        /// <summary>Base board: system, manufacturing, calibration, temporary licence, rework, cable IR drop.</summary>
        public string C3Rev1Baseboard =
            "TAG,ADDRESS,LENGTH,VALUE,DESCRIPTION,MANDATORY|" +
            "FRAM_HEADER,0000,2,0A0A,FRAM header,0|" +
            "FRAM_LENGTH,0002,2,U16,Image length in bytes,0|" +
            "BLOCK_START,0004,2,0A0A,Block marker SYSTEM_DETAILS,0|" +
            "BLOCK_ID,0006,1,U8,Block id 0 (SYSTEM_DETAILS),0|" +
            "FRAM_REVISION,0007,1,U8,FRAM revision,0|" +
            "SYSTEM_SERIAL_NUMBER,0008,2,U16,System serial number,0|" +
            "IDN,000A,50,STRING,Identification string,1|" +
            "SOM_SERIAL_NUMBER,003C,2,U16,SOM serial number,0|" +
            "SOM_REVISION,003E,1,U8,SOM revision,0|" +
            "BASEBOARD_SERIAL_NUMBER,003F,2,U16,Base board serial number,0|" +
            "BASEBOARD_REVISION,0041,1,U8,Base board revision,0|" +
            "ELOAD_SERIAL_NUMBER,0042,2,U16,E-load serial number,0|" +
            "ELOAD_REVISION,0044,1,U8,E-load revision,0|" +
            "NOISEBOARD_NUMBER,0045,2,U16,Noise board number,0|" +
            "NOISEBOARD_REVISION,0047,1,U8,Noise board revision,0|" +
            "LICENSE,0048,2,U16,Licence bits,0|" +
            "USAGE,004A,2,U16,Usage,0|" +
            "BLOCK_END,004C,1,;,Block end,1|" +
            "BLOCK_START,004D,2,0A0A,Block marker MANUFACTURING_DETAILS,0|" +
            "BLOCK_ID,004F,1,U8,Block id 1 (MANUFACTURING_DETAILS),0|" +
            "MANUFACTURING_MONTH,0050,1,U8,Month,0|" +
            "MANUFACTURING_YEAR,0051,2,U16,Year,0|" +
            "MANUFACTURING_LOCATION,0053,1,U8,Location code,0|" +
            "BLOCK_END,0054,1,;,Block end,1|" +
            "BLOCK_START,0055,2,0A0A,Block marker CALIBRATION_DETAILS,0|" +
            "BLOCK_ID,0057,1,U8,Block id 2 (CALIBRATION_DETAILS),0|" +
            "CALIBRATION_DAY,0058,1,U8,Calibration day,0|" +
            "CALIBRATION_MONTH,0059,1,U8,Calibration month,0|" +
            "CALIBRATION_YEAR,005A,2,U16,Calibration year,0|" +
            "CALIBRATION_DUE_DAY,005C,1,U8,Due day,0|" +
            "CALIBRATION_DUE_MONTH,005D,1,U8,Due month,0|" +
            "CALIBRATION_DUE_YEAR,005E,2,U16,Due year,0|" +
            "CALIBRATION_NAME,0060,20,STRING,Calibrated by,1|" +
            "BLOCK_END,0074,1,;,Block end,1|" +
            "BLOCK_START,0075,2,0A0A,Block marker TEMPORARY_LICENSE,0|" +
            "BLOCK_ID,0077,1,U8,Block id 11 (TEMPORARY_LICENSE),0|" +
            "TEMP_LICENSE,0078,2,U16,Temporary licence bits,0|" +
            "LICENSE_START_DATE,007A,1,U8,Licence start day,0|" +
            "LICENSE_START_MONTH,007B,1,U8,Licence start month,0|" +
            "LICENSE_START_YEAR,007C,2,U16,Licence start year,0|" +
            "LICENSE_END_DATE,007E,1,U8,Licence end day,0|" +
            "LICENSE_END_MONTH,007F,1,U8,Licence end month,0|" +
            "LICENSE_END_YEAR,0080,2,U16,Licence end year,0|" +
            "LICENSE_LASTRUN_DATE,0082,1,U8,Licence lastrun day,0|" +
            "LICENSE_LASTRUN_MONTH,0083,1,U8,Licence lastrun month,0|" +
            "LICENSE_LASTRUN_YEAR,0084,2,U16,Licence lastrun year,0|" +
            "RESERVED,0086,10,RESERVED,Reserved,0|" +
            "RESERVED,0090,10,RESERVED,Reserved,0|" +
            "BLOCK_END,009A,1,;,Block end,1|" +
            "BLOCK_START,009B,2,0A0A,Block marker QI_TPR_REWORK_INFORMATION,0|" +
            "BLOCK_ID,009D,1,U8,Block id 12 (QI_TPR_REWORK_INFORMATION),0|" +
            "REWORK,009E,1,U8,Rework code 1,0|" +
            "REWORK,009F,1,U8,Rework code 2,0|" +
            "REWORK,00A0,1,U8,Rework code 3,0|" +
            "REWORK,00A1,1,U8,Rework code 4,0|" +
            "REWORK,00A2,1,U8,Rework code 5,0|" +
            "REWORK,00A3,1,U8,Rework code 6,0|" +
            "REWORK,00A4,1,U8,Rework code 7,0|" +
            "REWORK,00A5,1,U8,Rework code 8,0|" +
            "REWORK,00A6,1,U8,Rework code 9,0|" +
            "REWORK,00A7,1,U8,Rework code 10,0|" +
            "RESERVED,00A8,10,RESERVED,Reserved,0|" +
            "RESERVED,00B2,10,RESERVED,Reserved,0|" +
            "BLOCK_END,00BC,1,;,Block end,1|" +
            "BLOCK_START,00BD,2,0A0A,Block marker CABLE_IR_DROP_CALIBRATION,0|" +
            "BLOCK_ID,00BF,1,U8,Block id 13 (CABLE_IR_DROP_CALIBRATION),0|" +
            "CABLE_IR_DROP,00C0,2,U16,Cable IR drop 1,0|" +
            "CABLE_IR_DROP,00C2,2,U16,Cable IR drop 2,0|" +
            "CABLE_IR_DROP,00C4,2,U16,Cable IR drop 3,0|" +
            "CABLE_IR_DROP,00C6,2,U16,Cable IR drop 4,0|" +
            "CABLE_IR_DROP,00C8,2,U16,Cable IR drop 5,0|" +
            "CABLE_IR_DROP,00CA,2,U16,Cable IR drop 6,0|" +
            "RESERVED,00CC,10,RESERVED,Reserved,0|" +
            "RESERVED,00D6,10,RESERVED,Reserved,0|" +
            "BLOCK_END,00E0,1,;,Block end,1";

        /// <summary>E-load: system, manufacturing and calibration blocks.</summary>
        public string C3Re1EloadTemp =
            "TAG,ADDRESS,LENGTH,VALUE,DESCRIPTION,MANDATORY|" +
            "FRAM_HEADER,0000,2,0A0A,FRAM header,0|" +
            "FRAM_LENGTH,0002,2,U16,Image length in bytes,0|" +
            "BLOCK_START,0004,2,0A0A,Block marker SYSTEM_DETAILS,0|" +
            "BLOCK_ID,0006,1,U8,Block id 0 (SYSTEM_DETAILS),0|" +
            "FRAM_REVISION,0007,1,U8,FRAM revision,0|" +
            "SYSTEM_SERIAL_NUMBER,0008,2,U16,System serial number,0|" +
            "IDN,000A,50,STRING,Identification string,1|" +
            "SOM_SERIAL_NUMBER,003C,2,U16,SOM serial number,0|" +
            "SOM_REVISION,003E,1,U8,SOM revision,0|" +
            "BASEBOARD_SERIAL_NUMBER,003F,2,U16,Base board serial number,0|" +
            "BASEBOARD_REVISION,0041,1,U8,Base board revision,0|" +
            "ELOAD_SERIAL_NUMBER,0042,2,U16,E-load serial number,0|" +
            "ELOAD_REVISION,0044,1,U8,E-load revision,0|" +
            "NOISEBOARD_NUMBER,0045,2,U16,Noise board number,0|" +
            "NOISEBOARD_REVISION,0047,1,U8,Noise board revision,0|" +
            "LICENSE,0048,2,U16,Licence bits,0|" +
            "USAGE,004A,2,U16,Usage,0|" +
            "BLOCK_END,004C,1,;,Block end,1|" +
            "BLOCK_START,004D,2,0A0A,Block marker MANUFACTURING_DETAILS,0|" +
            "BLOCK_ID,004F,1,U8,Block id 1 (MANUFACTURING_DETAILS),0|" +
            "MANUFACTURING_MONTH,0050,1,U8,Month,0|" +
            "MANUFACTURING_YEAR,0051,2,U16,Year,0|" +
            "MANUFACTURING_LOCATION,0053,1,U8,Location code,0|" +
            "BLOCK_END,0054,1,;,Block end,1|" +
            "BLOCK_START,0055,2,0A0A,Block marker CALIBRATION_DETAILS,0|" +
            "BLOCK_ID,0057,1,U8,Block id 2 (CALIBRATION_DETAILS),0|" +
            "CALIBRATION_DAY,0058,1,U8,Calibration day,0|" +
            "CALIBRATION_MONTH,0059,1,U8,Calibration month,0|" +
            "CALIBRATION_YEAR,005A,2,U16,Calibration year,0|" +
            "CALIBRATION_DUE_DAY,005C,1,U8,Due day,0|" +
            "CALIBRATION_DUE_MONTH,005D,1,U8,Due month,0|" +
            "CALIBRATION_DUE_YEAR,005E,2,U16,Due year,0|" +
            "CALIBRATION_NAME,0060,20,STRING,Calibrated by,1|" +
            "BLOCK_END,0074,1,;,Block end,1";
    }
}
