/*
 * Carries a chain-signed flag, a challenge-signature flag and a digest string, which the
 * constructor resets to false, false and empty.
 */
using TeldeVio;

namespace C3BrowserApp.Models
{
	public class CertificateModel
	{
		public bool CCvalidSigned = false;
		public bool IsChallengeSigValid = false;
		public string Digest = "";

		public CertificateModel()
		{
			CCvalidSigned = false;
			IsChallengeSigValid = false;
			Digest = "";
		}
	}
}
