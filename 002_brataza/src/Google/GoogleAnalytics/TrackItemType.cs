/*
 * Kinds of items an analytics tracker can send: Sceen, Event and ErrorEvent.
 */
namespace brataza.Google.GoogleAnalytics
{
    public enum TrackItemType
    {
        Sceen,
        Event,
        ErrorEvent
    }
}
