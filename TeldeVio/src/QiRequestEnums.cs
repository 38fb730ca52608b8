namespace TeldeVio
{
    /// <summary>
    /// Requests the tester can make in a General Request (GRQ) or that trigger a capture.
    /// _Null means no request.
    /// </summary>
    public enum GeneralRequest
    {
        _Null = -1,
        DEFERRED_DEFAULT_PMIN = 0,
        EchoPwrControl,
        End_Calib,
        End_Negotiation,
        ExitPowerTransfer,
        GetParameters,
        Ping_Data,
        Prepare_for_Power_Transfer,
        Prepare_for_reconfiguration,
        SPECIFIC,
        SRQ_Disable,
        SRQ_Enable,
        Start_Calib,
        Start_Configuration,
        Start_Identification,
        Start_Negotiation,
        Req_0x90 = 0x90
    }

    /// <summary>
    /// Request codes of the Specific Request (SRQ) packet (first payload byte). _Null means no
    /// request.
    /// </summary>
    public enum SpecificRequest
    {
        _Null = -1,
        END_NEGOTIATION = 0x00,
        GUARANTEED_POWER = 0x01,
        RECEIVED_POWER_PACKET_TYPE = 0x02,
        FSK_PARAMETERS = 0x03,
        MAXIMUM_POWER = 0x04,
        Reserved = 0x08,
        MaxOperatingFrequency = 0x10,
        MinOperatingFrequency,
        MaximumInputCurrentLimit,
        Multiplication_Factor,
        Vendor_specific_Request_Datation,
        Vendor_specific_Request_Temperature,
        Req_0x0100 = 0x0100
    }
}
