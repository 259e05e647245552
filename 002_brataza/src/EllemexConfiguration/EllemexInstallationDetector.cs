/*
 * Works out which Ellemex product generations are installed by looking for per-app registry keys
 * under the local machine hive. The constructor keeps only generations with an in-range numeric id
 * and records each one's app ids. It also seeds a name cache and collects apps shared between
 * generations, which are ignored when judging a generation. The public queries all rest on
 * GetAppInstallPath. GetAppInfo adds file versions to the cache lazily.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Diagnostics;
using System.Collections.Generic;

namespace brataza.EllemexConfiguration
{
    class EllemexInstallationDetector
    {
        /// <summary>
        /// Lowest accepted generation id; the constructor skips ids below it or at 8000 and above.
        /// </summary>
        const string baseGenId = "1035";

        /// <summary>
        /// Generation reported as installed even when none of its own non-shared apps are found.
        /// </summary>
        const string defaultGenId = "1036";

        /// <summary>
        /// App that must be installed before any generation counts as installed.
        /// </summary>
        const string launcherAppId = "213";

        readonly string ellemexBaseFolder;

        IDictionary<string, ISet<string>> _allProducts;

        /// <summary>
        /// App id to (name, version); the version stays null until GetAppInfo reads it from the
        /// installed file.
        /// </summary>
        readonly SortedList<string, Tuple<string, string>> _appInfoCache = new SortedList<string, Tuple<string, string>>();

        SortedSet<string> commonAppSet;

        public EllemexInstallationDetector(IDictionary<string, IEnumerable<Tuple<string, string>>> allProducts)
        {
            _allProducts = new Dictionary<string, ISet<string>>();
            var lowerBorder = int.Parse(baseGenId);
            var upperBorder = 8000;
            foreach (var genPair in allProducts)
            {
                var genId = 0;
                if (!int.TryParse(genPair.Key, out genId) || genId < lowerBorder || genId >= upperBorder)
                {
                    continue;
                }

                var ellemexApps = new SortedSet<string>();
                foreach (var appInfo in allProducts[genPair.Key])
                {
                    var appId = appInfo.Item1;
                    ellemexApps.Add(appId);
                    Tuple<string, string> existedAppInfo = null;
                    // For an app listed under several generations, the first name seen is kept.
                    if (!_appInfoCache.TryGetValue(appId, out existedAppInfo))
                    {
                        existedAppInfo = new Tuple<string, string>(appInfo.Item2, null);
                        _appInfoCache.Add(appId, existedAppInfo);
                    }
                }

                _allProducts.Add(genPair.Key, ellemexApps);
            }

            commonAppSet = new SortedSet<string>();
            // Only neighbouring generations in key enumeration order are intersected, so with keys
            // A, B, C an app in A and C but not in B is not common; with fewer than two
            // generations the set stays empty.
            for (var i = 0; i < _allProducts.Keys.Count() - 1; i++)
            {
                commonAppSet.UnionWith(_allProducts[_allProducts.Keys.ElementAt(i)].Intersect(_allProducts[_allProducts.Keys.ElementAt(i + 1)]));
            }



            ellemexBaseFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                @"Ellemex\Ellemex Common"
            );
        }

        public bool IsGenerationInstalled(string genId)
        {
            var ret = false;
            ISet<string> appSet;
            _allProducts.TryGetValue(genId, out appSet);
            if (appSet != null && Directory.Exists(ellemexBaseFolder) && IsAppInstalled(launcherAppId))
            {
                // Shared apps are excluded so that an app installed by another generation cannot
                // make this one look installed.
                if (appSet.Except(commonAppSet).Any(id => IsAppInstalled(id)))
                {
                    ret = true;
                }
                else if (genId == defaultGenId)
                {
                    ret = true;
                }
            }

            return ret;
        }

        public IEnumerable<string> GetInstalledApplications(string genId)
        {
            ISet<string> appSet = null;
            IEnumerable<string> installedAppSet = null;
            if (_allProducts.TryGetValue(genId, out appSet))
            {
                // Deferred query: the registry is read each time the result is enumerated, and an
                // unknown generation gives null rather than an empty sequence.
                installedAppSet = appSet.Where(id => IsAppInstalled(id));
            }

            return installedAppSet;
        }

        bool IsAppInstalled(string appId)
        {
            return GetAppInstallPath(appId) != null;
        }

        string GetAppInstallPath(string appId)
        {
            const string softMsiRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\neropack\";
            var regKey = Registry.LocalMachine.OpenSubKey(softMsiRoot + appId);
            if (regKey == null)
            {
                return null;
            }

            var values = regKey.GetValueNames();
            regKey.Close();
            if (values.Length == 0)
            {
                return null;
            }

            // The first value name, not any value's data, is taken as the install path.
            return values[0];
        }

        public Tuple<string, string> GetAppInfo(string appId)
        {
            Tuple<string, string> appInfo = null;
            if (!_appInfoCache.TryGetValue(appId, out appInfo))
            {
                // Unknown apps get an empty name and enter the cache only once a version is read.
                appInfo = new Tuple<string, string>("", null);
            }

            if (appInfo.Item2 == null)
            {
                try
                {
                    // A null or missing path makes this throw; the catch leaves the version null,
                    // so the read is retried on the next call.
                    var info = FileVersionInfo.GetVersionInfo(GetAppInstallPath(appId));

                    var version = info.FileVersion ?? info.ProductVersion ?? "";
                    if (version != null)
                    {
                        // A comma-separated version such as 1,2,3 becomes 1.2.3.
                        version = version.Replace(',', '.');
                    }

                    _appInfoCache[appId] = appInfo = new Tuple<string, string>(appInfo.Item1, version);
                }
                catch (Exception) { }
            }

            return appInfo;
        }
    }
}
