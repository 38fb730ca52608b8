using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel
{
    /// <summary>
    /// Checks of the authentication data a transmitter returned (authentication messages as the
    /// decoder collects them: header byte first), built on the certificate library of TeldeVio.
    /// The certificate chain is the CERTIFICATE response without its header; the engine keeps the
    /// chain of the last VerifyCertificateChain call for CreateTBSData.
    /// </summary>
    public class CertificateEngine
    {
        /// <summary>
        /// Name of the device under test; certificates are saved under it.
        /// </summary>
        public static string DUTName = "";

        private List<byte> m_CertificateChain = new List<byte>();

        private static List<byte> ChainOf(AuthMsg certificateMsg)
        {
            return certificateMsg.Payload.Skip(1).ToList();
        }

        /// <summary>
        /// True when the chain decodes and its Product Unit Certificate is signed by its
        /// Manufacturer CA Certificate. The manufacturer's own signature needs the WPC root
        /// certificate, which the station does not hold, so it is not checked here.
        /// </summary>
        public bool VerifyCertificateChain(AuthMsg certificateMsg)
        {
            m_CertificateChain = ChainOf(certificateMsg);
            CertificateChainObject chain = new CertificateChainObject(m_CertificateChain);
            if (chain.Error != "")
                return false;
            return chain.ProductCertificate.IsSignedBy(chain.ManufacturerCertificate.PublicKey);
        }

        /// <summary>
        /// True when the CHALLENGE_AUTH response carries a valid signature of the Product Unit
        /// Certificate over this chain, the CHALLENGE request and the response.
        /// </summary>
        public bool VerifyChallengeAuth(AuthMsg certificateMsg, AuthMsg challengeAuthMsg, AuthMsg challengeMsg)
        {
            return AuthChallenge.VerifyChallengeAuth(ChainOf(certificateMsg), challengeMsg.Payload, challengeAuthMsg.Payload);
        }

        /// <summary>
        /// The data the CHALLENGE_AUTH signature covers (TBSAuth), for the chain of the last
        /// VerifyCertificateChain call.
        /// </summary>
        public List<byte> CreateTBSData(AuthMsg challengeAuthMsg, AuthMsg challengeMsg)
        {
            return AuthChallenge.CreateTBSAuth(m_CertificateChain, challengeMsg.Payload, challengeAuthMsg.Payload);
        }

        /// <summary>
        /// SHA-256 of the certificate chain (the value the DIGESTS response carries).
        /// </summary>
        public byte[] GetCertificateChainHash(AuthMsg certificateMsg)
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(ChainOf(certificateMsg).ToArray());
        }

        /// <summary>
        /// Saves the chain and its two certificates (DER) in the folder Certificates\dutName
        /// under the host's data folder and returns that folder ("" when the chain does not
        /// decode). Existing files are replaced only with replaceExisting.
        /// </summary>
        public string CreateCertificates(AuthMsg certificateMsg, string dutName, bool replaceExisting)
        {
            List<byte> chainBytes = ChainOf(certificateMsg);
            CertificateChainObject chain = new CertificateChainObject(chainBytes);
            if (chain.Error != "")
                return "";
            string folder = FWAppObj.FWHost.AppDataFolder + "Certificates\\" + ModuleHelper.RemoveSpecialCharacters(dutName);
            Directory.CreateDirectory(folder);
            Save(Path.Combine(folder, "CertificateChain.bin"), chainBytes, replaceExisting);
            Save(Path.Combine(folder, "ManufacturerCACertificate.der"), chain.ManufacturerCertificate.m_RawData, replaceExisting);
            Save(Path.Combine(folder, "ProductUnitCertificate.der"), chain.ProductCertificate.m_RawData, replaceExisting);
            return folder;
        }

        private static void Save(string path, List<byte> data, bool replaceExisting)
        {
            if (replaceExisting || !File.Exists(path))
                File.WriteAllBytes(path, data.ToArray());
        }

        /// <summary>
        /// Checks the transmitter chip's signature of the challenge value against the chip id
        /// (its low and high words). Throws NotSupportedException: the verification key and
        /// signed-data layout of the chip are not available, so no result can be given; callers
        /// log it and end their wait.
        /// </summary>
        public bool VerifyQuavilorChipSignature(List<byte> signedChallenge, List<byte> chipIdLsw, List<byte> chipIdMsw)
        {
            throw new NotSupportedException("The chip signature cannot be verified: the chip vendor's verification key is not available in this build.");
        }
    }
}
