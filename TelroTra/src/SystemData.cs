/*
 * Decodes a byte image read from FRAM through CalibHelper into system, manufacturing, calibration,
 * licence, rework, cable IR-drop and ADC calibration data. LoadSysDataFromFRAM checks a header and
 * then calls DecodeBlock repeatedly. Each block starts with the two-byte marker 2570 (bytes 10,
 * 10), then a one-byte block ID, then fixed-layout fields. All readers share m_ReadOffset, the
 * index of the last byte consumed, and move it forward as they read, so the order of the reader
 * calls is the byte layout. Multi-byte integers are little-endian.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AppFrameWork;
using TelroTra.SysData.Data;

namespace TelroTra
{
    public class SystemData
    {
        private int m_FRAMRev = 0;

        /// <summary>
        /// Multiplier for reserved padding: blocks skip RESERVED * 2 = 20 or RESERVED * 3 = 30
        /// bytes.
        /// </summary>
        private int RESERVED = 10;

        private SysData.SysInfo m_SysData = null;
        public SysData.SysInfo Systemdata { get { return m_SysData; } }
        public SysData.ReworkInformation ReworkInformation { get; set; }
        /// <summary>
        /// The image being decoded, replaced on each load. _Rawdata returns this list object
        /// itself.
        /// </summary>
        private List<Byte> m_RawData = null;
        public List<Byte> _Rawdata { get { return m_RawData; } }

        /// <summary>
        /// Index of the last byte consumed. A value of -1 means nothing has been read, so the next
        /// reader starts at index 0.
        /// </summary>
        private int m_ReadOffset = 0;

        private List<byte> m_RawDataTemp = null;

        public int FRAMRev
        {
            get { return m_FRAMRev; }
            set { m_FRAMRev = value; }
        }
        /// <summary>
        /// Set true once the header marker and length check pass, even if a later block fails.
        /// </summary>
        public bool IsFramDataRead = false;
        /// <summary>
        /// Keyed by channel and filled by DecodeADCCalibrationData. Only the constructor creates
        /// it, so on a reload an existing channel keeps its earlier entry and the duplicate Add is
        /// logged.
        /// </summary>
        public Dictionary<SysData.ADC_Channel, ADC_Channel_Calibration_Data> ADC_BANK_CalData;
        public SysData.CableIRDropCalibration CableIRDropCalibration;
        private CalibHelper mFramData;

        public SystemData()
        {
            m_SysData = new SysData.SysInfo();
            m_RawData = new List<byte>();
            m_RawDataTemp = new List<byte>();
            ADC_BANK_CalData = new Dictionary<SysData.ADC_Channel, ADC_Channel_Calibration_Data>();
            m_ReadOffset = 0;
            ReworkInformation = new SysData.ReworkInformation();
            CableIRDropCalibration = new SysData.CableIRDropCalibration();
            mFramData = new CalibHelper();
        }

        /// <summary>
        /// Returns true when decoding reached a block that stopped the loop. Returns false when the
        /// header check fails or when an exception escapes here, because Continue is then still
        /// true.
        /// </summary>
        public bool LoadSysDataFromFRAM()
        {
            m_RawData.Clear();
            bool Continue = true;
            try
            {
                m_RawData = mFramData.GetFRAMdata(FRAM.C3BaseBoard);
                // Set to -1 so the header read takes bytes 0 and 1.
                m_ReadOffset = -1;

                // Example: an image starting 0A 0A 5D 00 gives start 0x0A0A = 2570 and length
                // 0x005D = 93, which must equal the image's byte count.
                int start = Get2ByteInt();
                if (start != 2570)
                {
                    return false;
                }

                int length = Get2ByteInt();
                if (length != m_RawData.Count)
                {
                    IsFramDataRead = false;
                    return false;
                }
                IsFramDataRead = true;
                int blockEnd = 0;
                // DecodeBlock receives the cursor as its start, so each search for a block begins
                // at the first unread byte. The loop ends when a block returns false.
                do
                {
                    Continue = DecodeBlock(m_ReadOffset, ref blockEnd);
                }
                while (Continue);
            }
            catch (Exception ex)
            {
                // Logs the whole image as hex alongside the exception, so the failing bytes can be
                // traced.
                string srBytes = BitConverter.ToString(m_RawData.ToArray());
                srBytes = srBytes.Replace("-", " 0x");
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "CalibHelper: GetFRAMdata() -> " + ex + " Raw data -: " + srBytes);
            }
            return !Continue;
        }

        /// <summary>
        /// Copies up to length bytes after the cursor, advancing the cursor one byte at a time. If
        /// the image ends early, the rest of the buffer stays zero. NUL characters are removed
        /// after UTF-8 decoding, so a 20-byte field holding ABC and 17 zero bytes yields "ABC" and
        /// moves the cursor 20. A failure returns a single space.
        /// </summary>
        private string ConvertString(int startOffset, int length)
        {
            string text = " ";
            byte[] buffer = new byte[length];
            int index = 0;
            try
            {
                for (int offset = m_ReadOffset + 1; offset < m_RawData.Count && index < length; offset++, index++)
                {
                    m_ReadOffset++;
                    buffer[index] = m_RawData[offset];
                }
                text = Encoding.UTF8.GetString(buffer, 0, buffer.Length).Replace("\0", "");
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "C2SystemData : ConvertString()" + ex);
            }
            return text;
        }

        /// <summary>
        /// Reads the two bytes after the cursor, low byte first, and leaves the cursor on the
        /// second byte: 34 12 gives 0x1234 = 4660. If a byte lies past the end, the cursor moves
        /// only one, the error is logged and 0 is returned, so callers never see the exception.
        /// </summary>
        private int Get2ByteInt()
        {
            m_ReadOffset++;
            int value = 0;
            try
            {
                value = (m_RawData[m_ReadOffset + 1] << 8) + m_RawData[m_ReadOffset];
                m_ReadOffset++;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "C2SystemData : Get2ByteInt()" + ex);
            }
            return value;
        }

        /// <summary>
        /// Advances the cursor even when the new index is past the end, then logs and returns 0.
        /// </summary>
        private int Get1ByteInt()
        {
            int value = 0;
            try
            {
                m_ReadOffset++;
                value = m_RawData[m_ReadOffset];
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "C2SystemData : Get1ByteInt()" + ex);
            }
            return value;
        }

        /// <summary>
        /// Reads six 2-byte values, 12 bytes, in fixed order. Always returns true, because the
        /// readers absorb their own errors.
        /// </summary>
        private bool DecodeCableIRDrop()
        {
            bool result = true;
            try
            {
                CableIRDropCalibration.Cable1_VBUS_IR_Drop_Resistance = Get2ByteInt();
                CableIRDropCalibration.Cable1_PA_CC2_IR_Drop_Resistance = Get2ByteInt();
                CableIRDropCalibration.Cable1_PA_CC1_IR_Drop_Resistance = Get2ByteInt();
                CableIRDropCalibration.Cable2_PB_CC1_IR_Drop_Resistance = Get2ByteInt();
                CableIRDropCalibration.Cable2_PB_CC2_IR_Drop_Resistance = Get2ByteInt();
                CableIRDropCalibration.Cable2_PB_CC1_IR_Drop_Resistance = Get2ByteInt();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "C2SystemData : DecodeCableIRDrop()" + ex);
            }
            return result;
        }

        /// <summary>
        /// Reads ten 1-byte rework values in fixed order, 10 bytes. Always returns true.
        /// </summary>
        private bool DecodeReworkInformation()
        {
            bool result = true;
            try
            {
                ReworkInformation.Base_Board_Rework1 = Get1ByteInt();
                ReworkInformation.Base_Board_Rework2 = Get1ByteInt();
                ReworkInformation.Base_Board_Rework3 = Get1ByteInt();
                ReworkInformation.Base_Board_Rework4 = Get1ByteInt();
                ReworkInformation.SOM_Board_Rework1 = Get1ByteInt();
                ReworkInformation.SOM_Board_Rework2 = Get1ByteInt();
                ReworkInformation.Eload_Board_Rework1 = Get1ByteInt();
                ReworkInformation.Eload_Board_Rework2 = Get1ByteInt();
                ReworkInformation.Noise_Board_Rework1 = Get1ByteInt();
                ReworkInformation.Noise_Board_Rework2 = Get1ByteInt();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "C2SystemData : DecodeC2ReworkInformation()" + ex);
            }
            return result;
        }

        /// <summary>
        /// Decodes one entry: a bank index byte, a channel byte and a type letter ('A', 'V' or
        /// 'C'). Then come 4-byte points of measured value and ADC reading until the byte after the
        /// cursor is ';'. Example: 01 02 56 10 00 20 00 3B gives a voltage entry for channel 2 with
        /// one point, measured 16, ADC 32.
        /// </summary>
        private bool DecodeADCCalibrationData()
        {
            bool result = true;
            try
            {
                int bankIndex = Get1ByteInt();
                int channel = Get1ByteInt();
                int dataType = Get1ByteInt();
                ADC_Channel_Calibration_Data calData = new ADC_Channel_Calibration_Data();
                if (dataType == 'A')
                {
                    calData.Type = SysData.CalibrationDataType.ADC_Current;
                }
                else if (dataType == 'V')
                {
                    calData.Type = SysData.CalibrationDataType.ADC_Voltage;
                }
                else if (dataType == 'C')
                {
                    calData.Type = SysData.CalibrationDataType.ADC_Celsius;
                }
                else
                {
                    calData.Type = SysData.CalibrationDataType.NONE;
                    // An unknown letter ends the bank loop in DecodeBlock. The three header bytes
                    // are already consumed and nothing is stored.
                    return false;
                }

                // offset only bounds the number of iterations; the reads themselves move
                // m_ReadOffset.
                for (int offset = m_ReadOffset; offset < m_RawData.Count; offset++)
                {
                    double measured = Get2ByteInt();
                    int adcValue = Get2ByteInt();
                    calData.AddCalData(adcValue, measured);
                    if (m_RawData[m_ReadOffset + 1] == ';')
                    {
                        m_ReadOffset++;
                        break;
                    }
                }
                calData.ADC_Channel = (SysData.ADC_Channel)channel;
                // A channel already in the dictionary makes Add throw. That is logged, and the
                // method still returns true.
                ADC_BANK_CalData.Add(calData.ADC_Channel, calData);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "C2SystemData : DecodeADCCalibrationData()" + ex);
            }
            return result;
        }

        /// <summary>
        /// Finds the next block marker, reads the block ID and decodes that layout, leaving
        /// blockEnd at the last byte consumed. Returns true when another block should be tried.
        /// </summary>
        private bool DecodeBlock(int start, ref int blockEnd)
        {
            bool Continue = true;
            try
            {
                if (start > m_RawData.Count)
                {
                    Continue = false;
                }

                SysData.FRAM_BLOCKID blockId = SysData.FRAM_BLOCKID.NONE;
                int dataLength = m_RawData.Count;
                bool found = false;
                do
                {
                    // On a match the cursor is set to start, so Get2ByteInt next reads start + 1
                    // and start + 2, the marker itself. Without a match the cursor is not moved
                    // and the marker check below fails.
                    if (m_RawData[start + 1] == 10 && m_RawData[start + 2] == 10)
                    {
                        found = true;
                        m_ReadOffset = start;
                    }
                    else
                    {
                        start++;
                    }
                }
                while (!found && start < m_RawData.Count - 1);

                int blockStart = Get2ByteInt();
                if (blockStart != 2570)
                {
                    return false;
                }

                // One byte selects the layout. Continue is reset so that each case decides whether
                // decoding goes on.
                blockId = (SysData.FRAM_BLOCKID)Get1ByteInt();
                Continue = false;
                bool blockFinished = false;
                bool decoded = false;
                switch (blockId)
                {
                    // Ends decoding and marks the whole image as consumed.
                    case SysData.FRAM_BLOCKID.NONE:
                        Continue = false;
                        blockEnd = m_RawData.Count;
                        break;

                    // Layout of 69 bytes: FRAM revision 1, system serial 2, IDN text 50, then
                    // serial 2 and revision 1 for each of four boards, then licence 2 and usage 2.
                    // A trailing ';' is consumed when present.
                    case SysData.FRAM_BLOCKID.SYSTEM_DETAILS:
                        // blockEnd still holds the previous block's end, so this only requires the
                        // image to extend past it.
                        if (m_RawData.Count > blockEnd)
                        {
                            m_FRAMRev = Get1ByteInt();
                            m_SysData.SysSerialNumber = Get2ByteInt();
                            m_SysData.IDN = ConvertString(dataLength, 50);
                            m_SysData.SOM_SerialNumber = Get2ByteInt();
                            m_SysData.SOM_Revision = Get1ByteInt();
                            m_SysData.BaseBoard_SerialNumber = Get2ByteInt();
                            m_SysData.BaseBoard_Revision = Get1ByteInt();
                            m_SysData.ELoad_SerialNumber = Get2ByteInt();
                            m_SysData.ELoad_Revision = Get1ByteInt();
                            m_SysData.NoiceBoard_Number = Get2ByteInt();
                            m_SysData.NoiceBoard_Revision = Get1ByteInt();
                            m_SysData.License = Get2ByteInt();
                            m_SysData.Usage = Get2ByteInt();
                            if (m_RawData[m_ReadOffset + 1] == ';')
                            {
                                m_ReadOffset++;
                            }
                            blockEnd = m_ReadOffset;
                            Continue = true;
                        }
                        else
                        {
                            Continue = false;
                        }
                        break;

                    case SysData.FRAM_BLOCKID.MANUFACTURING_DETAILS:
                        if (m_RawData.Count > blockEnd)
                        {
                            // Month 1 byte, year 2 bytes, location 1 byte; the day is fixed at 1.
                            // A month outside 1 to 12 makes DateTime throw, which stops decoding.
                            int month = Get1ByteInt();
                            int year = Get2ByteInt();
                            m_SysData.Manufacturing_Date = new DateTime(year, month, 1);
                            m_SysData.MfrLocation = (SysData.ManufacturingLocation)Get1ByteInt();
                            if (m_RawData[m_ReadOffset + 1] == ';')
                            {
                                m_ReadOffset++;
                            }
                            blockEnd = m_ReadOffset;
                            Continue = true;
                        }
                        else
                        {
                            Continue = false;
                        }
                        break;

                    case SysData.FRAM_BLOCKID.CALIBRATION_DETAILS:
                        // Overwrites the previous end, so this block needs an image longer than 92
                        // bytes wherever it starts.
                        blockEnd = 92;
                        if (m_RawData.Count > blockEnd)
                        {
                            // Two dates, each day 1 byte, month 1 byte and year 2 bytes, then a
                            // 20-byte name: 28 bytes in all.
                            int day = Get1ByteInt();
                            int month = Get1ByteInt();
                            int year = Get2ByteInt();
                            m_SysData.Calibration_Date = new DateTime(year, month, day);
                            day = Get1ByteInt();
                            month = Get1ByteInt();
                            year = Get2ByteInt();
                            m_SysData.Calibration_Due = new DateTime(year, month, day);
                            m_SysData.NAME = ConvertString(dataLength, 20);
                            if (m_RawData[m_ReadOffset + 1] == ';')
                            {
                                m_ReadOffset++;
                            }
                            blockEnd = m_ReadOffset;
                            Continue = true;
                        }
                        else
                        {
                            Continue = false;
                        }
                        break;

                    case SysData.FRAM_BLOCKID.ADC_BANK1_CALIBRATION:
                    case SysData.FRAM_BLOCKID.ADC_BANK2_CALIBRATION:
                    case SysData.FRAM_BLOCKID.ADC_BANK3_CALIBRATION:
                    case SysData.FRAM_BLOCKID.ADC_BANK4_CALIBRATION:
                    case SysData.FRAM_BLOCKID.ADC_BANK5_CALIBRATION:
                    case SysData.FRAM_BLOCKID.ADC_BANK6_CALIBRATION:
                    case SysData.FRAM_BLOCKID.ADC_BANK7_CALIBRATION:
                    case SysData.FRAM_BLOCKID.ADC_BANK8_CALIBRATION:
                        // Entries repeat until one has an unknown type, or the bytes at cursor +
                        // 32 and cursor + 33 are both 10. Those two bytes are the next marker,
                        // lying after the RESERVED * 3 + 1 = 31 bytes skipped below. Continue is
                        // true either way.
                        blockFinished = false;
                        decoded = false;
                        do
                        {
                            decoded = DecodeADCCalibrationData();
                            blockFinished = m_RawData[m_ReadOffset + RESERVED * 3 + 2] == 10 && m_RawData[m_ReadOffset + RESERVED * 3 + 3] == 10;
                        }
                        while (decoded && !blockFinished);
                        // Leaves the cursor just before the next marker, so the next DecodeBlock
                        // scan finds it immediately.
                        m_ReadOffset += RESERVED * 3 + 1;
                        blockEnd = m_ReadOffset;
                        Continue = true;
                        break;

                    case SysData.FRAM_BLOCKID.TEMPORARY_LICENSE:
                        if (m_RawData.Count > blockEnd)
                        {
                            // Licence value 2 bytes, then start, end and last-run dates of day 1,
                            // month 1 and year 2 bytes each: 14 bytes. After them come 20 reserved
                            // bytes and an optional ';'.
                            m_SysData.TEMP_LICENSE = Get2ByteInt();
                            m_SysData.License_Start_Date = Get1ByteInt();
                            m_SysData.License_Start_Month = Get1ByteInt();
                            m_SysData.License_Start_Year = Get2ByteInt();
                            m_SysData.License_End_Date = Get1ByteInt();
                            m_SysData.License_End_Month = Get1ByteInt();
                            m_SysData.License_End_Year = Get2ByteInt();
                            m_SysData.License_LastRun_Date = Get1ByteInt();
                            m_SysData.License_LastRun_Month = Get1ByteInt();
                            m_SysData.License_LastRun_Year = Get2ByteInt();
                            m_ReadOffset += RESERVED * 2;
                            if (m_RawData[m_ReadOffset + 1] == ';')
                            {
                                m_ReadOffset++;
                            }
                            blockEnd = m_ReadOffset;
                            Continue = true;
                        }
                        else
                        {
                            Continue = false;
                        }
                        break;

                    case SysData.FRAM_BLOCKID.QI_TPR_REWORK_INFORMATION:
                        // Unlike the blocks above, decoding continues after this one only if the
                        // byte after the 20 reserved bytes is ';'.
                        DecodeReworkInformation();
                        m_ReadOffset += RESERVED * 2;
                        if (m_RawData[m_ReadOffset + 1] == ';')
                        {
                            m_ReadOffset++;
                            Continue = true;
                        }
                        blockEnd = m_ReadOffset;
                        break;

                    case SysData.FRAM_BLOCKID.CABLE_IR_DROP_CALIBRATION:
                        // Same rule as the rework block: 12 data bytes, 20 reserved bytes, and
                        // decoding goes on only when ';' follows.
                        DecodeCableIRDrop();
                        m_ReadOffset += RESERVED * 2;
                        if (m_RawData[m_ReadOffset + 1] == ';')
                        {
                            m_ReadOffset++;
                            Continue = true;
                        }
                        blockEnd = m_ReadOffset;
                        break;
                }
            }
            catch (Exception ex)
            {
                // A read past the end of the image (no further block marker) ends decoding too.
                Continue = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "C2SystemData : DecodeBlock()" + ex);
            }
            return Continue;
        }
    } //SystemData
}
