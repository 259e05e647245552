/*
 * Contract for producing session id and cookie value strings for analytics.
 */
namespace brataza.Google.GoogleAnalytics
{
    public interface IAnalyticsSession
    {
        string GenerateSessionId();
        string GenerateCookieValue();
    }
}
