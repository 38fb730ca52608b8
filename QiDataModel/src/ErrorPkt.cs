using TeldeVio;

namespace QiDataModel
{
    /// <summary>
    /// Fields of the control error packet, as the decoder names them in MsgDecodedEnum.
    /// </summary>
    public enum ErrorPkt
    {
        ControlErrorValue = (int)MsgDecodedEnum.controlerror,
    }
}
