/*
 * Serves HTTP endpoints that decode a certificate chain posted as text, rebuild chain bytes from
 * edited fields, return one decoded certificate as a file, issue a nonce and check a challenge
 * signature. Each action turns request strings into byte lists with
 * ControllerHelper.GetbytesFromString and passes them to the shared
 * ControllerHelper.Authcontroller. It turns byte results back into text with GetStringFromBytes.
 * The actions share no state of their own, so they can be called in any order.
 */
using TeldeVio;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.IO;
using System.Text;
using C3WebApp.Models;
using C3WebApp.Helpers;

namespace C3BrowserApp.Controllers
{
    [Route("api/[controller]")]
    [EnableCors("MyPolicy")]
    [ApiController]
    public class AuthenticationPanelController : ControllerBase
    {
        /// <summary>
        /// Each certificate model is filled only when the matching decoded part has data; a missing
        /// part keeps its default-constructed model, so the response always has all three.
        /// </summary>
        [HttpPost("certbytes")]
        public ActionResult certbytes([FromBody]CertRawData certRawData) 
        {

            RootCertificate rootCertificateControllerModel = new RootCertificate();
            ManufacturerCertificate manufacturereCertificateControllerModel = new ManufacturerCertificate();
            ProductCertificate productCertificateControllerModel = new ProductCertificate();
            // Digest and DataBufferReceived stay empty when no chain text is posted, so the
            // response still carries empty digest and raw-bytes fields.
            string Digest = "";
			List<byte> DataBufferReceived = new List<byte>();

			if (certRawData?.CertBytes != "")
			{
				DataBufferReceived = ControllerHelper.GetbytesFromString(certRawData.CertBytes);

				CertificateChainObject certificateObjectController = ControllerHelper.Authcontroller.DecodeCertificateChainBytes(DataBufferReceived);
				string wpccbytes = "";
				// An empty WPCCCertBytes leaves wpccbytes empty, and that empty string is what
				// ValidateWPCCertificate then receives.
				if (certRawData.WPCCCertBytes != "")
					wpccbytes = certRawData.WPCCCertBytes;
				if (certificateObjectController.RootCertificateHash.Count > 0)
				{
					// Formats the hash as comma-separated hex literals: bytes 0x1a, 0x2b give
					// "1A-2B" from BitConverter, and after the upper-casing, the replace and the
					// prefix that becomes "0x1A, 0x2B".
					rootCertificateControllerModel.RootCertificateHashBytes = "0x" + System.BitConverter.ToString(certificateObjectController.RootCertificateHash.ToArray()).ToUpper().Replace("-", ", 0x");
					// The description starts as "Not Valid" and changes only on a passing check;
					// Result is set only on a pass, so a failure keeps whatever CertificateStatus
					// started with.
					rootCertificateControllerModel.CertificateStatus.ResultDescription = "Not Valid";
					if (ControllerHelper.Authcontroller.ValidateWPCCertificate(DataBufferReceived, wpccbytes))
					{
						rootCertificateControllerModel.CertificateStatus.Result = ValidationResults.PASS;
						rootCertificateControllerModel.CertificateStatus.ResultDescription = " Certificate Validly Signed";
					}
				}

				if (certificateObjectController.ManufacturerCertificate.m_RawData.Count > 0)
				{
					manufacturereCertificateControllerModel = ControllerHelper.GetManufaturereCertificate(certificateObjectController);
				}

				if (certificateObjectController.ProductCertificate.m_RawData.Count > 0)
				{
					productCertificateControllerModel = ControllerHelper.GetProductCertificate(certificateObjectController);
				}

				// The digest covers the whole received chain buffer, not any single certificate.
				Digest = ControllerHelper.GetComputedHash(DataBufferReceived);
			}
			AuthCertificate authCert = new AuthCertificate
			{
				RootCertificate = rootCertificateControllerModel,
				ManufacturerCertificate = manufacturereCertificateControllerModel,
				ProductCertificate = productCertificateControllerModel,
				CertificateDigest = Digest,
				CertificateChainRawbytes = ControllerHelper.GetStringFromBytes(DataBufferReceived)
			};
            return Ok(authCert);
        }

