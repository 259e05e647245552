using System;
using System.IO;
using System.Globalization;

using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

using brataza.Helper;

namespace brataza.EllemexConfiguration
{
    public sealed class EllemexConfigAccessor
    {
        /// <summary>
        /// This class provides function to access information about Ellemex product installed
        /// All information are retrieved based on registry setting and ellemex_families.xml, this class follow Singleton pattern
        /// </summary>
        private const string tag = "EllemexConfigAccessor";

        //this property is used to get application language info
        private const string FamilyLanguage = "FamilyLanguage";

        //This is to check whether the disable MUI in registry is set
        private const string DisableMUI = "DisableMUI";

        #region singleton
        private static EllemexConfigAccessor instance = new EllemexConfigAccessor();
        
        private EllemexConfigAccessor()
        {
        }

        public static EllemexConfigAccessor Instance
        {
            get
            {
                return instance;
            }
        }
        #endregion singleton

        /// <summary>
        /// Get current language used by brataza, the language is passed to brataza through cmd
        /// </summary>
        /// <returns></returns>
        public CultureInfo GetCurrentLanguage()
        {

            //use UICulture instead, since IO will be broken if we change current cultture
            CultureInfo culture = CultureInfo.CurrentUICulture;
            
            //get the language information info from registry first
            bool disableMUI = false;
            if (EllemexConfigReader.Instance.ReadSharedProperty(RegisterProperties.RegistrySharedForApplications, DisableMUI) != null)
            {
                disableMUI = ((int)EllemexConfigReader.Instance.ReadSharedProperty(RegisterProperties.RegistrySharedForApplications, DisableMUI)) == 1;
            }

            if (disableMUI)
            {
                string languageName = EllemexConfigReader.Instance.ReadSharedProperty(RegisterProperties.RegistrySharedForApplications, FamilyLanguage) as string;
                if (!string.IsNullOrEmpty(languageName))
                {
                    //in ISP, we can not guarantee the language saved in registry is supported, we have to make sure it's in Ellemex product
                    //for instance, we only support French(France) but registry in CD/DVD ROM has fr-CA also
                    //exception throws by CultureInfo if the passed one is not a valid culture, so catch exception directly
                    try
                    {
                        culture = new CultureInfo(languageName);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(string.Format("Can not get culture({0}) from registry, {1}", languageName, e.ToString()), "general");
                    }
                }
            }

            return culture;
        }


        /// <summary>
        /// Check whether any productline is installed, while only consider high version product, such as EllemexExpress, EllemexLive
        /// </summary>
        public bool IsEllemexProductInstalled
        {
            get
            {
                return EllemexConfigReader.Instance.AvailableProducts.Any();
            }
        }

        /// <summary>
        /// Get installed Ellemex product id, this is used by supplier id of URLs, NER 36, ellemex recode 396
        /// The id is defined in ellemex_families.xml
        /// </summary>
        public int ProductLineId
        {
            get
            {
                NEROGENERATIONPRODUCTLINE productLine = EllemexConfigReader.Instance.AvailableProducts.FirstOrDefault().Value;
                if (productLine != null)
                {
                    return int.Parse(productLine.id);
                }
                return -1;
            }
        }

        public IEnumerable<EllemexProduct> GetInstalledProducts()
        {
            return EllemexConfigReader.Instance.AvailableProducts.Select((ap) =>
                {
                    EllemexProduct product = new EllemexProduct()
                    {
                        GenId = ap.Key.id,
                        GenName = ap.Key.name,
                        Id = ap.Value.id,
                        Name = ap.Value.name
                    };
                    if (!Commons.IsNullorEmpty(ap.Value.REGISTRYINSTALLATION))
                    {
                        product.InstallionRegistryHKLM = ap.Value.REGISTRYINSTALLATION[0].HKLM;
                    }

                    product.Apps = ap.Value.APPLICATION.Select((app) =>
                        {
                            return new EllemexApplication()
                            {
                                Id = app.id,
                                Name = app.name,
                                RegKey = app.subkey,
                                SubFolder = app.folder
                            };
                        });
                    return product;
                });
        }

