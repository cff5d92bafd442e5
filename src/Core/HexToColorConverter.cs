/*
 * Turns a color string from a binding into a WPF Brush; the result is a Brush, not a Color. The
 * conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace winBundle.Core
{
    public class HexToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string hex)
            {
                // For example, "#FF0000" becomes a solid red brush. A string that BrushConverter
                // cannot parse makes this throw.
                return new BrushConverter().ConvertFrom(hex);
            }
            // Non-string values, including null, produce null, which leaves the bound property
            // without a brush.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
