using TeldeVio;

namespace C3WebApp.Helpers
{
    /// <summary>
    /// Power transmitter data messages waited for while reading the capabilities; compared with
    /// QIMsg.msgType as numbers, so each has the value of its MsgType.
    /// </summary>
    public enum QIMsgType
    {
        /// <summary>Power Transmitter Capability.</summary>
        PT = MsgType.CAP,
        /// <summary>Power Transmitter Identification.</summary>
        PI = MsgType.Power_Transmitter_ID,
    }

    /// <summary>
    /// Keys of the dictionary UpdateBucket hands to the UI's main poll (GetPolingBucketData).
    /// </summary>
    public enum PolingBucketEnum
    {
        MsgBox,
        TestExecution,
        AllChannelData,
        CCLine,
        TestStatus,
        TempValues,
        CoilOptimumPosition,
        GetAdditionalInformation,
    }

    /// <summary>
    /// Request of a Qi v1.2 Specific Request packet, valued as the request byte. The custom
    /// packet screens select one to build the packet's field list (UpdateSpecificRequestPayload).
    /// </summary>
    public enum SpecificRequestField
    {
        EndNegotiation = 0x00,
        GuaranteedPower = 0x01,
        ReceivedPowerPacketType = 0x02,
        FSKParameters = 0x03,
        MaximumPower = 0x04,
        Reserved_0x05_to_0xEF = 0x05,
        Reserved_0xEF = 0xEF,
        Proprietary_0xF0 = 0xF0,
        Proprietary_0xF1,
        Proprietary_0xF2,
        Proprietary_0xF3,
        Proprietary_0xF4,
        Proprietary_0xF5,
        Proprietary_0xF6,
        Proprietary_0xF7,
        Proprietary_0xF8,
        Proprietary_0xF9,
        Proprietary_0xFA,
        Proprietary_0xFB,
        Proprietary_0xFC,
        Proprietary_0xFD,
        Proprietary_0xFE,
        Proprietary_0xFF,
        // Selections that are no request byte of their own.
        Multiplication_Factor = 0x100,
        MinOperatingFrequency,
    }

    /// <summary>
    /// Request of a Qi v1.3 Specific Request packet, valued as the request byte
    /// (UpdateSpecificRequestPayload_1_3).
    /// </summary>
    public enum SpecificRequestField_1_3
    {
        EndNegotiation = 0x00,
        GuaranteedLoadPower = 0x01,
        ReceivedPowerReporting = 0x02,
        FSKConfiguration = 0x03,
        ReferencePower = 0x04,
        RepingDelay = 0x05,
        Recalibrationsupport = 0x06,
        FFSKconfiguration = 0x07,
        Proprietary_0xF0 = 0xF0,
        Proprietary_0xF1,
        Proprietary_0xF2,
        Proprietary_0xF3,
        Proprietary_0xF4,
        Proprietary_0xF5,
        Proprietary_0xF6,
        Proprietary_0xF7,
        Proprietary_0xF8,
        Proprietary_0xF9,
        Proprietary_0xFA,
        Proprietary_0xFB,
        Proprietary_0xFC,
        Proprietary_0xFD,
        Proprietary_0xFE,
        Proprietary_0xFF,
        // Selections that are no request byte of their own.
        AID = 0x100,
        Multiplication_Factor,
    }
}
