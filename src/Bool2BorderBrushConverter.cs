/*
 * Maps a bool selection flag to a border brush from the application resources. True picks the
 * selected-camera brush; false or any non-bool value picks the default one. Conversion is one-way
 * only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MCLiveCapture 
{
    public class Bool2BorderBrushConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            // A null or non-bool binding value falls back to the default brush.
            if (!(value is bool)) 
            {
                return Application.Current.FindResource("Skin02_CameraDefaultBorder_Brush") as SolidColorBrush;
            }
            else if ((bool)value) 
            {
                return Application.Current.FindResource("Skin02_CameraSelectBorder_Brush") as SolidColorBrush;
            }
            else
                return Application.Current.FindResource("Skin02_CameraDefaultBorder_Brush") as SolidColorBrush;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            throw new NotSupportedException();
        }
    }
}
