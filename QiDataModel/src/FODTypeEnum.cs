namespace QiDataModel
{
    /// <summary>
    /// FOD type field of the FOD status packet, as the callers' comments give it (QF = 0, RF = 1).
    /// </summary>
    public enum FODTypeEnum
    {
        QF = 0,
        RF = 1,
    }
}
