/*
 * Fixed category strings, Level1 to Level3, for analytics events.
 */
namespace brataza.Google.GoogleAnalytics
{
    public static class GACategory
    {
        public const string Level1 = "Level1";
        public const string Level2 = "Level2";
        public const string Level3 = "Level3";
    }
}
