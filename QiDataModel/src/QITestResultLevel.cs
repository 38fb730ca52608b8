namespace QiDataModel
{
    /// <summary>
    /// Sub-result numbers given to QITestResult: level n is n.
    /// </summary>
    public static class QITestResultLevel
    {
        public const int SubTestLevel1 = 1;
        public const int SubTestLevel2 = 2;
        public const int SubTestLevel3 = 3;
    }
}
