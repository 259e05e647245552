/*
 * Fixed label strings for analytics events; the value of NotLiveGuide contains a space.
 */
namespace brataza.Google.GoogleAnalytics
{
    public static class GALabel
    {
        public const string LiveGuide = "LiveGuide";
        public const string NotLiveGuide = "Not LiveGuide";
        public const string Feedback = "Feedback";
        public const string Issues = "Issues";
    }
}
