/*
 * Code-behind for a text setting control that lets the Enter key move on to the next field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace MCLiveCapture
{
    /// <summary>
    /// Interaction logic for TextSettingControl.xaml
    /// </summary>
    public partial class TextSettingControl : System.Windows.Controls.UserControl
    {
        public TextSettingControl()
        {
            InitializeComponent();
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter acts like a downward Tab, moving keyboard focus to the next element below.
            if (e.Key == Key.Return)
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
        }
    }

}
