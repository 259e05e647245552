/*
 * Shows a full-screen window over a snapshot of the primary screen. The user drags out a selection
 * box and resizes it, and the code saves either the whole snapshot or the selected part to a path.
 * The screen is copied into bmpScreen in the constructor, before the window is built, and that
 * bitmap both paints the background and is the source for the saved image. Mouse down records the
 * start point, mouse move creates the ScreenBox and then resizes it by the edge or corner that
 * mpoint names, and mouse up shows the button panel. ok and cancel end the window through
 * DialogResult, which WPF only allows on a window opened with ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Drawing.Drawing2D;
using System.Windows.Media;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Drawing;
using System.Drawing.Imaging;
namespace brataza.Screenshot
{
    /// <summary>
    /// BitmapScreen.xaml 的交互逻辑
    /// </summary>
    public partial class BitmapScreen : Window
    {
        /// <summary>
        /// Snapshot of the primary screen taken in the constructor. ok and cancel dispose it just
        /// before closing the window, so nothing may use it after either of them has closed the
        /// window.
        /// </summary>
        Bitmap bmpScreen;
        Window part;
        /// <summary>
        /// Canvas point where the left button went down. It is recorded only while no selection box
        /// exists, and it becomes the fixed corner of a new box.
        /// </summary>
        System.Windows.Point downPoint;
        /// <summary>
        /// Current selection box. It is null until a drag creates one, and null again after cancel
        /// or ok removes it.
        /// </summary>
        ScreenBox screen;
        /// <summary>
        /// True while mouse moves should resize the box. It is set when a box is created or a
        /// handle is grabbed, and cleared by any move made without the left button.
        /// </summary>
        bool isDrag;
        string savePath;
        /// <summary>
        /// Primary screen size in pixels, as reported by System.Windows.Forms. It sizes the bitmap
        /// and is passed to each new ScreenBox.
        /// </summary>
        int screen_width;
        int screen_height;
        /// <summary>
        /// 是否已进行截图处理（操作）
        /// </summary>
        bool _isHandle;
        /// <summary>
        /// Chains to the parameterless constructor, so the screen is already captured before the
        /// save path and the handlers are set.
        /// </summary>
        public BitmapScreen(Window win, string saveImage)
            : this( )
        {
            savePath = saveImage;
            part = win;
            Closed += new EventHandler(BitmapScreen_Closed);
            MouseDoubleClick += BitmapScreen_MouseDoubleClick;
            _isHandle = false;
        }

        /// <summary>
        /// A double-click anywhere on the window accepts. With no box drawn, ok saves the whole
        /// snapshot.
        /// </summary>
        void BitmapScreen_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ok( );
        }

        public BitmapScreen()
        {
            // Only the primary screen is captured and covered, starting at the point (0,0).
            System.Windows.Forms.Screen s = System.Windows.Forms.Screen.PrimaryScreen;

            this.screen_width = s.Bounds.Size.Width;
            this.screen_height = s.Bounds.Size.Height;

            bmpScreen = new Bitmap(this.screen_width, this.screen_height);
            Graphics g = Graphics.FromImage(bmpScreen);
            g.Clear(System.Drawing.Color.Transparent);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // The copy is taken before InitializeComponent, while this window is not yet shown, so
            // the snapshot holds only what was on screen beforehand.
            g.CopyFromScreen(new System.Drawing.Point(0, 0), new System.Drawing.Point(0, 0),
                new System.Drawing.Size(this.screen_width, this.screen_height), CopyPixelOperation.SourceCopy);

            g.Dispose( );

            InitializeComponent( );


            this.Width = s.Bounds.Size.Width;
            this.Height = s.Bounds.Size.Height;
            this.Left = 0;
            this.Top = 0;
            // original spans the whole screen, while transparentRect, set in updateRelated,
            // follows the selection.
            original.Rect = new Rect(0, 0, s.Bounds.Size.Width, s.Bounds.Size.Height);

            this.KeyDown += new KeyEventHandler(BitmapScreen_KeyDown);
            Loaded += BitmapScreen_Loaded;

            this.Cursor = System.Windows.Input.Cursors.Cross;

            // The snapshot is re-encoded as BMP into memory so WPF can show it as the brush that
            // fills img. The System.Drawing bitmap stays the source for saving.
            MemoryStream ms = new MemoryStream( );

            bmpScreen.Save(ms, ImageFormat.Bmp);

            BitmapImage bi = new BitmapImage( );
            bi.BeginInit( );

            bi.StreamSource = ms;

            bi.EndInit( );

            img.Fill = new ImageBrush(bi) { Stretch = System.Windows.Media.Stretch.UniformToFill };

            MouseLeftButtonDown += new MouseButtonEventHandler(BitmapScreen_MouseLeftButtonDown);

            MouseLeftButtonUp += new MouseButtonEventHandler(BitmapScreen_MouseLeftButtonUp);
            MouseMove += new MouseEventHandler(BitmapScreen_MouseMove);

            txtTip.MouseEnter += new MouseEventHandler(txtTip_MouseEnter);

        }

        /// <summary>
        /// Places the button panel under the box. Its left margin is the box's right edge minus 70
        /// and its top is 6 below the box's bottom; for example, a box at (100,100) sized 200x50
        /// puts the panel at (230,156).
        /// </summary>
        void BitmapScreen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (screen == null)
            {
                return;
            }
            spButton.Visibility = Visibility.Visible;
            spButton.Margin = new Thickness(Canvas.GetLeft(screen) + screen.Width - 70, Canvas.GetTop(screen) + screen.Height + 6, 0, 0);
        }
        /// <summary>
        /// Edge or corner being dragged. RectPoint values are combined with ^ and | below, so a
        /// corner is handled as the union of its two sides.
        /// </summary>
        RectPoint mpoint;
        void BitmapScreen_MouseMove(object sender, MouseEventArgs e)
        {
            // Any move without the left button ends the drag, so later moves do nothing until a
            // handle press sets isDrag again.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                isDrag = false;
                return;
            }
            System.Windows.Point p1 = e.GetPosition(can);
            // A new box appears only after the pointer has moved more than 4 pixels from downPoint
            // on both axes, so clicks and thin strokes create nothing.
            if (screen == null && Math.Abs(p1.X - downPoint.X) > 4 && Math.Abs(p1.Y - downPoint.Y) > 4)
            {
                // The box starts at downPoint, ChangeSize gives it the dragged extent and
                // LockPoint pins downPoint. mpoint starts as RightBottom, so the rest of this drag
                // moves that corner.
                screen = new ScreenBox(can, screen_width, screen_height);
                screen.SizeChanged += new SizeChangedEventHandler(Screen_SizeChanged);
                screen.Move += new ScreenBoxEventHander(Screen_Move);
                can.Children.Add(screen);
                Canvas.SetLeft(screen, downPoint.X);
                Canvas.SetTop(screen, downPoint.Y);
                ChangeSize(downPoint, p1);
                screen.LockPoint = downPoint;
                mpoint = RectPoint.RightBottom;
                isDrag = true;
                screen.ScreenPointMouseDown += new ScreenBoxEventHander(screen_ScreenPointMouseDown);

                screen.DoubleClick += new MouseButtonEventHandler(screen_DoubleClick);
            }
            else
            {
                if (isDrag == false)
                {
                    return;
                }
                // x and y are the pointer's offset from the box's top-left corner on the canvas.
                // Right and bottom edges take them as the new size; left and top edges subtract
                // them from the current size.
                System.Windows.Point p = screen.TranslatePoint(new System.Windows.Point(0, 0), can);
                double x = p1.X - p.X;

                double y = p1.Y - p.Y;

                switch (mpoint)
                {
                    // Top edge: the height shrinks by y, or grows when y is negative, and true is
                    // passed, as for every top and left edge. For example, a height of 80 with the
                    // pointer 20 above the top gives 100.
                    case RectPoint.Top:
                        {
                            // Once the pointer passes the opposite edge, the size is first clamped
                            // to 0. Only on a later move, with the size already 0, does mpoint
                            // switch to the opposite edge, so the drag carries on across it.
                            if (screen.Height - y < 0 && screen.Height == 0)
                            {
                                mpoint = RectPoint.Bottom;
                            }
                            else if (screen.Height - y < 0)
                            {
                                screen.SetHeight(0, true);
                            }
                            else
                            {
                                screen.SetHeight(screen.Height - y, true);
                            }
                            break;
                        }
                    // Right edge: the width becomes x. For example, a box at left 100 with the
                    // pointer at 130 gives width 30; a pointer left of the box clamps the width to
                    // 0 and then flips the drag to Left.
                    case RectPoint.Right:
                        {
                            if (x < 0 && screen.Width == 0)
                            {
                                mpoint = RectPoint.Left;
                            }
                            else if (x < 0)
                            {
                                screen.SetWidth(0);
                            }
                            else
                            {
                                screen.SetWidth(x);
                            }
                            break;
                        }
                    case RectPoint.Bottom:
                        {
                            if (y < 0 && screen.Height == 0)
                            {
                                mpoint = RectPoint.Top;
                            }
                            else if (y < 0)
                            {
                                screen.SetHeight(0);
                            }
                            else
                            {
                                screen.SetHeight(y);
                            }
                            break;
                        }
                    // Left edge: the width becomes width minus x. For example, left 100, width 50
                    // and the pointer at 80 give x of -20 and a width of 70.
                    case RectPoint.Left:
                        {
                            if (screen.Width - x < 0 && screen.Width == 0)
                            {
                                mpoint = RectPoint.Right;
                            }
                            else if (screen.Width - x < 0)
                            {
                                screen.SetWidth(0, true);
                            }
                            else
                            {
                                screen.SetWidth(screen.Width - x, true);
                            }
                            break;
                        }
                    // Corners run the width check and the height check independently. On a flip,
                    // XOR clears the crossed side and OR adds its opposite, so LeftTop becomes
                    // RightTop when only the width is crossed.
                    case RectPoint.LeftTop:
                        {
                            if (screen.Width - x < 0 && screen.Width == 0)
                            {
                                mpoint = mpoint ^ RectPoint.Left;
                                mpoint = mpoint | RectPoint.Right;
                            }
                            else if (screen.Width - x < 0)
                            {
                                screen.SetWidth(0, true);
                            }
                            else
                            {
                                screen.SetWidth(screen.Width - x, true);
                            }
                            // The height check sees mpoint as the width check just left it, so if
                            // both sides flip on one move, LeftTop ends as RightBottom.
                            if (screen.Height - y < 0 && screen.Height == 0)
                            {
                                mpoint = mpoint ^ RectPoint.Top;
                                mpoint = mpoint | RectPoint.Bottom;
                            }
                            else if (screen.Height - y < 0)
                            {
                                screen.SetHeight(0, true);
                            }
                            else
                            {
                                screen.SetHeight(screen.Height - y, true);
                            }
                            break;
                        }
                    case RectPoint.LeftBottom:
                        {
                            if (screen.Width - x < 0 && screen.Width == 0)
                            {
                                mpoint = mpoint ^ RectPoint.Left;
                                mpoint = mpoint | RectPoint.Right;
                            }
                            else if (screen.Width - x < 0)
                            {
                                screen.SetWidth(0, true);
                            }
                            else
                            {
                                screen.SetWidth(screen.Width - x, true);
                            }
                            if (y < 0 && screen.Height == 0)
                            {
                                mpoint = mpoint ^ RectPoint.Bottom;
                                mpoint = mpoint | RectPoint.Top;
                            }
                            else if (y < 0)
                            {
                                screen.SetHeight(0);
                            }
                            else
                            {
                                screen.SetHeight(y);
                            }
                            break;
                        }
                    case RectPoint.RightTop:
                        {
                            if (x < 0 && screen.Width == 0)
                            {
                                mpoint = mpoint ^ RectPoint.Right;
                                mpoint = mpoint | RectPoint.Left;
                            }
                            else if (x < 0)
                            {
                                screen.SetWidth(0);
                            }
                            else
                            {
                                screen.SetWidth(x);
                            }
                            if (screen.Height - y < 0 && screen.Height == 0)
                            {
                                mpoint = mpoint ^ RectPoint.Top;
                                mpoint = mpoint | RectPoint.Bottom;
                            }
                            else if (screen.Height - y < 0)
                            {
                                screen.SetHeight(0, true);
                            }
                            else
                            {
                                screen.SetHeight(screen.Height - y, true);
                            }
                            break;
                        }
                    case RectPoint.RightBottom:
                        {
                            if (x < 0 && screen.Width == 0)
                            {
                                mpoint = mpoint ^ RectPoint.Right;
                                mpoint = mpoint | RectPoint.Left;
                            }
                            else if (x < 0)
                            {
                                screen.SetWidth(0);
                            }
                            else
                            {
                                screen.SetWidth(x);
                            }
                            if (y < 0 && screen.Height == 0)
                            {
                                mpoint = mpoint ^ RectPoint.Bottom;
                                mpoint = mpoint | RectPoint.Top;
                            }
                            else if (y < 0)
                            {
                                screen.SetHeight(0);
                            }
                            else
                            {
                                screen.SetHeight(y);
                            }
                            break;
                        }
                }
            }
        }

        void Screen_Move(object sender, params object[] args)
        {
            updateRelated( );
        }

        void Screen_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateRelated( );
        }

        /// <summary>
        /// Copies the box's canvas position and size into transparentRect. It runs on every Move
        /// and SizeChanged event of the box and reads screen, so it needs a box to be present.
        /// </summary>
        void updateRelated( )
        {
            transparentRect.Rect = new Rect(Canvas.GetLeft(screen), Canvas.GetTop(screen), screen.Width, screen.Height);
        }

        /// <summary>
        /// The event is marked handled. If the window's own double-click handler also runs,
        /// _isHandle in ok makes that second call return at once.
        /// </summary>
        void screen_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            ok( );
            e.Handled = true;
        }

        /// <summary>
        /// Moves the tip to the other side of the canvas whenever the pointer enters it, so it does
        /// not stay under the pointer. It goes from left 0 to the canvas width minus its own width,
        /// and back again.
        /// </summary>
        void txtTip_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Canvas.GetLeft(txtTip) == 0)
            {
                Canvas.SetLeft(txtTip, can.ActualWidth - txtTip.ActualWidth);
            }
            else
            {
                Canvas.SetLeft(txtTip, 0);
            }
        }

        /// <summary>
        /// Runs when a handle on the box is pressed. args[1] carries that handle's RectPoint, which
        /// becomes the edge or corner that the following moves resize.
        /// </summary>
        void screen_ScreenPointMouseDown(object sender, params object[] args)
        {
            mpoint = (RectPoint)args[1];
            isDrag = true;
        }

        /// <summary>
        /// The panel hides as soon as a press starts. downPoint changes only while no box exists,
        /// so pressing again after a box is drawn does not start a new box.
        /// </summary>
        void BitmapScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            spButton.Visibility = Visibility.Collapsed;
            if (screen == null)
            {
                downPoint = e.GetPosition(can);
            }
        }

        void BitmapScreen_Closed(object sender, EventArgs e)
        {

        }

        void BitmapScreen_Loaded(object sender, RoutedEventArgs e)
        {

            // Offsets the window up and left by half the difference between its actual size and
            // the canvas size. For example, an ActualHeight of 1096 and a can.Height of 1080 give
            // Top -8.
            Top = 0 - ((ActualHeight - can.Height) / 2);
            Left = 0 - ((ActualWidth - can.Width) / 2);

        }

        void BitmapScreen_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                cancel( );
            }
        }

        /// <summary>
        /// Escape and the cancel button work in two steps. With a box drawn, only the box is
        /// removed and a new one can be dragged; with none, the snapshot is disposed and the window
        /// closes with false.
        /// </summary>
        void cancel()
        {
            if (screen != null)
            {
                can.Children.Remove(screen);
                screen = null;
            }
            else
            {
                bmpScreen.Dispose( );
                this.DialogResult = false;
                this.Close( );
            }


        }

        void ok()
        {
            // _isHandle blocks re-entry. It is reset only for a zero-width or zero-height
            // selection, so the user can draw again; an empty savePath leaves it set and the
            // window open.
            if (_isHandle) return;
            _isHandle = true;
            if (string.IsNullOrEmpty(savePath) == true) return;
            FileFolderHelper.CreateParentFolder(savePath);
            // With no box, the whole snapshot is saved as BMP.
            if (screen == null)
            {
                bmpScreen.Save(savePath, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            else
            {
                Rect rect = screen.SelectRect;
                if (rect.Width == 0 || rect.Height == 0)
                {
                    _isHandle = false;
                    return;
                }
                // Selection coordinates are WPF device-independent units, but bmpScreen is in
                // pixels, so they are scaled by the main window's device transform. At 150%
                // scaling both ratios are 1.5, and a 200x100 selection at (100,50) copies 300x150
                // pixels starting at (150,75). If there is no source, or reading it throws, 1.0 is
                // kept.
                var source = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow);

                var xRatio = 1.0;
                var yRatio = 1.0;

                try
                {
                    if (source != null)
                    {
                        xRatio = source.CompositionTarget.TransformToDevice.M11;
                        yRatio = source.CompositionTarget.TransformToDevice.M22;
                    }
                }
                catch
                {
                }

                var newWidth = rect.Width * xRatio;
                var newHeight = rect.Height * yRatio;

                // The cast truncates the scaled size; for example, 67 units at 1.5 give 100.5 and
                // a width of 100 pixels.
                Bitmap ret = new Bitmap((int)newWidth, (int)newHeight);
                Graphics g = Graphics.FromImage(ret);

                can.Children.Remove(screen);
                can.Children.Remove(txtTip);
                screen = null;

                g.SmoothingMode = SmoothingMode.HighQuality;
                // The source and destination rectangles have the same size, so the region is
                // copied pixel for pixel.
                g.DrawImage(bmpScreen,
                    new System.Drawing.RectangleF(0, 0, (float)newWidth, (float)newHeight),
                    new System.Drawing.RectangleF((float)(rect.Location.X * xRatio), (float)(rect.Location.Y * yRatio), (float)newWidth, (float)newHeight), GraphicsUnit.Pixel);

                g.Dispose( );
                // The cropped image is saved as JPEG whatever extension savePath has.
                ret.Save(savePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                ret.Dispose( );
            }
            // Both save paths end here: the snapshot is disposed and the window closes with true.
            bmpScreen.Dispose( );
            this.DialogResult = true;
            this.Close( );
        }

        /// <summary>
        /// Sets the box size from two points as absolute differences. The flag is true when p2 lies
        /// left of or above p1; for example, p1 (100,100) and p2 (80,130) give width 20 with true
        /// and height 30 with false.
        /// </summary>
        void ChangeSize(System.Windows.Point p1, System.Windows.Point p2)
        {
            double x = p2.X - p1.X;
            double y = p2.Y - p1.Y;
            bool fromRight = x < 0;
            bool fromBottom = y < 0;
            screen.SetWidth(Math.Abs(x), fromRight);
            screen.SetHeight(Math.Abs(y), fromBottom);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            cancel( );
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ok( );
            e.Handled = true;
        }
    }
}
