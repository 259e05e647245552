/*
 * Prepares the About page's text before its XAML loads. It builds a version caption from the entry
 * assembly and the title resource, and picks an end-user agreement address from the current UI
 * culture. Clicking the agreement link does not navigate anywhere itself; it raises
 * EndUserAgreementLinkClicked with that address so the subscriber decides how to open it.
 */
using brataza.Helper;
using System;
using System.Windows;
using System.Windows.Controls;

namespace brataza
{
    /// <summary>
    /// Carries the link address handed to EndUserAgreementLinkClicked subscribers.
    /// </summary>
    public class BrowserLinkClickedEventArgs : EventArgs
    {
        private string link;

        public string Link
        {
            get
            {
                return link;
            }

            set
            {
                link = value;
            }
        }
    }
    /// <summary>
    /// AboutPage.xaml 的交互逻辑
    /// </summary>
    public partial class AboutPage : Page
    {
        private const string endUserAgreementUriTemplate = "http://www.softvendor.example/{0}/corp-legal/end-user-agreement.php?viewmode=blank&vlang={1}";
        
        public event EventHandler<BrowserLinkClickedEventArgs> EndUserAgreementLinkClicked;
        public AboutPage()
        {
            Version version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            AppVersion = string.Format("{3} {0}.{1}.{2}", version.Major, version.Minor, version.Build, Application.Current.FindResource("title") as string);
            // Both properties are filled before InitializeComponent because neither one raises a
            // change notification.
            GetEndUserAgreementUri();
            InitializeComponent();
        }

        public string AppVersion { get; set; }
        public string EndUserAgreementUri { get; set; }

        private void OnClickLink(object sender, RoutedEventArgs e)
        {
            // With no subscriber, a click on the link has no effect.
            if (EndUserAgreementLinkClicked != null)
            {
                EndUserAgreementLinkClicked(this, new BrowserLinkClickedEventArgs
                {
                    Link = EndUserAgreementUri
                });
            }
        }

        private void GetEndUserAgreementUri()
        {            
            LanguageTagAttribute languageTag = LanguageHelper.GetLanguageTag(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            // An unknown culture name falls back to LanguageHelper.DefaultLangTag.
            if (languageTag == null)
            {
                languageTag = LanguageHelper.DefaultLangTag;
            }

            // An explicit address on the language tag wins. Otherwise the template gets CountrCode
            // and the first two letters of CultureName, so "fr-FR" gives "fr"; a CultureName
            // shorter than two characters would make Substring throw.
            if (string.IsNullOrEmpty(languageTag.EndUserAgreementUri))
            {
                this.EndUserAgreementUri = string.Format(endUserAgreementUriTemplate, languageTag.CountrCode, languageTag.CultureName.Substring(0, 2));
            }
            else
            {
                this.EndUserAgreementUri = languageTag.EndUserAgreementUri;
            }
        }
    }
}
