/*
 * Code-behind for a check box control that marks its click handled so the routed event travels no
 * further up the element tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace MCLiveCapture
{
    /// <summary>
    /// NormalCheckBoxControl.xaml 的交互逻辑
    /// </summary>
    public partial class NormalCheckBoxControl : UserControl
    {
        public NormalCheckBoxControl()
        {
            InitializeComponent();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }
    }
}
