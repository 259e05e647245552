using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace brataza.UIControls
{
    public class ContextPathControl : Label
   {
         
        public static readonly DependencyProperty ContextPathsProperty;

        static ContextPathControl()
        {
            ContextPathsProperty = DependencyProperty.Register("ContextPaths", 
                        typeof(IEnumerable<string>), typeof(ContextPathControl), 
                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));


            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ContextPathControl), new FrameworkPropertyMetadata(typeof(ContextPathControl)));
        }

        public ContextPathControl() : base()
        {

        }

        public IEnumerable<string> ContextPaths
        {
            get { return (IEnumerable<string>)GetValue(ContextPathsProperty); }
            set { SetValue(ContextPathsProperty, value); }
        }

        //Not affect actual size, just for rendering
        protected override Size MeasureOverride(Size constraint)
        {
            return constraint;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            
            base.OnRender(drawingContext);
            if (ContextPaths == null)
                return;

            Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            FormattedText formattedText =
                GetFormatText(typeface);

            double x = Padding.Left;
            double y = ActualHeight / 2 - formattedText.Height / 2;

            drawingContext.DrawText(formattedText, new Point(x, y));
        }

        private FormattedText GetFormatText(Typeface typeface)
        {           
            List<string> contextPath = new List<string>(this.ContextPaths);
            FormattedText formattedText = new FormattedText(
                    String.Join(" > ", contextPath),
                    System.Globalization.CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    FontSize,
                    Foreground);

            int removeIndex;
            List<string> tmp;

            while (formattedText.Width > (this.ActualWidth - this.Padding.Right - this.Padding.Left))
            {
                if (contextPath.Count > 1)
                {
                    removeIndex = contextPath.Count / 2;
                    if (contextPath.Count % 2 == 0)
                        removeIndex--;

                    contextPath.RemoveAt(removeIndex);
                    tmp = new List<string>(contextPath);
                    tmp.Insert(removeIndex, "...");

                    formattedText = new FormattedText(
                    String.Join(" > ", tmp),
                    System.Globalization.CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    FontSize,
                    Foreground);
                }
                else if (contextPath.Count == 1)
                {
                    formattedText = new FormattedText(
                    String.Join(" > ", contextPath),
                    System.Globalization.CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    FontSize,
                    Foreground);

                    formattedText.MaxTextWidth = (this.ActualWidth - this.Padding.Right - this.Padding.Left);
                    formattedText.MaxLineCount = 1;
                    formattedText.MaxTextHeight = formattedText.Height;

                    break;
                }
                else
                {
                    break;
                }
            }

            return formattedText;
        }
    }
}
