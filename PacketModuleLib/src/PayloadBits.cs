namespace PacketModuleLib
{
    /// <summary>
    /// Writes packet fields into a payload byte array, the way the Qi specification numbers them:
    /// byte B0 first, bit b7 the most significant bit of a byte, multi-byte values most
    /// significant byte first.
    /// </summary>
    internal static class PayloadBits
    {
        /// <summary>
        /// Puts the low iWidth bits of the value into bits (iLowBit + iWidth - 1)..iLowBit of the
        /// byte; the other bits of the byte keep their value. Example: value 5, low bit 4, width 3
        /// sets bits 6..4 to 101.
        /// </summary>
        public static void Set(byte[] iPayload, int iByte, int iLowBit, int iWidth, ulong iValue)
        {
            uint mask = (uint)(((1 << iWidth) - 1) << iLowBit);
            uint field = (uint)((iValue << iLowBit) & mask);
            iPayload[iByte] = (byte)((iPayload[iByte] & ~mask) | field);
        }

        /// <summary>
        /// Puts the low (8 * iCount) bits of the value into iCount bytes from iFirstByte on, most
        /// significant byte first. Example: 0x010E into two bytes gives 0x01, 0x0E.
        /// </summary>
        public static void SetBytes(byte[] iPayload, int iFirstByte, int iCount, ulong iValue)
        {
            for (int i = 0; i < iCount; i++)
                iPayload[iFirstByte + i] = (byte)((iValue >> (8 * (iCount - 1 - i))) & 0xFF);
        }
    }
}
