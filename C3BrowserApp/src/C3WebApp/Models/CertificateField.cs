/*
 * Holds one decoded certificate field value and its decoding error message, copied from the
 * decoder's element or left null.
 */
using TeldeVio;

namespace C3WebApp.Models
{
    public class CertificateField
    {
        public object Value { get; set; }

        public string ErrorMessage { get; set; }

        public CertificateField(CertificateFieldElement certificateFild)
        {
            this.Value = certificateFild.DecodedData;
            this.ErrorMessage = certificateFild.ErrorMessage;
        }

        public CertificateField()
        {
        }
    }
}
