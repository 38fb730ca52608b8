/*
 * Reads ADC blocks from the AC and DC DMA channels and temperature readings from the controller,
 * and hands them to the real-time data manager. Each ADC reader call takes m_iDMAReadFreq blocks
 * and counts every block in m_DMACount. It then checks each block's header: bytes 0 and 1 form a
 * little-endian count, the upper nibble of byte 2 a channel tag and the lower nibble padding. The
 * reader sets its stream-empty flag only when a stop has been requested, the count is smaller than
 * the block, the tag is non-zero and the padding is zero. The worker loops end on that flag. The
 * temperature methods turn each reading into an integer byte and a hundredths byte, queue them in
 * store 1 or 2 and copy the first readings into QIHelper.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace TelroTra
{
    public partial class DataStreamService
    {
        #region "Read LSADC from Memory Locatio"


        /// <summary>
        /// Read AC ADC Data from Memory Locatio
        /// </summary>
        private void Read_DMA_AC_ADCData()
        {
            try
            {
                // Each call reads m_iDMAReadFreq blocks; with the value 1 each call of the worker
                // loop takes exactly one block.
                for (int j = 0; j < m_iDMAReadFreq; j++)
                {
                    // The blocks are sized by the controller's read.
                    byte[] byteArray = m_objTester.ReadDMAData(DMAList.DMA1_AC_ADC, "DMA1_AC_ADC");
                    // The counter is shared by the AC, DC and DMA3 readers, so the number in the
                    // log line counts blocks from every channel, not only AC.
                    m_DMACount++;
                    // The block is queued before its header is checked, so the final block that
                    // ends the stream is stored as well.
                    FWAppObj.FWHost.RTDataManager.AddRawADCData(byteArray.Length, byteArray);

                    if (m_LogRawDmaData)
                    {
                        // Logging is capped at the first 1024 bytes; a 600-byte block logs all
                        // 600, a 4096-byte block logs only 1024.
                        int ByteCount = 1024;
                        if (byteArray.Length < 1024)
                            ByteCount = byteArray.Length;
                        string data = "ACADC: DMACount :" + m_DMACount.ToString() + ": ->";
                        for (int i = 0; i < ByteCount; i++)
                        {
                            // Each byte becomes two upper-case hex digits and a comma, for example
                            // 10 becomes "0A," and 255 "FF,".
                            data += byteArray[i].ToString("X").ToUpper().PadLeft(2, '0') + ",";
                        }
                        {
                            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, data);

                        }
                    }

                    // A block shorter than three bytes makes these index reads throw; the catch
                    // below logs it and ends this call, and the worker loop calls again.
                    int int_TimeStampA = byteArray[1];
                    // Byte 0 is the low byte: bytes 0x10 and 0x02 give 0x0210 = 528.
                    int_TimeStampA = (int_TimeStampA << 8) | byteArray[0];

                    // For byte 2 = 0x30 the tag is 3 and the padding is 0, which passes both
                    // header tests below.
                    int nChTag = byteArray[2] >> 4; //because only one byte is usedfor this

                    int padding = byteArray[2] & 0x0F;

                    // The test only matters after a stop is requested. While m_StopStreamer is
                    // false no header sets the flag. With a stop pending, a 1024-byte block whose
                    // count is 528, with tag 3 and padding 0, sets it.
                    if ((int_TimeStampA < byteArray.Length) && (nChTag > 0) && (padding == 0) && (m_StopStreamer))
                    {
                        // Both the AC worker loop and the temperature worker loop test this flag.
                        // Once it is set and a stop is pending, their loop conditions turn false.
                        m_IsDMA_AC_ADCStreamEmpty = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the remaining reads of this call only; the caller's loop keeps
                // calling.
                FWAppObj.FWHost.WriteToDebugLogger(default(DebugModeType), "Read service : DMAReadContinuous_LSADC()" + ex);
            }
        }

        /// <summary>
        /// The DC counterpart of the AC reader: it uses the same header test on the DMA2 stream and
        /// sets m_IsDMA2_DC_ADCStreamEmpty, has no raw-byte logging and queues blocks with
        /// AddDCRawADCData.
        /// </summary>
        private void Read_DMA2_DC_ADCData()
        {
            try
            {
                for (int j = 0; j < m_iDMAReadFreq; j++)
                {

                    byte[] byteArray = m_objTester.ReadDMAData(DMAList.DMA2_DC_ADC, "DMA2_DC_ADC");
                    m_DMACount++;
                    FWAppObj.FWHost.RTDataManager.AddDCRawADCData(byteArray.Length, byteArray);

                    int int_TimeStampA = byteArray[1];
                    int_TimeStampA = (int_TimeStampA << 8) | byteArray[0];

                    int nChTag = byteArray[2] >> 4; //because only one byte is usedfor this

                    int padding = byteArray[2] & 0x0F;

                    if ((int_TimeStampA < byteArray.Length) && (nChTag > 0) && (padding == 0) && (m_StopStreamer))
                    {
                        m_IsDMA2_DC_ADCStreamEmpty = true;
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(default(DebugModeType), "Read service : DMAReadContinuous_LSADC()" + ex);
            }
        }

        /// <summary>
        /// Reads one DMA3 block and returns false only when the end-of-stream header is seen during
        /// a stop. It returns true otherwise, including when the read throws.
        /// </summary>
        private bool Read_DMA3_Temperature_Data()
        {
            bool retVal = true;
            try
            {
                byte[] byteArray = m_objTester.ReadDMAData(DMAList.DMA3_USB_Power, "");
                m_DMACount++;

                if (m_LogRawDmaData)
                {
                    // Unlike the AC reader, this logs the whole block with no 1024-byte cap.
                    string data = "QD : ,";
                    for (int i = 0; i < byteArray.Length; i++)
                    {
                        data += byteArray[i].ToString("X").ToUpper().PadLeft(2, '0') + ",";
                    }
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, data);
                }

                int int_TimeStampA = byteArray[1];
                int_TimeStampA = (int_TimeStampA << 8) | byteArray[0];

                int nChTag = byteArray[2] >> 4;

                int padding = byteArray[2] & 0x0F;

                if ((int_TimeStampA < byteArray.Length) && (nChTag > 0) && (padding == 0) && (m_StopStreamer))
                {
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(default(DebugModeType), "Read service : DMAReadContinuous_LSADC()" + ex);
            }
            return retVal;
        }


        /// <summary>
        /// Takes a batch of temperature readings from GetStreamTemperaturevalues. Each entry's
        /// Item2 holds the readings. When there is only one entry, its Item1 chooses the store it
        /// goes to.
        /// </summary>
        private void Read_Thermomux_Temp()
        {
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled && FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                var TempDataForMusx = m_objTester.GetStreamTemperaturevalues();
                // With two or more entries, the first goes to store 1 and the second to store 2;
                // any further entries are dropped.
                if (TempDataForMusx.Count > 1)
                {
                    List<byte> bArray = new List<byte>();
                    for (int i = 0; i < TempDataForMusx[0].Item2.Count; i++)
                    {
                        //Update and add into bytearray 1 -ambient data
                        bArray.Add((byte)TempDataForMusx[0].Item2[i]);
                        // The second byte keeps the hundredths, for example 25.5 gives the bytes
                        // 25 and 50.
                        bArray.Add((byte)((TempDataForMusx[0].Item2[i] - (int)TempDataForMusx[0].Item2[i]) * 100));
                    }
                    // The count passed is the number of readings, while the array holds two bytes
                    // per reading.
                    FWAppObj.FWHost.RTDataManager.AddTempRawData1(TempDataForMusx[0].Item2.Count, bArray.ToArray());
                    // Only the first reading of the batch is kept as the ambient value in
                    // QIHelper.
                    if (TempDataForMusx[0].Item2.Count > 0) TeldeVio.QIHelper._AMbTemp = TempDataForMusx[0].Item2[0];

                    bArray = new List<byte>();
                    for (int i = 0; i < TempDataForMusx[1].Item2.Count; i++)
                    {
                        //Update and add into bytearray 2 -coil data
                        bArray.Add((byte)TempDataForMusx[1].Item2[i]);
                        bArray.Add((byte)((TempDataForMusx[1].Item2[i] - (int)TempDataForMusx[1].Item2[i]) * 100));
                    }
                    FWAppObj.FWHost.RTDataManager.AddTempRawData2(TempDataForMusx[1].Item2.Count, bArray.ToArray());
                    if (TempDataForMusx[1].Item2.Count > 0) TeldeVio.QIHelper._Coiltemp = TempDataForMusx[1].Item2[0];
                }


                else if (TempDataForMusx.Count > 0)
                {
                    List<byte> bArray = new List<byte>();
                    for (int i = 0; i < TempDataForMusx[0].Item2.Count; i++)
                    {
                        bArray.Add((byte)TempDataForMusx[0].Item2[i]);
                        bArray.Add((byte)((TempDataForMusx[0].Item2[i] - (int)TempDataForMusx[0].Item2[i]) * 100));
                    }

                    // A single entry with Item1 of 1 or less goes to store 1, above 1 and up to 2
                    // to store 2, and above 2 it is not queued at all. In this branch the QIHelper
                    // values are not updated.
                    if (TempDataForMusx[0].Item1 <= 1)
                        FWAppObj.FWHost.RTDataManager.AddTempRawData1(TempDataForMusx[0].Item2.Count, bArray.ToArray());

                    else if (TempDataForMusx[0].Item1 <= 2)
                    {
                        bArray = new List<byte>();
                        for (int i = 0; i < TempDataForMusx[0].Item2.Count; i++)
                        {
                            bArray.Add((byte)TempDataForMusx[0].Item2[i]);
                            bArray.Add((byte)((TempDataForMusx[0].Item2[i] - (int)TempDataForMusx[0].Item2[i]) * 100));
                        }
                        FWAppObj.FWHost.RTDataManager.AddTempRawData2(TempDataForMusx[0].Item2.Count, bArray.ToArray());
                    }
                }
            }
        }
        /// <summary>
        /// Single-reading form used by the temperature worker thread. GetCurrentTempValues must
        /// return at least two numbers: the first goes to store 1 and QIHelper._AMbTemp, and the
        /// second goes to store 2 and QIHelper._Coiltemp. With fewer than two numbers nothing is
        /// queued.
        /// </summary>
        private void ReadTemoMuxSingleTemp()
        {
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled && FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                var TempDataForMusx = m_objTester.GetCurrentTempValues();
                if (TempDataForMusx.Count > 1)
                {
                    List<byte> bArray = new List<byte>();
                    //Update and add into bytearray 1 -ambient data
                    bArray.Add((byte)TempDataForMusx[0]);
                    bArray.Add((byte)((TempDataForMusx[0] - (int)TempDataForMusx[0]) * 100));
                    // Count 1 because the two bytes encode one reading.
                    FWAppObj.FWHost.RTDataManager.AddTempRawData1(1, bArray.ToArray());
                    TeldeVio.QIHelper._AMbTemp = TempDataForMusx[0];

                    //Update and add into bytearray 2 -COil data
                    bArray = new List<byte>();
                    bArray.Add((byte)TempDataForMusx[1]);
                    bArray.Add((byte)((TempDataForMusx[1] - (int)TempDataForMusx[1]) * 100));
                    TeldeVio.QIHelper._Coiltemp = TempDataForMusx[1];
                    FWAppObj.FWHost.RTDataManager.AddTempRawData2(1, bArray.ToArray());
                }

            }
        }

        #endregion
    }
}
