using System;
using System.Collections.Generic;
using System.Linq;

namespace TeldeVio
{
    /// <summary>
    /// A Qi authentication certificate chain: Length (2 bytes, big endian, the whole chain),
    /// the SHA-256 hash of the root certificate (32 bytes), the Manufacturer CA Certificate and
    /// the Product Unit Certificate (DER). Error is empty when the chain decodes.
    /// </summary>
    public class CertificateChainObject
    {
        public const int RootHashLength = 32;

        public List<byte> RootCertificateHash = new List<byte>();
        public ManufacturerCACert ManufacturerCertificate = new ManufacturerCACert();
        public ProductCACert ProductCertificate = new ProductCACert();
        public string Error = "";

        public CertificateChainObject()
        {
        }

        /// <summary>
        /// Decodes the chain bytes. A chain whose length field does not match, or a certificate
        /// that does not decode, sets Error. Signatures are not checked here (an edited chain
        /// still decodes); AuthChallenge.VerifyChain checks them.
        /// </summary>
        public CertificateChainObject(List<byte> iChain)
        {
            if (iChain == null || iChain.Count < 2 + RootHashLength)
            {
                Error = "Certificate chain is shorter than its length field and root hash";
                return;
            }
            int length = (iChain[0] << 8) | iChain[1];
            if (length != iChain.Count)
                Error = string.Format("Certificate chain length field is {0}, the chain has {1} bytes", length, iChain.Count);
            RootCertificateHash = iChain.Skip(2).Take(RootHashLength).ToList();

            int offset = 2 + RootHashLength;
            ManufacturerCertificate.UpdateCertificateFields(iChain, null, offset);
            if (ManufacturerCertificate.ErrorMessage != "")
            {
                Error = ManufacturerCertificate.ErrorMessage;
                return;
            }
            offset += ManufacturerCertificate.m_RawData.Count;
            ProductCertificate.UpdateCertificateFields(iChain, null, offset);
            if (ProductCertificate.ErrorMessage != "" && Error == "")
                Error = ProductCertificate.ErrorMessage;
        }
    }
}
