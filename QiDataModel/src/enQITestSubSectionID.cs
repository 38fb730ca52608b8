namespace QiDataModel
{
    /// <summary>
    /// Sub-result numbers given to QITestResult by the 8.4.44 cases: the numbers the sibling 8.4.44
    /// cases give the same results (packet check 1, T_nextping 2, shutdown time 3).
    /// </summary>
    public enum enQITestSubSectionID
    {
        OVERALL = 1,
        GENERICRESULT = 2,
        WARNING = 3,
    }
}
