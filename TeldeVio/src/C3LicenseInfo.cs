using AppFrameWork;
using System;
using System.Collections.Generic;

namespace TeldeVio
{
    /// <summary>
    /// Licences of the connected controller, per module. The list holds only what the controller
    /// reports: its licence word (FRAM system details) and its temporary licence block. Until they
    /// are reported every module is unlicensed.
    /// </summary>
    public class C3LicenseInfo
    {
        public Dictionary<C3_hardwareLicense, LicenseType> C3LicenseList = new Dictionary<C3_hardwareLicense, LicenseType>();
        public DateTime TempLicStopDate = new DateTime();

        public C3LicenseInfo()
        {
            ResetLicense();
        }

        /// <summary>
        /// The modules that have a licence bit (single-bit members of C3_hardwareLicense).
        /// </summary>
        private static IEnumerable<C3_hardwareLicense> Modules()
        {
            List<C3_hardwareLicense> modules = new List<C3_hardwareLicense>();
            foreach (C3_hardwareLicense mod in Enum.GetValues(typeof(C3_hardwareLicense)))
            {
                int bit = (int)mod;
                if (bit > 0 && (bit & (bit - 1)) == 0 && !modules.Contains(mod))
                    modules.Add(mod);
            }
            return modules;
        }

        /// <summary>
        /// Marks every module unlicensed.
        /// </summary>
        public void ResetLicense()
        {
            C3LicenseList.Clear();
            foreach (C3_hardwareLicense mod in Modules())
                C3LicenseList[mod] = LicenseType.UNLICENSED;
        }

        /// <summary>
        /// Takes the licence word read from the controller: a module whose bit is set is licensed,
        /// every other module is unlicensed.
        /// </summary>
        public void UpdateLicense(int licenseBits)
        {
            foreach (C3_hardwareLicense mod in Modules())
                C3LicenseList[mod] = ((licenseBits & (int)mod) != 0) ? LicenseType.PERM : LicenseType.UNLICENSED;
        }

        /// <summary>
        /// Takes the temporary licence block read from the controller: a module whose bit is set
        /// and that has no full licence is a demo until the stop date. A zero year means no date.
        /// </summary>
        public void UpdateTemporaryLicense(int tempLicenseBits, int endDate, int endMonth, int endYear)
        {
            try
            {
                TempLicStopDate = (endYear != 0) ? new DateTime(endYear, endMonth, endDate) : new DateTime();
            }
            catch (Exception)
            {
                TempLicStopDate = new DateTime();
            }
            foreach (C3_hardwareLicense mod in Modules())
            {
                if ((tempLicenseBits & (int)mod) != 0 && C3LicenseList[mod] != LicenseType.PERM)
                    C3LicenseList[mod] = (DateTime.Now < TempLicStopDate) ? LicenseType.DEMO : LicenseType.UNLICENSED;
            }
        }

        /// <summary>
        /// True for a licensed module, and for a demo module while now is before the stop date.
        /// </summary>
        public bool GetLicenseStatus(C3_hardwareLicense module)
        {
            LicenseType type;
            if (!C3LicenseList.TryGetValue(module, out type))
                return false;
            if (type == LicenseType.PERM)
                return true;
            return type == LicenseType.DEMO && DateTime.Now < TempLicStopDate;
        }
    }
}
