namespace QiDataModel
{
    /// <summary>
    /// Value of the SRQ flag the 8.3.5 cases test for: a set flag is 1 ("an SRQ flag still set").
    /// </summary>
    public enum TestcaseEnums
    {
        enablest = 1,
    }
}
