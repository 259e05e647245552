/*
 * Singleton adapter that implements IGATracer by handing each event, with all its arguments
 * unchanged, to the shared GoogleAnalyticsHelper instance.
 */
using brataza.Google.GoogleAnalytics;

namespace brataza.ReportIssue
{
    class GAWrapper : IGATracer
    {
        private static GAWrapper ga = new GAWrapper();
        public static GAWrapper Instance
        {
            get { return ga; }
        }

        public void SendEventAsync(string productType, string category, string action, string label, int value, int errCode)
        {
            GoogleAnalyticsHelper.Instance.SendEventAsync(productType, category, action, label, value, errCode);
        }
    }
}
