namespace TeldeVio
{
    /// <summary>
    /// A Manufacturer CA Certificate of a Qi authentication certificate chain, decoded into its fields.
    /// </summary>
    public class ManufacturerCACert : ChainCertificate
    {
        public ManufacturerCACert() : base(false, "Manufacturer CA Certificate") { }

        /// <summary>The certificate as PEM text.</summary>
        public string ManufacturerCertificateFile { get { return m_Pem; } }
    }
}
