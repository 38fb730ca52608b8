namespace QiDataModel
{
    /// <summary>
    /// Rectified-voltage limits in volts of the 5.3.2.1 case: the number each name carries, as the
    /// case's texts give the ranges ([3V ~ 9V], [3V ~ 15V]).
    /// </summary>
    public enum TPRRectifiedVoltage
    {
        RtVtg_3 = 3,
        RtVtg_9 = 9,
        RtVtg_15 = 15,
    }
}
