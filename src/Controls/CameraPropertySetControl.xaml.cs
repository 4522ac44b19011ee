/*
 * Code-behind that only loads the control's XAML layout and adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace MCLiveCapture.Controls
{
    public partial class CameraPropertySetControl : UserControl
    {
        public CameraPropertySetControl()
        {
            InitializeComponent();
        }
    }

}
