namespace QiDataModel
{
    /// <summary>
    /// Step id and step total of the single status element of the 8.2.2 cases: 1, as the sibling
    /// 8.2.2 cases with one element pass it.
    /// </summary>
    public enum CommPhase
    {
        FULLPOWER = 1,
    }
}
