/*
 * Popup that edits a Camera's latency through a combo box. Each time it opens, InitPopup fills
 * LatencyItems once with fixed steps and selects the entry equal to the camera's current latency.
 * Picking an entry writes that value back with SetLatency.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace MCLiveCapture.Controls
{
    /// <summary>
    /// ScreenSettingPopup.xaml
    /// </summary>
    public partial class ScreenSettingPopup : Popup
    {
        public ScreenSettingPopup()
            :base()
        {
            InitializeComponent();
        }
        public static readonly DependencyProperty TitleNameProeprty =
            DependencyProperty.Register("TitleName", typeof(string), typeof(ScreenSettingPopup), new PropertyMetadata(""));
        public string TitleName
        {
            get { return (string)GetValue(TitleNameProeprty); }
            set { SetValue(TitleNameProeprty, value); }
        }

        public static readonly DependencyProperty LatencyItemsProperty =
            DependencyProperty.Register("LatencyItems", typeof(List<int>), typeof(ScreenSettingPopup), new PropertyMetadata(null));
        public List<int> LatencyItems
        {
            get { return (List<int>)GetValue(LatencyItemsProperty); }
            set { SetValue(LatencyItemsProperty, value); }
        }

        private void backgroundBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps the mouse-down from bubbling further up the element
            // tree.
            e.Handled = true;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Camera device = DataContext as Camera;
            if (device == null)
                return;

            // An index of -1 means nothing is selected, so there is no latency to apply.
            if (latencyCombobox.SelectedIndex == -1)
                return;

            device.SetLatency(LatencyItems[latencyCombobox.SelectedIndex]);
        }


        private void Popup_Opened(object sender, EventArgs e)
        {
            InitPopup(DataContext as Camera);
        }

        private void InitComboxItems()
        {
            // A list that is already set, including one assigned from outside, is kept as it is.
            if (LatencyItems != null)
                return;

            int nStep = 30;
            List<int> items = new List<int>();
            // Eleven steps of 30 give 0, 30, 60 and so on up to 300.
            for (int i = 0; i < 11; i++)
            {
                items.Add(nStep * i);
            }

            LatencyItems = items;
        }
        private void InitComboboxSelectIndex(Camera device)
        {
            if (device == null)
                return;
            int nLatency = device.GetLatency();

            // Clearing first leaves no selection when the camera's latency is not in the list; a
            // latency of 90 selects index 3.
            latencyCombobox.SelectedIndex = -1;
            for (int i = 0; i < LatencyItems.Count; i++)
            {
                if (nLatency == LatencyItems[i])
                    latencyCombobox.SelectedIndex = i;
            }
        }

        private void InitPopup(Camera device)
        {
            // Without a Camera DataContext, the combo box is left unfilled and unselected.
            if(device== null)
                return;
                
            InitComboxItems();
            InitComboboxSelectIndex(device);
        }
    }
}
