using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TeldeVio;

namespace QiDataModel
{
    /// <summary>
    /// One decoded field of a Qi authentication certificate; ErrorMessage is "" when the field is
    /// well formed.
    /// </summary>
    public class CertificateField
    {
        public MsgDecodedEnum FieldName;
        public string DecodedData = "";
        public List<byte> RawData = new List<byte>();
        public string ErrorMessage = "";
    }

    /// <summary>
    /// A Qi authentication certificate (X.509, DER encoded) as read from the transmitter's
    /// certificate chain: its TBS fields are decoded into certificateFields, and every structural
    /// fault found is written to ErrorMessage (certificate) or to the field's ErrorMessage.
    /// </summary>
    public class QiCertificate
    {
        public List<CertificateField> certificateFields = new List<CertificateField>();
        public string ErrorMessage = "";

        protected virtual MsgDecodedEnum SerialField { get { return MsgDecodedEnum.CertificateSerialNumber; } }

        /// <summary>
        /// Decodes the certificate that starts at offset in certificateBytes. Returns false (with
        /// ErrorMessage set) when it is not a well-formed certificate. A given testResult gets a
        /// FAIL and the error text.
        /// </summary>
        public bool UpdateCertificateFields(IEnumerable<byte> certificateBytes, QITestResult testResult = null, int offset = 0)
        {
            certificateFields = new List<CertificateField>();
            ErrorMessage = "";
            try
            {
                byte[] data = (certificateBytes ?? new byte[0]).Skip(offset).ToArray();
                DerReader cert = new DerReader(data, 0, data.Length);
                DerReader certSeq = cert.ReadSequence("Certificate");
                DerReader tbs = certSeq.ReadSequence("TBSCertificate");

                if (tbs.PeekTag() == 0xA0)
                    tbs.ReadElement(0xA0, "version");
                byte[] serial = tbs.ReadElement(0x02, "serialNumber");
                AddField(SerialField, BitConverter.ToString(serial).Replace("-", ""), serial,
                    serial.Length == 0 || serial.Length > 20 ? "Certificate serial number has an invalid length of " + serial.Length + " bytes" : "");
                tbs.ReadElement(0x30, "signature");
                byte[] issuer = tbs.ReadElement(0x30, "issuer");
                AddField(MsgDecodedEnum.CertificateIssuer, DerReader.NameToString(issuer), issuer, "");
                tbs.ReadElement(0x30, "validity");
                byte[] subject = tbs.ReadElement(0x30, "subject");
                AddField(MsgDecodedEnum.CertificateSubject, DerReader.NameToString(subject), subject, "");
                byte[] spki = tbs.ReadElement(0x30, "subjectPublicKeyInfo");
                AddField(MsgDecodedEnum.CertificateSubjectPublicKey, BitConverter.ToString(spki).Replace("-", ""), spki, "");
                if (tbs.HasMore && tbs.PeekTag() == 0xA3)
                    ReadExtensions(new DerReader(tbs.ReadElement(0xA3, "extensions"), 0, -1).ReadSequence("Extensions"));
            }
            catch (FormatException ex)
            {
                ErrorMessage = ex.Message;
            }
            if (ErrorMessage != "" && testResult != null)
            {
                testResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                testResult.UpdateTestDesc(ErrorMessage);
            }
            return ErrorMessage == "";
        }

        protected virtual void ReadExtension(string oid, byte[] value)
        {
        }

        private void ReadExtensions(DerReader extensions)
        {
            while (extensions.HasMore)
            {
                DerReader ext = extensions.ReadSequence("Extension");
                string oid = DerReader.OidToString(ext.ReadElement(0x06, "extnID"));
                if (ext.PeekTag() == 0x01)
                    ext.ReadElement(0x01, "critical");
                byte[] value = ext.ReadElement(0x04, "extnValue");
                ReadExtension(oid, value);
            }
        }

        protected void AddField(MsgDecodedEnum name, string text, byte[] raw, string error)
        {
            certificateFields.Add(new CertificateField { FieldName = name, DecodedData = text, RawData = raw.ToList(), ErrorMessage = error });
        }
    }

    /// <summary>
    /// The Manufacturer CA certificate of the chain.
    /// </summary>
    public class ManufacturerCACert : QiCertificate
    {
    }

