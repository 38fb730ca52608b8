namespace QiDataModel
{
    /// <summary>
    /// Stop timer passed to StartTestCase_V_1_3: no delay is 0, its default.
    /// </summary>
    public enum delay
    {
        NO_DELAY = 0,
    }
}