        /// <summary>
        /// Get Ellemex product according to product group id configured in language file
        /// </summary>
        /// <param name="prodctGroupId"></param>
        /// <returns></returns>
        public EllemexProduct GetProductByProductGroupId(int prodctGroupId)
        {
            string groupId = prodctGroupId.ToString();
            var productPair = EllemexConfigReader.Instance.AvailableProducts.FirstOrDefault((pair) => { return pair.Value.id == groupId; });

            if (productPair.Value != null)
            {
                EllemexProduct product = new EllemexProduct()
                {
                    GenId = productPair.Key.id,
                    GenName = productPair.Key.name,
                    Id = productPair.Value.id,
                    Name = productPair.Value.name
                };

                if (!Commons.IsNullorEmpty(productPair.Value.REGISTRYINSTALLATION))
                {
                    product.InstallionRegistryHKLM = productPair.Value.REGISTRYINSTALLATION[0].HKLM;
                }

                product.Apps = productPair.Value.APPLICATION.Select((app) =>
                    {
                        return new EllemexApplication()
                        {
                            Id = app.id,
                            Name = app.name,
                            RegKey = app.subkey,
                            SubFolder = app.folder
                        };
                    }).ToArray<EllemexApplication>();

                return product;
            }
            return null;
        }


        /// <summary>
        /// Get the supported product, it's supported product, for instance, all available applications in Ellemex 8, 9, 10, shoud be
        /// ImageDrive, SoundTrax, InfoDrive, Scout, PhotoSnap, PhotoViewer, BurningRom, Movie, StartSmart, MediaHome(9+)
        /// </summary>
        /// <returns></returns>
        public IEnumerable<EllemexProduct> GetSupportedProducts()
        {
            return EllemexConfigReader.Instance.SupportedProducts.Select((ap) =>
            {
                EllemexProduct product = new EllemexProduct()
                {
                    GenId = ap.Key.id,
                    GenName = ap.Key.name,
                    Id = ap.Value.id,
                    Name = ap.Value.name
                };
                if (!Commons.IsNullorEmpty(ap.Value.REGISTRYINSTALLATION))
                {
                    product.InstallionRegistryHKLM = ap.Value.REGISTRYINSTALLATION[0].HKLM;
                }

                product.Apps = ap.Value.APPLICATION.Select((app) =>
                    {
                        return new EllemexApplication()
                        {
                            Id = app.id,
                            Name = app.name,
                            RegKey = app.subkey,
                            SubFolder = app.folder,
                        };
                    });
                return product;
            });
        }

        public EllemexProduct GetSupportedProductByProductGroupId(int prodctGroupId)
        {
            string groupId = prodctGroupId.ToString();
            var productPair = EllemexConfigReader.Instance.SupportedProducts.FirstOrDefault((pair) => { return pair.Value.id == groupId; });

            if (productPair.Value != null)
            {
                EllemexProduct product = new EllemexProduct()
                {
                    GenId = productPair.Key.id,
                    GenName = productPair.Key.name,
                    Id = productPair.Value.id,
                    Name = productPair.Value.name
                };

                if (!Commons.IsNullorEmpty(productPair.Value.REGISTRYINSTALLATION))
                {
                    product.InstallionRegistryHKLM = productPair.Value.REGISTRYINSTALLATION[0].HKLM;
                }

                product.Apps = productPair.Value.APPLICATION.Select((app) =>
                    {
                        return new EllemexApplication()
                        {
                            Id = app.id,
                            Name = app.name,
                            RegKey = app.subkey,
                            SubFolder = app.folder
                        };
                    }).ToArray<EllemexApplication>();

                return product;
            }
            return null;
        }


