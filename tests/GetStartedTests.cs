using brataza.Helper;
using Microsoft.Win32;
using Xunit;

namespace brataza.Tests
{
    public class GetStartedTests
    {
        const string emulatorPath = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        const string dpiAwarePath = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_96DPI_PIXEL";

        [Fact]
        public void AboutPageLanguageTagGivesOwnEulaUriOrNoneForTheTemplate()
        {
            // The culture name matches ignoring case; zh-TW has its own EULA address.
            var tw = LanguageHelper.GetLanguageTag("zh-tw");
            Assert.Equal("CHT", tw.CountrCode);
            Assert.Equal("http://www.vendor.example/cht/corp-legal/end-user-agreement.php?viewmode=blank&vlang=tw", tw.EndUserAgreementUri);

            // de-DE has none, so AboutPage fills its template with DEU and "de".
            var de = LanguageHelper.GetLanguageTag("de-DE");
            Assert.Equal("DEU", de.CountrCode);
            Assert.Null(de.EndUserAgreementUri);

            // An unknown culture gives null and AboutPage falls back to the default tag.
            Assert.Null(LanguageHelper.GetLanguageTag("xx-XX"));
            Assert.Equal("en-US", LanguageHelper.DefaultLangTag.CultureName);
        }

        [Fact]
        public void MapLanguageTakesFullNameThenLoneShortCodeElseDefault()
        {
            Assert.Equal("pt-br", MappingNameHelper.MapLanguage("EllemexVideo", "pt-BR"));
            // "da" stands alone in the application's list.
            Assert.Equal("da", MappingNameHelper.MapLanguage("Ellemex Video", "da-DK"));
            // "de" appears only as part of "de-de", so de-AT falls back to the default.
            Assert.Equal(EllemexAppConstants.DefaultLang, MappingNameHelper.MapLanguage("EllemexVideo", "de-AT"));
            // An application without a tag gets the default too.
            Assert.Equal(EllemexAppConstants.DefaultLang, MappingNameHelper.MapLanguage("Unknown App", "de-DE"));
            Assert.Equal("NV", MappingNameHelper.MapAppFormalName2Abbrevitation("Ellemex Video"));
            Assert.Null(MappingNameHelper.MapAppFormalName2Name("Unknown App"));
        }

        [Fact]
        public void BareChineseLocaleNameGivesSimplifiedScript()
        {
            Assert.Equal("zh-Hans", LocalizeSupport.GetCultureInfoNameFromAndroidlocalName("zh"));
        }

        [Fact]
        public void UpdateIEEmulatorWritesCurrentUserOnlyWhenUnsetAndNeverLowers()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(emulatorPath))
            {
                key.DeleteValue("BriveVan.exe", false);
            }
            try
            {
                Assert.False(IEEmulatorUpdate.IsIEEmulatorVerionSetted());

                // The `-m UpdateIEEmulator` run: no IE version is installed here, so 9000 is written.
                IEEmulatorUpdate.UpdateIEEmulatorVersion();
                Assert.True(IEEmulatorUpdate.IsIEEmulatorVerionSetted());
                using (var key = Registry.CurrentUser.OpenSubKey(emulatorPath))
                using (var dpi = Registry.CurrentUser.OpenSubKey(dpiAwarePath))
                {
                    Assert.Equal(9000, key.GetValue("BriveVan.exe"));
                    Assert.Equal(1, dpi.GetValue("BriveVan.exe"));
                }

                // A higher value already set stays.
                using (var key = Registry.CurrentUser.CreateSubKey(emulatorPath))
                {
                    key.SetValue("BriveVan.exe", 11001, RegistryValueKind.DWord);
                }
                IEEmulatorUpdate.UpdateIEEmulatorVersion();
                using (var key = Registry.CurrentUser.OpenSubKey(emulatorPath))
                {
                    Assert.Equal(11001, key.GetValue("BriveVan.exe"));
                }
            }
            finally
            {
                foreach (var path in new[] { emulatorPath, dpiAwarePath })
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(path, true))
                    {
                        key?.DeleteValue("BriveVan.exe", false);
                    }
                }
            }
        }
    }
}
