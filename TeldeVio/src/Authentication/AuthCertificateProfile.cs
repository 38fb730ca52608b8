/*
 * Decodes one DER certificate into a flat list of named fields by walking AuthASN1Decoder children
 * by position. Read parses the certificate's own bytes and locates each tbsCertificate element by
 * index, shifted by one when the optional version is present. It then passes each element, with an
 * array of names, to Add, which writes the field entries. NameValues and Extension pull values out
 * of Name and extension structures, returning nulls for absent parts so Add records a
 * missing-field message instead of throwing. ToPem and Sha256 turn the raw bytes that Read returns
 * into text and a hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TeldeVio
{
    /// <summary>
    /// Reads the fields of a Qi authentication certificate (X.509 v3, DER, ECDSA P-256) into
    /// CertificateFieldElements. Each field is listed under every name the program looks it up
    /// by. A field the certificate lacks is listed with an ErrorMessage, so that the field list
    /// always holds the whole profile.
    /// </summary>
    internal static class AuthCertificateProfile
    {
        // Extension holding the RSID of a Product Unit Certificate (WPC arc 2.23.148).
        internal const string RsidExtensionOid = "2.23.148.1.2";

        /// <summary>
        /// Add writes one entry per array element, so the length of an array sets how many entries
        /// one certificate element yields. For example, Serial has four names, so one serial number
        /// gives four CertificateFieldElements that differ only in FieldName.
        /// </summary>
        internal static readonly MsgDecodedEnum[] Version = { MsgDecodedEnum.CertificateVersion, MsgDecodedEnum.CertTag86, MsgDecodedEnum.tbsCertVersion };
        internal static readonly MsgDecodedEnum[] Serial = { MsgDecodedEnum.CertificateSerialNumber, MsgDecodedEnum.CertTag87, MsgDecodedEnum.tbsCertSerialNumber, MsgDecodedEnum.Product_Unit_Serial_Num };
        internal static readonly MsgDecodedEnum[] Signature = { MsgDecodedEnum.CertificateSignature, MsgDecodedEnum.CertTag88, MsgDecodedEnum.tbsCertSignatureAlgName };
        internal static readonly MsgDecodedEnum[] Issuer = { MsgDecodedEnum.CertificateIssuer, MsgDecodedEnum.CertTag89, MsgDecodedEnum.tbsCertIssuerCountryName, MsgDecodedEnum.TXIssuerDN };
        internal static readonly MsgDecodedEnum[] NotBefore = { MsgDecodedEnum.CertificateValidityNotBefore, MsgDecodedEnum.CertTag90, MsgDecodedEnum.tbsCertValidityNotBeforeUTCTime };
        internal static readonly MsgDecodedEnum[] NotAfter = { MsgDecodedEnum.CertificateValidityNotAfter, MsgDecodedEnum.CertTag91, MsgDecodedEnum.tbsCertValidityNotAfterUTCTime };
        internal static readonly MsgDecodedEnum[] Subject = { MsgDecodedEnum.CertificateSubject, MsgDecodedEnum.CertTag100, MsgDecodedEnum.TXSubjectDN };
        /// <summary>
        /// Row a takes the a-th value returned by NameValues for the subject. Row 0 therefore
        /// reports the same element as Subject.
        /// </summary>
        internal static readonly MsgDecodedEnum[][] SubjectAttribute = {
            new[] { MsgDecodedEnum.CertificateSubjectAttribute1, MsgDecodedEnum.tbsCertSubjectCountryName },
            new[] { MsgDecodedEnum.CertificateSubjectAttribute2, MsgDecodedEnum.tbsCertSubjectCountryName2 },
            new[] { MsgDecodedEnum.CertificateSubjectAttribute3, MsgDecodedEnum.tbsCertSubjectCountryName3 } };
        internal static readonly MsgDecodedEnum[] KeyAlgorithm = { MsgDecodedEnum.CertificateSubjectPublicKeyInfoAlgorithm, MsgDecodedEnum.CertTag95, MsgDecodedEnum.tbsCertSubjectPublicKeyInfoAlg };
        internal static readonly MsgDecodedEnum[] Curve = { MsgDecodedEnum.CertificateECParameterenarno, MsgDecodedEnum.CertTag122, MsgDecodedEnum.tbsCertSubjectPublicKeyInfoAlg1 };
        internal static readonly MsgDecodedEnum[] PublicKey = { MsgDecodedEnum.CertificateSubjectPublicKey, MsgDecodedEnum.CertTag96, MsgDecodedEnum.tbsCertSubjectPublicKeyInfoSubjectPublicKey };
        internal static readonly MsgDecodedEnum[] Extn1 = { MsgDecodedEnum.CertificateExtn1, MsgDecodedEnum.CertTag97, MsgDecodedEnum.tbsCertExtensionID };
        internal static readonly MsgDecodedEnum[] Extn1Critical = { MsgDecodedEnum.CertificateExtn1Critical, MsgDecodedEnum.CertTag98, MsgDecodedEnum.tbsCertExtensionID1 };
        internal static readonly MsgDecodedEnum[] Extn1CA = { MsgDecodedEnum.CertificateExtn1ExtnValueCA, MsgDecodedEnum.CertTag101 };
        internal static readonly MsgDecodedEnum[] Extn1PathLen = { MsgDecodedEnum.CertificateExtn1ExtnValuePathLenConstraint, MsgDecodedEnum.CertTag102 };
        internal static readonly MsgDecodedEnum[] Extn1Value = { MsgDecodedEnum.CertificateExtn1ExtnValue, MsgDecodedEnum.tbsCertExtensionID1ExtnValue };
        internal static readonly MsgDecodedEnum[] Extn2 = { MsgDecodedEnum.CertificateExtn2, MsgDecodedEnum.CertTag103 };
        internal static readonly MsgDecodedEnum[] Extn2Critical = { MsgDecodedEnum.CertificateExtn2Critical, MsgDecodedEnum.CertTag104 };
        internal static readonly MsgDecodedEnum[] Extn2Value = { MsgDecodedEnum.CertificateExtn2ExtnValue, MsgDecodedEnum.CertTag105 };
        internal static readonly MsgDecodedEnum[] SignatureAlgorithm = { MsgDecodedEnum.CertificateSignatureAlgorithm };
        internal static readonly MsgDecodedEnum[] SignatureValue = { MsgDecodedEnum.CertificateSignatureValue };
        internal static readonly MsgDecodedEnum[] Rsid = { MsgDecodedEnum.ProductUnitRSID };

        /// <summary>The parts of one decoded certificate.</summary>
        internal class Parts
        {
            /// <summary>
            /// The certificate's bytes cut out of the caller's buffer, as GetRawData returns them.
            /// </summary>
            public byte[] RawData;
            public byte[] TbsData;
            /// <summary>
            /// The signatureValue BIT STRING payload without its leading unused-bits byte. It stays
            /// null when that payload is one byte or shorter.
            /// </summary>
            public byte[] SignatureValue;
            /// <summary>
            /// The subjectPublicKey BIT STRING payload without its unused-bits byte. It stays null
            /// when the key is absent or its payload is one byte or shorter.
            /// </summary>
            public byte[] PublicKey;
            public List<CertificateFieldElement> Fields = new List<CertificateFieldElement>();
        }

        /// <summary>
        /// Decodes the certificate starting at iOffset of iData. The manufacturer CA profile has
        /// the basic constraints (CA, path length) and a second extension; the product unit
        /// profile has up to three subject attributes, one extension and the RSID. A buffer that
        /// is no DER certificate throws FormatException.
        /// </summary>
        internal static Parts Read(byte[] iData, int iOffset, bool iIsProduct)
        {
            var cvt = new ConvertASN1Bytes();
            // The first decoder only finds the certificate's extent inside iData, which may be a
            // whole chain.
            var cert = new AuthASN1Decoder(iData, iOffset);
            byte[] raw = cert.GetRawData();
            var parts = new Parts { RawData = raw };
            // Offsets are kept relative to the certificate's first byte.
            cert = new AuthASN1Decoder(raw, 0);
            var top = cert.GetChildren();
            // A certificate is SEQUENCE { tbsCertificate, signatureAlgorithm, signatureValue }.
            // Any other shape stops the decode here, before top[1] and top[2] are indexed below.
            if (!cert.IsConstructed || top.Count != 3)
                throw new FormatException("Not a certificate: expected tbsCertificate, signatureAlgorithm and signatureValue");
            var tbs = top[0].GetChildren();
            parts.TbsData = top[0].GetRawData();

            int i = 0;
            AuthASN1Decoder version = null;
            // Version is an optional explicit [0] (tag 0xA0), so i shifts every later position.
            // With a version, the serial is tbs[1]. Without one, the serial is tbs[0] and version
            // stays null, which gives the Version names missing-field entries.
            if (tbs.Count > 0 && tbs[0].Tag == 0xA0)
            {
                version = tbs[0].GetChildren().FirstOrDefault();
                i = 1;
            }
            // At and Child return null past the end rather than throwing, so a truncated
            // tbsCertificate gives missing-field entries for its absent parts.
            AuthASN1Decoder At(int k) => k < tbs.Count ? tbs[k] : null;
            AuthASN1Decoder Child(AuthASN1Decoder d, int k) => d == null ? null : d.GetChildren().ElementAtOrDefault(k);

            var fields = parts.Fields;
            Add(fields, cvt, Version, version, "Version");
            Add(fields, cvt, Serial, At(i), "Serial Number");
            // The signature AlgorithmIdentifier's first child is its algorithm OID.
            Add(fields, cvt, Signature, Child(At(i + 1), 0), "Signature");
            var issuer = NameValues(At(i + 2));
            Add(fields, cvt, Issuer, issuer.ElementAtOrDefault(0), "Issuer");
            var validity = At(i + 3);
            Add(fields, cvt, NotBefore, Child(validity, 0), "Validity Not Before");
            Add(fields, cvt, NotAfter, Child(validity, 1), "Validity Not After");
            var subject = NameValues(At(i + 4));
            Add(fields, cvt, Subject, subject.ElementAtOrDefault(0), "Subject");
            if (iIsProduct)
                for (int a = 0; a < SubjectAttribute.Length; a++)
                    Add(fields, cvt, SubjectAttribute[a], subject.ElementAtOrDefault(a), "Subject Attribute " + (a + 1));
            var spki = At(i + 5);
            // AlgorithmIdentifier { algorithm OID, parameters }. For EC keys the parameters are
            // the named-curve OID.
            Add(fields, cvt, KeyAlgorithm, Child(Child(spki, 0), 0), "Subject Public Key Algorithm");
            Add(fields, cvt, Curve, Child(Child(spki, 0), 1), "Subject Public Key Curve");
            var key = Child(spki, 1);
            Add(fields, cvt, PublicKey, key, "Subject Public Key");
            // Example: a P-256 key BIT STRING payload of 66 bytes yields the 65-byte point 0x04 ||
            // X || Y.
            if (key != null && key.PayloadLength > 1)
                parts.PublicKey = key.GetPayload().Skip(1).ToArray();

            // The search starts at i + 6 and matches tag 0xA3 rather than indexing, so optional
            // issuer or subject unique IDs before the extensions are passed over.
            var extnList = tbs.Skip(i + 6).FirstOrDefault(d => d.Tag == 0xA3);
            // Child 0 of the explicit [3] is the SEQUENCE OF Extension. A certificate without
            // extensions gives an empty list, so every extension field below is reported missing.
            var extensions = Child(extnList, 0)?.GetChildren() ?? new List<AuthASN1Decoder>();
            var ext1 = Extension(extensions.ElementAtOrDefault(0));
            Add(fields, cvt, Extn1, ext1.Item1, "Extension 1");
            Add(fields, cvt, Extn1Critical, ext1.Item2, "Extension 1 Critical");
            if (iIsProduct)
            {
                Add(fields, cvt, Extn1Value, ext1.Item3, "Extension 1 Value");
                // The RSID extension is found by OID among all extensions, not by position. When
                // none matches, rsid is null and the RSID entries carry the missing message.
                var rsid = extensions.Select(Extension).FirstOrDefault(e => e.Item1 != null
                    && cvt.DecodeGeneric(ASN1DataType.OBJECT_IDENTIFIER, e.Item1.GetPayload()) == RsidExtensionOid);
                Add(fields, cvt, Rsid, rsid?.Item3, "RSID");
            }
            else
            {
                // Basic constraints: SEQUENCE { cA BOOLEAN, pathLenConstraint INTEGER }.
                var constraints = Child(ext1.Item3, 0);
                // pathLenConstraint is optional in DER, so a CA certificate without it gets a
                // missing-field entry here.
                Add(fields, cvt, Extn1CA, Child(constraints, 0), "Extension 1 CA");
                Add(fields, cvt, Extn1PathLen, Child(constraints, 1), "Extension 1 Path Length Constraint");
                var ext2 = Extension(extensions.ElementAtOrDefault(1));
                Add(fields, cvt, Extn2, ext2.Item1, "Extension 2");
                Add(fields, cvt, Extn2Critical, ext2.Item2, "Extension 2 Critical");
                Add(fields, cvt, Extn2Value, ext2.Item3, "Extension 2 Value");
            }

            // The outer signatureAlgorithm's OID, which sits outside tbsCertificate.
            Add(fields, cvt, SignatureAlgorithm, Child(top[1], 0), "Signature Algorithm");
            Add(fields, cvt, SignatureValue, top[2], "Signature Value");
            // The bytes after the unused-bits byte are the DER SEQUENCE { r, s } that
            // AuthSignature.VerifyP256 parses.
            if (top[2].PayloadLength > 1)
                parts.SignatureValue = top[2].GetPayload().Skip(1).ToArray();
            return parts;
        }

        // The attribute values of a Name: SEQUENCE OF SET OF SEQUENCE { type, value }.
        private static List<AuthASN1Decoder> NameValues(AuthASN1Decoder iName)
        {
            if (iName == null)
                return new List<AuthASN1Decoder>();
            // Each attribute is SEQUENCE { type, value }, and index 1 is the value. Attributes
            // without a value are dropped, which shifts later indices. For example, a subject with
            // country then common name yields [country value, common name value].
            return iName.GetChildren().SelectMany(set => set.GetChildren())
                        .Select(atv => atv.GetChildren().ElementAtOrDefault(1)).Where(v => v != null).ToList();
        }

        // An extension: SEQUENCE { extnID, critical BOOLEAN (optional), extnValue OCTET STRING }.
        private static Tuple<AuthASN1Decoder, AuthASN1Decoder, AuthASN1Decoder> Extension(AuthASN1Decoder iExtension)
        {
            // Parts are picked by tag rather than by position because critical is optional. When
            // it is omitted, Item2 is null and the Critical entries report it missing.
            var parts = iExtension?.GetChildren() ?? new List<AuthASN1Decoder>();
            var id = parts.FirstOrDefault(p => p.Tag == (byte)ASN1DataType.OBJECT_IDENTIFIER);
            var critical = parts.FirstOrDefault(p => p.Tag == (byte)ASN1DataType.BOOLEAN);
            var value = parts.FirstOrDefault(p => p.Tag == (byte)ASN1DataType.OCTET_STRING);
            return Tuple.Create(id, critical, value);
        }

        /// <summary>
        /// Writes one entry per name in iNames, all describing the same element, so the entry count
        /// depends only on iNames.
        /// </summary>
        private static void Add(List<CertificateFieldElement> iFields, ConvertASN1Bytes iCvt, MsgDecodedEnum[] iNames, AuthASN1Decoder iElement, string iLabel)
        {
            foreach (var name in iNames)
            {
                var field = new CertificateFieldElement { FieldName = name };
                if (iElement == null)
                    field.ErrorMessage = iLabel + " is missing from the certificate";
                else
                {
                    // The raw tag byte is cast to ASN1DataType, and DecodeGeneric formats
                    // DecodedData by it.
                    field.DataType = (ASN1DataType)iElement.Tag;
                    field.TagHeader = iElement.GetHeader();
                    // Offsets are relative to the certificate's first byte because Read re-parses
                    // RawData from index 0.
                    field.OffSet = iElement.Offset;
                    field.TotalBytesLength = iElement.TotalLength;
                    field.Value = iElement.GetPayload().ToList();
                    field.DecodedData = iCvt.DecodeGeneric(field.DataType, iElement.GetPayload());
                }
                iFields.Add(field);
            }
        }

        /// <summary>PEM text of a DER certificate.</summary>
        internal static string ToPem(byte[] iRawData)
        {
            var pem = new StringBuilder("-----BEGIN CERTIFICATE-----\n");
            string b64 = Convert.ToBase64String(iRawData);
            // The Base64 text is split into 64-character lines. Example: 1000 bytes give 1336
            // characters, which makes 20 full lines and one line of 56.
            for (int k = 0; k < b64.Length; k += 64)
                pem.Append(b64.Substring(k, Math.Min(64, b64.Length - k))).Append('\n');
            return pem.Append("-----END CERTIFICATE-----\n").ToString();
        }

        /// <summary>
        /// Returns the 32-byte digest. ChainCertificate stores it in m_HashData, which VerifyChain
        /// compares with the chain's root hash.
        /// </summary>
        internal static List<byte> Sha256(byte[] iData)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(iData).ToList();
        }
    }
}
