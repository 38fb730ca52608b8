namespace TeldeVio
{
    /// <summary>
    /// Qi specification versions the tester can emulate.
    /// </summary>
    public enum QISpecVersion
    {
        QI_1_3 = 0,
        QI_POST_111 = 1,
        QI_POST_132 = 2,
        QIVer1_0 = 3,
        v2_0 = 4,
        WPCV1_2 = 5,
        WPCV1_3 = 6
    }
}
