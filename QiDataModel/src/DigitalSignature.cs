using System;

namespace QiDataModel
{
    /// <summary>
    /// Digital signature information pertaining to the JSON output file.
    /// </summary>
    public class DigitalSignature
    {
        /// <summary>
        /// Encrypted digital signature.
        /// </summary>
        public string EnCryptedHash256Bits { get; set; } //Encrypted String
        /// <summary>
        /// Public key signing the document.
        /// </summary>
        public string TestToolPublicKey { get; set; } //Public-key
    }
}
