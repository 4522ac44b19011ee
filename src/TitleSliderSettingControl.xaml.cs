/*
 * Code-behind for a numeric setting bound to a TitleSliderSettingItem. The auto button flips the
 * item's auto state and recomputes drag permission, while the text box accepts only digits and
 * minus signs and pushes each parsable value into CurValue. When the box loses focus or the
 * control unloads, unparsable text is replaced by the current value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCLiveCapture
{
    /// <summary>
    /// TitleSliderSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class TitleSliderSettingControl : UserControl
    {
        public TitleSliderSettingControl()
        {
            InitializeComponent();
        }

        private void OnAutoClick(object sender, RoutedEventArgs e)
        {
            TitleSliderSettingItem item = this.DataContext as TitleSliderSettingItem;
            if (item == null)
                return;

            if (item.CanAuto)
                item.AutoButtonState = item.AutoButtonState == 1 ? 2 : 1;

            // Dragging is allowed only when the state is not 2 and the item permits dragging, and
            // this is recomputed even when CanAuto is false.
            if (item.AutoButtonState != 2 && item.CanDrag)
                item.DragEnable = true;
            else
                item.DragEnable = false;
        }

        private void TextValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text))
            {
                e.Handled = true;
                return;
            }
            string text = e.Text;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                // A '-' is accepted at any position, so text such as "1-2" can be typed and then
                // fails to parse later.
                if (!Char.IsDigit(ch) && ch != '-')
                {
                    e.Handled = true;
                    break;
                }
            }
        }

        private void TextValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Parse failures, and a DataContext that is not the item, end in the empty catch,
                // so half-typed text such as "-" leaves CurValue unchanged.
                int value = Convert.ToInt32(TextValue.Text);
                (this.DataContext as TitleSliderSettingItem).CurValue = value;
            }
            catch (Exception ex)
            {
            }
        }

        private void UpdateValue()
        {
            try
            {
                int value = Convert.ToInt32(TextValue.Text);
                (this.DataContext as TitleSliderSettingItem).CurValue = value;
            }
            catch (Exception ex)
            {
                if (this.DataContext != null && this.DataContext is TitleSliderSettingItem)
                {
                    TextValue.Text = (this.DataContext as TitleSliderSettingItem).CurValue.ToString();
                }
            }
        }

        private void TextValue_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateValue();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UpdateValue();
        }
    }
}
