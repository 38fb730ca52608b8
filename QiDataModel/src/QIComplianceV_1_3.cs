namespace QiDataModel
{
    /// <summary>
    /// Header bytes the 8.2.6 cases inject: the values of the same packets in MsgType
    /// (ADT_2e 0x26, ADT_2o 0x27).
    /// </summary>
    public enum QIComplianceV_1_3
    {
        ADT_2_e = 0x26,
        ADT_2o = 0x27,
    }
}