        public EllemexProduct GetProductByGenerationId(string generationId)
        {
            var productPair = EllemexConfigReader.Instance.AvailableProducts.FirstOrDefault((pair) => { return pair.Key.id == generationId; });

            if (productPair.Value != null)
            {

                EllemexProduct product = new EllemexProduct()
                {
                    GenId = productPair.Key.id,
                    GenName = productPair.Key.name,
                    Id = productPair.Value.id,
                    Name = productPair.Value.name
                };

                if (!Commons.IsNullorEmpty(productPair.Value.REGISTRYINSTALLATION))
                {
                    product.InstallionRegistryHKLM = productPair.Value.REGISTRYINSTALLATION[0].HKLM;
                }

                product.Apps = productPair.Value.APPLICATION.Select((app) =>
                {
                    return new EllemexApplication()
                    {
                        Id = app.id,
                        Name = app.name,
                        RegKey = app.subkey,
                        SubFolder = app.folder
                    };
                }).ToArray<EllemexApplication>();

                return product;
            }
            return null;
        }

        /// <summary>
        /// Get the location of the specific Ellemex application
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public string GetEllemexApplicationLocation(EllemexApplicationId application)
        {
            return EllemexConfigReader.Instance.GetAppInstallLocation(application);
        }

        /// <summary>
        /// Get Ellemex products, these product can contain products which are not installed
        /// This function is used by FAQ.aspx and index_ext.aspx, the yarnball id specified in URL means the max
        /// supported product line, for instnace, if url of FAQ is .../FAQ.aspx?id=3, says NRG 7, then the current id
        /// is 4, so the page should use ncg to show FAQ
        /// </summary>
        /// <returns></returns>
        public bool IsProductLineSupported(int productLineId)
        {
            //we can not rely on the ellemex_families if this product line is supported
            KeyValuePair<NEROGENERATION, NEROGENERATIONPRODUCTLINE> maxSupported = EllemexConfigReader.Instance.SupportedProducts.Last();
            return productLineId >= int.Parse(maxSupported.Value.id);
        }

        internal sealed class EllemexConfigReader
        {
            /// <summary>
            /// Retrieve information
            /// </summary>
            /// <returns></returns>
            //use <generationid, productlineid) as value since we need to retrieve info of parent
            public List<KeyValuePair<NEROGENERATION, NEROGENERATIONPRODUCTLINE>> AvailableProducts
            {
                get;
                private set;
            }

            public List<KeyValuePair<NEROGENERATION, NEROGENERATIONPRODUCTLINE>> SupportedProducts
            {
                get;
                private set;
            }

            public EllemexInstallationDetector InstallationDetector
            {
                get;
                private set;
            }

            private ELLEMEX ellemexConfig;

            private const string FamilyLanguage = "FamilyLanguage";

            private const string userPropertiesKey = "UserProperties";
            private const string installDirKey = "INSTALLDIR";
            private const string InstallationKey = "Installation";
            private const string InstallerKey = "Installer";
            private const string appicationsKey = "Applications";

            //note these key is stored on Shortcut subkey, but we read all subkey of Applications, so we won't miss it
            private const string ellemexAppIdKey = "ELLEMEX.APPID";

            internal static EllemexConfigReader Instance
            {
                get
                {
                    return instance;
                }
            }

            private static EllemexConfigReader instance = new EllemexConfigReader();

            private EllemexConfigReader()
            {
                Init();
            }

