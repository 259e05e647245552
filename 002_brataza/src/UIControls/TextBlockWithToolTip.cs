using System;
using System.Windows;
using System.Windows.Controls;

namespace brataza.UIControls
{
    public class TextBlockWithToolTip : TextBlock
    {
        static TextBlockWithToolTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
               typeof(TextBlockWithToolTip), new FrameworkPropertyMetadata(typeof(TextBlockWithToolTip)));
        }

        public TextBlockWithToolTip()
            : base()
        {
            this.ToolTipOpening += TextBlockWithToolTip_ToolTipOpening;
        }

        void TextBlockWithToolTip_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                textBlock.Measure(new Size(Double.MaxValue, Double.MaxValue));
                if (textBlock.ActualWidth >= textBlock.DesiredSize.Width)
                {
                    e.Handled = true;
                }
            }
        }
    }
}
