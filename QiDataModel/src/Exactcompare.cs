namespace QiDataModel
{
    /// <summary>
    /// Step id and step total of the single status element of the 5.3.2.1 case: 1, as sibling
    /// cases with one element pass it.
    /// </summary>
    public enum Exactcompare
    {
        greaterthanequalto = 1,
    }
}
