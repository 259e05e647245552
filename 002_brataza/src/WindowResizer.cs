/*
 * Places and sizes a WPF window relative to the work area of a monitor. The monitor is the one
 * holding hWin4Monitor, or the window's own monitor when that handle is zero or yields no monitor;
 * its work area is read with GetMonitorInfo. A failed lookup returns an all-zero rectangle, and
 * both public methods then leave the window untouched.
 */
using brataza.Helper;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace brataza
{
    class WindowResizer

    {

        /// <summary>

        ///  Moves a window to the top right hand side of the monitor of 'hWin4Monitor'

        /// </summary>

        public void Move2TopRight(Window window, IntPtr hWin4Monitor)

        {

            Rect screen = GetScreenWorkAreaOfWindow(window, hWin4Monitor);

            if (screen.Width != 0)

            {

                window.Top = screen.Top;

                // Aligns the window's right edge with the work area's right edge: a work area at
                // Left 0 with Width 1920 and a window 400 wide give Left 1520.
                window.Left = screen.Left + (screen.Width - window.ActualWidth);

            }

        }

        /// <summary>

        /// resize a window relative to the monitor it resides upon

        /// </summary>

        public void Resize(Window window, float percentWidth, float percentHeight, IntPtr hWin4Monitor)

        {

            Rect screen = GetScreenWorkAreaOfWindow(window, hWin4Monitor);

            if (screen.Width != 0)

            {

                // The percentages are fractions, e.g. 0.25 of a work area 1280 wide gives Width
                // 320.
                window.Width = screen.Width * percentWidth;

                window.Height = screen.Height * percentHeight;

            }



        }



        /*********************** private*******************/

        private IntPtr GetWindowHanlder(Window win)
        {

            return new WindowInteropHelper(win).Handle;

        }

        private bool IsOnPrimaryScreen(Window window)

        {

            IntPtr primaryScreen = Win32APIs.MonitorFromWindow(Win32APIs.GetDesktopWindow(), 0u);

            IntPtr monScreen = Win32APIs.MonitorFromWindow(GetWindowHanlder(window), 0u);

            return primaryScreen == monScreen;

        }

        /// <summary>

        /// gets the screen work area of the specified window

        /// </summary>

        private Rect GetScreenWorkAreaOfWindow(Window window, IntPtr hWin4Monitor)

        {

            IntPtr windowHanlder = hWin4Monitor == IntPtr.Zero ? GetWindowHanlder(window) : hWin4Monitor;

            IntPtr monScreen = Win32APIs.MonitorFromWindow(windowHanlder, 0u);

            if(monScreen == IntPtr.Zero)
            {
                monScreen = Win32APIs.MonitorFromWindow(GetWindowHanlder(window), 0u);
            }

            Win32APIs.MonitorInfoEx windowScreenInfo = new Win32APIs.MonitorInfoEx();

            windowScreenInfo.Init();

            if (Win32APIs.GetMonitorInfo(monScreen, ref windowScreenInfo))

            {

                // FromVisual needs the window to already have a presentation source. The transform
                // turns device pixels into device-independent units, e.g. at 150% scaling a 2880
                // by 1620 work area becomes 1920 by 1080. The left and top edges are transformed
                // the same way.
                Matrix transform = PresentationSource.FromVisual(window).CompositionTarget.TransformFromDevice;

                Point origin = transform.Transform(new Point(windowScreenInfo.WorkArea.Left, windowScreenInfo.WorkArea.Top));

                Point size = transform.Transform(new Point(windowScreenInfo.WorkArea.Right - windowScreenInfo.WorkArea.Left, 

                    windowScreenInfo.WorkArea.Bottom - windowScreenInfo.WorkArea.Top));

                return new Rect(origin.X, origin.Y, 

                    size.X, size.Y);

            }

            return new Rect(0, 0, 0, 0);

        }

    }
}
