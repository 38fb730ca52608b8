namespace QiDataModel
{
    /// <summary>
    /// Mode field of the 24-bit Received Power packet (RP/0 normal value, RP/4 normal value
    /// that asks the transmitter for a response). Test cases compare the decoded mode against
    /// these values and pass them as the expected decoded parameter.
    /// </summary>
    public enum ReceivedPower
    {
        RP0 = 0,
        RP4 = 4,
    }
}