            private void Init()
            {
                AvailableProducts = new List<KeyValuePair<NEROGENERATION, NEROGENERATIONPRODUCTLINE>>();
                SupportedProducts = new List<KeyValuePair<NEROGENERATION, NEROGENERATIONPRODUCTLINE>>();

                //Parse XML file with ELLEMEX schema
                ellemexConfig = RegisterXmlConfigParser.ParseELLEMEX();

                Dictionary<string, IEnumerable<Tuple<string, string>>> applications = new Dictionary<string, IEnumerable<Tuple<string, string>>>();

                foreach (NEROGENERATION generation in ellemexConfig.Items)
                {
                    string productLineId = generation.PRODUCTLINE[0].id;
                    IEnumerable<Tuple<string, string>> res = generation.PRODUCTLINE[0].APPLICATION.Select((app) =>
                    {
                        //remove /Products/Ellemex Video to Ellemex Video
                        string subKey = app.subkey;
                        int separatorIndex = subKey.LastIndexOf("\\");
                        if (separatorIndex != -1)
                        {
                            subKey = subKey.Substring(separatorIndex + 1);
                        }

                        //use subkey defined in ellemex_families.xml, Ellemex Vision will be changed after installed, so replace it
                        if (subKey == Constants.ellemexVision)
                        {
                            subKey = Constants.ellemexVideo;
                        }
                        return new Tuple<string, string>(app.id, subKey);
                    });

                    if (!applications.ContainsKey(productLineId))
                    {
                        applications.Add(productLineId, res);
                    }
                }

                InstallationDetector = new EllemexInstallationDetector(applications);

                //only consider the first 3 product lines
                int index = 0;
                const int maxSupported = 2;
                foreach (NEROGENERATION generation in ellemexConfig.Items)
                {
                    Logger.Debug("Generation " + generation.name, tag);
                    foreach (var productLine in generation.PRODUCTLINE)
                    {
                        //SupportedProducts should contain  all possible product, while AvailableProducts should only contain installed products
                        if (index <= maxSupported)
                        {
                            SupportedProducts.Add(new KeyValuePair<NEROGENERATION, NEROGENERATIONPRODUCTLINE>(generation, productLine));
                        }

                        if (IsProductInstalled(productLine))
                        {
                            AvailableProducts.Add(new KeyValuePair<NEROGENERATION, NEROGENERATIONPRODUCTLINE>(generation, productLine));
                        }
                    }
                    index++;
                }


                if (!AvailableProducts.Any())
                {
                    Logger.Error("No ellemex product is installed, since it can not find product line key in registy", tag);
                }
            }

            private bool IsProductInstalled(NEROGENERATIONPRODUCTLINE productLine)
            {
                //All registry keys defined in neroline 7 is not enough to detect whether ellemex 7 is installed, example is for ellemex 7.3, reg key is
                //removed in 7.5
                return ReadSharedPropertyImpl(productLine, RegisterProperties.RegistrySharedForApplications, FamilyLanguage, false) != null ||
                    InstallationDetector.IsGenerationInstalled(productLine.id);
            }

