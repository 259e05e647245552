/*
 * Sends analytics hits in the Measurement Protocol form: one POST of url-encoded fields per event,
 * with the client id, application, version, language, resolution, serial number and user agent
 * that GoogleAnalyticsHelper sets. A failed send is logged and never thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using brataza.Helper;

namespace brataza.Google.GoogleAnalytics
{
    public class Tracker
    {
        private const string tag = "Tracker";
        private const string collectHostPath = "://www.google-analytics.com/collect";
        private static readonly HttpClient client = new HttpClient();

        private readonly string trackingId;
        private readonly string domain;
        private readonly string version;

        public string CId { get; set; }
        public string AppName { get; set; }
        public string Language { get; set; }
        public string Resolution { get; set; }
        public string SN { get; set; }
        public string UserAgent { get; set; }
        public bool UseSsl { get; set; }

        public Tracker(string trackingId, string domain, string version, bool useSsl)
        {
            this.trackingId = trackingId;
            this.domain = domain;
            this.version = version;
            UseSsl = useSsl;
        }

        public async Task TrackEvent(TrackItem item)
        {
            if (item == null || !item.IsValid())
            {
                Logger.Warn("Invalid track item, not sent", tag);
                return;
            }

            var fields = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("v", "1"),
                new KeyValuePair<string, string>("tid", trackingId),
                new KeyValuePair<string, string>("cid", CId),
                new KeyValuePair<string, string>("t", "event"),
                new KeyValuePair<string, string>("dh", domain),
                new KeyValuePair<string, string>("an", AppName),
                new KeyValuePair<string, string>("av", version),
                new KeyValuePair<string, string>("ul", Language),
                new KeyValuePair<string, string>("sr", Resolution),
                new KeyValuePair<string, string>("ua", UserAgent),
                new KeyValuePair<string, string>("ec", item.Category),
                new KeyValuePair<string, string>("ea", item.Action),
                new KeyValuePair<string, string>("el", item.Label ?? string.Empty),
                new KeyValuePair<string, string>("ev", item.Value.ToString()),
                new KeyValuePair<string, string>("cd1", SN),
                new KeyValuePair<string, string>("cd2", item.ProductType),
                new KeyValuePair<string, string>("cd3", item.ErrCode.ToString()),
            };

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, (UseSsl ? "https" : "http") + collectHostPath))
                {
                    request.Content = new FormUrlEncodedContent(fields);
                    if (!string.IsNullOrEmpty(UserAgent))
                    {
                        request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
                    }
                    using (var response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        Logger.Debug($"Event {item.Category}/{item.Action} sent, {response.StatusCode}", tag);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Can not send event " + e.Message, tag);
            }
        }
    }
}
