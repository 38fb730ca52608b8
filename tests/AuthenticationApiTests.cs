/*
 * Tests that decode and check a certificate chain stored as fixed byte data. They cover decoding
 * it into per-certificate fields, validating it against a root given as hex text, verifying a
 * challenge-auth signature over TBS data built from a nonce, and writing an edited field back into
 * a certificate that must still decode. The fixtures are static and shared by every test, so tests
 * that alter bytes first copy them with ToList. The last two tests edit through two routes: a raw
 * AuthASN1Decoder tree, and the ControllerHelper model the web layer uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using C3WebApp.Helpers;
using C3WebApp.Models;
using TeldeVio;
using Xunit;

namespace Tests
{
    public class AuthenticationApiTests
    {
        /// <summary>
        /// Turns base64 text into a List&lt;byte&gt;, the form every AuthenticationAPI method here
        /// takes.
        /// </summary>
        static List<byte> B(string b64) => Convert.FromBase64String(b64).ToList();
        /// <summary>
        /// Complete chain as DecodeCertificateChainBytes, ValidateWPCCertificate and
        /// VerifyCertificateChain take it; the tamper test relies on its last bytes lying inside
        /// the product certificate's signature.
        /// </summary>
        static readonly List<byte> Chain = B("Axt5+yQ5FvdtpuToGWNnThTKPLSCCEdQUEsyamiL8FnU9DCCAYEwggEnoAMCAQICAgECMAoGCCqGSM49BAMCMBExDzANBgNVBAMMBldQQ0NBMTAeFw0yNjEyMTQwMTU3MzlaFw0yNzAxMTMwMTU3MzlaMBExDzANBgNVBAMMBkNBQ0EtMTBZMBMGByqGSM49AgEGCCqGSM49AwEHA0IABJ45LKrppV/QgixoGscM2d+5cDQCTO1XYEugZy79wLwinw9bGwqgzZMbCgCbLcfdO33zk3qmEyWkv7UDmfYc0DajbzBtMBIGA1UdEwEB/wQIMAYBAf8CAQAwFwYFZ4EUAQEBAf8ECwQIAAECAwQFBgcIMB0GA1UdDgQWBBTIFbKpWEHQFnY5F2NSwbIw0gr3/DAfBgNVHSMEGDAWgBTIqH25aXRWPr4fktKB8Pd38+UxyTAKBggqhkjOPQQDAgNIADBFAiEAgDOo3Gx9e6/KvjPz73i+UWLdV5wb3D4n8UOSSkazwOoCIFHJ/NT0k/F4B4Kc4o2R7LY0yDaHBZVAOLEaaf3gs6F7MIIBcDCCARegAwIBAgIDCgsMMAoGCCqGSM49BAMCMBExDzANBgNVBAMMBkNBQ0EtMTAeFw0yNjEyMTQwMTU3MzlaFw0yNzAxMTMwMTU3MzlaMBQxEjAQBgNVBAMMCTAwMTIzNC0wMTBZMBMGByqGSM49AgEGCCqGSM49AwEHA0IABD/qANtKiKr2oX29yOmMk6RMvsSXY+me4JJvirDfbpfjo3wIInMaLPMRicNXnRvOfjpIF59v6JbXPkDgbeWNaDOjWzBZMBcGBWeBFAECAQH/BAsECaGio6SlpqeoqTAdBgNVHQ4EFgQUWVolbCQPO5JIwH+/KMUyyD121GYwHwYDVR0jBBgwFoAUyBWyqVhB0BZ2ORdjUsGyMNIK9/wwCgYIKoZIzj0EAwIDRwAwRAIgfQpTLRlr+k7lQWFlBO4nWeqEekJRcbfQNVrhpWe44OoCIBRvwLFaXWabqDo8DkyKsz1GORj9tLzhXvQpzWXcb/jZ");
        /// <summary>
        /// The root certificate as hex text with spaces. BitConverter.ToString joins bytes with
        /// dashes, so bytes 0x0A, 0x1B give "0A-1B", and the Replace turns that into "0A 1B".
        /// </summary>
        static readonly string RootHex = BitConverter.ToString(Convert.FromBase64String("MIIBdjCCAR2gAwIBAgIUBa3pzdRVp/nbvJwtB8cA1x7kb9owCgYIKoZIzj0EAwIwETEPMA0GA1UEAwwGV1BDQ0ExMB4XDTI2MTIxNDAxNTczOVoXDTI3MDExMzAxNTczOVowETEPMA0GA1UEAwwGV1BDQ0ExMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEj0GaGQYt+AJKl75SJ3K7ItXH5sY2WRNULbmFV1X7lnmk0Jg/+QXUZrIB+w6gGRHtaYLqaQz/THg4pIYRuk6gJKNTMFEwHQYDVR0OBBYEFMiofblpdFY+vh+S0oHw93fz5THJMB8GA1UdIwQYMBaAFMiofblpdFY+vh+S0oHw93fz5THJMA8GA1UdEwEB/wQFMAMBAf8wCgYIKoZIzj0EAwIDRwAwRAIgYLQS2xw0bhw4WK4WFUi3L9xwG7HzOhqMvDBVkYnZulkCIEeeYezd76MiT8rhw9EXJhgLI2xyY3QvWwDIXpVWTv+S")).Replace("-", " ");
        /// <summary>
        /// Same text form for a different certificate, so validation against it must fail.
        /// </summary>
        static readonly string OtherRootHex = BitConverter.ToString(Convert.FromBase64String("MIIBnTCCAUSgAwIBAgIULfFXGMoAdT2ud9XjXVNKxgQVKbYwCgYIKoZIzj0EAwIwIzEPMA0GA1UEAwwGVGVzdENBMRAwDgYDVQQKDAdFeGFtcGxlMB4XDTI2MTIxNDAxNTQ0M1oXDTI3MDExMzAxNTQ0M1owIzEPMA0GA1UEAwwGVGVzdENBMRAwDgYDVQQKDAdFeGFtcGxlMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEpix4fEROE3iA3c06ySwZ+EK4jaZFTqjRkq0XQrgCOsiOI5wHIxU0IVg4jVhJORn1Cl0DLAOuVFBXzTK4/a/c2KNWMFQwHQYDVR0OBBYEFPOGuQQQLBzGGUIbA5nHcwXePnXjMB8GA1UdIwQYMBaAFPOGuQQQLBzGGUIbA5nHcwXePnXjMBIGA1UdEwEB/wQIMAYBAf8CAQEwCgYIKoZIzj0EAwIDRwAwRAIgTaVdsKSAXHcvCiNF/ZEdBFFyT96TS9vhHaGPcHTgHQACIBK0R0fTRkdxayU22wHUtEbXCkdigawQNmLQwbSGkVDm")).Replace("-", " ");
        /// <summary>
        /// A response that verifies only with Nonce and Chain together.
        /// </summary>
        static readonly List<byte> ChallengeAuth = B("ExFgKwoeoJ2rear95VKQkz+tHklVW0b0jSK+cy2MYrgwtuxDH0O0GhOzrEznAxc8VjoGp8e9oevrgSQ7XcXS1es7AQ==");
        /// <summary>
        /// Bytes 0x01 through 0x10, sixteen in all.
        /// </summary>
        static readonly List<byte> Nonce = Enumerable.Range(1, 16).Select(i => (byte)i).ToList();

        /// <summary>
        /// Value of the first decoded field with the given name, as display text.
        /// </summary>
        static string Field(List<CertificateFieldElement> f, MsgDecodedEnum n) => f.Find(x => x.FieldName == n).DecodedData;

        [Fact]
        public void ChainDecodesIntoTheFieldsOfBothCertificates()
        {
            var chain = new AuthenticationAPI().DecodeCertificateChainBytes(Chain);
            // An empty Error string is how the decoder reports success.
            Assert.Equal("", chain.Error);
            Assert.Equal(32, chain.RootCertificateHash.Count);
            var m = chain.ManufacturerCertificate.certificateFields;
            Assert.Equal("CACA-1", Field(m, MsgDecodedEnum.CertificateSubject));
            Assert.Equal("WPCCA1", Field(m, MsgDecodedEnum.CertTag89));
            Assert.Equal("2.5.29.19", Field(m, MsgDecodedEnum.CertificateExtn1));
            Assert.Equal("TRUE", Field(m, MsgDecodedEnum.CertificateExtn1ExtnValueCA));
            // Byte values are shown as uppercase hex pairs separated by spaces.
            Assert.Equal("01 02", Field(m, MsgDecodedEnum.CertificateSerialNumber));
            var p = chain.ProductCertificate.certificateFields;
            Assert.Equal("001234-01", Field(p, MsgDecodedEnum.TXSubjectDN));
            Assert.Equal("CACA-1", Field(p, MsgDecodedEnum.tbsCertIssuerCountryName));
            Assert.Equal("04 09 A1 A2 A3 A4 A5 A6 A7 A8 A9", Field(p, MsgDecodedEnum.ProductUnitRSID));
            Assert.Equal("0A 0B 0C", Field(p, MsgDecodedEnum.Product_Unit_Serial_Num));
            // The product profile has no second extension: listed with an error, not left out.
            Assert.Contains("missing", p.Find(x => x.FieldName == MsgDecodedEnum.CertificateSubjectAttribute2).ErrorMessage);
            // The product certificate is also offered as PEM text.
            Assert.StartsWith("-----BEGIN CERTIFICATE-----", chain.ProductCertificate.ProductCertificateFile);
        }

        [Fact]
        public void ChainIsValidOnlyUnderItsOwnRootAndWithUntouchedSignatures()
        {
            var api = new AuthenticationAPI();
            Assert.True(api.ValidateWPCCertificate(Chain, RootHex));
            Assert.False(api.ValidateWPCCertificate(Chain, OtherRootHex));
            // An empty root string gives false rather than an exception.
            Assert.False(api.ValidateWPCCertificate(Chain, ""));
            var tampered = Chain.ToList();
            // Flipping the lowest bit changes one signature byte while keeping the chain's length
            // and structure.
            tampered[tampered.Count - 5] ^= 0x01;      // inside the product signature
            Assert.False(api.ValidateWPCCertificate(tampered, RootHex));
        }

        [Fact]
        public void ChallengeAuthSignatureIsCheckedOverTheTBSAuth()
        {
            var api = new AuthenticationAPI();
            Assert.True(api.VerifyChallengeAuth(Chain, Nonce, ChallengeAuth));
            var otherNonce = Nonce.ToList(); otherNonce[0] = 0xFF;
            // The nonce is part of the signed data, so changing its first byte to 0xFF must break
            // the signature.
            Assert.False(api.VerifyChallengeAuth(Chain, otherNonce, ChallengeAuth));
            // Expected TBS length is written as the sum of its parts, 54 bytes in all.
            Assert.Equal(1 + 32 + 18 + 3, api.GetTBSData(Nonce, ChallengeAuth, Chain).Count);
            // GenerateNonce returns text, which is parsed back here and must hold 16 bytes.
            Assert.Equal(16, ControllerHelper.GetbytesFromString(api.GenerateNonce()).Count);
        }

        [Fact]
        public void EditedFieldIsWrittenBackAndTheChainStillDecodes()
        {
            var chain = new CertificateChainObject(Chain);
            var cert = chain.ManufacturerCertificate;
            var dec = new AuthASN1Decoder(cert.m_RawData.ToArray(), 0);
            // Root node built from the decoder's first element. UpdateAuthTree must run before
            // SaveEditedCertificateChanges, which writes into this tree, and tree.RawData then
            // holds the edited certificate.
            var tree = new AuthTree { Header = dec.GetHeader(), Payload = dec.GetPayload(), RawData = dec.GetRawData(), pOffset = dec.Offset, IsTreeEnd = dec.IsConstructed };
            AuthASN1Decoder.UpdateAuthTree(dec, tree);
            // The edit goes through this field, and the assertion below reads it back as
            // CertificateSubject.
            var f = cert.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag100);
            // Encoded with the field's own data type. The 13 characters are longer than the old
            // "CACA-1", so the lengths of the enclosing elements have to grow.
            byte[] cv = new ConvertASN1Bytes().EncodeGeneric(f.DataType, "CACA-2-LONGER");
            // Tag byte plus a one-byte length, which is valid only below 128; here 13 is written
            // as 0x0D.
            var bytes = new List<byte> { f.TagHeader[0], (byte)cv.Length }; bytes.AddRange(cv);
            // The old field's offset and total length mark the bytes to replace.
            dec.SaveEditedCertificateChanges(tree, f.DataType, bytes.ToArray(), f.OffSet, f.TotalBytesLength);
            var edited = new ManufacturerCACert();
            edited.UpdateCertificateFields(tree.RawData.ToList());
            Assert.Equal("", edited.ErrorMessage);
            Assert.Equal("CACA-2-LONGER", Field(edited.certificateFields, MsgDecodedEnum.CertificateSubject));
        }

        [Fact]
        public void EditedFieldOf128BytesOrMoreIsWrittenWithItsDerLength()
        {
            var chain = new AuthenticationAPI().DecodeCertificateChainBytes(Chain);
            var model = new AuthCertificate { ManufacturerCertificate = ControllerHelper.GetManufaturereCertificate(chain) };
            // 200 characters need DER's long length form, 0x81 0xC8, so the field grows by more
            // than its text does.
            string subject = new string('S', 200);
            model.ManufacturerCertificate.Subject.Value = subject;
            var edited = new ManufacturerCACert();
            // The model's values are re-encoded into the manufacturer certificate's bytes, which
            // are then decoded again.
            edited.UpdateCertificateFields(ControllerHelper.GetUpdatedManufacturereBytes(chain.ManufacturerCertificate, model));
            Assert.Equal("", edited.ErrorMessage);
            Assert.Equal(subject, Field(edited.certificateFields, MsgDecodedEnum.CertificateSubject));
            // Fields after it are still found where the longer lengths moved them.
            Assert.Equal(Field(chain.ManufacturerCertificate.certificateFields, MsgDecodedEnum.CertificateSubjectPublicKey), Field(edited.certificateFields, MsgDecodedEnum.CertificateSubjectPublicKey));
        }
    }
}
