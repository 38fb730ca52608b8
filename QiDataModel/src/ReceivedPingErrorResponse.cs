namespace QiDataModel
{
    /// <summary>
    /// Matches GetPrevQImessage skips before it returns one: any is the nearest, 0, as the
    /// sibling cases pass it.
    /// </summary>
    public enum ReceivedPingErrorResponse
    {
        ANY = 0,
    }
}
