using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using TeldeVio;

namespace C3WebApp.Helpers
{
    /// <summary>
    /// Qi authentication on certificate bytes given by the user (api/AuthenticationPanel): decodes
    /// a certificate chain, checks it against the WPC root certificate, makes challenge nonces and
    /// checks a CHALLENGE_AUTH signature.
    /// </summary>
    public class AuthenticationAPI
    {
        public CertificateChainObject DecodeCertificateChainBytes(List<byte> iChain)
        {
            return new CertificateChainObject(iChain);
        }

        /// <summary>
        /// True when the chain belongs to the given WPC root certificate (hex text). Without a
        /// root certificate nothing can be checked, and the chain is not valid.
        /// </summary>
        public bool ValidateWPCCertificate(List<byte> iChain, string iRootCertificate)
        {
            if (string.IsNullOrWhiteSpace(iRootCertificate))
                return false;
            return AuthChallenge.VerifyChain(iChain, ControllerHelper.GetbytesFromString(iRootCertificate));
        }

        /// <summary>A new random 16-byte challenge nonce, as hex text ("0A FF ...").</summary>
        public string GenerateNonce()
        {
            byte[] nonce = new byte[AuthChallenge.NonceLength];
            using (var rng = new RNGCryptoServiceProvider())
                rng.GetBytes(nonce);
            return ControllerHelper.GetStringFromBytes(nonce.ToList());
        }

        public bool VerifyChallengeAuth(List<byte> iChain, List<byte> iNonce, List<byte> iChallengeAuth)
        {
            return AuthChallenge.VerifyChallengeAuth(iChain, iNonce, iChallengeAuth);
        }

        public List<byte> GetTBSData(List<byte> iNonce, List<byte> iChallengeAuth, List<byte> iChain)
        {
            return AuthChallenge.CreateTBSAuth(iChain, iNonce, iChallengeAuth);
        }
    }
}
