/*
 * Byte values for DSR response codes, from NACK through ACK.
 */
using System.Windows.Forms;

namespace TeldeVio
{
    public enum DSR_Fields
    {
        DSR_NACK = 0x00,
        DSR_POLL = 0x33,
        DSR_ND = 0x55,
        DSR_ACK = 0xFF
    }
}
