/*
 * Translates a MsgType into a power-of-two flag value through one ordered chain of equality checks
 * in GetPicoScopepacketindex. The class holds no state, so the method gives the same result on any
 * instance and in any call order.
 */
using TeldeVio;

namespace TelroTra
{
    public class Helper
    {
        public Helper()
        {
        }
        /// <summary>
        /// Returns the flag for msgType, or 0 when no branch matches. Values run 1, 2, 4 and so on
        /// up to 4294967296 (2 to the 32nd), which is why the result is a long: 2147483648 and
        /// 4294967296 do not fit in an int.
        /// </summary>
        public long GetPicoScopepacketindex(MsgType msgType)
        {
            // Stays 0 for any message type not listed below, and every mapped value is nonzero, so
            // callers can tell an unrecognised type from a mapped one.
            long retVal = 0;

            // Branches are tested top to bottom and stop at the first match. Some conditions
            // compare against raw numeric casts of MsgType, either beside a named member so both
            // share one bit, or alone so the cast gets its own bit. Example: VBUS_ANALOG fails
            // every earlier test and yields 1024, which is 2 to the 10th.
            if (msgType == MsgType.TX_DATA_RECEIVED)
                retVal = 1;
            else if (msgType == MsgType.TX_DATA_RECEIVED_TIMEOUT)
                retVal = 2;
            else if (msgType == MsgType.TX_DATA_RECEIVED_PARITY_ERROR)
                retVal = 4;
            else if ((msgType == MsgType.TX_DATA_RECEIVED_RESPONSE_CODE_ERROR) || (msgType == (MsgType)64516))
                retVal = 8;
            else if (msgType == MsgType.TX_DATA_RECEIVED_LEN_CALC_ERROR)
                retVal = 16;
            else if (msgType == MsgType.TX_DATA_RECEIVED_CRC_ERROR)
                retVal = 32;
            else if (msgType == MsgType.TX_DATA_RECEIVED_RETRY_DONE)
                retVal = 64;
            else if (msgType == MsgType.RX_DATA_RECEIVED_CORRUPT)
                retVal = 128;
            else if (msgType == (MsgType)65536)
                retVal = 256;
            else if (msgType == MsgType.VDROP_ANALOG)
                retVal = 512;
            else if (msgType == MsgType.VBUS_ANALOG)
                retVal = 1024;
            else if (msgType == MsgType.VCON_ANALOG)
                retVal = 2048;
            else if (msgType == MsgType.LINE_COND_VCON_ASSERT)
                retVal = 4096;
            else if (msgType == MsgType.LINE_COND_VCON_DEASSERT)
                retVal = 8192;
            else if (msgType == MsgType.VBUS_DROP_START)
                retVal = 16384;
            else if ((msgType == MsgType.VBUS_DROP_END) || (msgType == (MsgType)64561))
                retVal = 32768;
            else if (msgType == MsgType.VBUS_RISE_START)
                retVal = 65536;
            else if (msgType == MsgType.LINE_COND_VBUS_START)
                retVal = 131072;
            else if (msgType == MsgType.LINE_COND_VBUS_END)
                retVal = 262144;
            else if (msgType == MsgType.VBUS_RISE_END)
                retVal = 524288;
            else if (msgType == MsgType.VIDEO_SIGNAL)
                retVal = 1048576;
            else if (msgType == MsgType.VBUS_DROP_VALID)
                retVal = 2097152;
            else if (msgType == MsgType.VBUS_DROP_END_MULTIPULSE)
                retVal = 4194304;
            else if (msgType == MsgType.VCONN_SWAP_VDO_RESPONSE)
                retVal = 8388608;
            else if (msgType == MsgType.DISCOVER_IDENTITY_VDO_RESPONSE)
                retVal = 16777216;
            else if (msgType == (MsgType)129)
                retVal = 33554432;
            else if (msgType == (MsgType)132)
                retVal = 67108864;
            else if (msgType == (MsgType)164)
                retVal = 134217728;
            else if (msgType == (MsgType)196)
                retVal = 268435456;
            else if (msgType == (MsgType)226)
                retVal = 536870912;
            else if (msgType == (MsgType)4065)
                retVal = 1073741824;
            else if (msgType == (MsgType)4066)
                retVal = 2147483648;
            else if (msgType == (MsgType)4067)
                retVal = 4294967296;
            else if (msgType == MsgType.START_TIMING)
                retVal = 2;
            return retVal;
        }
    }
}
