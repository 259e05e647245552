/*
 * Decides whether a license is present by checking that files named in the registry exist. There
 * are two sources: a download license, located by getAppPath(61) from the values under a per-app
 * Installer key in HKLM, and an MSI license, located through the default value of a fixed COM
 * class's InprocServer32 key. IsLicenseAvailable accepts either source when the product name is
 * null or one of the listed edition names, and only the MSI source for any other name. getAppPath
 * chooses, among the listed files that exist, the one whose value parses to the latest date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace brataza.Helper
{
    internal sealed class LicenseDetector
    {
        /// <summary>
        /// If platinum is installed, it will check both MSI and Download license. In another, it will just detect MSI license.
        /// </summary>
        public static bool IsLicenseAvailable(string productName)
        {
            bool bDL = false;
            bool bMSI = false;

            // getAppPath returns string.Empty when no listed file exists, which leaves bDL false.
            string dlPath = LicenseDetector.getAppPath(61);
            if ((dlPath != null) && (dlPath != ""))
            {
                bDL = File.Exists(dlPath);
            }

            // Both sources are probed before the product name is looked at, so the registry and
            // disk are read even when only MSI will count.
            bMSI = IsMsiLicenseExists();

            if (productName != null)
            {
                // The comparison is exact and case-sensitive, so any other spelling falls to the
                // MSI-only branch.
                if (productName == "Ellemex Platinum 365" || 
                        productName == "Ellemex Platinum 2021" || 
                        productName == "Ellemex Platinum 2022" || 
                        productName == "Ellemex Platinum 2023" || 
                        productName == "Ellemex Platinum 2024" || 
                        productName == "Ellemex Platinum 2025" || 
                        productName == "Ellemex Platinum 2026" || 
                        productName == "Ellemex Platinum 2027")
                {
                    return (bDL || bMSI);
                }
                else
                {
                    return (bMSI);
                }
            }
            else
            {
                return (bDL || bMSI);
            }
        }

        public static string getAppPath(int appId)
        {
            // Under this key each value's name is a file path and its data is the date string that
            // the loop below compares.
            string keyName =@"Software\Microsoft\Windows\CurrentVersion\Installer\neropack\" + appId.ToString();
            List<KeyValuePair<string, string>> aValue = new List<KeyValuePair<string, string>>();
            GetAllValuesFromKey(Registry.LocalMachine, keyName, aValue);

            string realPath = string.Empty;
            string date = string.Empty;
            if (aValue.Any())
            {
                foreach (var path in aValue)
                {
                    // The first existing file is taken as is; a later one replaces it only when
                    // both dates parse and the new date is strictly later. If the stored date
                    // cannot be parsed, every later comparison throws and is swallowed, so the
                    // first file stays.
                    if (IsFileExist(path.Key))
                    {
                        if (realPath == string.Empty)
                        {
                            realPath = path.Key;
                            date = path.Value;
                        }
                        else
                        {
                            try
                            {
                                // DateTime.Parse uses the current culture, so the accepted date
                                // format follows the machine's regional settings.
                                DateTime dtnew = DateTime.Parse(path.Value);
                                DateTime dtold = DateTime.Parse(date);
                                if (dtnew > dtold)
                                {
                                    realPath = path.Key;
                                    date = path.Value;
                                }
                            }
                            catch (Exception)
                            { 
                                //parse date failed
                            }
                        }
                    }
                }
            }

            return realPath;
        }

        private static bool IsFileExist(string path)
        {
            // A null path skips this test, but File.Exists(null) returns false, so both null and
            // "" give false.
            if (path == "")
            {
                return false;
            }
            else
            { 
                if (File.Exists(path))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsMsiLicenseExists()
        {
            // The default value of InprocServer32 holds the COM server's DLL path, and the license
            // counts only if that file exists.
            string keyName = @"CLSID\{8c3eda3f-f182-4617-a352-00b48a8e49f2}\InprocServer32";
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(keyName, false);
            if (rk != null)
            {
                object obj = rk.GetValue(null);
                if (null != obj && File.Exists(obj.ToString()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns -1 when the key is missing and 0 otherwise, even after an exception; the caller
        /// ignores the result and reads the list. Only string values are collected, because the "as
        /// string" cast turns other kinds into null.
        /// </summary>
        private static int GetAllValuesFromKey(RegistryKey rootkey, string subKey, List<KeyValuePair<string, string>> values)
        {
            try
            {
                RegistryKey rk = rootkey.OpenSubKey(subKey, false);
                if (null == rk)
                {
                    return -1;
                }

                String[] valueNames = rk.GetValueNames();
                if (null == valueNames)
                {
                    return 0;
                }

                foreach (string valueName in valueNames)
                {
                    string val = rk.GetValue(valueName) as string;
                    if (val != null)
                    {
                        values.Add(new KeyValuePair<string, string>(valueName, val));
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

    }
}
