/*
 * Holds the root certificate hash and its validation status, which starts as FAIL until a
 * validation result replaces it.
 */
using AppFrameWork;

namespace C3WebApp.Models
{
	public class RootCertificate
	{
		public string RootCertificateHashBytes { get; set; }
		public ValidationResult CertificateStatus { get; set; }

		public RootCertificate()
		{
			setDefaultValue();
		}

		public void setDefaultValue()
		{
			CertificateStatus = new ValidationResult();
			CertificateStatus.Result = ValidationResults.FAIL;
		}
	}
}
