namespace TeldeVio
{
    /// <summary>
    /// A Product Unit Certificate of a Qi authentication certificate chain, decoded into its fields.
    /// </summary>
    public class ProductCACert : ChainCertificate
    {
        public ProductCACert() : base(true, "Product Unit Certificate") { }

        /// <summary>The certificate as PEM text.</summary>
        public string ProductCertificateFile { get { return m_Pem; } }
    }
}
