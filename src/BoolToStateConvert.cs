/*
 * Converts a bool to an int state for binding and back: a boxed true becomes 1, and anything else,
 * null included, becomes 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MCLiveCapture
{
    public class BoolToStateConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value == true)
                return 1;
            else
                return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boxed long or double 1 is not an int, so it gives false.
            if (value is int && (int)value == 1)
                return true;
            else
                return false;
        }
    }
}
