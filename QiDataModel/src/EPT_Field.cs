namespace QiDataModel
{
    /// <summary>
    /// End-power-transfer code of the EPT packet: null is 0, the low byte of
    /// AdditionalTestcasesEnum_V_1_3.EPT_NULL.
    /// </summary>
    public enum EPT_Field
    {
        _Null = 0,
    }
}
