namespace QiDataModel
{
    /// <summary>
    /// Step id and step total of the status elements of the 8.3.9 negotiation cases: level 1,
    /// as the sibling 8.3.9 cases pass 1.
    /// </summary>
    public enum Depth
    {
        L_1 = 1,
    }
}
