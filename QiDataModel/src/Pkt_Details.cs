using TeldeVio;

namespace QiDataModel
{
    /// <summary>
    /// Packet expected in a phase (GetExpectedQIphase): any packet is no particular type, the
    /// method's unknown_Msg.
    /// </summary>
    public static class Pkt_Details
    {
        public const MsgType Any_Tester_Pkt = MsgType.unknown_Msg;
    }
}
