namespace TeldeVio
{
    /// <summary>
    /// Kinds of test action that start a v1.3 test section.
    /// </summary>
    public enum TestActionType
    {
        Ping = 0
    }
}
