/*
 * Modes the application can be launched in, starting with normal.
 */
namespace brataza
{
    public enum LaunchMode
    {
        normal,
        liveGuide,
        help,
        reportIssue,
        feedback,
        updateIEEmulator
    }
}
