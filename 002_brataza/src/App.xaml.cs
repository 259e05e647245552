/*
 * Sets up logging, culture, analytics and HockeyApp before LaunchManager starts the app. The
 * constructor fixes the thread culture and hooks assembly resolution. OnStartup then loads the
 * language dictionary, creates the online configuration, obtains a persistent analytics client id
 * and initialises the reporting services before calling base startup and LaunchManager.Lanunch.
 * The assist entry points and Go2Page run their work on the UI dispatcher, so callers on other
 * threads can use them. License details are cached in a static field keyed by product name, and
 * exit tears the services down and removes temporary screenshots.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using brataza.EllemexConfiguration;
using Microsoft.Win32;
using brataza.Helper;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using brataza.HockeyApp;
using brataza.Google.GoogleAnalytics;
using System.Web;

namespace brataza
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string tag = "App";
        private static EllemexLicenseInfo _ellemexLicensseInfo;
        /// <summary>
        /// Static initialisers run before the constructor, so this keeps the UI culture from before
        /// InitializeCultures overrides the thread culture.
        /// </summary>
        private static CultureInfo systemCulture = CultureInfo.CurrentUICulture;
        private const string debugKey = "debug";
        
        /// <summary>
        /// Logger.Init has to precede the first Log call, and the cultures are set before any UI is
        /// created.
        /// </summary>
        private App()
        {
            LaunchManager.Init();
            Logger.Init();
            Logger.Log("Application launching, " + Assembly.GetExecutingAssembly().GetName().ToString(), tag);
            InitializeCultures();

            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            LoadLanguage();
            OnlineConfigurationManager.Create();
            // The client id is generated once, stored and saved, so later runs report under the
            // same id.
            var _cid = LocalStorageManager.Instance.LocalPropertyStorage.Get(Constants.GAClientIdPropertyKey) as string;
            if (string.IsNullOrEmpty(_cid))
            {
                _cid = Guid.NewGuid().ToString();
                LocalStorageManager.Instance.LocalPropertyStorage.Store(Constants.GAClientIdPropertyKey, _cid);
                LocalStorageManager.Instance.LocalPropertyStorage.Save();
            }
            GoogleAnalyticsHelper.Instance.Init("UA-00000000-0", Constants.TrackingDomain, _cid, true);
            HockeyAppManager.Instance.Init();

            base.OnStartup(e);

            // Called after base.OnStartup, so the Startup event and the services above are already
            // in place.
            LaunchManager.Lanunch();
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Logger.Log($"Trying to resolve assembly {args.Name}", tag);
            return ModuleLoader.LoadModule(args.Name);
        }

        #region IAppService implementation
        public bool AcceptAssist(string applicationName, string version, string language, bool isAskingUser, string window, string product)
        {
            // Invoke blocks the caller until the UI thread has moved the window and switched
            // context, and returns SwitchContext's result. The language passed on is the UI
            // thread's culture name, e.g. "de-DE".
            return this.Dispatcher.Invoke(()=>{
                (MainWindow as MainWindow).Assist2Window(window);
                var currentLanguage = Application.Current.Dispatcher.Thread.CurrentUICulture;
                return contextmapping.ContextMappingManager.Instance.SwitchContext(applicationName, version, currentLanguage.Name, product);
            });
        }

        public void CloseAssist()
        {
            this.Dispatcher.Invoke(()=>
            {
                var mainWind = Application.Current.MainWindow as MainWindow;
                if (mainWind != null)
                {
                    mainWind.CloseAssitPage();
                }
            });
        }

        public void DisplayByContext(string context, string message, string error)
        {
            this.Dispatcher.Invoke(() =>
            {
                contextmapping.ContextMappingManager.Instance.AddContext(context, message, error);
            });
        }
        #endregion

        internal void Go2Page(string page, List<KeyValuePair<string,string>> paramList)
        {
            this.Dispatcher.Invoke(() =>
            {
                (MainWindow as MainWindow).Go2Page(page, paramList);
            });
        }

        /// <summary>
        /// The handler only logs; an unhandled exception still ends the process afterwards.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Error("Uncaught exception", tag);
            Logger.Error(e.ExceptionObject.ToString(), tag);
        }

        /// <summary>
        /// Set the Current language to initialze launguange related process
        /// </summary>
        private static void InitializeCultures()
        {
            CultureInfo currentCulture = EllemexConfigAccessor.Instance.GetCurrentLanguage();

            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            // WPF elements default to the en-US language for formatting. Overriding the metadata
            // makes bindings format numbers and dates in the configured culture.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
        }

        private void LoadLanguage()
        {
            var currentCulture = CultureInfo.CurrentUICulture;
            Logger.Debug($"Current Language Name {currentCulture.Name}", tag);
            // Only the two-letter prefix names the dictionary, except Portuguese, which keeps its
            // full name, and Chinese, which maps to a script. So "de-DE" loads Langs/de.xaml,
            // "pt-BR" loads Langs/pt-BR.xaml, "zh-CN" loads Langs/zh-Hans.xaml and "zh-TW" loads
            // Langs/zh-Hant.xaml.
            string langName = currentCulture.Name.Substring(0, 2);
            if (langName == "pt")
            {
                langName = currentCulture.Name;
            }
            else if (langName == "zh")
            {
                if (currentCulture.Name == "zh-CN")
                {
                    langName = "zh-Hans";
                }
                else
                {
                    langName = "zh-Hant";
                }
            }

            var targetResource = LoadLanguageResouceSafe(langName);
            if (targetResource != null)
            {
                // Existing dictionaries are replaced only when a new one has loaded, so a complete
                // failure leaves the previous strings in place.
                if (this.Resources.MergedDictionaries.Count > 0)
                {
                    this.Resources.MergedDictionaries.Clear();
                }
                this.Resources.MergedDictionaries.Add(targetResource);
            }
        }

        private ResourceDictionary LoadLanguageResouceSafe(string langName)
        {
            ResourceDictionary targetResouce = null;
            try
            {
                // A missing dictionary throws here. English is tried next, and null is returned
                // when that fails too.
                targetResouce = LoadComponent(new Uri("Langs/" + langName + ".xaml", UriKind.Relative)) as ResourceDictionary;
            }
            catch (Exception e)
            {
                Logger.Error($"Can not load language resource, {e}", tag);
                try
                {
                    targetResouce = LoadComponent(new Uri("Langs/" + "en" + ".xaml", UriKind.Relative)) as ResourceDictionary;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Can not load default language resource, {ex}", tag);
                }
            }

            return targetResouce;
        }

        internal string GetPulse(bool isActiveView)
        {
            if(isActiveView)
            {
                // InvokeAsync lets the pulse return without waiting for the window to be restored
                // and activated.
                Application.Current.Dispatcher.InvokeAsync(() => {
                    if (MainWindow != null)
                    {
                        if (MainWindow.WindowState == WindowState.Minimized)
                            SystemCommands.RestoreWindow(MainWindow);

                        MainWindow.Activate();
                    }
                });
            }
            return GetAppTitle() + " " + GetAppVersion();
        }

        public static string GetAppTitle()
        {
            return ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(
                Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute), false))?.Title;
        }

        public static string GetAppVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            HockeyAppManager.Instance.Uninit();
            GoogleAnalyticsHelper.Instance.Uninit();
            try
            {
                // The screenshots folder under the temp path is removed recursively, and any
                // failure is swallowed so exit still completes.
                var screenShotsFolder = Path.Combine(Path.GetTempPath(), "BriveVan\\ScreenShots");
                if (Directory.Exists(screenShotsFolder))
                {
                    Directory.Delete(screenShotsFolder, true);
                }
            }
            catch (Exception)
            {
            }

            base.OnExit(e);
            Logger.Log("Application exited", tag);
        }

        internal static EllemexLicenseInfo GetEllemexLicenseInfo(string productName = null)
        {
            // An unavailable license returns null without touching the cache.
            if (!LicenseDetector.IsLicenseAvailable(productName))
            {
                return null;
            }
            // The cache is reloaded when it is empty or the product differs. A failed load logs
            // the error and leaves the previous value, and a result of another type becomes null.
            if (_ellemexLicensseInfo == null || _ellemexLicensseInfo.ProductName != productName)
            {
                try
                {
                    _ellemexLicensseInfo = EllemexLicenseHelper.Instance.GetInformation(productName) as EllemexLicenseInfo;
                }
                catch ( Exception ex)
                {
                    Logger.Error("Can not get license info", tag);
                    Logger.Error(ex.ToString(), tag);
                }
            }
            return _ellemexLicensseInfo;
        }

        public static CultureInfo GetSystemCultureInfo()
        {
            return systemCulture;
        }

        public static bool IsDebugMode()
        {
            bool isDebug = false;
            // A missing key gives false. A stored value that is not a bool throws on the cast and
            // is caught, which also gives false.
            try
            {
                var debugValue =  LocalStorageManager.Instance.LocalPropertyStorage.Get(debugKey);
                if (debugValue != null)
                    isDebug = (bool)debugValue;
            }
            catch (Exception ex)
            {
            }

            return isDebug;
        }
    }
}
