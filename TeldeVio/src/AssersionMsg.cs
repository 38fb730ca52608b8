namespace TeldeVio
{
    /// <summary>
    /// A message the controller's firmware reports about the test (assertions, test actions, load
    /// changes, authentication results).
    /// </summary>
    public class AssersionMsg : iMsg
    {
        public TestStatus testStatus;
        public TestAction testAction;
        public Auth_Pkt_Type AuthPktType;
        public Auth_Status AuthStat;
        public double EloadValue;
        public EloadMode eloadMode;
        public double F_operatingFreq_KHz;
        public double RectVoltofSS;

        /// <summary>
        /// Assertion message codes; their values are the MsgType codes of the same messages.
        /// </summary>
        public enum AssersionMessageType
        {
            TurnOnWithLoad = MsgType.ELOAD_ASSERTION
        }
    }
}
