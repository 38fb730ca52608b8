using AppFrameWork;
using System.Collections.Generic;

namespace TelroTra
{
    /// <summary>
    /// The ADC channels to stream. Port A holds the coil side (coil voltage and current, the
    /// external coil inputs and the temperature sensors) and is streamed by the AC DMA (DMA1);
    /// port B holds the rectified side and is streamed by the DC DMA (DMA2).
    /// </summary>
    public class ADC_Configuration
    {
        public List<MeasurementChannels> PortA_Channels = new List<MeasurementChannels>();
        public List<MeasurementChannels> PortB_Channels = new List<MeasurementChannels>();

        public ADC_Configuration()
        {
        }

        public void AddChannelConfiguration(List<MeasurementChannels> channels)
        {
            if (channels == null)
                return;
            foreach (MeasurementChannels ch in channels)
            {
                List<MeasurementChannels> port = IsPortA(ch) ? PortA_Channels : PortB_Channels;
                if (!port.Contains(ch))
                    port.Add(ch);
            }
        }

        static bool IsPortA(MeasurementChannels ch)
        {
            string name = ch.ToString();
            return ch == MeasurementChannels.Coil_Voltage || ch == MeasurementChannels.Coil_Current
                || name.Contains("Coil") || name.Contains("Tmperature") || name.Contains("Temperature");
        }

        public List<MeasurementChannels> GetAllChannels()
        {
            List<MeasurementChannels> all = new List<MeasurementChannels>(PortA_Channels);
            all.AddRange(PortB_Channels);
            return all;
        }

        /// <summary>
        /// Bit n set for channel number n (channels 0-31).
        /// </summary>
        public static uint ChannelMask(List<MeasurementChannels> channels)
        {
            uint mask = 0;
            foreach (MeasurementChannels ch in channels)
                if ((int)ch >= 0 && (int)ch < 32)
                    mask |= 1u << (int)ch;
            return mask;
        }
    }
}
