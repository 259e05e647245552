/*
 * Window sizing request: desired width and height, window state, and topmost and right-top
 * placement flags.
 */
using System.Windows;

namespace brataza
{
    public interface IRequestSize
    {
        double RequestWidth { get; }
        double RequestHeight { get; }
        WindowState WindowState { get; }
        bool IsTopMost { get; }
        bool IsMoveRightTop { get; }
    }
}
