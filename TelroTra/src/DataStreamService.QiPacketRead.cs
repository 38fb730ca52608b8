using AppFrameWork;
using TeldeVio;
using System;
using System.Linq;

namespace TelroTra
{
    public partial class DataStreamService
    {
        #region "Write CCLINE Packets to the Memory location and decode info to the CClinedecodedetials File"

        /// <summary>
        /// Read CClines from Memory Location
        /// </summary>
        private bool ReadCCLineData()
        {
            // retVal is never set to true, so the result is always false.
            bool retVal = false;
            try
            {
                int iloop = 0;
                // With iRepeat at 1 the loop runs once. It breaks early when the data is rejected
                // or a stop is requested.
                int iRepeat = 1;
                while (iloop < iRepeat)
                {
                    byte[] newByteArray = m_objTester.ReadDMAData(DMAList.DMA0_QiPacketStream, "Qi-Packet Streaming DMA Read");

                    if (!m_objStreamerData.AddCClineRawData(newByteArray) || m_StopStreamer)
                        break;

                    iloop += 1;
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "DMADataFactory : ReadCCLineData() -> ", ex);

            }

            return retVal;

        }

        #endregion

        /// <summary>
        /// Decodes the queued Qi packet records and ADC words. The timer is stopped while decoding
        /// so that decodes do not overlap, then restarted. Exceptions here are ignored.
        /// </summary>
        private void DecodeQIPacketsTimerElapse(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (QIpackettimer != null)
                    QIpackettimer.Stop();
                if (m_objStreamerData.m_bEnDecode)
                {
                    m_objStreamerData.DecodeCClineData();
                }
                // The ADC words queued by the DMA readers are decoded into the data manager's
                // stores on the same tick.
                FWAppObj.FWHost.RTDataManager.OnADCDecodeTimerElapsed(source, e);
                if (QIpackettimer != null)
                    QIpackettimer.Start();
            }

            catch (Exception)
            {
            }
        }
    }
}
