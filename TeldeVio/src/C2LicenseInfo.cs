/*
 * Tracks a license level for each hardware module in a dictionary keyed by module, along with
 * license start and stop dates. Callers add modules once, then query, update or reset their levels
 * in place. UpdateDemoLicense expires demo entries against the stop date. Lookups of absent
 * modules return an unknown, unlicensed entry or false instead of throwing.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;

namespace TeldeVio
{
    /// <summary>
    /// Pairs a module with its license level; fields are public and mutable, so the update methods
    /// change dictionary entries in place.
    /// </summary>
    public class C2LicenseMod
    {
        public C2_hardwareLicense moduleType = C2_hardwareLicense.C2_IC_UNKNOWN;
        public LicenseType licType = LicenseType.UNLICENSED;
        public C2LicenseMod(C2_hardwareLicense mod, LicenseType type)
        {
            moduleType=mod;
            licType=type;
        }
    }

    public class C2LicenseInfo
    
    {
        public Dictionary<C2_hardwareLicense, C2LicenseMod> LicenseList = new Dictionary<C2_hardwareLicense, C2LicenseMod>();
        public DateTime LicStartDate = new DateTime();
        public DateTime LicStopDate = new DateTime();

        public C2LicenseInfo()
        {
            InitLicense();
        }

        public void InitLicense()
        {
        }

        public void AddLicenseMod(C2_hardwareLicense licType,C2LicenseMod licMod)
        {
            // Dictionary.Add throws on a duplicate key, so each module can be added only once.
            LicenseList.Add(licType, licMod);
        }

        public C2LicenseMod GetLicenseMod(C2_hardwareLicense licMod)
        {
            // Absent modules get a new unknown, unlicensed entry, never null; changing it does not
            // affect LicenseList.
            C2LicenseMod RetMod=new C2LicenseMod(C2_hardwareLicense.C2_IC_UNKNOWN,LicenseType.UNLICENSED);
            if (LicenseList.ContainsKey(licMod))
                RetMod = LicenseList[licMod];
            return RetMod;
        }

        public bool GetLicenseStatus(C2_hardwareLicense licMod)
        {
            bool ValRet = false;
            // Only PERM and DEMO count as licensed; any other level, or an absent module, gives
            // false.
            if (LicenseList.ContainsKey(licMod))
            {
                if(LicenseList[licMod].licType==LicenseType.PERM)
                    ValRet = true;
                if (LicenseList[licMod].licType == LicenseType.DEMO)
                    ValRet = true;
            }
            return ValRet;
        }

        public void UpdateLicenseMod(C2_hardwareLicense licMod, LicenseType type)
        {
            try
            {
                if (LicenseList.ContainsKey(licMod))
                    LicenseList[licMod].licType = type;
            }
            catch (Exception ex)
            { 
            }
        }

        public void UpdateStartDate(int Date, int Month, int Year)
        {
            try
            {
                // Year 0 keeps the old date; an invalid day or month, such as (31, 2, 2024), makes
                // DateTime throw, which is caught, so the old date stays.
                if (Year != 0)
                    LicStartDate = new DateTime(Year, Month, Date);
            }
            catch (Exception ex)
            {
            }
        }
        public void UpdateStopDate(int Date, int Month, int Year)
        {
            try
            {
                if (Year != 0)
                    LicStopDate = new DateTime(Year, Month, Date);
            }
            catch (Exception ex)
            {
            }
        }

        public void ResetLicense()
        {
            // Changing licType on each value does not modify the dictionary itself, so enumeration
            // stays valid.
            foreach (KeyValuePair<C2_hardwareLicense, C2LicenseMod> pair in LicenseList)
            {
                pair.Value.licType = LicenseType.UNLICENSED;
            }
        }

        public void UpdateDemoLicense()
        {
            foreach (KeyValuePair<C2_hardwareLicense, C2LicenseMod> pair in LicenseList)
            {
                if (pair.Value.licType == LicenseType.DEMO)
                {
                    pair.Value.licType = LicenseType.UNLICENSED;
                    DateTime dt = DateTime.Now;
                    // Negative only while now is before the stop date; an unset stop date stays
                    // DateTime.MinValue, so every demo expires.
                    int result = DateTime.Compare(dt, LicStopDate);
                    if(result<0)
                        pair.Value.licType = LicenseType.DEMO;
                    else
                        pair.Value.licType = LicenseType.UNLICENSED;
                }
            }
        }

    }
}
