namespace QiDataModel
{
    /// <summary>
    /// Potential-power thresholds the test cases compare ModuleHelper.potentialPower with, in whole
    /// watts as PotentialPower holds them.
    /// </summary>
    public static class CoilPower
    {
        public const PotentialPower FiveW = (PotentialPower)5;
    }
}
