using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace AppFrameWork
{
    /// <summary>
    /// AppLicense implements a license in the registry based on machine and can be used for setting up a license for a program 
    /// or for anything else. AppLicense is also capable of generating a key which identifies the installed license.
    /// </summary>
    public class AppLicense
    {
        #region CONST

        /// <summary>
        /// The license record and the security record live under two separate keys in HKCU. Each
        /// record is stored as encrypted text inside a value name, so both keys must exist together
        /// (see ReadAndValidateLicense).
        /// </summary>
        private const string APP_LICENSE_KEY = "SOFTWARE\\CLASSES\\.gazw1\\OpenWithProgids";
        private const string APP_SECURITY_KEY = "SOFTWARE\\CLASSES\\.lak9\\OpenWithProgids";
        /// <summary>
        /// Trial limits used as the constructor's starting values and when a fresh demo or expired
        /// record is written.
        /// </summary>
        private const int DEMO_DAYS = 2;
        private const int DEMO_TRIALS = 12;
        private const string DISPLAY_NAME_KEY = "DisplayName";
        private const string INSTALLED_APP_KEY = "Software\\Example Instruments";
        /// <summary>
        /// Pass-phrases for Encrypt and Decrypt. Each is hashed with MD5 before use as a TripleDES
        /// key. Changing REGISTRY_ENCRIPTION leaves every record already in the registry
        /// unreadable.
        /// </summary>
        private const string LICENSE_DN_ENCRIPTION = "<LICENSE_DN_KEY>";
        private const string LICENSE_UP_ENCRIPTION = "<LICENSE_UP_KEY>";
        private const string REGISTRY_ENCRIPTION = "<REGISTRY_KEY>";
        private const string VERSION_NUMBER = "Version";

        #endregion

        #region "ATTRIBUTES"

        private string m_AppDisplayName;
        private string m_AppLicenseName;
        private string m_BoardID;
        private DateTime m_EndDate;
        private bool m_IsInstalled;
        private DateTime m_LastUpdatedDate;
        private LicenseType m_License;
        private LicenseLock m_LicenseLock;
        private string m_LicVersion;
        private int m_NumberOfDaysAllowed;
        private int m_NumberOfDaysCompleted;
        private int m_NumberOfRunsAllowed;
        private int m_NumberOfRunsCompleted;
        private string m_RegistryInstallKey;
        private int m_SerialNumber;
        private DateTime m_StartDate;
        private bool m_USBDongleLicense;

        #endregion

        // Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="AppLicense" /> class.
        /// </summary>
        /// <param name="boardID">The board identifier.</param>
        /// <param name="appLicenseName">The application license name. for each name a registry will be updated and used
        /// </param>
        public AppLicense(string boardID, string appLicenseName)
        {
            // The instance starts EXPIRED with completed counts above the allowed ones (3 against
            // 2 days, 13 against 12 runs). Until ReadAndValidateLicense loads a record,
            // NumberOfDaysLeft and NumberOfTrialsLeft are both -1.
            this.m_USBDongleLicense = false;
            this.m_LicenseLock = LicenseLock.SYSTEM;
            this.m_License = LicenseType.EXPIRED;
            this.m_EndDate = DateTime.Now;
            this.m_NumberOfDaysCompleted = 3;
            this.m_NumberOfRunsCompleted = 13;
            this.m_NumberOfDaysAllowed = DEMO_DAYS;
            this.m_NumberOfRunsAllowed = DEMO_TRIALS;
            this.m_SerialNumber = 0;
            // A null appLicenseName throws NullReferenceException here. The name used for the
            // registry path and for ReadAndValidateLicense is the untrimmed argument.
            this.m_AppLicenseName = appLicenseName.Trim();
            this.m_IsInstalled = false;
            this.m_StartDate = DateTime.Today;
            this.m_LicVersion = "1";
            this.m_RegistryInstallKey = INSTALLED_APP_KEY + "\\" + appLicenseName;
            this.m_BoardID = boardID;
            // This call reads the registry and may write a new demo or expired record.
            // Constructing an instance therefore has registry side effects and throws when HKCU
            // cannot be written.
            this.ReadAndValidateLicense(appLicenseName);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="AppLicense" /> class.
        /// </summary>
        /// <param name="usbLicense">if set to <c>true</c> [USB license].</param>
        /// <param name="appLicenseName">The application license name.</param>
        public AppLicense(bool usbLicense, string appLicenseName)
        {
            // When usbLicense is true, every registry helper below returns early, so nothing is
            // read or written. When it is false, the lock is still USB but the records are read as
            // in the board constructor.
            this.m_USBDongleLicense = usbLicense;
            this.m_LicenseLock = LicenseLock.USB;
            this.m_License = LicenseType.PERM;
            this.m_AppLicenseName = appLicenseName.Trim();
            this.m_IsInstalled = false;
            this.m_BoardID = "";
            this.ReadAndValidateLicense(appLicenseName);
        }


        // Properties
        public string AppDisplayName
        {
            get
            {
                // Only an exactly empty display name falls back to the license name. The field's
                // initial null is returned as is.
                if (m_AppDisplayName == "")
                {
                    return m_AppLicenseName;
                }
                else
                    return m_AppDisplayName;
            }
            set
            {
                // Setting a display name also marks the application as installed.
                this.m_IsInstalled = true;
                this.m_AppDisplayName = value;
            }
        }
        public string AppLicenseName
        {
            get
            {
                return this.m_AppLicenseName;
            }
            set
            {
                this.m_AppLicenseName = value;
            }
        }

        public DateTime EndDate
        {
            get
            {
                return this.m_EndDate;
            }
            set
            {
                this.m_EndDate = value;
            }
        }


        public bool IsInstalled
        {
            get
            {
                return this.m_IsInstalled;
            }
            set
            {
                this.m_IsInstalled = value;
            }
        }

        public LicenseType License
        {
            get
            {
                return this.m_License;
            }
            set
            {
                this.m_License = value;
            }
        }

        public LicenseLock LicenseLockType
        {
            get
            {
                return this.m_LicenseLock;
            }
            set
            {
                this.m_LicenseLock = value;
                // Choosing USB sets the dongle flag. From then on ValidateLicense reports PERM and
                // all registry access is skipped. Choosing another lock never clears the flag.
                if (this.m_LicenseLock == LicenseLock.USB)
                {
                    this.m_USBDongleLicense = true;
                }
            }
        }

        public string LicVersion
        {
            get
            {
                return this.m_LicVersion;
            }
            set
            {
                this.m_LicVersion = value;
            }
        }

        public int NumberOfDaysLeft
        {
            get
            {
                // This can be negative, e.g. 2 days allowed and 3 completed gives -1.
                return this.m_NumberOfDaysAllowed - this.m_NumberOfDaysCompleted;
            }
        }

        public int NumberOfTrialsLeft
        {
            get
            {
                return this.m_NumberOfRunsAllowed - this.m_NumberOfRunsCompleted;
            }
        }

        public int SerialNumber
        {
            get
            {
                return this.m_SerialNumber;
            }
            set
            {
                this.m_SerialNumber = value;
            }
        }


        /// <summary>
        /// Activates the license and write it to the registry
        /// </summary>
        /// <param name="activationKey">The activation key.</param>
        /// <returns></returns>
        public string ActivateLicense(string activationKey)
        {

            // A dongle license ignores the activation key entirely.
            if (this.m_USBDongleLicense)
            {
                return m_AppDisplayName + ": USB Dongle License";
            }

            // The key must be Base64 of TripleDES-ECB ciphertext. Bad Base64 or bad padding throws
            // here, before any state changes.
            string decodedString = this.Decrypt(activationKey, true, LICENSE_DN_ENCRIPTION);

            // The plaintext is comma-separated "tag:value" pairs, e.g.
            // "AN:App,SN:5,LKT:SYSTEM,LCT:EVAL,LD:30,LR:-1". Splitting on ':' keeps only the text
            // before a second colon, so ED cannot carry a time of day.
            string[] commaSeparatedValues = decodedString.Split(',');

            // A tag missing from the key leaves its default here: EXPIRED, SYSTEM, zero limits,
            // and an end date of now.
            string appName = "";
            int serialNumber = 0;
            LicenseLock lockType = LicenseLock.SYSTEM;
            LicenseType licenseType = LicenseType.EXPIRED;
            int numberOfDaysAllowed = 0;
            int numberOfTrialsAllowed = 0;
            DateTime endDate = DateTime.Now;

            for (int i = 0; i < commaSeparatedValues.Length; i++)
            {
                string[] decodedValue = commaSeparatedValues[i].Split(':');
                if (decodedValue.Length < 2)
                    continue;

                // Tags are matched by substring, in this order. A tag text containing "AN" is
                // always taken as the application name, whatever else it holds.
                if (decodedValue[0].Contains("AN"))
                {
                    appName = decodedValue[1];
                }
                else if (decodedValue[0].Contains("SN"))
                {
                    // A non-numeric SN leaves 0. That passes the serial check below only if the
                    // stored serial number is negative.
                    int.TryParse(decodedValue[1], out serialNumber);
                }
                else if (decodedValue[0].Contains("LKT"))
                {
                    // LKT is for lock
                    if (decodedValue[1].Contains(LicenseLock.SYSTEM.ToString()))
                    {
                        lockType = LicenseLock.SYSTEM;
                    }
                    else if (decodedValue[1].Contains(LicenseLock.INST.ToString()))
                    {
                        lockType = LicenseLock.INST;
                    }
                    else if (decodedValue[1].Contains(LicenseLock.USB.ToString()))
                    {
                        lockType = LicenseLock.USB;
                    }
                    else if (decodedValue[1].Contains(LicenseLock.VOLATILE.ToString()))
                    {
                        lockType = LicenseLock.VOLATILE;
                    }
                    else
                    {
                        lockType = LicenseLock.SYSTEM;
                    }
                }
                else if (decodedValue[0].Contains("LCT"))
                {
                    // LCT is for license type
                    if (decodedValue[1] == LicenseType.DEMO.ToString())
                    {
                        licenseType = LicenseType.DEMO;
                    }
                    else if (decodedValue[1].Contains(LicenseType.EVAL.ToString()))
                    {
                        licenseType = LicenseType.EVAL;
                    }
                    else if (decodedValue[1].Contains(LicenseType.EXPIRED.ToString()))
                    {
                        licenseType = LicenseType.EXPIRED;
                    }
                    else if (decodedValue[1] == LicenseType.PERM.ToString())
                    {
                        licenseType = LicenseType.PERM;
                    }
                    else if (decodedValue[1] == LicenseType.PERM_DEVELOPER.ToString())
                    {
                        licenseType = LicenseType.PERM_DEVELOPER;
                    }
                    else if (decodedValue[1].Contains(LicenseType.DEMO_DEVELOPER.ToString()))
                    {
                        licenseType = LicenseType.DEMO_DEVELOPER;
                    }
                    else
                    {
                        licenseType = LicenseType.EXPIRED;
                    }
                }
                else if (decodedValue[0].Contains("LD"))
                {
                    int.TryParse(decodedValue[1], out numberOfDaysAllowed);
                    //"LD is for total number of Days allowed
                }
                else if (decodedValue[0].Contains("LR"))
                {
                    int.TryParse(decodedValue[1], out numberOfTrialsAllowed);
                    //"LR is for total number of trials allowed
                }
                else if (decodedValue[0].Contains("ED"))
                {
                    // The date is tried month-first, then day-first. When day and month are both
                    // 12 or less, the month-first reading wins. If neither parse succeeds, the
                    // method throws before any field is changed.
                    IFormatProvider culture = new CultureInfo("en-US", true);

                    if (!DateTime.TryParse(decodedValue[1], culture, DateTimeStyles.None, out endDate))
                    {
                        // try India
                        culture = new CultureInfo("en-IN", true);
                        if (!DateTime.TryParse(decodedValue[1], culture, DateTimeStyles.None, out endDate))
                        {
                            throw new System.Exception("Invalid DateTime format passed in Activation key");
                        }
                    }
                    //"ED is end date for license
                }
            }

            // update the license
            // Increase serial number must be greater than existing

            if (serialNumber > m_SerialNumber)
            {
                m_AppLicenseName = appName.Trim();
                m_NumberOfDaysAllowed = numberOfDaysAllowed;
                m_NumberOfRunsAllowed = numberOfTrialsAllowed;
                m_NumberOfDaysCompleted = 0;
                m_NumberOfRunsCompleted = 0;
                m_EndDate = endDate;
                m_StartDate = DateTime.Now;
                m_LicenseLock = lockType;
                m_License = licenseType;
                m_SerialNumber = serialNumber;
                m_LastUpdatedDate = DateTime.Now;

                // ValidateLicense may downgrade the type just applied, and it rewrites both
                // registry records. A failed write throws rather than returning false.
                if (this.ValidateLicense())
                {
                    return m_AppDisplayName + ": Updated to " + BRIVATRALicenseManager.GetLicenseTypeString(m_License);
                }
                else
                    return m_AppDisplayName + " : Not updated";

            }
            else
            {
                return m_AppDisplayName + " : Invalid License";
            }

        }

        /// <summary>
        /// Uses one trial to check the license
        /// </summary>
        /// <returns></returns>
        public bool ConsumeTrialAndCheckLicense()
        {
            //increment runs count and update security key
            if (m_License == LicenseType.PERM)
            {
                // Permanent licenses never count runs.
                return true;
            }
            else if (m_License == LicenseType.PERM_DEVELOPER)
            {
                return true;
            }
            else
            {
                // Every other type, EXPIRED included, records the run in the security record
                // (which also recomputes days completed) before the limit is checked.
                m_NumberOfRunsCompleted = m_NumberOfRunsCompleted + 1;
                UpdateSecurityKey();

                // check if app can run or not
                if ((m_License == LicenseType.DEMO) || (m_License == LicenseType.EVAL))
                {
                    // A run limit of -1 means unlimited. Otherwise the run that reaches the limit
                    // returns false, e.g. the 12th run when 12 are allowed. Only DEMO and EVAL are
                    // limited here.
                    if ((m_NumberOfRunsAllowed != -1) & (m_NumberOfRunsAllowed <= m_NumberOfRunsCompleted))
                    {
                        // number of runs is finished
                        m_License = LicenseType.EXPIRED;
                        UpdateAllRegistry();
                        return false;
                    }
                }
            }
            return true;
        }



        /// <summary>
        /// Gets the licensed version key to be sent to the serial number web to generate a license for you applicaton
        /// </summary>
        /// <returns>Version Key</returns>
        public string GetKey()
        {
            // The output is plain text, not encrypted, and it uses the enum name rather than its
            // number, e.g. "AN:App,LIC:DEMO,SN:0".
            string key = "AN:" + m_AppLicenseName;
            key = key + ",LIC:" + m_License.ToString();
            key = key + ",SN:" + m_SerialNumber.ToString();
            return key;
        }



        public bool ValidateLicense()
        {

            // A dongle license is always reported as PERM and never touches the registry.
            if (this.m_USBDongleLicense)
            {
                this.m_License = LicenseType.PERM;
                return true;
            }

            if (this.m_License == LicenseType.PERM)
            {
                return this.UpdateAllRegistry();
            }
            else if (this.m_License == LicenseType.PERM_DEVELOPER)
            {
                return this.UpdateAllRegistry();
            }
            else if (this.m_License.ToString().Contains("PERM"))
            {
                return this.UpdateAllRegistry();
            }
            else
            {

                // check if user has change the system date manually
                if (m_LastUpdatedDate > DateTime.Now)
                {
                    //hack attempt
                    m_License = LicenseType.EXPIRED;
                }
                // check DateTime boundary conditions application setting !!
                if ((this.m_License == LicenseType.DEMO) | (this.m_License == LicenseType.EVAL))
                {
                    // check it last day end date is passed
                    if ((DateTime.Today > this.m_EndDate))
                    {
                        m_License = LicenseType.EXPIRED;
                    }
                    // check if number of days proposed is lesser than that an app can run !!
                    if ((DateTime.Today - m_StartDate).Days > this.m_NumberOfDaysAllowed)
                    {
                        m_License = LicenseType.EXPIRED;
                    }
                    // Number of run
                    if ((this.m_NumberOfDaysAllowed <= this.m_NumberOfRunsCompleted))
                    {
                        m_License = LicenseType.EXPIRED;
                    }
                }
                // update registry with license
                return this.UpdateAllRegistry();
            }
        }

        /// <summary>
        /// Decrypts the specified cipher text using a key given and TripleDES
        /// </summary>
        /// <param name="cipherString">The cipher string.</param>
        /// <param name="useHasing">if set to <c>true</c> [use hasing].</param>
        /// <param name="key">The key to be used for decoding.</param>
        /// <returns>Decoded string</returns>
        private string Decrypt(String cipherString, bool useHasing, String key)
        {
            byte[] keyArray;
            // Invalid Base64 throws FormatException before any key is derived.
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);
            TripleDESCryptoServiceProvider cryptoDES;
            if (useHasing)
            {
                MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider();
                // MD5 yields 16 bytes, which forms a two-key TripleDES key. Without hashing, the
                // UTF-8 key must be 16 or 24 bytes long or assigning Key throws.
                keyArray = hashMD5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                // Clear bytes
                hashMD5.Clear();
            }
            else
            {
                keyArray = System.Text.Encoding.UTF8.GetBytes(key);
            }

            //Set the secret key for the tripleDES algorithm
            cryptoDES = new TripleDESCryptoServiceProvider();

            cryptoDES.Key = keyArray;
            // ECB and PKCS7 must match Encrypt and the producer of activation keys. Changing
            // either makes existing keys and registry records unreadable.
            cryptoDES.Mode = CipherMode.ECB;
            cryptoDES.Padding = PaddingMode.PKCS7;

            // Begin decrypting.
            ICryptoTransform cDesTransform = cryptoDES.CreateDecryptor();

            try
            {
                byte[] resultArray = cDesTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

                cryptoDES.Clear();
                return System.Text.Encoding.UTF8.GetString(resultArray, 0, resultArray.Length);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }



        /// <summary>
        /// ECB has no IV, so the same text always encrypts to the same Base64 string.
        /// RegistryUpdateHelper relies on this to recognise an unchanged record by its value name.
        /// </summary>
        private string Encrypt(string ToEncrypt, bool useHasing, string Key)
        {
            byte[] keyArray;
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(ToEncrypt);

            TripleDESCryptoServiceProvider cryptoDES;
            if (useHasing)
            {
                MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider();
                keyArray = hashMD5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Key));
                // Clear bytes
                hashMD5.Clear();
            }
            else
            {
                keyArray = System.Text.Encoding.UTF8.GetBytes(Key);
            }

            //Set the secret key for the tripleDES algorithm
            cryptoDES = new TripleDESCryptoServiceProvider();
            cryptoDES.Key = keyArray;


            cryptoDES.Mode = CipherMode.ECB;
            cryptoDES.Padding = PaddingMode.PKCS7;
            ICryptoTransform cDesTransform = cryptoDES.CreateEncryptor();

            byte[] resultArray = cDesTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            cryptoDES.Clear();
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        private bool ReadAndValidateLicense(string appName)
        {
            // read license key and validate
            // read security key

            if (this.m_USBDongleLicense)
            {
                return true;
            }

            bool validLicense = false;
            bool validSecurityKey = false;
            // ReadLicenseKey must run first. ReadSecurityKey falls back to the limits it loads and
            // overwrites the serial number it read.
            validLicense = this.ReadLicenseKey();
            validSecurityKey = this.ReadSecurityKey();

            // If both records are complete, the loaded state is kept and no expiry check runs
            // here. If neither exists, this is a first run and a demo starts. If only one is
            // complete, the license is written as expired.
            if (!validLicense | !validSecurityKey)
            {
                // Mis match copy register about this application 
                if (!validLicense & !validSecurityKey)
                {
                    // first time user key is not defined, start a demo
                    m_License = LicenseType.DEMO;
                    m_LicenseLock = LicenseLock.SYSTEM;
                    m_NumberOfDaysCompleted = 0;
                    m_NumberOfRunsCompleted = 0;
                    m_StartDate = DateTime.Today;
                    // The first-run demo ends 4 days after today.
                    m_EndDate = m_StartDate.AddDays(4);
                    m_NumberOfDaysAllowed = DEMO_DAYS;
                    m_NumberOfDaysAllowed = DEMO_TRIALS;
                }
                else
                {
                    // take one trial from floating algorithm for this application and use it to expire the application
                    m_License = LicenseType.EXPIRED;
                    m_LicenseLock = LicenseLock.SYSTEM;
                    m_NumberOfDaysCompleted = DEMO_DAYS;
                    m_NumberOfRunsCompleted = DEMO_TRIALS;
                    m_StartDate = DateTime.Today;
                    m_EndDate = DateTime.Today;
                    m_NumberOfDaysAllowed = DEMO_DAYS;
                    m_NumberOfDaysAllowed = DEMO_TRIALS;
                }

                // The recursive call re-reads the records just written. It only stops once both
                // read back complete.
                if (!this.UpdateAllRegistry())
                {
                    throw new System.Exception("In sufficient permission to run the application");
                }

                // call back
                this.ReadAndValidateLicense(appName);
            }
            return true;
        }


        /// <summary>
        /// Reads the license key.
        /// </summary>
        /// <returns>True if license key exists else false</returns>
        private bool ReadLicenseKey()
        {
            // check USB
            if (this.m_USBDongleLicense)
            {
                return true;
            }
            string value = "";

            if (!this.RegistryReadHelper(APP_LICENSE_KEY, ref value))
            {
                return false;

            }
            else
            {
                
                // The record format follows UpdateLicenseKey. Eight tags are counted: AN (only
                // when equal to the current name), LKT, LCT, SD, LD, LR, ED and SN. LV is not
                // counted, so all eight must be present.
                string[] pair = value.Split(',');
                int found = 0;
                for (int i = 0; i < pair.Length; i++)
                {
                    string[] decodedValue = pair[i].Split(':');

                    if (decodedValue.Length < 2)
                        continue;

                    if (decodedValue[0].StartsWith("AN"))
                    {
                        if (decodedValue[1] == this.m_AppLicenseName)
                            found = found + 1;
                    }
                    else if (decodedValue[0].StartsWith("LKT"))
                    {
                        int l = 0;
                        if (int.TryParse(decodedValue[1], out l))
                        {
                            // Stored numbers are cast straight to the enum. An unparseable number
                            // keeps the current value but still counts as found.
                            this.m_LicenseLock = (LicenseLock)l;
                        }
                        found = found + 1;
                    }
                    else if (decodedValue[0].StartsWith("LCT"))
                    {
                        int L =0;
                        if (int.TryParse(decodedValue[1], out L))
                        {
                            this.m_License = (LicenseType)L;
                        }
                        found = found + 1;
                    }
                    else if (decodedValue[0].StartsWith("SD"))
                    {
                        // Convert.ToDateTime uses the current culture, as ToShortDateString did
                        // when writing. A culture change between write and read can misread the
                        // date or throw FormatException.
                        this.m_StartDate = Convert.ToDateTime(decodedValue[1]);
                        found = found + 1;
                    }
                    else if (decodedValue[0].StartsWith("LD"))
                    {
                        if (!int.TryParse(decodedValue[1], out m_NumberOfDaysAllowed))
                        {
                            // An unparseable limit reads as 0.
                            m_NumberOfDaysAllowed = 0;
                        }
                       
                        found = found + 1;
                    }
                    else if (decodedValue[0].StartsWith("LR"))
                    {
                        if(!int.TryParse(decodedValue[1],out  m_NumberOfRunsAllowed))
                        {
                            m_NumberOfRunsAllowed = 0;
                        }
                        found = found + 1;
                    }
                    else if (decodedValue[0].StartsWith("ED"))
                    {
                        this.m_EndDate = Convert.ToDateTime(decodedValue[1]);
                        found = found + 1;
                    }
                    else if (decodedValue[0].StartsWith("LV"))
                    {
                        m_LicVersion = decodedValue[1];
                    }
                    else if (decodedValue[0].StartsWith("SN"))
                    {
                        // Added to include first license
                        if (!int.TryParse(decodedValue[1], out this.m_SerialNumber))
                        {
                            this.m_SerialNumber = 0;
                        }

                        found = found + 1;
                    }
                }

                if (found < 8)
                {
                    return false;
                }
                else
                    return true;
            }
        }



        /// <summary>
        /// Reads the security key.
        /// </summary>
        /// <returns>True if reading was success</returns>
        private bool ReadSecurityKey()
        {


            // check USB
            if (this.m_USBDongleLicense)
            {
                return true;
            }


            string value = "";
            if (!this.RegistryReadHelper(APP_SECURITY_KEY, ref value))
            {
                return false;
            }
            else
            {
                // Five tags are counted: AN (substring match), NDC, NRC, SN and LUP.
                string[] pair = value.Split(',');
                int found = 0;

                for (int i = 0; i < pair.Length; i++)
                {
                    string[] decodedValue = pair[i].Split(':');

                    if (decodedValue.Length < 2)
                        continue;

                    if (decodedValue[0].StartsWith("AN"))
                    {
                        if (decodedValue[1].Contains(m_AppLicenseName))
                            found = found + 1;
                    }
                    else if (decodedValue[0].StartsWith("NDC"))
                    {
                        if (!int.TryParse(decodedValue[1], out this.m_NumberOfDaysCompleted))
                        {
                            // An unparseable counter is set to the allowed limit, so that part of
                            // the trial counts as used up.
                            this.m_NumberOfDaysCompleted = this.m_NumberOfDaysAllowed;
                        }
                        found = found + 1;
                    }
                    else if (decodedValue[0].StartsWith("NRC"))
                    {
                        if (!int.TryParse(decodedValue[1], out this.m_NumberOfRunsCompleted))
                        {
                            this.m_NumberOfRunsCompleted = this.m_NumberOfRunsAllowed;
                        }
                        found = found + 1;
                    }
                    else if (decodedValue[0].StartsWith("SN"))
                    {
                        if (!int.TryParse(decodedValue[1], out this.m_SerialNumber))
                        {
                            this.m_SerialNumber = 0;
                        }
                        found = found + 1;
                    }
                    else if (decodedValue[0].StartsWith("LUP"))
                    {
                        // time when license file is last updated by this application
                        this.m_LastUpdatedDate = Convert.ToDateTime(decodedValue[1]);
                        found = found + 1;
                    }
                    else
                    {
                        // some other key exits
                        this.m_LastUpdatedDate = DateTime.Now;
                    }
                }
                // did not get all the keys with values for validating license file
                if (found < 5)
                {
                    return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// /  uses registry edit funtions to register the application based on input
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">output encrypted value</param>
        /// <returns>true if found else false</returns>
        private bool RegistryReadHelper(string location, ref string value)
        {
            
           // The value is cleared first, so callers see "" whenever no record is found.
           value = "";

            // check USB
            if (this.m_USBDongleLicense)
            {
                return true;
            }



            // CreateSubKey creates the key when it is missing, so even reading needs write access
            // to HKCU. Only the value names are used; the data is always 0.
            RegistryKey LicCore = Registry.CurrentUser.CreateSubKey(location);

            string[] Values = LicCore.GetValueNames();
            LicCore.Close();
            // try if keys are there
            for (int i = 0; i < Values.Length; i++)
            {
                string CurrKey = Values[i].Trim();
                // Keys always have "AppX" appended to the beginning of them
                if (CurrKey.StartsWith("AppX"))
                {
                    // Remove the Appx and decrypt the license
                    string newVal = CurrKey.Remove(0, 4);
                    // Decrypt throws on an "AppX" name that is not valid ciphertext, so one
                    // foreign entry makes reading fail.
                    string LicenseString = this.Decrypt(newVal, true, REGISTRY_ENCRIPTION);
                    // License Strings are broken up into key/value pairs which which are comma seperated
                    // Split the keys apart then do a quick check on the first pair.
                    // If the first pair is our appname then this is the right one
                    string[] suk = LicenseString.Split(',');
                    if (suk.Length > 0)
                    {
                        // Only the first pair is compared, and it must be exactly "AN:" plus the
                        // name. The first matching record wins.
                        if (suk[0].Trim() == ("AN:" + m_AppLicenseName).Trim().ToString())
                        {
                            // found it
                            // set the text to the string found
                            value = LicenseString;

                            return true;
                        }
                    }
                }
            }

            return false;
        }



        private bool RegistryUpdateHelper(string location, string value)
        {
            // updates if key ! exist

            // check USB
            if (this.m_USBDongleLicense)
            {
                return true;
            }

            RegistryKey Uninstall = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(location);

            // The first step is to scan the entire Values directory of the Registry. This will allow us to detect if we've already created an entry
            // note -- deleting a regkeys value does not delete the regkey, we have to delete the value itself

            string[] Values = Uninstall.GetValueNames();
            Uninstall.Close();

            //Append the encrypted value to the value name. This allows us to prevent overwrites of new license codes

            string valueNameSuffix = this.Encrypt(value, true, REGISTRY_ENCRIPTION);
            string valueName = "AppX" + valueNameSuffix;
            // contains a string to store key

            for (int i = 0; i < Values.Length; i++)
            {
                string CurrKey = Values[i].Trim();
                if (valueName == CurrKey)
                {
                    //We found this exact entry, bail out!
                    return true;
                }
                else if (CurrKey.StartsWith("AppX"))
                {
                    //Only license keys begin with AppX
                    // Check for valid license type by comparing with currently used name and if match found then update!
                    string newVal = CurrKey.Remove(0, 4);
                    // newVal is encrypted key 
                    string LicenseString = this.Decrypt(newVal, true, REGISTRY_ENCRIPTION);
                    // The trailing comma keeps "App" from matching a record for "App2".
                    if (LicenseString.StartsWith("AN:" + m_AppLicenseName.Trim() + ","))
                    {
                        // Delete keyset just in case 
                        Uninstall = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(location, true);
                        // The old value is deleted before the new one is set, so each update
                        // replaces that application's record rather than adding another.
                        Uninstall.DeleteValue(CurrKey, false);
                        Uninstall.SetValue(valueName, 0);
                        Uninstall.Close();
                        return true;
                    }
                }
            }
            //If we've gotten this far it means that we failed to find a previous match.
            //So now we just go ahead and insert our encrypted entry. We always set the value to 0.
            Uninstall = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(location, true);
            Uninstall.SetValue(valueName, 0);
            Uninstall.Close();
            return true;
        }

        private bool SetRegistryValue(string Key, string name, string Value)
        {
            try
            {
                RegistryKey regKey;
                regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key);
                regKey.SetValue(name, Value, RegistryValueKind.String);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The license record is written before the security record. Both helpers return true or
        /// throw in this code.
        /// </summary>
        private bool UpdateAllRegistry()
        {
            // call update licence
            // update SecurityKey
            if (!this.UpdateLicenseKey())
            {
                throw new System.Exception("In sufficient permission to run the application");
            }

            if (!this.UpdateSecurityKey())
            {
                throw new System.Exception("In sufficient permission to run the application");
            }

            return true;
        }

        private bool UpdateLicenseKey()
        {
            // This layout must stay in step with ReadLicenseKey. AN must come first because both
            // registry helpers match on it. Enums are stored as numbers and dates in the current
            // culture's short format.
            string	licenseKey =  "AN:" + m_AppLicenseName.Trim() + ",LKT:" + ((int)(m_LicenseLock)).ToString() + ",LCT:" + ((int)(m_License)).ToString() + ",SD:" + m_StartDate.ToShortDateString() + ",LD:" +
								  m_NumberOfDaysAllowed.ToString() + ",LR:" + m_NumberOfRunsAllowed.ToString() + ",ED:" + m_EndDate.ToShortDateString() + ",LV:" + m_LicVersion + ",SN:" + m_SerialNumber.ToString();

            RegistryUpdateHelper(APP_LICENSE_KEY, licenseKey);

            // save in registry license key
            return true;
        }

        private bool UpdateSecurityKey()
        {


            // update security key
            TimeSpan days = DateTime.Today - this.m_StartDate;
            this.m_NumberOfDaysCompleted = days.Days;
            string securityKey = "AN:" + m_AppLicenseName + ",NDC:" + m_NumberOfDaysCompleted.ToString() + ",NRC:" + m_NumberOfRunsCompleted.ToString() + ",SN:" + m_SerialNumber.ToString() + ",LUP:" + DateTime.Now.ToShortDateString();
            RegistryUpdateHelper(APP_SECURITY_KEY, securityKey);

            return true;
        }

    }
}
