namespace TeldeVio
{
    /// <summary>
    /// Authentication results the controller reports (AssersionMsg.AuthStat).
    /// </summary>
    public enum Auth_Status
    {
        AUTH_PASS = 0,
        AUTH_STAT_OK = 1,
        DUT_failed = 2,
        DUT_passed = 3,
        eSucceeded = 4,
        PASS = 5,
        Pass = 6,
        SUCCESS = 7,
        Valid = 8
    }
}
