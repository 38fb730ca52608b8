namespace QiDataModel
{
    /// <summary>
    /// Sub-result numbers of the 8.3.5 case: the numbers the sibling 8.3.5 cases give the same
    /// results (packet check 1, T_terminate 2, SRQ/GP 3).
    /// </summary>
    public enum TD_833_S07_ILL_015
    {
        Verify_Pkt_Config = 1,
        Verify_Tterminate = 2,
        Verify_Pkt_SRQGP = 3,
    }
}
