/*
 * Turns a boolean binding value into a solid brush for WPF text, so views change colour without
 * code-behind. The converter parameter is split on colons into one or two colour names; the first
 * is used for false, and the second, if present, for true. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace brataza.Converters
{
    /// <summary>
    /// This class is used for binding value change to foreground and do not need to add code in view code behind.
    /// ConverterParameter must be &lt;normal color string&gt;[:&lt;checked color string&gt;]
    /// </summary>
    public class BoolToForegroundConverter : IValueConverter
    {
        private static BrushConverter converter = new BrushConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = (parameter as string).Split(":".ToArray(), StringSplitOptions.RemoveEmptyEntries);
            // Three or more colour names, no colour at all, or a null value all make the converter
            // return null instead of a brush.
            if ((color.Length != 1 && color.Length != 2) || value == null)
            {
                return null;
            }
            var brush = new SolidColorBrush();
            if ((bool)value)
            {
                // With parameter "Gray:Red" a true value paints Red and false paints Gray; with
                // "Gray" alone both states paint Gray.
                brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color.Length > 1 ? color[1] : color[0]));
            }
            else
            {
                brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color[0]));
            }
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
