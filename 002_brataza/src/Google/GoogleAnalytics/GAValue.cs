/*
 * Default analytics event value, zero, kept as a named constant.
 */
namespace brataza.Google.GoogleAnalytics
{
    public static class GAValue
    {
        public const int Default = 0;
    }
}
