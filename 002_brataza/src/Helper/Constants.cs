/*
 * Shared constants: sentinels for context codes, help link types, pack URIs of in-app pages,
 * product names, listening ports and a tracking host. Commons.IsResoucePageUri uses resouceScheme,
 * Go2PageHelper tries listenPorts, and ContextMappingManager compares segments of context codes
 * against the two invalid-code values.
 */
namespace brataza.Helper
{
    class Constants
    {
        /// <summary>
        /// The two-character value marks an unused level, screen or operation in a context code;
        /// the four-character form is used for the error segment.
        /// </summary>
        public const string InvalidContextCode           = "00";
        public const string InvalidContextCodeLong     = "0000";

        public const string faqLinkType         = "FAQ";
        public const string manualLinkType      = "Manual";
        public const string tutorialLinkType    = "Tutorial";

        /// <summary>
        /// The placeholders take a query key (uriQueryKey or paramsQueryKey) and its value.
        /// </summary>
        public const string webBrowserPageUriTemplate = "pack://application:,,,/WebBrowserPage.xaml?{0}={1}";
        public const string uriQueryKey = "uri";
        public const string paramsQueryKey = "parameters";
        /// <summary>
        /// Prefix shared by the full page URIs below; each page has a full form and a relative form
        /// equal to its last path segment.
        /// </summary>
        public const string resouceScheme = "pack://application:,,,";
        public const string httpErrorPageFullUri = "pack://application:,,,/NoInternetHttpErrorPage.xaml";
        public const string httpErrorPageUri = "NoInternetHttpErrorPage.xaml";
        public const string systemErrorPageFullUri = "pack://application:,,,/NoInternetWindowsSystemErrorPage.xaml";
        public const string systemErrorPageUri = "NoInternetWindowsSystemErrorPage.xaml";
        public const string obsoleteBrowserPageFullUri = "pack://application:,,,/ObsoleteBrowserPage.xaml";
        public const string obsoleteBrowserPageUri = "ObsoleteBrowserPage.xaml";
        public const string ellemexName = "Ellemex";
        public const string appName = "BriveVan";
        public const string GAClientIdPropertyKey = "GAClientId";

        public const string GATrackingID = "YOUR_GA_TRACKING_ID";
        /// <summary>
        /// These are readonly references only, so code in the assembly can still change the array
        /// elements.
        /// </summary>
        public static readonly string[] dynamicLoadedModules = new string[] { "AdvrCntrProxy", "ReportIssue" };
        public static readonly string[] skipFullNameValidationModules = new string[] { "ReportIssue" };
        /// <summary>
        /// Go2PageHelper.NotifySibling tries these in this order and stops at the first one that
        /// answers 200 OK.
        /// </summary>
        public static readonly int[] listenPorts = new int[] { 40918, 30918, 20918 };

        public const string TrackingDomain = "www.vendor.example";

        // Youtube Video Url Host
        public const string youtube = "www.youtube.com";
        public const string ieInnerPageHost = "ieframe.dll";

        public const string ellemexVideo = "Ellemex Video";
        public const string ellemexVideoCompact = "EllemexVideo";
        public const string ellemexVision = "Ellemex Vision";
        public const string ellemexVisionCompact = "EllemexVision";

        public const string ellemexDuplicationManager = "Ellemex DuplicateManager";
        public const string ellemexControlCenter = "Ellemex ControlCenter";
        public const string ellemexLauncher = "Ellemex Launcher";
        public const string ellemexLauncherNewName = "Ellemex Start";

        public const string ellemexWifiTransfer = "WiFi+Transfer";
        public const string ellemexWifiTransferPath = @"Ellemex\Transfer\Update\drivespan.dll";

        public const int ellemex2019GroupdId = 1034;
    }
}
