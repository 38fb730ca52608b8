/*
 * Holds eight debug switches, all off by default. They select signal-strength debugging, firmware
 * write and read, and reading of packet, ADC and raw coil and rectified data.
 */
namespace C3BrowserApp.Models
{
    public class UpdateDebugData
    {
        public bool DebugSignalStrength = false;
        public bool WritetoFW = false;
        public bool ReadFromFw = false;
        public bool ReadQIpacketsDatafromFW = false;
        public bool ReadADCDatafromFW = false;
        public bool packetDecodeRawdata = false;
        public bool CoilChunkingRawData = false;
        public bool RectifiedChuckingRawData = false;
    }
}
