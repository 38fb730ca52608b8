using System;

namespace AppFrameWork
{
    /// <summary>
    /// Framework licence manager held by the Host. It names licence types; it does not grant any
    /// licence: the licence checks stay with the modules (AppLicense) and the controller.
    /// </summary>
    public class BRIVATRALicenseManager
    {
        public BRIVATRALicenseManager()
        {
        }

        /// <summary>
        /// The [Description] text of the licence type ("Demo", "Permanent", ...).
        /// </summary>
        public static string GetLicenseTypeString(LicenseType licenseType)
        {
            return EnumHelper.GetEnumDescription(licenseType);
        }
    }

    /// <summary>
    /// Licence validator slot of the Host. It holds no licence and validates nothing by itself.
    /// </summary>
    public class LicenseValidator
    {
    }
}
