namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase by the MPP FOD cases; the value is the one the sibling FOD_MP cases pass.
    /// </summary>
    public enum TestLoadMode
    {
        eMPPConstantLoad = 29,
    }
}
