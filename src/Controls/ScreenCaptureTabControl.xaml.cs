/*
 * Keeps a list of tabs in step with the Devices collection of a
 * MCLiveCaptureDeviceInfo_ScreenCapture DataContext, and handles the add and delete buttons.
 * DataContextChanged and the first Loaded event attach Info_PropertyChanged, which rebuilds the
 * list through RefreshContent whenever the info reports a "Devices" change. RefreshContent reuses
 * existing ScreenCaptureItem objects by position, then UpdateProperty sets whether a page may be
 * deleted. The buttons ask CaptureManager to add or remove a capture instead of editing the tabs
 * directly.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MCLiveCapture.Controls
{
    /// <summary>
    /// ScreenCaptureTabControl.xaml
    /// </summary>
    public partial class ScreenCaptureTabControl : UserControl
    {
        private bool _isLoaded = false;

        /// <summary>
        /// Exposed as Tabs; items are reused rather than recreated, so an existing tab keeps its
        /// ScreenPropertySetControl.
        /// </summary>
        private ObservableCollection<ScreenCaptureItem> _items = new ObservableCollection<ScreenCaptureItem>();
        public int SelectedIndex
        {
            get { return tabControl.SelectedIndex; }
        }


        public ScreenCaptureTabControl()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
            this.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MCLiveCaptureDeviceInfo_ScreenCapture info = e.OldValue as MCLiveCaptureDeviceInfo_ScreenCapture;
            if (info != null)
            {
                // Detaching from the old info stops a replaced DataContext from still driving this
                // control's tabs.
                info.PropertyChanged -= Info_PropertyChanged;
            }

            info = e.NewValue as MCLiveCaptureDeviceInfo_ScreenCapture;
            if (info != null)
                info.PropertyChanged += Info_PropertyChanged;
            RefreshContent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once, and this flag limits the setup to the first
            // time.
            if (_isLoaded)
                return;
            _isLoaded = true;
            MCLiveCaptureDeviceInfo_ScreenCapture info = this.DataContext as MCLiveCaptureDeviceInfo_ScreenCapture;
            if (info != null)
            {
                // Removing the handler before adding it keeps a single subscription when
                // OnDataContextChanged has already attached it.
                info.PropertyChanged -= Info_PropertyChanged;
                info.PropertyChanged += Info_PropertyChanged;
            }
            RefreshContent();
        }

        private void Info_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Devices")
            {
                RefreshContent();
            }
        }

        private void RefreshContent()
        {
            MCLiveCaptureDeviceInfo_ScreenCapture info = this.DataContext as MCLiveCaptureDeviceInfo_ScreenCapture;
            if (info == null || info.Devices == null || info.Devices.Count == 0)
            {
                _items.Clear();
                return;
            }

            // Item i is refreshed with device i; with 3 items and 2 devices, items 0 and 1 are
            // refreshed and the loop below removes the item at index 2.
            for (int i = 0; i < info.Devices.Count; i++)
            {
                if (_items.Count > i)
                {
                    _items[i].Refresh(info.Devices[i], i);
                }
                else
                {
                    ScreenCaptureItem item = new ScreenCaptureItem();
                    item.Refresh(info.Devices[i], i);
                    _items.Add(item);
                }
            }

            // Removing at index Devices.Count drops trailing items one by one until the two counts
            // match.
            while (_items.Count > info.Devices.Count)
                _items.RemoveAt(info.Devices.Count);

            UpdateProperty();
        }



        /// <summary>
        /// Defaults to true; UpdateProperty also sets it to true on each non-empty refresh.
        /// </summary>
        public static readonly DependencyProperty CanAddPageProperty =
            DependencyProperty.Register("CanAddPage", typeof(bool), typeof(ScreenCaptureTabControl), new PropertyMetadata(true));
        public bool CanAddPage
        {
            get { return (bool)GetValue(CanAddPageProperty); }
            set { SetValue(CanAddPageProperty, value); }
        }

        public static readonly DependencyProperty CanDeletePageProperty =
            DependencyProperty.Register("CanDeletePage", typeof(bool), typeof(ScreenCaptureTabControl), new PropertyMetadata(false));
        public bool CanDeletePage
        {
            get { return (bool)GetValue(CanDeletePageProperty); }
            set { SetValue(CanDeletePageProperty, value); }
        }


        public ObservableCollection<ScreenCaptureItem> Tabs
        {
            get { return _items; }
        }

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            MCLiveCaptureDeviceInfo_ScreenCapture info = this.DataContext as MCLiveCaptureDeviceInfo_ScreenCapture;
            if (info == null || info.Devices == null || info.Devices.Count == 0)
                return;


            // _items is not touched here; tabs change only through RefreshContent.
            Capture.ScreenCaptureInfo capInfo = Capture.CaptureManager.GetScreenCaptureInfo(info.Devices[0].ID);

            Capture.CaptureManager.AddScreenCapture(capInfo.MonitorName, capInfo.MonitorSymbolName);

        }
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            MCLiveCaptureDeviceInfo_ScreenCapture info = this.DataContext as MCLiveCaptureDeviceInfo_ScreenCapture;
            if (info == null || info.Devices == null || info.Devices.Count == 0)
                return;
            // Skips when the selected tab index has no matching device entry.
            if (info.Devices.Count <= tabControl.SelectedIndex)
                return;

            Capture.CaptureManager.DeleteScreenCapture(info.Devices[tabControl.SelectedIndex].ID);
        }

        private void UpdateProperty()
        {
            // At least one page stays, as a new page copies the first one's monitor.
            CanAddPage = true;
            CanDeletePage = _items.Count > 1;
        }
    }
}
