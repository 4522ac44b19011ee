/*
 * Code-behind for a settings control that relays its button click to the bound ComboSettingItem as
 * an "EndButtonClick" notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MCLiveCapture
{
    /// <summary>
    /// ComboSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class ComboSettingControl : UserControl
    {
        public ComboSettingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Empty and virtual, so it does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void ComboxDroppedDown(object sender, EventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ComboSettingItem item = this.DataContext as ComboSettingItem;
            if (item == null) return;
            item.Notify("EndButtonClick");
        }
    }
}
