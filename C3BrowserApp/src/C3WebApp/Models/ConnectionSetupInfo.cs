/*
 * Data shapes for the tester connection and certificate screens: challenge data, known addresses,
 * the certificate chain with its parsed parts, validation results, and tester connection details
 * with license states. ConnectionSetupInfo, CertRawData and ManufacturerCertificate give their
 * members defaults at construction.
 */
using System.Collections.Generic;
using AppFrameWork;

namespace C3WebApp.Models
{
	/// <summary>
	/// Challenge inputs carried as strings; all three are null until set.
	/// </summary>
	public class AuthChallegeData
	{
		public string CertBytes { get; set; }
		public string Nonce { get; set; }
		public string ChallengeAuth { get; set; }
	}

	/// <summary>
	/// A tester address paired with whether it is the active one.
	/// </summary>
	public class C3AddressModel
	{
		public string IPAddress;
		public bool IsActive;
		public C3AddressModel(string ipAddress, bool isActive)
		{
			IPAddress = ipAddress;
			IsActive = isActive;
		}
	}

	/// <summary>
	/// Groups the raw chain bytes and digest with the three parsed certificate levels; none of
	/// these is set on construction.
	/// </summary>
	public class AuthCertificate
	{
		public string CertificateChainRawbytes { get; set; }

		public RootCertificate RootCertificate { get; set; }

		public ManufacturerCertificate ManufacturerCertificate { get; set; }

		public ProductCertificate ProductCertificate { get; set; }

		public string CertificateDigest { get; set; }
	}

	public class CertRawData
	{
		/// <summary>
		/// Both start as empty strings rather than null.
		/// </summary>
		public string CertBytes = "";
		public string WPCCCertBytes = "";
	}

	/// <summary>
	/// The result and TBSAuthBytes both start null.
	/// </summary>
	public class CertValidationResult
	{
		public ValidationResult ValidationResult { get; set; }
		public string TBSAuthBytes;
	}

	public class ConnectionSetupInfo
	{
		public bool DefaultIpConfig;
		public string FirmwareVersion;
		public List<LicenseInfo> LicenseInfo;
		public string PortInfo;
		public string SerialNumber;
		public string TesterIpAddress;
		public string TesterStatus;
		public string CalibrationStartDate;
		public string CalibrationEndDate;

		/// <summary>
		/// The defaults describe a tester that is not yet connected: status "Disconnected", "NA"
		/// for unknown details, a fixed default address with DefaultIpConfig true, and no licenses.
		/// </summary>
		public ConnectionSetupInfo()
		{
			DefaultIpConfig = true;
			TesterStatus = "Disconnected";
			FirmwareVersion = "NA";
			SerialNumber = "NA";
			TesterIpAddress = "192.168.255.1";
			PortInfo = "NA";
			LicenseInfo = new List<LicenseInfo>();
			CalibrationStartDate = "NA";
			CalibrationEndDate = "NA";
		}
	}

	/// <summary>
	/// Pairs a module name with its license state from the framework's LicenseType.
	/// </summary>
	public class LicenseInfo
	{
		public string ModuleName;
		public LicenseType ModuleStatus;
		
		public LicenseInfo(string moduleName, LicenseType moduleStatus)
		{
			ModuleName = moduleName;
			ModuleStatus = moduleStatus;
		}
	}

	public class ManufacturerCertificate
	{
		public CertificateField RawBytes { get; set; }

		public string ManufacturerCertificateHashBytes { get; set; }

		public CertificateField Version { get; set; }

		public CertificateField SerialNumber { get; set; }

		public CertificateField Signature { get; set; }

		public CertificateField Issuer { get; set; }

		public CertificateField ValidityNotBefore { get; set; }

		public CertificateField ValidityNotAfter { get; set; }

		public CertificateField Subject { get; set; }

		public CertificateField SubjectPublicKeyInfoAlgorithm { get; set; }

		public CertificateField SubjectPublicKeyInfoAlgorithm1 { get; set; }

		public CertificateField SubjectPublicKeyInfoSubjectPublicKey { get; set; }

		public CertificateField Extensions1 { get; set; }

		public CertificateField Extensions1Critical { get; set; }

		public CertificateField Extensions1ExtnValueCA { get; set; }

		public CertificateField Extensions1ExtnValuePathLenConstraint { get; set; }

		public CertificateField Extensions2 { get; set; }

		public CertificateField Extensions2Critical { get; set; }

		public CertificateField Extensions2ExtnValue { get; set; }

		public CertificateField SignatureAlgorithm { get; set; }

		public CertificateField SignatureValue { get; set; }

		public ManufacturerCertificate()
		{
			setDefaultValue();
		}

		/// <summary>
		/// Gives eighteen fields an empty CertificateField. RawBytes,
		/// SubjectPublicKeyInfoAlgorithm1 and the hash string stay null until assigned. Calling it
		/// again discards any decoded values already set.
		/// </summary>
		public void setDefaultValue()
		{
			Version = new CertificateField();
			SerialNumber = new CertificateField();
			
			Signature = new CertificateField();
			Issuer = new CertificateField();
			ValidityNotBefore = new CertificateField();
			ValidityNotAfter = new CertificateField();
			Subject = new CertificateField();
			SubjectPublicKeyInfoAlgorithm = new CertificateField();
			SubjectPublicKeyInfoSubjectPublicKey = new CertificateField();

			Extensions1 = new CertificateField();
			Extensions1Critical = new CertificateField();
			Extensions1ExtnValueCA = new CertificateField();
			Extensions1ExtnValuePathLenConstraint = new CertificateField();

			Extensions2 = new CertificateField();
			Extensions2Critical = new CertificateField();
			Extensions2ExtnValue = new CertificateField();
			SignatureAlgorithm = new CertificateField();
			SignatureValue = new CertificateField();
		}
	}
}
