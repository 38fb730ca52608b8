namespace PacketModuleLib
{
    // Field numbers of the packet payload fields the custom packet screens edit. A field row
    // carries its number in QiPacketField.FieldEnumName, and the payload builders are chosen by
    // comparing it with these members. Numbers only need to differ between fields of the same
    // packet; where the field lists of two versions share a row, the shared members have the
    // same number.

    /// <summary>Kind of value a packet field row holds.</summary>
    public enum QiPacketNativeTypes
    {
        None,
        Boolean,
        String,
    }

    public enum IdentificationField
    {
        MajorVersion,
        MinorVersion,
        ManufactureCode,
        Ext,
        BasicDeviceIdentifier,
    }

    /// <summary>Configuration packet fields of Qi v1.2 (numbered as the rows' ElementId).</summary>
    public enum ConfigurationPacketField
    {
        PowerClass,
        MaximumPowerValue,
        /// <summary>Every reserved row; the row's display string tells which bits.</summary>
        Reserved1,
        Prop,
        Zero = 5,
        Count,
        WindowSize,
        WindowOffset,
        Neg,
        Pol,
        Depth,
    }

    /// <summary>
    /// Configuration packet fields of Qi v1.3. The v1.3 list reuses the v1.2 rows for the
    /// reserved byte, ZERO (B2 b3), Count, window and FSK fields, so those keep their v1.2
    /// numbers.
    /// </summary>
    public enum ConfigurationPacketversion1_3
    {
        Reserved1 = ConfigurationPacketField.Reserved1,
        Zero = ConfigurationPacketField.Zero,
        Count = ConfigurationPacketField.Count,
        WindowSize = ConfigurationPacketField.WindowSize,
        WindowOffset = ConfigurationPacketField.WindowOffset,
        Neg = ConfigurationPacketField.Neg,
        Pol = ConfigurationPacketField.Pol,
        Depth = ConfigurationPacketField.Depth,
        B0_00 = 12,
        Reference,
        AI,
        OB,
        BufferSize,
        Dup,
    }

    public enum _24bitReceivedPowerField
    {
        Reserved,
        Mode,
        /// <summary>Value row of the v1.2 list.</summary>
        ReceivedPower,
        /// <summary>Value row of the v1.3 list.</summary>
        EstimatedReceivedPowerValue,
    }

    public enum _8BitReceivedPowerField
    {
        ReceivedPower,
    }

    public enum ChargeStatusField
    {
        ChargeStatus,
    }

    public enum ControlErrorField
    {
        ControlError,
    }

    public enum EndPowerTransferField
    {
        EndPowerTransferCode,
    }

    public enum ExtendedIDField
    {
        ExtenderDeviceIdentifier,
    }

    public enum SignalStrengthField
    {
        SignalStrengthValue,
    }

    /// <summary>FOD Status packet fields: Mode and the reference quality factor (v1.2), Type
    /// and FOD support data (v1.3).</summary>
    public enum FODStatus
    {
        Mode,
        Reserved,
        Reference_Quality_Factor_Value,
        Type,
        FOD_Support_Data,
    }

    public enum GeneralRequestField
    {
        Request,
    }

    public enum WPIDField
    {
        WPIDPower,
        WPIDCRC,
    }

    /// <summary>Specific Request packet fields of Qi v1.2 (the Request row is shared with v1.3).</summary>
    public enum SpecificRequestPacketField
    {
        Request,
        GuaranteedPowerValue,
        RequestParam,
        Depth,
        Polarity,
        MaximumPowerValue,
    }

    /// <summary>
    /// Reserved bits of the v1.2 Specific Request parameter. The field lists mark every reserved
    /// row GP_Reserved and the builder tells them apart by the selected request.
    /// </summary>
    public enum SpecificRequestFieldReserved
    {
        GP_Reserved = 6,
    }

    /// <summary>
    /// Specific Request parameter fields of Qi v1.3 (after the shared Request row, number 0).
    /// The reserved rows are one row number; the builder tells them apart by the selected
    /// request and the row's display string.
    /// </summary>
    public enum SpecificRequestFieldV1_3
    {
        Parameter_1_3 = 1,
        Pol,
        Depth_2bit,
        RequestedLoadPower,
        Reserved_b7_0,
        Re_ping_Delay_Val = 6,
        New_RefPower,
        No_Of_Cycles,
    }

    public enum PowerControlHOldOffField
    {
        PowerControlHOldOffTime,
    }

    public enum RenegotiateField
    {
        Reserved,
    }

    public enum AuxiliaryDataControlField
    {
        Request,
        Parameter,
    }

    public enum DataStreamReponseField
    {
        Type,
    }

    public enum AuxiliaryDataTransportField
    {
        Data,
    }
}
