namespace QiDataModel
{
    /// <summary>
    /// Sub-result numbers given to QITestResult: column n is n.
    /// </summary>
    public enum LEVELS
    {
        COL0 = 0,
        COL1 = 1,
        COL2 = 2,
        COL3 = 3,
        COL4 = 4,
        COL5 = 5,
        COL6 = 6,
        COL7 = 7,
        COL8 = 8,
        COL9 = 9,
        COL10 = 10,
    }
}