    /// <summary>
    /// The Product Unit certificate of the chain; its serial number and the RSID extension
    /// (WPC OID 2.23.148.1.2, a 9-byte value) are decoded as well.
    /// </summary>
    public class ProductCACert : QiCertificate
    {
        public const string RSID_OID = "2.23.148.1.2";

        protected override MsgDecodedEnum SerialField { get { return MsgDecodedEnum.Product_Unit_Serial_Num; } }

        protected override void ReadExtension(string oid, byte[] value)
        {
            if (oid != RSID_OID)
                return;
            byte[] rsid = value;
            if (value.Length > 2 && value[0] == 0x04)
                rsid = new DerReader(value, 0, value.Length).ReadElement(0x04, "RSID");
            AddField(MsgDecodedEnum.ProductUnitRSID, BitConverter.ToString(rsid).Replace("-", ""), rsid,
                rsid.Length != 9 ? "RSID extension has " + rsid.Length + " bytes instead of 9" : "");
        }
    }

    /// <summary>
    /// Reads DER elements (tag, length, value) one after the other; any fault throws a
    /// FormatException naming the element.
    /// </summary>
    internal class DerReader
    {
        private readonly byte[] m_Data;
        private int m_Pos;
        private readonly int m_End;

        public DerReader(byte[] data, int start, int length)
        {
            m_Data = data;
            m_Pos = start;
            m_End = length < 0 ? data.Length : start + length;
        }

        public bool HasMore { get { return m_Pos < m_End; } }

        public byte PeekTag()
        {
            if (!HasMore)
                throw new FormatException("Certificate ends early");
            return m_Data[m_Pos];
        }

        public byte[] ReadElement(byte tag, string name)
        {
            if (!HasMore || m_Data[m_Pos] != tag)
                throw new FormatException("Certificate field " + name + " is missing or has a wrong tag");
            m_Pos++;
            int len = ReadLength(name);
            if (m_Pos + len > m_End)
                throw new FormatException("Certificate field " + name + " is longer than the certificate");
            byte[] value = new byte[len];
            Array.Copy(m_Data, m_Pos, value, 0, len);
            m_Pos += len;
            return value;
        }

        public DerReader ReadSequence(string name)
        {
            byte[] value = ReadElement(0x30, name);
            return new DerReader(value, 0, value.Length);
        }

        private int ReadLength(string name)
        {
            if (!HasMore)
                throw new FormatException("Certificate field " + name + " has no length");
            int first = m_Data[m_Pos++];
            if (first < 0x80)
                return first;
            int count = first & 0x7F;
            if (count == 0 || count > 3 || m_Pos + count > m_End)
                throw new FormatException("Certificate field " + name + " has an invalid length");
            int len = 0;
            for (int i = 0; i < count; i++)
                len = (len << 8) | m_Data[m_Pos++];
            return len;
        }

        /// <summary>
        /// "1.2.840.10045..." from the DER content of an OBJECT IDENTIFIER.
        /// </summary>
        public static string OidToString(byte[] oid)
        {
            if (oid.Length == 0)
                return "";
            StringBuilder sb = new StringBuilder();
            sb.Append(oid[0] / 40).Append('.').Append(oid[0] % 40);
            long value = 0;
            for (int i = 1; i < oid.Length; i++)
            {
                value = (value << 7) | (uint)(oid[i] & 0x7F);
                if ((oid[i] & 0x80) == 0)
                {
                    sb.Append('.').Append(value);
                    value = 0;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// "CN=..., O=..." from the DER content of a Name (SEQUENCE OF SET OF attribute pairs).
        /// </summary>
        public static string NameToString(byte[] name)
        {
            List<string> parts = new List<string>();
            DerReader rdns = new DerReader(name, 0, name.Length);
            while (rdns.HasMore)
            {
                DerReader set = new DerReader(rdns.ReadElement(0x31, "RelativeDistinguishedName"), 0, -1);
                while (set.HasMore)
                {
                    DerReader atv = set.ReadSequence("AttributeTypeAndValue");
                    string oid = OidToString(atv.ReadElement(0x06, "AttributeType"));
                    byte tag = atv.PeekTag();
                    string text = Encoding.UTF8.GetString(atv.ReadElement(tag, "AttributeValue"));
                    string key = oid == "2.5.4.3" ? "CN" : oid == "2.5.4.10" ? "O" : oid == "2.5.4.6" ? "C" : oid;
                    parts.Add(key + "=" + text);
                }
            }
            return string.Join(", ", parts);
        }
    }
}
