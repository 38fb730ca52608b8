/*
 * Holds one measured switching period: its length in nanoseconds and its start and end times in
 * seconds, as GetTimePeriods fills them.
 */
namespace QiDataModel
{
    public class PowerCycleTimeperiod
    {
        public double TimePeriod_ns = 0.0;
        public double PeriodStartTime = 0.0;
        public double PeriodEndTime = 0.0;
        public PowerCycleTimeperiod()
        {
            TimePeriod_ns = 0;
            PeriodStartTime = 0;
            PeriodEndTime = 0;
        }
    }
}
