namespace QiDataModel
{
    /// <summary>
    /// Message type of a request of the Qi authentication protocol (low nibble of the request
    /// header: GET_CERTIFICATE 0xA, CHALLENGE 0xB), as the decoder reports it in the
    /// Message_Information / ProtocolEnum fields.
    /// </summary>
    public enum ADT_SelectorEnum
    {
        Challenge = 0x0B
    }

    public enum exAuthProtocolType
    {
        Read_CERT = 0x0A
    }

    /// <summary>
    /// Controller assertion messages that are no Qi packet, compared by number with the message
    /// type of the assertion. The value lies next to the e-load assertion (MsgType.ELOAD_ASSERTION,
    /// 0xFEC) and is taken by no MsgType member.
    /// </summary>
    public enum AssertionMsgType
    {
        GENERATE_TEST_RISING_EDGE_ON_TRIG_EXT_OUTPUT = 0xFED
    }

    /// <summary>
    /// How a test section is run by the controller; the value is passed as the test id.
    /// </summary>
    public enum TestExecType
    {
        SingleTest = 1
    }
}
