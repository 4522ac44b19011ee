/*
 * Code-behind that shows the width and height of the bound ScreenShotSettingItem's Rect in two
 * text boxes and turns edits to them into a new Rect. Edits are committed when a box loses
 * keyboard focus, and Return moves focus on to force that commit. The new size is clamped to a
 * minimum and to Settings.Instance.TotalRect, optionally scaled with its aspect ratio kept
 * (AysnLockState nonzero), kept centred on the old rect, then shifted back inside TotalRect. The
 * control listens to the item's PropertyChanged so that any Rect change refreshes the boxes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace MCLiveCapture
{
    /// <summary>
    /// ScreenShotControl.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenShotControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        public ScreenShotControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 0 means width and height are edited independently; any other value makes an edit scale
        /// both dimensions together.
        /// </summary>
        private int _aysnLockState = 0;

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handlers before adding them keeps Loaded, which can fire more than
            // once, from subscribing twice.
            this.DataContextChanged -= OnDataContextChanged;
            this.DataContextChanged += OnDataContextChanged;
            // Restores the persisted lock state; the setter only writes it back if it differs from
            // the current value.
            this.AysnLockState = ConfigureUtils.GetSelectAreaAysn();

            ScreenShotSettingItem item = this.DataContext as ScreenShotSettingItem;
            if (item != null)
            {
                item.PropertyChanged -= OnDataContextPropertyChanged;
                item.PropertyChanged += OnDataContextPropertyChanged;
            }
            ResetText();
        }

        /// <summary>
        /// Moves the Rect subscription from the old item to the new one so that a replaced
        /// DataContext no longer drives this control.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ScreenShotSettingItem item = e.OldValue as ScreenShotSettingItem;
            if (item != null)
            {
                item.PropertyChanged -= OnDataContextPropertyChanged;
            }
            item = e.NewValue as ScreenShotSettingItem;
            if (item != null)
            {
                item.PropertyChanged += OnDataContextPropertyChanged;
            }
        }

        public void OnDataContextPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Rect")
            {
                this.ResetText();
            }  
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer, with halves going to the even neighbour,
        /// so 400.5 shows as 400.
        /// </summary>
        private void ResetText()
        {
            ScreenShotSettingItem item = this.DataContext as ScreenShotSettingItem;
            if (item == null)
            {
                return;
            }

            WidthText.Text = Convert.ToInt32(item.Rect.Width).ToString();
            HeightText.Text = Convert.ToInt32(item.Rect.Height).ToString();
        }

        private void ScreenShotClick(object sender, RoutedEventArgs e)
        {
            ScreenShotWindow.ShowWindow(this.DataContext);
        }

        public void OnKeyUp(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }
            // Moving focus away raises the lost-focus handler, which is where the typed value is
            // applied.
            if (e.Key == Key.Return)
            {
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            }
        }
        private void OnLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            try
            {
                ScreenShotSettingItem item = this.DataContext as ScreenShotSettingItem;

                if (item == null)
                {
                    return;
                }


                // Lower size bounds are fixed; upper bounds are the size of the whole capture
                // area.
                double minWidth = 160, minHeight = 120,
                    maxWidth = Settings.Instance.TotalRect.Width, maxHeight = Settings.Instance.TotalRect.Height;

                Rect rect = new Rect();
                if (textBox.Name == "WidthText")
                {
                    rect = this.DealWidthChanged(item, minWidth, minHeight, maxWidth, maxHeight);
                }
                else if (textBox.Name == "HeightText")
                {
                    rect = this.DealHeightChanged(item, minWidth, minHeight, maxWidth, maxHeight);
                }
                // Clamping the size first means the rect fits inside TotalRect, so these shifts
                // only move it back inside without resizing it.
                DealRect(ref rect);
                // If clamping and shifting give back the unchanged rect, no property change will
                // fire, so the boxes are reset here to undo the user's out-of-range text.
                if (rect == item.Rect)
                {
                    this.ResetText();
                }
                else
                {
                    // Setting Rect raises PropertyChanged, which calls ResetText to show the final
                    // clamped values.
                    item.Rect = rect;
                    item.UpdateCustomToDevice();
                }
            }
            catch
            {
                this.ResetText();
            }
        }

        /// <summary>
        /// Shifts the rect horizontally and then vertically so that it lies within TotalRect; the
        /// right and bottom checks win if the rect is wider or taller than TotalRect.
        /// </summary>
        private void DealRect(ref Rect rect)
        {
            if (rect.Left < Settings.Instance.TotalRect.Left)
            {
                rect.Offset(Settings.Instance.TotalRect.Left - rect.Left, 0);
            }
            if (rect.Right > Settings.Instance.TotalRect.Right)
            {
                rect.Offset(Settings.Instance.TotalRect.Right - rect.Right, 0);
            }
            if (rect.Top < Settings.Instance.TotalRect.Top)
            {
                rect.Offset(0, Settings.Instance.TotalRect.Top - rect.Top);
            }
            if (rect.Bottom > Settings.Instance.TotalRect.Bottom)
            {
                rect.Offset(0, Settings.Instance.TotalRect.Bottom- rect.Bottom);
            }
        }

        private Rect DealWidthChanged(ScreenShotSettingItem item, double minWidth, double minHeight, double maxWidth, double maxHeight)
        {
            double widthValue = Convert.ToDouble(WidthText.Text);
            widthValue = (widthValue > maxWidth) ? maxWidth : widthValue;
            widthValue = (widthValue < minWidth) ? minWidth : widthValue;


            Rect rect = new Rect();
            // Without the lock, or with a zero width that cannot give a ratio, only the width
            // changes and the rect stays centred horizontally.
            if (_aysnLockState == 0||item.Rect.Width == 0)
            {
                rect = new Rect((item.Rect.Left + item.Rect.Right) / 2 - widthValue / 2, item.Rect.Top, widthValue, item.Rect.Height);
            }
            else
            {
                var maxRatio = maxHeight / item.Rect.Height;
                var minRatio = minHeight / item.Rect.Height;
                // The scale factor is limited so that the derived height stays between minHeight
                // and maxHeight. Example: a 400x300 rect, 800 typed and a 1920x1080 area give
                // ratios 3.6 max, 0.4 min and 2 requested, so the result is 800x600.
                var scaleRatio = Math.Min(maxRatio, Math.Max(minRatio, widthValue / item.Rect.Width));

                widthValue = item.Rect.Width * scaleRatio;
                double heightValue = item.Rect.Height / item.Rect.Width * widthValue;
                // Both dimensions grow about the old centre; for the example above at left 100 and
                // top 100, the new left is 300 - 400 = -100 and the new top is 250 - 300 = -50,
                // which DealRect then shifts back inside.
                rect = new Rect((item.Rect.Left + item.Rect.Right) / 2 - widthValue / 2,
                    (item.Rect.Top+item.Rect.Bottom)/2 - heightValue / 2, widthValue, heightValue);
            }
            return rect;
        }

        private Rect DealHeightChanged(ScreenShotSettingItem item, double minWidth, double minHeight, double maxWidth, double maxHeight)
        {
            double heightValue = Convert.ToDouble(HeightText.Text);
            heightValue = (heightValue > maxHeight) ? maxHeight : heightValue;
            heightValue = (heightValue < minHeight) ? minHeight : heightValue;


            Rect rect = new Rect();

            // Mirrors the width case: without the lock, or with a zero height, only the height
            // changes and the rect stays centred vertically.
            if (_aysnLockState == 0 || item.Rect.Height == 0)
            {
                rect = new Rect(item.Rect.Left, (item.Rect.Top + item.Rect.Bottom) / 2 - heightValue / 2, item.Rect.Width, heightValue);
            }
            else
            {
                var maxRatio = maxWidth / item.Rect.Width;
                var minRatio = minWidth / item.Rect.Width;
                // Here the ratio is bounded so that the derived width stays between minWidth and
                // maxWidth.
                var scaleRatio = Math.Min(maxRatio, Math.Max(minRatio, heightValue / item.Rect.Height));

                heightValue = item.Rect.Height * scaleRatio;
                double widthValue = item.Rect.Width / item.Rect.Height * heightValue;
                rect = new Rect((item.Rect.Left + item.Rect.Right) / 2 - widthValue / 2,
                    (item.Rect.Top + item.Rect.Bottom) / 2 - heightValue / 2, widthValue, heightValue);
            }
            return rect;
        }

        private void AysnLockClick(object sender, RoutedEventArgs e)
        {
            // Toggles between 0 and 1; through the setter, the new value is persisted and
            // announced.
            AysnLockState = 1 - AysnLockState;
        }

        public int AysnLockState
        {
            get
            {
                return _aysnLockState;
            }
            set
            {
                // Only a real change is persisted and notified, so assigning the current value
                // does nothing.
                if (_aysnLockState != value)
                {
                    _aysnLockState = value;
                    ConfigureUtils.SetSelectAreaAysn(_aysnLockState);
                    this.OnPropertyChanged("AysnLockState");
                }
            }
        }
    }
}
