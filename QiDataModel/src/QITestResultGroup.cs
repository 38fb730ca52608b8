namespace QiDataModel
{
    /// <summary>
    /// Sub-result numbers given to QITestResult: level n is n.
    /// </summary>
    public enum QITestResultGroup
    {
        LEVEL_1 = 1,
        LEVEL_2 = 2,
        LEVEL_3 = 3,
    }
}
