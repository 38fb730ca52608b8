namespace QiDataModel
{
    /// <summary>
    /// Request codes compared with the decoded request field: the number each name ends in.
    /// </summary>
    public enum ReqCode
    {
        SRQ_RP_REQUEST_SUSPEND_2 = 2,
        CAP_REQ_CODE_4 = 4,
        SRQ_RC_SHUTDOWN_6 = 6,
    }
}
