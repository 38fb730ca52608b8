namespace QiDataModel
{
    /// <summary>
    /// Request byte of the Specific Request packet: 0x01 guaranteed load power (PacketModuleLib
    /// SpecificRequestV1_3).
    /// </summary>
    public enum _SRQ_BYTES
    {
        _SRQ_GP = 0x01,
    }
}
