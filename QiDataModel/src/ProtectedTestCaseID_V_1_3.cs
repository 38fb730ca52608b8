namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.4.44 end-of-power-transfer cases; the value is the number the 8.4.x cases pass.
    /// </summary>
    public enum ProtectedTestCaseID_V_1_3
    {
        TD_8_4_44___PTx_CPx___POW___SxF___EPT__Power_Transmitter_End_of_Power_Transfer = 44,
    }
}
