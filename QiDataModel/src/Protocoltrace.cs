/*
 * Holds one packet of a protocol log as plain properties for JSON output; Newtonsoft.Json writes
 * the three enum values as their names instead of numbers.
 */
using TeldeVio;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace QiDataModel
{
    public class ProtocolTrace
    {
        public string TimeStamp { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public OriginOfPacketEnum OriginOfPacket { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public PacketTypeEnum PacketType { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public MsgType PacketSubType { get; set; }

        public string PacketDescription { get; set; }

        public string PacketDuration { get; set; }

        public int[] RawData { get; set; }
    }
}
