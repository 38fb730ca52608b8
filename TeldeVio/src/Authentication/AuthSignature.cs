using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace TeldeVio
{
    /// <summary>
    /// ECDSA over P-256 with SHA-256, the signature scheme of Qi authentication (certificates and
    /// CHALLENGE_AUTH). Mono's System.Security.Cryptography.ECDsa is not implemented, so the
    /// check runs on BouncyCastle.
    /// </summary>
    public static class AuthSignature
    {
        /// <summary>
        /// True when the signature (DER SEQUENCE { r, s } or the 64 bytes r || s) over iData
        /// verifies with the uncompressed public key point (0x04 || X || Y). A malformed key or
        /// signature is not valid.
        /// </summary>
        public static bool VerifyP256(byte[] iPublicKey, byte[] iData, byte[] iSignature)
        {
            try
            {
                X9ECParameters curve = ECNamedCurveTable.GetByName("P-256");
                var domain = new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);
                var key = new ECPublicKeyParameters(curve.Curve.DecodePoint(iPublicKey), domain);
                BigInteger r, s;
                if (iSignature.Length == 64)
                {
                    r = new BigInteger(1, iSignature, 0, 32);
                    s = new BigInteger(1, iSignature, 32, 32);
                }
                else
                {
                    var seq = new AuthASN1Decoder(iSignature, 0).GetChildren();
                    r = new BigInteger(1, seq[0].GetPayload());
                    s = new BigInteger(1, seq[1].GetPayload());
                }
                var signer = new ECDsaSigner();
                signer.Init(false, key);
                byte[] hash;
                using (var sha = SHA256.Create())
                    hash = sha.ComputeHash(iData);
                return signer.VerifySignature(hash, r, s);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
