/*
 * Holds one process-wide analytics tracker and sends events through it. Init must run before
 * SendEventAsync: it stores the enabled flag and builds the tracker with the assembly version, UI
 * culture, primary screen size, licence serial number and a user agent string. Until Init has run,
 * or when analytics is disabled, SendEventAsync sends nothing and returns null instead of a task.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using brataza.Helper;

namespace brataza.Google.GoogleAnalytics
{
    public sealed class GoogleAnalyticsHelper
    {
        private Tracker tracker;
        public bool IsEnabled { get; private set; }

        public static GoogleAnalyticsHelper Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        private GoogleAnalyticsHelper()
        {
        }

        public bool Init(string trackingID, string domain, string gaClintId, bool isEnabled = true)
        {
            IsEnabled = isEnabled;
            // The same version string feeds both the tracker and the user agent built further
            // down.
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            tracker = new Tracker(trackingID, domain, version, false) {CId = gaClintId};
            tracker.AppName = Constants.appName;
            tracker.Language = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
            var rect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            tracker.Resolution = $"{rect.Width}x{rect.Height}";
            // When no licence info is returned, the serial number is set to an empty string rather
            // than left unset.
            var Licence = App.GetEllemexLicenseInfo(null);
            if (Licence != null)
            {
                tracker.SN = Licence.SerialNo;
            }
            else
            {
                tracker.SN = string.Empty;
            }

            tracker.UseSsl = true;
            tracker.UserAgent = $"BackItUp/{version} ({Environment.OSVersion.Platform};" +
                $" {Environment.OSVersion.Version}; {Environment.OSVersion.VersionString})";
            return true;
        }

        public void Uninit()
        {
        }

        public Task SendEventAsync(string productType, string category, string action, string label = null, int value = 0, int errCode = 0)
        {
            if (!IsEnabled || Commons.IsNull(tracker))
            {
                // Callers that await this result must check for null first, because awaiting a
                // null Task throws a NullReferenceException.
                return null;
            }
            var item = new TrackItem(productType, category, action, TrackItemType.Event, label, value, errCode);
            return tracker.TrackEvent(item);
        }

        /// <summary>
        /// The empty static constructor keeps the runtime from initialising this nested type early,
        /// so the single instance is created lazily and thread-safely on the first read of
        /// Instance.
        /// </summary>
        private class Nested
        {
            internal static readonly GoogleAnalyticsHelper instance = new GoogleAnalyticsHelper();
            static Nested()
            {
            }
        }
    }
}
