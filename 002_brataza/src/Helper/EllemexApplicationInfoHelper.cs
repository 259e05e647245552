/*
 * Finds which suite applications are installed for a product group, with their names, versions and
 * application ids. The main route reads the product's Installer\Applications registry key and
 * keeps only entries whose id the product configuration lists. When that gives nothing, it falls
 * back to the configuration's installation detector. Groups the configuration does not return by
 * id, 1035 and from 1037 up, are read instead from an installer-pack registry key, with each
 * version taken from an installed file. Other helpers list configured app names by generation id
 * and normalise product names, and the "Ellemex ControlCenter" entry of group 1024 is appended to
 * any non-empty result.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;
using System.Diagnostics;
using brataza.EllemexConfiguration;
using brataza;
using System.IO;

namespace brataza.Helper
{
    sealed class EllemexApplicationInfoHelper
    {
        /// <summary>
        /// Plain record of one installed application. AppId is text: it is a registry integer as
        /// its decimal string, a detector id, or a registry subkey name.
        /// </summary>
        public class ApplicationInfo
        {
            public string Name
            {
                get;
                set;
            }
            public string Version
            {
                get;
                set;
            }

            public string AppId
            {
                get;
                set;
            }
        }

        private const string tag = "EllemexProductInfoHelper";

        /// <summary>
        /// Turns an install key path into its sibling installer key: every "Installation" in the
        /// path is replaced by "Installer", and "Applications" is then appended.
        /// </summary>
        private const string installationKey = "Installation";
        private const string installerKey = "Installer";
        private const string regAppKey = "Applications";
        private const string regPNKey = "ProductName";
        private const string regPVKey = "ProductVersion";
        private const string regIdKey = "ELLEMEX.APPID";

        /// <summary>
        /// Built once from the pattern constants below; constants are compile-time values, so they
        /// are already set when these static fields initialise.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex editionNameRegex
            = new System.Text.RegularExpressions.Regex(editionNamePattern);
        private static readonly System.Text.RegularExpressions.Regex bareNameRegex
                    = new System.Text.RegularExpressions.Regex(bareNamePattern);

        private const string editionNamePattern = @"^Ellemex ([0-9]+) (Standard|Platinum|Trial|Classic)";
        private const string bareNamePattern = @"^Ellemex ([0-9]+)$";

        /// <summary>
        /// Not anchored and case-sensitive: the name must contain lowercase letters, a space,
        /// digits and another space, and group 2 holds the digits.
        /// </summary>
        private const string productPattern = @"([a-z]+) ([0-9]+) ([a-z]*)";
        private const int ellemex11GroupId = 1024;

        private const string duplicateManagerName = Constants.ellemexDuplicationManager;
        private const string nccName = Constants.ellemexControlCenter;

        /// <summary>
        /// Returns null when nothing is found for the group. The ControlCenter entry from group
        /// 1024 is added only to a non-empty list that lacks it, so an empty or null result is
        /// returned unchanged.
        /// </summary>
        public static ICollection<ApplicationInfo> GetInstalledApplicationNameVersions(int productGroudId)
        {
            ICollection<ApplicationInfo> apps = GetInstalledApplicationNameVersionsImpl(productGroudId);
            if (apps != null && apps.Any())
            {
                ApplicationInfo nccAppInfo = GetNCCAppInfo();
                if (nccAppInfo != null && !apps.Any(app => app.Name == nccAppInfo.Name))
                {
                    apps.Add(nccAppInfo);
                }
            }

            return apps;
        }

        public static ICollection<string> GetAllApplicationNameVersions(string generationId)
        {
            return EllemexConfigAccessor.Instance.GetProductByGenerationId(generationId).Apps
                .Select(app =>
                {
                    // Takes the last folder of SubFolder, so "Apps\Ellemex Vision" gives "Ellemex
                    // Vision", which is then reported as "Ellemex Video". A trailing backslash
                    // would give an empty name.
                    String appName = app.SubFolder.Split('\\').Last();
                    if (appName == Constants.ellemexVision) //NKHP4800-829 patch for Ellemex Vision for 8/9/10
                    {
                        appName = Constants.ellemexVideo;
                    }
                    
                    return appName;
                }).ToArray();
        }

        /// <summary>
        /// Gives the same listing as GetAllApplicationNameVersions, but the generation id comes
        /// from the product name. When no id can be pulled from the name, it returns null rather
        /// than an empty list.
        /// </summary>
        public static ICollection<string> GetAllApplicationNameVersionsByProductName(string productName)
        {
            ICollection<string> appNames = null;
            string generationId = getGenerationIdFromProductName(productName);
            if (!string.IsNullOrEmpty(generationId))
            {
                appNames = EllemexConfigAccessor.Instance.GetProductByGenerationId(generationId).Apps
                .Select(app =>
                {
                    String appName = app.SubFolder.Split('\\').Last();
                    if (appName == Constants.ellemexVision) //NKHP4800-829 patch for Ellemex Vision for 8/9/10
                    {
                        appName = Constants.ellemexVideo;
                    }

                    return appName;
                }).ToArray();
            }
            
            return appNames;
        }

        /// <summary>
        /// Names that match the first pattern, or match neither pattern, come back unchanged. A
        /// bare "Ellemex 12" becomes "Ellemex Standard 12". Matching is case-sensitive, so "ellemex
        /// 12" stays as it is, and a null name comes back null.
        /// </summary>
        public static string FormalizeProductName(string productName)
        {
            string formatedProductName = null;
            if (productName == null)
            {
                return null;
            }
            var match = editionNameRegex.Match(productName);
            if (match.Success)
            {
                formatedProductName =productName;
            }
            else
            {
                match = bareNameRegex.Match(productName);
                if (match.Success)
                {
                    formatedProductName = string.Format("Ellemex {0} {1}", "Standard", match.Groups[1].ToString());
                }
                else
                {
                    formatedProductName = productName;
                }
            }
            return formatedProductName;
        }

        /// <summary>
        /// Example: "Ellemex 12 Platinum" matches "xlatec 12 " with an empty third group and yields
        /// "12". The digits must be followed by a space, so "Ellemex 12" and "Ellemex Standard 12"
        /// both yield null.
        /// </summary>
        private static string getGenerationIdFromProductName(string productName)
        {
            string generationId = null;
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(productPattern);
            System.Text.RegularExpressions.Match match = reg.Match(productName);
            if (match.Success)
            {
                generationId = match.Groups[2].ToString();
            }
            return generationId;
        }

        /// <summary>
        /// Each subkey of the HKLM key is one application, and entries without a product name or a
        /// version are skipped. A missing key gives an empty list, never null.
        /// </summary>
        private static ICollection<ApplicationInfo> GetApplicationNameVersionsFromRegistry(string keyPath)
        {
            List<ApplicationInfo> apps = new List<ApplicationInfo>();
            var regKey = Registry.LocalMachine.OpenSubKey(keyPath);
            if (regKey != null)
            {
                var subKeys = regKey.GetSubKeyNames();
                if (subKeys != null)
                {
                    foreach (var subKey in subKeys)
                    {
                        string name = Commons.GetRegistryValue<string>(regKey, subKey, regPNKey);
                        if (!Commons.IsNullOrWhiteSpace(name))
                        {
                            // Names are normalised before the version is read, so
                            // duplicate-manager variants are reported under one name.
                            name = PatchAppName(name);
                            string version = Commons.GetRegistryValue<string>(regKey, subKey, regPVKey);
                            if (!Commons.IsNullOrWhiteSpace(version))
                            {
                                // The id is read as an int and stored as its decimal text, so 5
                                // becomes "5" for the string comparison in the callers.
                                string id = Commons.GetRegistryValue<int>(regKey, subKey, regIdKey).ToString();
                                apps.Add(new ApplicationInfo() { Name = name, Version = version, AppId = id });
                            }
                        }
                    }
                }
                regKey.Close();
            }
            return apps;
        }

        /// <summary>
        /// Any longer name that begins with "Ellemex DuplicateManager", in any case, is cut back to
        /// that prefix's length while keeping the caller's casing. For example, "Ellemex
        /// DuplicateManager 2" becomes "Ellemex DuplicateManager". An exact match is returned as it
        /// is.
        /// </summary>
        private static string PatchAppName(string appName)
        {
            if (appName.StartsWith(duplicateManagerName, System.StringComparison.OrdinalIgnoreCase)
                && appName.Length != duplicateManagerName.Length)
            {
                appName = appName.Substring(0, duplicateManagerName.Length);
            }
            return appName;
        }

        /// <summary>
        /// Looks up group 1024 and picks the first entry named exactly "Ellemex ControlCenter".
        /// Returns null if the group or the entry is missing.
        /// </summary>
        private static ApplicationInfo GetNCCAppInfo()
        {
            ApplicationInfo nccAppInfo = null;
            var nccProductApps = GetInstalledApplicationNameVersionsImpl(ellemex11GroupId);
            if (nccProductApps != null)
            {
                nccAppInfo = nccProductApps.FirstOrDefault(ai => ai.Name == nccName);
            }
            return nccAppInfo;
        }

        /// <summary>
        /// There are three outcomes. A group the configuration returns is read from the registry
        /// and then the detector. Group 1035, or any group from 1037 up, is read through the
        /// supported-product configuration and the installer-pack key. Anything else is logged and
        /// gives null.
        /// </summary>
        private static ICollection<ApplicationInfo> GetInstalledApplicationNameVersionsImpl(int productGroudId)
        {
            List<ApplicationInfo> apps = null;
            EllemexProduct product = EllemexConfigAccessor.Instance.GetProductByProductGroupId(productGroudId);
            if (product != null)
            {
                if (!Commons.IsNullOrWhiteSpace(product.InstallionRegistryHKLM))
                {
                    // Example: a configured key "Software\X\Installation" is read as
                    // "Software\X\Installer\Applications".
                    var allApps = GetApplicationNameVersionsFromRegistry(Path.Combine(product.InstallionRegistryHKLM.Replace(installationKey, installerKey), regAppKey));
                    if (!Commons.IsNullorEmptyT(allApps))
                    {
                        // filter out uninstalled keys
                        apps = allApps.Where(tApp => product.Apps.Any(a => a.Id == tApp.AppId)).ToList();
                    }
                }
                else
                {
                    Logger.Warn("Can not get product InstallionRegisterKey", tag);
                }

                // The detector fallback runs when the registry gave no list, an empty list, or
                // only entries the configuration does not list.
                if(apps == null || !apps.Any())
                {
                    var detector = EllemexConfigAccessor.EllemexConfigReader.Instance.InstallationDetector;
                    var ids = detector.GetInstalledApplications(productGroudId.ToString());
                    if(ids != null)
                    {
                        apps = new List<ApplicationInfo>(
                            ids.Select(id => 
                                { 
                                    var tuple = detector.GetAppInfo(id); 
                                    // Apps the detector lists without details are still reported,
                                    // with an empty name and version.
                                    return new ApplicationInfo(){AppId = id, Name = tuple != null ? tuple.Item1 : "", Version = tuple != null ? tuple.Item2 : ""};
                                }
                            ));
                    }
                }
            }
            else if(productGroudId == 1035 || productGroudId >= 1037)
            {
                EllemexProduct ellemexProduct = EllemexConfigAccessor.Instance.GetSupportedProductByProductGroupId(productGroudId);
                if(ellemexProduct != null)
                {
                    // The trailing backslash is needed because subkey paths are built by appending
                    // the subkey name to this string.
                    var allApps = GetNewApplicationNameVersionsFromRegistry(@"Software\Microsoft\Windows\CurrentVersion\Installer\neropack\");
                    if (!Commons.IsNullorEmptyT(allApps))
                    {
                        // filter out uninstalled keys
                        apps = allApps.Where(tApp => ellemexProduct.Apps.Any(a => a.Id == tApp.AppId)).Distinct().ToList();
                    }
                }
            }
            else
            {
                Logger.Warn("Can not get product by product groud id", tag);
            }

            return apps;
        }

        /// <summary>
        /// Reads a key whose subkey "0" maps path fragments (value names) to application names
        /// (value data). Its other subkeys are named by app id and list that app's installed files
        /// as value names. Each app's version comes from its first listed file, and its name from
        /// the first mapping key found in that file's folder path.
        /// </summary>
        private static ICollection<ApplicationInfo> GetNewApplicationNameVersionsFromRegistry(string keyPath)//neropack
        {
            List<ApplicationInfo> apps = new List<ApplicationInfo>();
            Dictionary<string, string> featureIds = new Dictionary<string, string>();//feature id and its name
            try
            {
                var regKey = Registry.LocalMachine.OpenSubKey(keyPath, false);
                if (regKey != null)
                {
                    var subKeys = regKey.GetSubKeyNames();
                    regKey.Close();
                    if (subKeys != null)
                    {
                        // Subkey "0" must be visited before the others, because any app subkey
                        // enumerated earlier finds an empty map and is skipped.
                        foreach (var subKey in subKeys)
                        {
                            var ellemexKey = Registry.LocalMachine.OpenSubKey(keyPath + subKey, false);
                            if (ellemexKey != null)
                            {
                                //get neropack's pathId name
                                if (subKey == "0")
                                {
                                    var pathIds = ellemexKey.GetValueNames().ToList();

                                    // An empty "0" subkey ends the whole scan and returns the apps
                                    // found so far.
                                    if (Commons.IsNullorEmpty(pathIds))
                                        return apps;

                                    foreach (var pathName in pathIds)
                                    {
                                        string featureId = ellemexKey.GetValue(pathName) as string;
                                        featureIds.Add(pathName, featureId);
                                    }
                                }
                                else
                                {
                                    //get files used by neropack in every pathId
                                    string[] valueNames = ellemexKey.GetValueNames();//for a specific pathId, it may uses multi-files
                                    if (!Commons.IsNullorEmpty(valueNames))
                                    {
                                        string valueName = valueNames[0];//we only need 1 file to determine its version number, so we use the 1st one. 
                                        // The folder is everything before the last backslash. A
                                        // value name without one makes Substring throw, which ends
                                        // the scan through the catch below.
                                        string folderPath = valueName.Substring(0, valueName.LastIndexOf('\\'));
                                        
                                        FileVersionInfo fvInfo = FileVersionInfo.GetVersionInfo(valueName);
                                        string fullVersion = String.Format("{0}.{1}.{2}.{3}", fvInfo.FileMajorPart, fvInfo.FileMinorPart, fvInfo.FileBuildPart, fvInfo.FilePrivatePart);

                                        // When no fragment matches, FirstOrDefault returns a
                                        // default pair with a null Key, which the next check
                                        // rejects.
                                        var fName = featureIds.FirstOrDefault(pathName => folderPath.Contains(pathName.Key));//got the name of pathid

                                        if (fName.Key != null && fName.Key != "")
                                        {
                                            string appid = subKey;
                                            string appName = fName.Value;

                                            //ELLEMEX-46278 Ellemex Start's folder contains Ellemex Common's files (but not version info), 
                                            if (fName.Value == "Ellemex Common")
                                            {
                                                appName = Constants.ellemexLauncherNewName;
                                                appid = "213";
                                            }

                                            //ELLEMEX-46278
                                            //some app's files were contained in other app's folder with no version info
                                            //which made our app got duplicated names with no versions (reported by QA)
                                            //so we add checking here
                                            if (!apps.Exists(app => app.Name == appName))
                                            {
                                                // The first app with a given name wins, and later
                                                // subkeys that map to the same name are dropped even
                                                // when they carry a version.
                                                apps.Add(new ApplicationInfo() { Name = appName, Version = fullVersion, AppId = appid });
                                            }
                                            
                                        }
                                    }
                                }
                            }   
                        }
                    }
                }
            }
            catch (Exception)
            {
            	
            }

            // Any exception, such as a missing file for FileVersionInfo, stops the scan and
            // returns the apps collected up to that point.
            return apps;
        }

        private static ICollection<ApplicationInfo> GetSupportedApplicationNameVersionsImpl(int productGroudId)
        {
            List<ApplicationInfo> apps = null;
            EllemexProduct product = EllemexConfigAccessor.Instance.GetSupportedProductByProductGroupId(productGroudId);
            if (product != null)
            {
                if (!Commons.IsNullOrWhiteSpace(product.InstallionRegistryHKLM))
                {
                    var allApps = GetApplicationNameVersionsFromRegistry(Path.Combine(product.InstallionRegistryHKLM.Replace(installationKey, installerKey), regAppKey));
                    if (!Commons.IsNullorEmptyT(allApps))
                    {
                        // filter out uninstalled keys
                        apps = allApps.Where(tApp => product.Apps.Any(a => a.Id == tApp.AppId)).ToList();
                    }
                }
                else
                {
                    Logger.Warn("Can not get product InstallionRegisterKey", tag);
                }
            }
            else
            {
                Logger.Warn("Can not get product by product groud id", tag);
            }

            return apps;
        }
    }
}
