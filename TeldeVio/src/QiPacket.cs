using System.Collections.Generic;
using Newtonsoft.Json;

namespace TeldeVio
{
    /// <summary>
    /// How the checksum of a packet the tester sends is formed: computed from header and payload,
    /// or taken from Chucksumvalue (to send a wrong one on purpose).
    /// </summary>
    public enum CustomChucksumMode
    {
        Calculate,
        ToOverride
    }

    /// <summary>
    /// A Qi packet the tester sends as a receiver: the delay before it (ms), header, payload and
    /// checksum, the preamble length in bits, and how it is repeated.
    /// </summary>
    public class QiPacket
    {
        public double Time;
        public byte PacketCount;
        public byte Header;
        public List<byte> payload = new List<byte>();
        public byte Chucksumvalue;
        public CustomChucksumMode ChucksumMode = CustomChucksumMode.Calculate;
        public int PreambleCount = 11;
        public int packetInd;
        public Phase_Type Phase_Type;
        public bool enableRandomPayload;
        public bool enableRandomReservedPayload;
        public bool IsRetryDisabled;

        [JsonConstructor]
        public QiPacket(double time, byte packetCount, byte header = 0, byte checksumValue = 0, bool randomPayload = false, bool randomReservedPayload = false)
        {
            Time = time;
            PacketCount = packetCount;
            Header = header;
            Chucksumvalue = checksumValue;
            enableRandomPayload = randomPayload;
            enableRandomReservedPayload = randomReservedPayload;
        }

        public QiPacket(double time, ModeFieldValues mode, byte header, byte checksumValue)
            : this(time, (byte)mode, header, checksumValue)
        {
        }
    }
}
