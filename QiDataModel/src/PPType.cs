namespace QiDataModel
{
    /// <summary>
    /// Potential-power thresholds the 5.4.1 case compares ModuleHelper.potentialPower with: a range is
    /// its lower bound and 7.5 W is 7, as PotentialPower holds them (TwoToFiveWatts = 2, Watt_7_5 = 7);
    /// the sibling 6.2.14 to 6.2.17 cases compare with 3, 5 and 7.
    /// </summary>
    public static class PPType
    {
        public const PotentialPower W3_W5 = (PotentialPower)3;
        public const PotentialPower W5W_W7_5W = (PotentialPower)5;
        public const PotentialPower W7_5W = (PotentialPower)7;
    }
}
