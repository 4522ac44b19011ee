/*
 * A ComboBox that mirrors the selected AudioItem's EnableAudioIcon flag into its bindable
 * AudioIconEnable dependency property. AudioItem pairs a display name with that flag, which
 * defaults to true when not given.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MCLiveCapture.Controls
{
    public partial class AudioControlCombobox : ComboBox
    {
        /// <summary>
        /// Stays false until a selected AudioItem supplies a value.
        /// </summary>
        public static readonly DependencyProperty AudioIconEnableProperty = DependencyProperty.Register("AudioIconEnable", typeof(bool), typeof(AudioControlCombobox), new PropertyMetadata(false));
        public bool AudioIconEnable
        {
            get { return (bool)GetValue(AudioIconEnableProperty); }
            set { SetValue(AudioIconEnableProperty, value); }
        }
        public AudioControlCombobox()
        {
            InitializeComponent();
        }

        private void _this_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The bounds check skips the case where SelectedIndex is -1 because nothing is
            // selected. An item that is not an AudioItem leaves AudioIconEnable at its last value.
            if (this.Items != null && this.SelectedIndex >= 0 && this.SelectedIndex < Items.Count)
            {
                if (Items[SelectedIndex] is AudioItem item)
                {
                    AudioIconEnable = item.EnableAudioIcon;
                }
            }
        }
    }

    public class AudioItem
    {
        public AudioItem(string name, bool enableaudioicon = true)
        {
            AudioItemName = name;
            EnableAudioIcon = enableaudioicon;
        }
        public string AudioItemName { get; set; }
        public bool EnableAudioIcon { get; set; }
    }
}
