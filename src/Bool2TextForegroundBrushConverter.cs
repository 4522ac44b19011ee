/*
 * Chooses the foreground brush for a camera name from a bool binding value, looking both brushes
 * up in the application resources. True gives the selected brush, while false, null or any other
 * type gives the default brush. Only the forward direction is supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MCLiveCapture 
{
    public class Bool2TextForegroundBrushConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            if (!(value is bool)) 
            {
                return Application.Current.FindResource("Skin02_CameraNameDefaultForeground_Brush") as SolidColorBrush;
            }
            else if ((bool)value) 
            {
                return Application.Current.FindResource("Skin02_CameraNameSelectForeground_Brush") as SolidColorBrush;
            }
            else
                return Application.Current.FindResource("Skin02_CameraNameDefaultForeground_Brush") as SolidColorBrush;
        }
        
        /// <summary>
        /// Two-way bindings that write back end up throwing here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            throw new NotSupportedException();
        }
    }
}
