/*
 * The selection box of BitmapScreen: a framed area on the screenshot canvas with eight handles.
 * Pressing a handle raises ScreenPointMouseDown (args: the mouse event, the handle's RectPoint) so
 * that BitmapScreen resizes the box; dragging the inside moves the box within the screen and
 * raises Move; a double click raises DoubleClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace brataza.Screenshot
{
    public class ScreenBox : Grid
    {
        const double handleSize = 6;

        Canvas canvas;
        int screenWidth;
        int screenHeight;
        Point dragStart;
        Point boxStart;

        public event ScreenBoxEventHander Move;
        public event ScreenBoxEventHander ScreenPointMouseDown;
        public event MouseButtonEventHandler DoubleClick;

        /// <summary>The point the selection started from.</summary>
        public Point LockPoint { get; set; }

        public Rect SelectRect
        {
            get { return new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), Width, Height); }
        }

        public ScreenBox(Canvas can, int screenWidth, int screenHeight)
        {
            canvas = can;
            this.screenWidth = screenWidth;
            this.screenHeight = screenHeight;
            Width = 0;
            Height = 0;
            Background = Brushes.Transparent;
            Cursor = Cursors.SizeAll;
            Children.Add(new Border { BorderBrush = Brushes.DeepSkyBlue, BorderThickness = new Thickness(1) });
            foreach (RectPoint point in new[] { RectPoint.LeftTop, RectPoint.Top, RectPoint.RightTop, RectPoint.Right,
                RectPoint.RightBottom, RectPoint.Bottom, RectPoint.LeftBottom, RectPoint.Left })
            {
                Children.Add(CreateHandle(point));
            }
        }

        Rectangle CreateHandle(RectPoint point)
        {
            var left = (point & RectPoint.Left) != 0;
            var right = (point & RectPoint.Right) != 0;
            var top = (point & RectPoint.Top) != 0;
            var bottom = (point & RectPoint.Bottom) != 0;
            var handle = new Rectangle
            {
                Width = handleSize,
                Height = handleSize,
                Fill = Brushes.DeepSkyBlue,
                Tag = point,
                HorizontalAlignment = left ? HorizontalAlignment.Left : right ? HorizontalAlignment.Right : HorizontalAlignment.Center,
                VerticalAlignment = top ? VerticalAlignment.Top : bottom ? VerticalAlignment.Bottom : VerticalAlignment.Center,
                Margin = new Thickness(left ? -handleSize / 2 : 0, top ? -handleSize / 2 : 0, right ? -handleSize / 2 : 0, bottom ? -handleSize / 2 : 0),
                Cursor = (left || right) && (top || bottom)
                    ? ((point == RectPoint.LeftTop || point == RectPoint.RightBottom) ? Cursors.SizeNWSE : Cursors.SizeNESW)
                    : (left || right) ? Cursors.SizeWE : Cursors.SizeNS
            };
            handle.MouseLeftButtonDown += (sender, e) =>
            {
                ScreenPointMouseDown?.Invoke(this, e, point);
            };
            return handle;
        }

        /// <summary>Sets the width; fromLeft keeps the right edge and moves the left one.</summary>
        public void SetWidth(double width, bool fromLeft = false)
        {
            var left = Canvas.GetLeft(this);
            var right = left + Width;
            if (fromLeft)
            {
                width = Math.Min(width, right);
                Canvas.SetLeft(this, right - width);
            }
            else
            {
                width = Math.Min(width, screenWidth - left);
            }
            Width = Math.Max(0, width);
        }

        /// <summary>Sets the height; fromTop keeps the bottom edge and moves the top one.</summary>
        public void SetHeight(double height, bool fromTop = false)
        {
            var top = Canvas.GetTop(this);
            var bottom = top + Height;
            if (fromTop)
            {
                height = Math.Min(height, bottom);
                Canvas.SetTop(this, bottom - height);
            }
            else
            {
                height = Math.Min(height, screenHeight - top);
            }
            Height = Math.Max(0, height);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.OriginalSource is Rectangle)
            {
                return;
            }
            if (e.ClickCount == 2)
            {
                DoubleClick?.Invoke(this, e);
                return;
            }
            dragStart = e.GetPosition(canvas);
            boxStart = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsMouseCaptured)
            {
                return;
            }
            var p = e.GetPosition(canvas);
            var left = Math.Max(0, Math.Min(screenWidth - Width, boxStart.X + p.X - dragStart.X));
            var top = Math.Max(0, Math.Min(screenHeight - Height, boxStart.Y + p.Y - dragStart.Y));
            Canvas.SetLeft(this, left);
            Canvas.SetTop(this, top);
            Move?.Invoke(this, left, top);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
        }
    }
}
