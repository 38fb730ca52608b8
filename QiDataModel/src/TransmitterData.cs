/*
 * Holds a minimum, a target and a maximum value as doubles, all three set at once by the
 * constructor.
 */
namespace QiDataModel
{
    public class TransmitterData
    {
        public double dMinvalue = 0;
        public double dTargetvalue = 0;
        public double dmaxvalue = 0;

        public TransmitterData(double dMin, double dTarget, double dMax)
        {
            dMinvalue = dMin;
            dTargetvalue = dTarget;
            dmaxvalue = dMax;
        }
    }
}
