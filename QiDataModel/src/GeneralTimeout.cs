namespace QiDataModel
{
    /// <summary>
    /// First wait, in seconds, of waitforvalidMsgs: one second.
    /// </summary>
    public enum GeneralTimeout
    {
        OneSec = 1,
    }
}
