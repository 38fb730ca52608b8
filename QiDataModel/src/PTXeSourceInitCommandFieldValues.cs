namespace QiDataModel
{
    /// <summary>
    /// End-power-transfer codes the 8.1.1 cases expect in the packet they inject: the low
    /// byte of the AdditionalTestcasesEnum_V_1_3 entry each case sends (EPT_NULL, EPT_CC, EPT_IF).
    /// </summary>
    public enum PTXeSourceInitCommandFieldValues
    {
        EPT = 0,
        CC = 1,
        IF = 2,
    }
}
