namespace TeldeVio
{
    /// <summary>
    /// DER tag of a certificate field (universal tags by number; SEQUENCE and SET with the
    /// constructed bit). ConvertASN1Bytes turns field content into text and back by this type.
    /// </summary>
    public enum ASN1DataType
    {
        BOOLEAN = 0x01,
        INTEGER = 0x02,
        BIT_STRING = 0x03,
        OCTET_STRING = 0x04,
        NULL = 0x05,
        OBJECT_IDENTIFIER = 0x06,
        UTF8String = 0x0C,
        PrintableString = 0x13,
        IA5String = 0x16,
        UTCTime = 0x17,
        GeneralizedTime = 0x18,
        SEQUENCE = 0x30,
        SET = 0x31,
    }
}
