/*
 * Asks another running instance, over local HTTP, to open its report-issue or feedback page.
 * NotifySibling builds a Go URL for each port in Constants.listenPorts, posts an empty body to it
 * and stops at the first 200 OK. The page and parameters depend on the LaunchMode, and each
 * optional setting is percent-encoded and appended only when it has text. Failures are logged and
 * never thrown, and the caller is not told whether any port accepted.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace brataza.Helper
{
    internal class Go2PageHelper
    {
        public const string ReportIssuePage = "ReportIssue";
        public const string FeedbackPage = "Feedback";
        public const string CheckUpdateKey = "IgnoreUpdate";
        public const string WindowKey = "window";
        public const string applicationKey = "Application";
        public const string productKey = "Product";
        public const string attachmentKey = "Attachment";
        /// <summary>
        /// The placeholders are the port and the page name; extra parameters follow with "&amp;".
        /// </summary>
        private const string go2pageUrlTempage = "http://localhost:{0}/Go?page={1}";

        public static async Task NotifySibling(LaunchMode mode, LaunchSettings settings)
        {
            foreach (var port in Constants.listenPorts)
            {
                // Ports are tried one at a time, so with the 3-second timeout three unreachable
                // ports can take about 9 seconds.
                var succeeded = await SendNotification(GenerateNotifyUrl(mode, settings, port));
                if (succeeded)
                {
                    break;
                }
            }
        }

        private static string GenerateNotifyUrl(LaunchMode mode, LaunchSettings settings, int port)
        {
            string uri = null;
            // Any other mode leaves uri null, which SendNotification treats as failure on every
            // port.
            if (mode == LaunchMode.reportIssue)
            {
                uri = string.Format(go2pageUrlTempage, port, ReportIssuePage);
                if (!settings.IsCheckUpdateWhenReportIssue)
                {
                    // The flag is sent only when the caller does not want an update check; window
                    // "Main" gives "...?page=ReportIssue&IgnoreUpdate=1&window=Main".
                    uri += "&" + CheckUpdateKey + "=1";
                }
                if (!string.IsNullOrWhiteSpace(settings.Window))
                {
                    uri += "&" + WindowKey + "=" + Uri.EscapeDataString(settings.Window);
                }
            }
            else if (mode == LaunchMode.feedback)
            {
                uri = string.Format(go2pageUrlTempage, port, FeedbackPage);
                if (!string.IsNullOrWhiteSpace(settings.Application))
                {
                    uri += string.Format("&{0}={1}", applicationKey, Uri.EscapeDataString(settings.Application));
                }
                if (!string.IsNullOrWhiteSpace(settings.Product))
                {
                    uri += string.Format("&{0}={1}", productKey, Uri.EscapeDataString(settings.Product));
                }
                if (!string.IsNullOrWhiteSpace(settings.Attachment))
                {
                    uri += string.Format("&{0}={1}", attachmentKey, Uri.EscapeDataString(settings.Attachment));
                }
            }

            return uri;
        }

        private static async Task<bool> SendNotification(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                return false;
            // A new client is created and disposed for every attempt.
            using (var client = new HttpClient())
            {
                try
                {
                    client.Timeout = TimeSpan.FromSeconds(3);
                    var stringContent = new StringContent("");
                    var response = await client.PostAsync(uri, stringContent);

                    // Only 200 counts; another success code such as 204 is logged and treated as
                    // failure, so the next port is tried.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return true;
                    }
                    else
                    {
                        Logger.Log(string.Format("Sent Go, but status code is not correct {0}", response.StatusCode), "general");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Connection errors and timeouts (reported by HttpClient as
                    // TaskCanceledException) end up here and move on to the next port.
                    Logger.Log("Can not post go from ellemex guide server", "general");
                    Logger.Log(e.ToString(), "general");
                    return false;
                }
            }
        }
    }
}
