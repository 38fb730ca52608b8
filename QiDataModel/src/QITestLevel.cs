namespace QiDataModel
{
    /// <summary>
    /// Sub-result numbers given to QITestResult: level n is n.
    /// </summary>
    public enum QITestLevel
    {
        QI_TEST_LEVEL_1 = 1,
        QI_TEST_LEVEL_2 = 2,
        QI_TEST_LEVEL_3 = 3,
        QI_TEST_LEVEL_4 = 4,
    }
}