            //A generic implementation to read properties, easy to extend in the future
            //OEM.xml and Advertisement are depreciated, while left here for future extension
            private object ReadSharedPropertyImpl(NEROGENERATIONPRODUCTLINE ProductLine, RegisterProperties property,
                                                  string key, bool isReadHKCU = true)
            {
                if (ProductLine == null)
                {
                    return null;
                }

                /* 8.5 and 9.0 just use 
                 * Software\\Ellemex\\Ellemex Product\\8.0\\Shared
                 * 
                 * Software\\Ellemex\\Ellemex Product\\8.5\\Shared
                 * 
                 * we don not need to hack
                 */
                //don't repeat yourself
                var regKeys = GetSharedPropertyFromEllemexConfig(ProductLine, property).ToList();

                //workaround, the registy key is changed on Windows 8 for Ellemex 8.3, for most of other products, it's unchanged
                //so just add a step to detect the new registry key if the user doesn't install definded application
                if (ProductLine.id == "1036")
                {
                    IEnumerable<string> listForAll = GetSharedPropertyFromEllemexConfig(ProductLine, RegisterProperties.RegistrySharedForAll);
                    if (listForAll.Count() > 0 && regKeys.Count() > 1)
                    {
                        string hkcuKey = listForAll.ElementAt(0);
                        string hklmKey = regKeys.ElementAt(1);

                        regKeys.Clear();
                        regKeys.Add(hkcuKey);
                        regKeys.Add(hklmKey);
                    }
                }

                if (regKeys.Any())
                {
                    object value = null;
                    if (isReadHKCU)
                    {
                        //Firstly, check current user's regkey
                        value = Registry.GetValue(Registry.CurrentUser.Name + @"\" + regKeys.ElementAt(0), key, null);
                        if (value != null)
                        {
                            return value;
                        }
                    }

                    //If not automatically falls back to common settings maintained for all users
                    value = Registry.GetValue(Registry.LocalMachine.Name + @"\" + regKeys.ElementAt(1), key, null);
                    if (value != null)
                    {
                        return value;
                    }
                }
                //cann't read
                return null;
            }

            /// <summary>
            /// This function returns shared property in registy, such as set by advertisement, oem and installer
            /// </summary>
            /// <param name="property"></param>
            /// <returns></returns>
            internal object ReadSharedProperty(RegisterProperties property, string key)
            {
                const string regPath = @"Software\Ellemex\Shared";

                //read from current user first
                try
                {
                    using (RegistryKey rooKey = Registry.CurrentUser.OpenSubKey(regPath))
                    {
                        if (rooKey != null)
                        {
                            object value = rooKey.GetValue(key);
                            if (value != null)
                            {
                                return value;
                            }
                        }
                    }
                }
                catch (Exception)
                { }

                NEROGENERATIONPRODUCTLINE productLine = AvailableProducts.FirstOrDefault().Value;
                if (productLine != null)
                {
                    return ReadSharedPropertyImpl(productLine, property, key);
                }

                return null;
            }

            /// <summary>
            /// Retrieve Application installation location
            /// </summary>
            /// <returns></returns>
            internal string GetAppInstallLocation(EllemexApplicationId appId)
            {
                NEROGENERATIONPRODUCTLINE productLine = AvailableProducts.FirstOrDefault().Value;
                if (productLine == null)
                {
                    return null;
                }

                //just hack to detect usage of RegisterProperties.RegistryInstallation
                bool readInstallLocation = true;
                foreach (NEROGENERATION generation in ellemexConfig.Items)
                {
                    Logger.Debug("Generation " + generation.name, tag);
                    foreach (NEROGENERATIONPRODUCTLINE iteProductLine in generation.PRODUCTLINE)
                    {
                        if (iteProductLine == productLine)
                        {
                            readInstallLocation = false;
                        }
                        else if (!readInstallLocation)
                        {
                            //Install settings just apply to the current most product
                            IEnumerable<string> installKeys = GetSharedPropertyFromEllemexConfig(iteProductLine, RegisterProperties.RegistryInstallation);
                            if (installKeys != null && installKeys.Count() == 2)
                            {
                                string appRegKey = Path.Combine(installKeys.ElementAt(1).Replace(InstallationKey, InstallerKey), appicationsKey);
                                RegistryKey appsKey = Registry.LocalMachine.OpenSubKey(appRegKey);

                                if (appsKey != null)
                                {
                                    string[] appsName = appsKey.GetSubKeyNames();
                                    if (appsName.Any())
                                    {
                                        //should be multiple applicaitons, search each one
                                        foreach (string appName in appsName)
                                        {
                                            RegistryKey thisApp = appsKey.OpenSubKey(appName);
                                            if (thisApp != null)
                                            {
                                                //get the id from ELLEMEX.APPID subkey in registry, in fact, this key is a dword
                                                object appIdObject = thisApp.GetValue(ellemexAppIdKey);
                                                if (appIdObject != null)
                                                {
                                                    try
                                                    {
                                                        int thisAppId = (int)appIdObject;
                                                        //compare id in registry and config
                                                        if ((int)appId == thisAppId)
                                                        {
                                                            // found it
                                                            RegistryKey userProperities = thisApp.OpenSubKey(userPropertiesKey);
                                                            if (userProperities != null)
                                                            {
                                                                string usAppFolder = GetApplicationFolder(productLine, appId);
                                                                // We can not open a folder/file here. So assume we always do
                                                                // modifications in one and same folder defined in registry.
        
                                                                return Path.Combine(userProperities.GetValue(installDirKey) as string, usAppFolder);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Logger.Warn(e.ToString(), tag);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Each Ellemex product consist of serveral different kinds of application
            /// </summary>
            /// <param name="productLine"></param>
            /// <param name="appId"></param>
            /// <returns></returns>
            private string GetApplicationFolder(NEROGENERATIONPRODUCTLINE productLine, EllemexApplicationId appId)
            {
                if (productLine == null)
                {
                    return null;
                }

                NEROGENERATIONPRODUCTLINEAPPLICATION app
                    = productLine.APPLICATION.FirstOrDefault((candidate) =>
                    {
                        return int.Parse(candidate.id) == (int)appId;
                    });

                if (app == null)
                {
                    return null;
                }
                return app.folder;
            }

            /// <summary>
            /// Different registry key for each properties
            /// </summary>
            /// <param name="productLine"></param>
            /// <param name="property"></param>
            /// <returns></returns>
            private IEnumerable<string> GetSharedPropertyFromEllemexConfig(NEROGENERATIONPRODUCTLINE productLine, RegisterProperties property)
            {
                List<string> res = new List<string>();
                switch (property)
                {
                    case RegisterProperties.RegistrySharedForAll:
                        if (productLine.REGISTRYSHAREDFORALL != null && productLine.REGISTRYSHAREDFORALL.Length != 0)
                        {
                            res.Add(productLine.REGISTRYSHAREDFORALL[0].HKCU);
                            res.Add(productLine.REGISTRYSHAREDFORALL[0].HKLM);
                        }
                        break;
                    case RegisterProperties.RegistrySharedForLines:
                        if (productLine.REGISTRYSHAREDFORLINES != null && productLine.REGISTRYSHAREDFORLINES.Length != 0)
                        {
                            res.Add(productLine.REGISTRYSHAREDFORLINES[0].HKCU);
                            res.Add(productLine.REGISTRYSHAREDFORLINES[0].HKLM);
                        }
                        break;
                    case RegisterProperties.RegistrySharedForApplications:
                        if (productLine.REGISTRYSHAREDFORAPPLICATIONS != null && productLine.REGISTRYSHAREDFORAPPLICATIONS.Length != 0)
                        {
                            res.Add(productLine.REGISTRYSHAREDFORAPPLICATIONS[0].HKCU);
                            res.Add(productLine.REGISTRYSHAREDFORAPPLICATIONS[0].HKLM);
                        }
                        break;
                    case RegisterProperties.RegistryInstallation:
                        if (productLine.REGISTRYINSTALLATION != null && productLine.REGISTRYINSTALLATION.Length != 0)
                        {
                            res.Add(productLine.REGISTRYINSTALLATION[0].HKCU);
                            res.Add(productLine.REGISTRYINSTALLATION[0].HKLM);
                        }
                        break;
                    case RegisterProperties.RegistryApplications:
                        if (productLine.REGISTRYAPPLICATIONS != null && productLine.REGISTRYAPPLICATIONS.Length != 0)
                        {
                            res.Add(productLine.REGISTRYAPPLICATIONS[0].HKCU);
                            res.Add(productLine.REGISTRYAPPLICATIONS[0].HKLM);
                        }
                        break;
                    default:
                        break;
                }

                return res;
            }
        }

        internal enum RegisterProperties
        {
            Folder,
            RegistrySharedForAll,
            RegistrySharedForLines,
            RegistrySharedForApplications,
            RegistryInstallation,
            RegistryApplications,
            //get application regsitry key by id
            Application
        }

        /// <summary>
        /// Make sure the id defined here is same as generation.xml
        /// </summary>
        public enum EllemexApplicationId
        {
            NCC = 63
        }
    }


    /// <summary>
    /// Ellemex Installation info for bootcamper, defines compent name and id
    /// </summary>
    public class EllemexProduct
    {
        private string genId;
        private string genName;
        private string name;
        private string id;
        private string installionRegistryHKLM;
        private IEnumerable<EllemexApplication> apps;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string GenId
        {
            get { return genId; }
            set { genId = value; }
        }

        public string GenName
        {
            get { return genName; }
            set { genName = value; }
        }

        internal IEnumerable<EllemexApplication> Apps
        {
            get { return apps; }
            set { apps = value; }
        }

        public string InstallionRegistryHKLM
        {
            get { return installionRegistryHKLM; }
            set { installionRegistryHKLM = value; }
        }
    }

    public class EllemexApplication
    {
        private string name;
        private string id;
        private string regKey;

         //the subfolder of product installation directory
        private string subFolder;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string RegKey
        {
            get { return regKey; }
            set { regKey = value; }
        }

        public string SubFolder
        {
            get { return subFolder; }
            set { subFolder = value; }
        }
    }
}
