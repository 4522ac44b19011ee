/*
 * Code-behind for a latency setting view whose detect button forwards a "DetectButtonClicked"
 * notification to the LatencyItem bound as DataContext.
 */
using System.Windows;
using System.Windows.Controls;
namespace MCLiveCapture
{
    /// <summary>
    /// LatencySettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class LatencySettingControl : UserControl
    {
        public LatencySettingControl()
        {
            InitializeComponent();
        }

        private void DetectButton_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LatencyItem).Notify("DetectButtonClicked");
        }
    }
}
