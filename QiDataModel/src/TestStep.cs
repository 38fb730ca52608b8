namespace QiDataModel
{
    /// <summary>
    /// Sub-result numbers given to QITestResult: step n is n.
    /// </summary>
    public enum TestStep
    {
        Step_1 = 1,
        Step_2 = 2,
        Step_3 = 3,
    }
}
