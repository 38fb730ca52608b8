namespace TeldeVio
{
    /// <summary>
    /// Kinds of legacy test start (StartTestCase).
    /// </summary>
    public enum TestMode
    {
        PERFORMANCE = 0,
        QiSleep = 1,
        USER_INTERACTION_TEST = 2
    }
}
