/*
 * Tests of the Ellemex jobs: the UI language from the shared registry, installed product lines and
 * applications found from ellemex_families.xml and registry keys the tests write and remove again,
 * and the licence detection, which finds no licence here.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using brataza.EllemexConfiguration;
using brataza.Helper;
using Microsoft.Win32;
using Xunit;

namespace brataza.Tests
{
    public class EllemexTests
    {
        // Product line 1035 ("Ellemex 12") of ellemex_families.xml; its application 352 is Ellemex Express.
        const string ellemex12Key = @"Software\Ellemex\Ellemex 12";
        static readonly Tuple<string, int>[] ellemex12Apps = { Tuple.Create("Express", 352), Tuple.Create("Other", 999) };

        /// <summary>
        /// The reader detects the installed products once, when first touched: build it again on
        /// the keys as they are now.
        /// </summary>
        static void ReloadConfiguration()
        {
            Type reader = typeof(EllemexConfigAccessor.EllemexConfigReader);
            reader.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Activator.CreateInstance(reader, true));
        }

        /// <summary>Writes an installed product line with the applications ("Ellemex " + name, id), runs check, removes the keys.</summary>
        static void WithInstalled(string lineKey, Tuple<string, int>[] apps, Action check)
        {
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Ellemex"));
            try
            {
                using (var shared = Registry.LocalMachine.CreateSubKey(lineKey + @"\Shared"))
                {
                    shared.SetValue("FamilyLanguage", "en-US");
                }
                foreach (var app in apps)
                {
                    using (var key = Registry.LocalMachine.CreateSubKey(lineKey + @"\Installer\Applications\" + app.Item1))
                    {
                        key.SetValue("ProductName", "Ellemex " + app.Item1);
                        key.SetValue("ProductVersion", "12.0.1");
                        key.SetValue("ELLEMEX.APPID", app.Item2);
                    }
                }
                ReloadConfiguration();
                check();
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Ellemex", false);
                ReloadConfiguration();
            }
        }

        [Fact]
        public void LanguageComesFromTheRegistryOnlyWhenMuiIsDisabled()
        {
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Ellemex"));
            try
            {
                using (var shared = Registry.CurrentUser.CreateSubKey(@"Software\Ellemex\Shared"))
                {
                    shared.SetValue("FamilyLanguage", "de-DE");
                    Assert.Equal(CultureInfo.CurrentUICulture, EllemexConfigAccessor.Instance.GetCurrentLanguage());

                    shared.SetValue("DisableMUI", 1);
                    Assert.Equal("de-DE", EllemexConfigAccessor.Instance.GetCurrentLanguage().Name);
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Ellemex", false);
            }
        }

        [Fact]
        public void InstalledProductLineListsItsConfiguredApplicationsWithVersions()
        {
            WithInstalled(ellemex12Key, ellemex12Apps, () =>
            {
                Assert.True(EllemexConfigAccessor.Instance.IsEllemexProductInstalled);
                Assert.Equal(1035, EllemexConfigAccessor.Instance.ProductLineId);

                var app = Assert.Single(EllemexApplicationInfoHelper.GetInstalledApplicationNameVersions(1035));
                Assert.Equal(new[] { "Ellemex Express", "12.0.1", "352" }, new[] { app.Name, app.Version, app.AppId });
            });
        }

        [Fact]
        public void ControlCenterIsListedOnceForItsOwnProductLine()
        {
            WithInstalled(@"Software\Ellemex\Ellemex 11", new[] { Tuple.Create("ControlCenter", 63), Tuple.Create("Express", 242) }, () =>
            {
                var apps = EllemexApplicationInfoHelper.GetInstalledApplicationNameVersions(1024);
                Assert.Equal(2, apps.Count);
                Assert.Single(apps, a => a.Name == "Ellemex ControlCenter");
            });
        }

        [Fact]
        public void ProductIsFoundByGroupIdOnlyWhenInstalled()
        {
            WithInstalled(ellemex12Key, ellemex12Apps, () =>
            {
                EllemexProduct product = EllemexConfigAccessor.Instance.GetProductByProductGroupId(1035);
                Assert.Equal("12", product.GenId);
                Assert.Equal(@"Software\Ellemex\Ellemex 12\Installation", product.InstallionRegistryHKLM);
                Assert.Contains(product.Apps, a => a.Id == "352" && a.Name == "EllemexExpress");

                Assert.Null(EllemexConfigAccessor.Instance.GetProductByProductGroupId(1036));
            });
        }

        [Fact]
        public void NoLicenceIsFoundOnThisMachine()
        {
            Assert.False(LicenseDetector.IsLicenseAvailable(null));
            Assert.Null(EllemexLicenseHelper.Instance.GetInformation(null));
            Assert.Empty(EllemexLicenseHelper.Instance.GetInformationList());
        }
    }
}