		/// <summary>
		/// API to update Manufacturer and Product Certificate fields.
		/// </summary>
		[HttpPost("certfields")]
		public ActionResult certfields([FromBody] AuthCertificate authCert)
		{
			return Ok(ControllerHelper.GetCertificateChainbytes(authCert));
		}

		/// <summary>
		/// If decoding reports an error, the stream is empty but the response is still a 200 with
		/// an octet-stream body.
		/// </summary>
		[HttpPost("downloadcertManufac")]
        public  ActionResult downloadcert([FromBody]CertRawData certRawData)
        {
            List<byte> ByteArray = ControllerHelper.GetbytesFromString(certRawData.CertBytes);
            CertificateChainObject certificateObjectController = ControllerHelper.Authcontroller.DecodeCertificateChainBytes(ByteArray);
            List<byte> ManufactuereCertByte = new List<byte>();
            if (certificateObjectController.Error == "")
            {
                // Encoding.ASCII turns any character outside ASCII into '?', so the file holds the
                // certificate text only as far as ASCII allows.
                ManufactuereCertByte.AddRange(System.Text.Encoding.ASCII.GetBytes(certificateObjectController.ManufacturerCertificate.ManufacturerCertificateFile.ToString()));
            }
            MemoryStream certificateFileMemoryStream = new MemoryStream(ManufactuereCertByte.ToArray());
            return new FileStreamResult(certificateFileMemoryStream, "application/octet-stream");
        }

        /// <summary>
        /// Works the same way as downloadcert, but streams the product certificate's text.
        /// </summary>
        [HttpPost("downloadcertProduct")]
        public  ActionResult DownloadCertificateProduct([FromBody]CertRawData certRawData)
        {
            List<byte> ByteArray = ControllerHelper.GetbytesFromString(certRawData.CertBytes);
            CertificateChainObject certificateObjectController = ControllerHelper.Authcontroller.DecodeCertificateChainBytes(ByteArray);
            List<byte> ProductCertByte = new List<byte>();
            if (certificateObjectController.Error == "")
            {
                ProductCertByte.AddRange(System.Text.Encoding.ASCII.GetBytes(certificateObjectController.ProductCertificate.ProductCertificateFile.ToString()));
            }
           MemoryStream certificateFileMemoryStream = new MemoryStream(ProductCertByte.ToArray());
            return new FileStreamResult(certificateFileMemoryStream, "application/octet-stream");
        }

		/// <summary>
		/// API to fetch random nonce
		/// </summary>
		[HttpGet("random-nonce")]
		public ActionResult FetchRandomNonce()
		{
			return Ok(ControllerHelper.Authcontroller.GenerateNonce());
		}

		/// <summary>
		/// API to validate challenege auth
		/// </summary>
		[HttpPost("validatechallengeauth")]
		public ActionResult validatechallengeauth([FromBody]AuthChallegeData authChallegeData)
		{
			// The result starts as a failure and only a passing VerifyChallengeAuth changes it.
			ValidationResult resultController = new ValidationResult();
			resultController.Result = ValidationResults.FAIL;
			resultController.ResultDescription = "Challenge Signature Not-Valid";
			List<byte> finalBytes = new List<byte>();
			List<byte> CertbytesTosend = ControllerHelper.GetbytesFromString(authChallegeData.CertBytes);
			List<byte> NoncebytesTosend = ControllerHelper.GetbytesFromString(authChallegeData.Nonce);
			List<byte> challengeAuthbytes = ControllerHelper.GetbytesFromString(authChallegeData.ChallengeAuth);

			if (authChallegeData != null)
			{
				if (ControllerHelper.Authcontroller.VerifyChallengeAuth(CertbytesTosend, NoncebytesTosend, challengeAuthbytes))
				{
					resultController.Result = ValidationResults.PASS;
					resultController.ResultDescription = "Challenge Signature Valid";
				}
				// GetTBSData takes nonce, challenge and certificate, an order unlike
				// VerifyChallengeAuth's. It runs whether or not the signature passed, so the
				// client gets the signed-over bytes either way.
				finalBytes = ControllerHelper.Authcontroller.GetTBSData(NoncebytesTosend, challengeAuthbytes, CertbytesTosend);
			}

			return Ok(new CertValidationResult { TBSAuthBytes = ControllerHelper.GetStringFromBytes(finalBytes), ValidationResult = resultController });
		}
	}
}
