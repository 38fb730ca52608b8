using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TeldeVio
{
    /// <summary>
    /// Turns the content of a certificate field into the text shown for it and back, by the
    /// field's DER type: OBJECT IDENTIFIER as dotted numbers, character strings and times as
    /// their text, BOOLEAN as TRUE/FALSE, NULL as empty text, everything else (INTEGER, BIT
    /// STRING, OCTET STRING, ...) as upper-case hex bytes separated by spaces ("02 4F A1").
    /// </summary>
    public class ConvertASN1Bytes
    {
        /// <summary>
        /// The content bytes (no tag or length) for the given text (a field value from the web
        /// client arrives as an object; its text is used).
        /// </summary>
        public byte[] EncodeGeneric(ASN1DataType iDataType, object iField)
        {
            string iValue = Convert.ToString(iField, CultureInfo.InvariantCulture) ?? "";
            switch (iDataType)
            {
                case ASN1DataType.OBJECT_IDENTIFIER:
                    return EncodeOid(iValue);
                case ASN1DataType.UTF8String:
                    return Encoding.UTF8.GetBytes(iValue);
                case ASN1DataType.PrintableString:
                case ASN1DataType.IA5String:
                case ASN1DataType.UTCTime:
                case ASN1DataType.GeneralizedTime:
                    return Encoding.ASCII.GetBytes(iValue);
                case ASN1DataType.BOOLEAN:
                    return new byte[] { (byte)(iValue.Trim().Equals("TRUE", StringComparison.OrdinalIgnoreCase) ? 0xFF : 0x00) };
                case ASN1DataType.NULL:
                    return new byte[0];
                default:
                    return ParseHex(iValue);
            }
        }

        /// <summary>The text shown for the given content bytes.</summary>
        public string DecodeGeneric(ASN1DataType iDataType, byte[] iContent)
        {
            switch (iDataType)
            {
                case ASN1DataType.OBJECT_IDENTIFIER:
                    return DecodeOid(iContent);
                case ASN1DataType.UTF8String:
                    return Encoding.UTF8.GetString(iContent);
                case ASN1DataType.PrintableString:
                case ASN1DataType.IA5String:
                case ASN1DataType.UTCTime:
                case ASN1DataType.GeneralizedTime:
                    return Encoding.ASCII.GetString(iContent);
                case ASN1DataType.BOOLEAN:
                    return iContent.Length == 1 && iContent[0] != 0 ? "TRUE" : "FALSE";
                case ASN1DataType.NULL:
                    return "";
                default:
                    return BitConverter.ToString(iContent).Replace("-", " ");
            }
        }

        // Hex digits, optionally with "0x" prefixes, spaces, commas or dashes between bytes.
        private static byte[] ParseHex(string iValue)
        {
            string hex = iValue.Replace("0x", "").Replace("0X", "");
            hex = new string(hex.Where(Uri.IsHexDigit).ToArray());
            if (hex.Length % 2 != 0)
                throw new FormatException("Odd number of hex digits: " + iValue);
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
            return bytes;
        }

        // X.690 8.19: the first two arcs in one number (40 * a + b), then base-128 numbers with
        // the high bit set on every byte but the last.
        private static byte[] EncodeOid(string iValue)
        {
            ulong[] arcs = iValue.Trim().Split('.').Select(a => ulong.Parse(a, CultureInfo.InvariantCulture)).ToArray();
            if (arcs.Length < 2)
                throw new FormatException("OBJECT IDENTIFIER needs two arcs: " + iValue);
            var bytes = new List<byte>();
            var numbers = new List<ulong> { arcs[0] * 40 + arcs[1] };
            numbers.AddRange(arcs.Skip(2));
            foreach (ulong n in numbers)
            {
                var part = new List<byte> { (byte)(n & 0x7F) };
                for (ulong v = n >> 7; v > 0; v >>= 7)
                    part.Insert(0, (byte)(0x80 | (v & 0x7F)));
                bytes.AddRange(part);
            }
            return bytes.ToArray();
        }

        private static string DecodeOid(byte[] iContent)
        {
            var numbers = new List<ulong>();
            ulong value = 0;
            foreach (byte b in iContent)
            {
                value = (value << 7) | (ulong)(b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    numbers.Add(value);
                    value = 0;
                }
            }
            if (numbers.Count == 0)
                return "";
            ulong first = numbers[0];
            ulong a = first < 40 ? 0UL : first < 80 ? 1UL : 2UL;
            var arcs = new List<ulong> { a, first - 40 * a };
            arcs.AddRange(numbers.Skip(1));
            return string.Join(".", arcs);
        }
    }
}
