/*
 * Tests of CertificateEngine on a chain built in code from one self-signed P-256 certificate.
 * Chain lays out a 2-byte big-endian length, 32 zero bytes and the certificate twice.
 * CertificateResponse wraps that in an AuthMsg payload led by 0x12, and every engine call takes
 * this message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using QiDataModel;
using TeldeVio;
using Xunit;

namespace Tests
{
    public class CertificateEngineTests
    {
        // A self-signed P-256 test certificate: used as both certificates of the chain, the
        // product certificate is then signed by the manufacturer certificate's key.
        static byte[] Cert() => System.Convert.FromBase64String("MIIBnTCCAUSgAwIBAgIULfFXGMoAdT2ud9XjXVNKxgQVKbYwCgYIKoZIzj0EAwIwIzEPMA0GA1UEAwwGVGVzdENBMRAwDgYDVQQKDAdFeGFtcGxlMB4XDTI2MTIxNDAxNTQ0M1oXDTI3MDExMzAxNTQ0M1owIzEPMA0GA1UEAwwGVGVzdENBMRAwDgYDVQQKDAdFeGFtcGxlMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEpix4fEROE3iA3c06ySwZ+EK4jaZFTqjRkq0XQrgCOsiOI5wHIxU0IVg4jVhJORn1Cl0DLAOuVFBXzTK4/a/c2KNWMFQwHQYDVR0OBBYEFPOGuQQQLBzGGUIbA5nHcwXePnXjMB8GA1UdIwQYMBaAFPOGuQQQLBzGGUIbA5nHcwXePnXjMBIGA1UdEwEB/wQIMAYBAf8CAQEwCgYIKoZIzj0EAwIDRwAwRAIgTaVdsKSAXHcvCiNF/ZEdBFFyT96TS9vhHaGPcHTgHQACIBK0R0fTRkdxayU22wHUtEbXCkdigawQNmLQwbSGkVDm");

        static List<byte> Chain()
        {
            // 32 zero bytes come before the two certificates.
            List<byte> body = new List<byte>(new byte[32]);
            body.AddRange(Cert());
            body.AddRange(Cert());
            // The length counts its own 2 bytes: with a certificate of N bytes it is 2 + 32 + 2N.
            int length = body.Count + 2;
            // High byte first; the cast keeps only the low 8 bits of each part.
            List<byte> chain = new List<byte> { (byte)(length >> 8), (byte)length };
            chain.AddRange(body);
            return chain;
        }

        static AuthMsg CertificateResponse(List<byte> chain)
        {
            AuthMsg msg = new AuthMsg();
            msg.Payload.Add(0x12);
            msg.Payload.AddRange(chain);
            return msg;
        }

        [Fact]
        public void AChainWhoseProductCertificateIsSignedByItsManufacturerVerifies()
        {
            Assert.True(new CertificateEngine().VerifyCertificateChain(CertificateResponse(Chain())));
        }

        [Fact]
        public void AChainWithABrokenSignatureDoesNotVerify()
        {
            List<byte> chain = Chain();
            // Flips one bit in the last certificate's signature, keeping every length intact.
            chain[chain.Count - 5] ^= 0x01;
            Assert.False(new CertificateEngine().VerifyCertificateChain(CertificateResponse(chain)));
        }

        [Fact]
        public void TheChainHashIsTheSha256OfTheChainWithoutTheHeader()
        {
            List<byte> chain = Chain();
            // The expected hash covers the chain with its length bytes but without the 0x12 byte
            // that CertificateResponse puts first, so that byte is the header excluded from the
            // hash.
            using (SHA256 sha = SHA256.Create())
                Assert.Equal(sha.ComputeHash(chain.ToArray()), new CertificateEngine().GetCertificateChainHash(CertificateResponse(chain)));
        }
    }
}
