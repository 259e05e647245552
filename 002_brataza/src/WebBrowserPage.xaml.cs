/*
 * Hosts an embedded browser that loads the target named by the "uri" query value of this page's
 * own navigation source, and swaps the browser for a fallback frame when needed. Construction
 * first makes sure the browser emulation version is set, and restarts the app once it has been
 * set. Resource pages are read from application resources, with {Placeholder:key} tokens filled
 * from a "parameters" query value; other targets are navigated to directly. Navigation events log
 * each step and divert the frame to an obsolete-browser page, a connection error page or the
 * emulator update page.
 */
using brataza.Helper;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Resources;
using Application = System.Windows.Application;
using Forms = System.Windows.Forms;

namespace brataza
{
    /// <summary>
    /// Interaction logic for WebBrowserPage.xaml
    /// </summary>
    public partial class WebBrowserPage : Page
    {
        /// <summary>
        /// Read once in the constructor and never refreshed; while it is false, every navigation
        /// diverts to the emulator update page.
        /// </summary>
        private bool isIEEmulatorVersionSetted;
        public WebBrowserPage()
        {
            InitializeComponent();
            InitIEEmulatorVersionCheck();
        }
        private void WebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            var uri = NavigationService.Source;
            if (uri != null)
            {
                var query = GetQuery(uri);
                if (query == null) return;

                string targetUri = HttpUtility.ParseQueryString(query).Get(Constants.uriQueryKey);
                if (!String.IsNullOrEmpty(targetUri))
                {
                    if (Commons.IsResoucePageUri(uri))
                    {
                        // The target carries its own query, e.g. ...?parameters=..., whose value
                        // UriParametersGen turns into key/value pairs.
                        var parameterLists = HttpUtility.ParseQueryString(GetQuery(new Uri(targetUri))).Get(Constants.paramsQueryKey);
                        var resource = App.GetResourceStream(new Uri(targetUri));
                        if (string.IsNullOrEmpty(parameterLists))
                        {
                            browser.NavigateToStream(resource.Stream);
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(resource.Stream))
                            {
                                var paramList = UriParametersGen.ParseFromString(parameterLists);
                                var pageHtml = new StringBuilder(streamReader.ReadToEnd());
                                foreach (var paramPair in paramList)
                                {
                                    // The doubled braces are format escapes, so key "name" yields
                                    // the literal token {Placeholder:name}, and every occurrence
                                    // of that token in the page is replaced by the value.
                                    var key = string.Format("{{Placeholder:{0}}}", paramPair.Key);
                                    var value = paramPair.Value;
                                    pageHtml.Replace(key, value);
                                }
                                browser.NavigateToString(pageHtml.ToString());
                            }
                        }
                    }
                    else
                    {
                        browser.Navigate(targetUri);
                    }
                }
            }
        }

        /// <summary>
        /// Absolute URIs return Uri.Query with its leading '?', or an empty string when there is no
        /// query. Uri.Query cannot be read on relative URIs, so for those the text after the first
        /// '?' is taken. E.g. "Page.xaml?uri=x" gives "uri=x", while "Page.xaml?" or a string
        /// without '?' gives null.
        /// </summary>
        public static string GetQuery (Uri uri)
        {
            if (uri.IsAbsoluteUri)
                return uri.Query;

            string original = uri.OriginalString;
            int idx = original.IndexOf('?');
            if (idx > -1 && idx != original.Length - 1)
                return original.Substring(idx + 1);

            return null;
        }

        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            Logger.Log($"WebBrowser Navigated {e.Uri}", "general");
            // Runs after every navigation and hands OnIsObsoleteBrowser to the checker as the
            // callback that receives the obsolete flag.
            IECompatibleChecker.DisableBrowserContextMenu(browser, OnIsObsoleteBrowser);
        }

        private void WebBrower_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            Logger.Log($"WebBrowser Navigating {e.Uri}", "general");
            // The result does not cancel the navigation; the switch to the update page is queued
            // instead.
            CheckIfIEEmulatorVersionSetted();
        }

        private void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            Logger.Log($"WebBrowser LoadCompleted {e.Uri}", "general");

            // A page written from a resource stream or string loads without a Uri.
            if(e.Uri != null && !IECompatibleChecker.IsBrowserLoadSucceeded(browser, e.Uri.OriginalString))
            {
                OnBrowserFailed(e.Uri.OriginalString);
            }
        }

        private void OnIsObsoleteBrowser(bool isObsolete)
        {
            if(isObsolete)
            {
                // The browser and the frame overlay each other, so hiding one and showing the
                // other decides which content is visible.
                browser.Visibility = Visibility.Hidden;

                frame.Visibility = Visibility.Visible;
                frame.Navigate(new Uri(Constants.obsoleteBrowserPageFullUri));
            }
        }

        private void OnBrowserFailed(string uri)
        {
            browser.Visibility = Visibility.Hidden;

            frame.Visibility = Visibility.Visible;
            frame.Navigate(new NoInternetWindowsSystemErrorPage(new WebError()
            {
                ErrorType = ErrorType.ConnectError,
                Uri = uri,
                ErrorCode = -1,
                Description = "Can not browser page"
            }));
        }

        private void InitIEEmulatorVersionCheck()
        {
            //set ieemulator version
            isIEEmulatorVersionSetted = IEEmulatorUpdate.IsIEEmulatorVerionSetted();
            if (!isIEEmulatorVersionSetted)
            {
                IEEmulatorUpdate.SetIEEmulatorVersion();
                // The version is checked again after setting it, and the app restarts only when
                // that check passes. A failed set therefore causes no restart loop, and the flag
                // stays false.
                if (IEEmulatorUpdate.IsIEEmulatorVerionSetted())
                {
                    Process.Start(Forms.Application.ExecutablePath); // to start new instance of application
                    Application.Current.Shutdown(); //to kill current instance of application
                }
            }
        }

        private bool CheckIfIEEmulatorVersionSetted()
        {
            if (!isIEEmulatorVersionSetted)
            {
                // BeginInvoke defers the swap until the Navigating handler has returned, rather
                // than changing visuals during the event.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    browser.Visibility = Visibility.Hidden;
                    frame.Visibility = Visibility.Visible;
                    frame.Navigate(new Uri("pack://application:,,,/UpdateIEEmulatorPage.xaml"));
                })
                    );
                return false;
            }
            return true;
        }
    }
}
