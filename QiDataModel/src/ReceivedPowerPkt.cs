using TeldeVio;

namespace QiDataModel
{
    /// <summary>
    /// Fields of the received power packet, as the decoder names them in MsgDecodedEnum.
    /// </summary>
    public enum ReceivedPowerPkt
    {
        ModeValue = (int)MsgDecodedEnum.RP_MODE,
    }
}
