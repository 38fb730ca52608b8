using System;
using System.Collections.Generic;

namespace QiDataModel
{
    /// <summary>
    /// Cryptographic checks of the authentication data a transmitter returns. Only the chip
    /// signature check of PPDE 2.0 is called by the engine core; it needs the chip vendor's
    /// verification key and signed-data layout, which this build does not have, so it reports
    /// that instead of giving a result.
    /// </summary>
    public class CertificateEngine
    {
        /// <summary>
        /// Checks the transmitter chip's signature of the challenge value against the chip id
        /// (its low and high words). Throws NotSupportedException: the verification key and
        /// algorithm of the chip are not available, so no result can be given; callers log it
        /// and end their wait.
        /// </summary>
        public bool VerifyQuavilorChipSignature(List<byte> signedChallenge, List<byte> chipIdLsw, List<byte> chipIdMsw)
        {
            throw new NotSupportedException("The chip signature cannot be verified: the chip vendor's verification key is not available in this build.");
        }
    }
}
