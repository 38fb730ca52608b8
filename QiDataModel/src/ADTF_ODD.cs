namespace QiDataModel
{
    /// <summary>
    /// Header byte of the ADT 2 odd packet the 8.1.2 case injects: MsgType.ADT_2o (ADT_Odd_2), 0x27.
    /// </summary>
    public enum ADTF_ODD
    {
        ADTF_2_ODD = 0x27,
    }
}
