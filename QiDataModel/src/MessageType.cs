namespace QiDataModel
{
    /// <summary>
    /// Step id of the single status element of the 5.4.4 case: 1, as sibling cases with one element
    /// pass it.
    /// </summary>
    public enum MessageType
    {
        SUCCESS = 1,
    }
}
