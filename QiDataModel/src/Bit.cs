namespace QiDataModel
{
    /// <summary>
    /// Field values passed to the packet checks (QI_Helper.VerifyIdentificationPacket): a
    /// negative expected value turns that field's check off.
    /// </summary>
    public static class Bit
    {
        public const int IGNORE = -1;
    }
}
