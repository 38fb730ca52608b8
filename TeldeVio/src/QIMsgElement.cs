using System.Collections.Generic;

namespace TeldeVio
{
    /// <summary>
    /// One decoded field of a message: which field, the byte (and bit) it sits in, its raw value,
    /// its value in units, and for fields longer than a value the payload bytes.
    /// </summary>
    public class QIMsgElement
    {
        public MsgDecodedEnum msgDecoded;
        public ByteInd ByteIndex = ByteInd.UNKNOWN;
        public int bitOrderIndex;
        public int ParamValue;
        public double DecodedVal;
        public string ElementDes = "";
        public List<byte> PayloadBytes = new List<byte>();
    }
}
