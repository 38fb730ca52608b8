using System;
using System.Collections.Generic;
using System.Linq;

namespace TeldeVio
{
    /// <summary>
    /// A certificate of a Qi authentication certificate chain (Manufacturer CA or Product Unit),
    /// decoded into its fields.
    /// </summary>
    public abstract class ChainCertificate
    {
        private readonly bool m_IsProductUnit;
        private readonly string m_Name;
        protected string m_Pem = "";

        protected ChainCertificate(bool isProductUnit, string name)
        {
            m_IsProductUnit = isProductUnit;
            m_Name = name;
        }

        public List<byte> m_RawData = new List<byte>();
        /// <summary>SHA-256 of the certificate.</summary>
        public List<byte> m_HashData = new List<byte>();
        public List<CertificateFieldElement> certificateFields = new List<CertificateFieldElement>();
        public string ErrorMessage = "";
        /// <summary>Uncompressed public key point (0x04 || X || Y) of the subject.</summary>
        public List<byte> PublicKey = new List<byte>();
        internal byte[] m_TbsData = new byte[0];
        internal byte[] m_SignatureValue = new byte[0];

        /// <summary>
        /// Decodes the certificate that starts at iOffset of iRawData. When the issuer's public key
        /// is given, the certificate's signature is checked with it. A buffer that is no
        /// certificate, or a signature that does not verify, is reported in ErrorMessage.
        /// </summary>
        public void UpdateCertificateFields(List<byte> iRawData, List<byte> iIssuerPublicKey = null, int iOffset = 0)
        {
            ErrorMessage = "";
            try
            {
                var parts = AuthCertificateProfile.Read(iRawData.ToArray(), iOffset, m_IsProductUnit);
                m_RawData = parts.RawData.ToList();
                m_HashData = AuthCertificateProfile.Sha256(parts.RawData);
                certificateFields = parts.Fields;
                PublicKey = (parts.PublicKey ?? new byte[0]).ToList();
                m_TbsData = parts.TbsData;
                m_SignatureValue = parts.SignatureValue ?? new byte[0];
                m_Pem = AuthCertificateProfile.ToPem(parts.RawData);
                if (iIssuerPublicKey != null && !IsSignedBy(iIssuerPublicKey))
                    ErrorMessage = m_Name + " signature is not valid";
            }
            catch (Exception e)
            {
                ErrorMessage = "Failed to decode " + m_Name + ": " + e.Message;
            }
        }

        /// <summary>True when the certificate's signature verifies with the given public key.</summary>
        public bool IsSignedBy(List<byte> iIssuerPublicKey)
        {
            return AuthSignature.VerifyP256(iIssuerPublicKey.ToArray(), m_TbsData, m_SignatureValue);
        }
    }
}
