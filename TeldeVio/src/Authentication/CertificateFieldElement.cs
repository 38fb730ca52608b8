using System.Collections.Generic;

namespace TeldeVio
{
    /// <summary>
    /// One field of a decoded authentication certificate: where its DER element sits in the
    /// certificate (OffSet, TotalBytesLength, TagHeader), its content (Value) and the text shown
    /// for it (DecodedData, by DataType). ErrorMessage is empty for a field that meets the
    /// certificate profile.
    /// </summary>
    public class CertificateFieldElement
    {
        public MsgDecodedEnum FieldName;
        public ASN1DataType DataType;
        public byte[] TagHeader = new byte[0];
        public int OffSet;
        public int TotalBytesLength;
        public List<byte> Value = new List<byte>();
        public string DecodedData = "";
        public string ErrorMessage = "";
    }
}
