/*
 * Code-behind for a settings dialog window built on a shared base window; its one handler closes
 * the dialog as accepted.
 */
using System.Windows;
using System.Windows.Controls;
using MCLiveCapture.Controls;
using Microsoft.Win32;

namespace MCLiveCapture
{
    /// <summary>
    /// SetupDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetupDialog : MCLiveCapture.Controls.BaseWindow
    {
        public SetupDialog()
        {
            InitializeComponent();
        }
        #region Event handlers

        void OK_Click(object sender, RoutedEventArgs e)
        {
            // A ShowDialog caller receives true as the result.
            this.DialogResult = true;
            Close();
        }
    #endregion
    }
}
