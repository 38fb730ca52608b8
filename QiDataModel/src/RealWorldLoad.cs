namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 10.2.2 part cases; the value is the one
    /// the sibling 10.2.2 part cases pass.
    /// </summary>
    public enum RealWorldLoad
    {
        Rl_DUT_Not_Specified = 1,
    }
}
