/*
 * Decodes a fixed DER certificate into an AuthTree, edits three fields through
 * SaveEditedCertificateChanges and decodes the result again, round-trips field text through
 * ConvertASN1Bytes, and checks that truncated input is rejected.
 */
using System.IO;
using System.Linq;
using TeldeVio;
using Xunit;

namespace Tests
{
    public class AuthASN1DecoderTests
    {
        static byte[] Cert() => System.Convert.FromBase64String("MIIBnTCCAUSgAwIBAgIULfFXGMoAdT2ud9XjXVNKxgQVKbYwCgYIKoZIzj0EAwIwIzEPMA0GA1UEAwwGVGVzdENBMRAwDgYDVQQKDAdFeGFtcGxlMB4XDTI2MTIxNDAxNTQ0M1oXDTI3MDExMzAxNTQ0M1owIzEPMA0GA1UEAwwGVGVzdENBMRAwDgYDVQQKDAdFeGFtcGxlMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEpix4fEROE3iA3c06ySwZ+EK4jaZFTqjRkq0XQrgCOsiOI5wHIxU0IVg4jVhJORn1Cl0DLAOuVFBXzTK4/a/c2KNWMFQwHQYDVR0OBBYEFPOGuQQQLBzGGUIbA5nHcwXePnXjMB8GA1UdIwQYMBaAFPOGuQQQLBzGGUIbA5nHcwXePnXjMBIGA1UdEwEB/wQIMAYBAf8CAQEwCgYIKoZIzj0EAwIDRwAwRAIgTaVdsKSAXHcvCiNF/ZEdBFFyT96TS9vhHaGPcHTgHQACIBK0R0fTRkdxayU22wHUtEbXCkdigawQNmLQwbSGkVDm");

        /// <summary>
        /// Builds the root node from the decoder's own header, payload, raw bytes and offset, then
        /// lets UpdateAuthTree fill in the children.
        /// </summary>
        static AuthTree Tree(AuthASN1Decoder d)
        {
            var t = new AuthTree { Header = d.GetHeader(), Payload = d.GetPayload(), RawData = d.GetRawData(), pOffset = d.Offset, IsTreeEnd = d.IsConstructed };
            AuthASN1Decoder.UpdateAuthTree(d, t);
            return t;
        }

        [Fact]
        public void TreeFollowsTheCertificateIncludingDerInsideOctetStrings()
        {
            var cert = Cert();
            var tree = Tree(new AuthASN1Decoder(cert, 0));
            Assert.Equal(3, tree.Children.Count);                  // tbs, algorithm, signature
            var tbs = tree.Children[0];
            Assert.Equal(13, tbs.Children[1].pOffset);              // serial number
            // basic constraints: OCTET STRING at 322 holds SEQUENCE { BOOLEAN, INTEGER }
            var ext = tbs.Children.Last().Children[0].Children[2];
            Assert.Equal(322, ext.Children[2].pOffset);
            Assert.Equal(329, ext.Children[2].Children[0].Children[1].pOffset);
        }

        [Fact]
        public void SavedEditsKeepLaterOffsetsAndFixEveryEnclosingLength()
        {
            var cert = Cert();
            var dec = new AuthASN1Decoder(cert, 0);
            var tree = Tree(dec);
            var cvt = new ConvertASN1Bytes();

            byte[] serial = cvt.EncodeGeneric(ASN1DataType.INTEGER, "01 02");
            // The new element is the tag, a one-byte length and the two encoded bytes, 4 bytes in
            // all, replacing the 22-byte serial at 13: a change of -18.
            dec.SaveEditedCertificateChanges(tree, ASN1DataType.INTEGER, new byte[] { 0x02, (byte)serial.Length }.Concat(serial).ToArray(), 13, 22);
            byte[] cn = cvt.EncodeGeneric(ASN1DataType.UTF8String, "A much longer issuer name");
            // The 25-character ASCII name becomes a 27-byte element replacing 8 bytes at 58: a
            // change of +19.
            dec.SaveEditedCertificateChanges(tree, ASN1DataType.UTF8String, new byte[] { 0x0C, (byte)cn.Length }.Concat(cn).ToArray(), 58, 8);
            // Offset 329 is taken from the unedited certificate even though the edits above
            // shifted it by one, so the tree itself must account for earlier size changes.
            dec.SaveEditedCertificateChanges(tree, ASN1DataType.INTEGER, new byte[] { 0x02, 0x01, 0x05 }, 329, 3);

            byte[] edited = tree.RawData;
            var root = new AuthASN1Decoder(edited, 0);
            // The outer length must have been rewritten to cover the new size.
            Assert.Equal(edited.Length, root.TotalLength);
            var again = Tree(root);
            var tbs = again.Children[0];
            Assert.Equal(new byte[] { 0x02, 0x02, 0x01, 0x02 }, tbs.Children[1].RawData);
            Assert.Equal("A much longer issuer name", cvt.DecodeGeneric(ASN1DataType.UTF8String, tbs.Children[3].Children[0].Children[0].Children[1].Payload));
            var pathLen = tbs.Children.Last().Children[0].Children[2].Children[2].Children[0].Children[1];
            Assert.Equal(new byte[] { 0x05 }, pathLen.Payload);
            // -18 + 19 + 0 from the three edits; an exact match also means no enclosing length
            // header changed size.
            Assert.Equal(cert.Length - 18 + 19, edited.Length);
        }

        [Fact]
        public void FieldTextRoundTripsThroughItsType()
        {
            var cvt = new ConvertASN1Bytes();
            byte[] oid = cvt.EncodeGeneric(ASN1DataType.OBJECT_IDENTIFIER, "1.2.840.10045.4.3.2");
            // The first two arcs combine to 1*40+2 = 0x2A, and 840 = 6*128+72 becomes 0x86 0x48 in
            // base-128 with the high bit set on every byte but the last.
            Assert.Equal(new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x04, 0x03, 0x02 }, oid);
            Assert.Equal("1.2.840.10045.4.3.2", cvt.DecodeGeneric(ASN1DataType.OBJECT_IDENTIFIER, oid));
            // The input accepts 0x prefixes and commas; decoding gives bare hex separated by
            // spaces.
            Assert.Equal("2D F1 57", cvt.DecodeGeneric(ASN1DataType.INTEGER, cvt.EncodeGeneric(ASN1DataType.INTEGER, "0x2D, 0xF1, 0x57")));
            Assert.Equal("TRUE", cvt.DecodeGeneric(ASN1DataType.BOOLEAN, cvt.EncodeGeneric(ASN1DataType.BOOLEAN, "true")));
        }

        [Fact]
        public void ElementRunningPastTheDataIsRejected()
        {
            var cert = Cert();
            // Cutting the certificate to 100 bytes leaves the outer element claiming more data
            // than exists.
            Assert.Throws<System.FormatException>(() => new AuthASN1Decoder(cert.Take(100).ToArray(), 0));
        }
    }
}
