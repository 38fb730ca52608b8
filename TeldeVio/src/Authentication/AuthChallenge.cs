using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace TeldeVio
{
    /// <summary>
    /// Checks of the Qi authentication exchange on raw bytes: a certificate chain against the
    /// WPC root certificate, and a CHALLENGE_AUTH response against the chain's Product Unit
    /// Certificate.
    /// </summary>
    public static class AuthChallenge
    {
        /// <summary>Header of a CHALLENGE request (version 1, message 0xB).</summary>
        public const byte ChallengeHeader = 0x1B;
        /// <summary>Prefix of the data a CHALLENGE_AUTH signs (TBSAuth).</summary>
        public const byte TBSAuthPrefix = 0x41;
        public const int NonceLength = 16;
        // CHALLENGE_AUTH: header, version/slot mask, chain hash LSB, then the signature r || s.
        public const int ChallengeAuthSignedLength = 3;
        public const int SignatureLength = 64;

        /// <summary>
        /// True when the chain belongs to the root certificate (DER): the chain's root hash is
        /// the root certificate's SHA-256, the Manufacturer CA Certificate is signed by the root
        /// and the Product Unit Certificate by the manufacturer.
        /// </summary>
        public static bool VerifyChain(List<byte> iChain, List<byte> iRootCertificate)
        {
            var chain = new CertificateChainObject(iChain);
            if (chain.Error != "")
                return false;
            var root = new ManufacturerCACert();
            root.UpdateCertificateFields(iRootCertificate);
            if (root.ErrorMessage != "")
                return false;
            return root.m_HashData.SequenceEqual(chain.RootCertificateHash)
                && chain.ManufacturerCertificate.IsSignedBy(root.PublicKey)
                && chain.ProductCertificate.IsSignedBy(chain.ManufacturerCertificate.PublicKey);
        }

        /// <summary>
        /// TBSAuth = 0x41 || SHA-256 of the certificate chain || the CHALLENGE request (header
        /// 0x1B, slot 0 and the 16-byte nonce; a nonce given with its header is taken as the whole
        /// request) || the first three bytes of the CHALLENGE_AUTH response.
        /// </summary>
        public static List<byte> CreateTBSAuth(List<byte> iChain, List<byte> iNonce, List<byte> iChallengeAuth)
        {
            var tbs = new List<byte> { TBSAuthPrefix };
            using (var sha = SHA256.Create())
                tbs.AddRange(sha.ComputeHash(iChain.ToArray()));
            if (iNonce.Count == NonceLength)
                tbs.AddRange(new byte[] { ChallengeHeader, 0x00 });
            tbs.AddRange(iNonce);
            tbs.AddRange(iChallengeAuth.Take(ChallengeAuthSignedLength));
            return tbs;
        }

        /// <summary>
        /// True when the CHALLENGE_AUTH response carries a valid signature of the Product Unit
        /// Certificate's key over the TBSAuth of this chain, nonce and response.
        /// </summary>
        public static bool VerifyChallengeAuth(List<byte> iChain, List<byte> iNonce, List<byte> iChallengeAuth)
        {
            if (iChallengeAuth.Count < ChallengeAuthSignedLength + SignatureLength)
                return false;
            var chain = new CertificateChainObject(iChain);
            if (chain.Error != "")
                return false;
            byte[] signature = iChallengeAuth.Skip(ChallengeAuthSignedLength).Take(SignatureLength).ToArray();
            return AuthSignature.VerifyP256(chain.ProductCertificate.PublicKey.ToArray(),
                                            CreateTBSAuth(iChain, iNonce, iChallengeAuth).ToArray(), signature);
        }
    }
}
