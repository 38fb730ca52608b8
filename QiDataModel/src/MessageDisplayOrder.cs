namespace QiDataModel
{
    /// <summary>
    /// Step total of a one-element status list and capture index of "Testcase is skipped": 1, as
    /// the sibling cases pass both.
    /// </summary>
    public enum MessageDisplayOrder
    {
        MESSAGE_AFTER_DESCRIPTION = 1,
    }
}
