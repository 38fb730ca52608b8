namespace QiDataModel
{
    /// <summary>
    /// Step ids of status elements: position n is step n.
    /// </summary>
    public enum StatusMsgPosition
    {
        POS_1 = 1,
        POS_2 = 2,
    }
}
