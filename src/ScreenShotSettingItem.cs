/*
 * Holds the capture rectangle for one screen-capture device, kept in a monitor's logical
 * coordinates. CaptureInfoChanged picks a mode from the device's handle: 0 means full screen, 1 a
 * custom region, and any other value a window tracked by a timer. Changes leave in two ways:
 * property notifications such as Rect and CanMove, and the SettingRectChagned delegate, which
 * sends a handle with the current rect. The item also relays MainModel's IsShowScreenShootRect
 * change as its own notification.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows.Forms;
using MCLiveCapture.Controls;

namespace MCLiveCapture
{
    class ScreenShotSettingItem : SettingItemBase
    {
        [DllImport("User32.dll")]
        public static extern bool GetWindowRect(IntPtr hwnd, ref CustomWindowBase.RECT rect);

        [DllImport("user32")]
        private static extern bool IsWindow(IntPtr hWnd);

        public delegate void OnSettingItemRectChanged(IntPtr handle, System.Windows.Rect rect);

        /// <summary>
        /// Handle values 0 and 1 serve as mode markers compared against the device handle; any
        /// other handle is treated as a window.
        /// </summary>
        public static readonly IntPtr FULLSCREEN_HANDLE = new IntPtr(0);
        public static readonly IntPtr CUSTOM_HANDLE = new IntPtr(1);

        /// <summary>
        /// The timer exists only in window-trace mode, and each Process method stops and drops it
        /// first, so at most one timer runs.
        /// </summary>
        private DispatcherTimer _traceTimer;
        private IntPtr _traceWnd = IntPtr.Zero;

        private System.Windows.Rect _rect = new System.Windows.Rect();
        private bool _isEnabled = false;
        private bool _canMove;
        private string _monitorName = string.Empty;

        public OnSettingItemRectChanged SettingRectChagned = null;
        private string _monitorSymbolName;

        public ScreenShotSettingItem(String name)
            : base(name)
        {
            // A weak subscription, so the shared model does not keep a replaced item alive.
            System.ComponentModel.PropertyChangedEventManager.AddHandler(MainModel.Instance, MainModel_PropertyChanged, "IsShowScreenShootRect");
        }
        ~ScreenShotSettingItem()
        {
            MainModel.Instance.PropertyChanged -= MainModel_PropertyChanged;
        }

        /// <summary>
        /// Re-raises the change so bindings to this item's IsShowScreenShootRect, which reads from
        /// the model, refresh.
        /// </summary>
        void MainModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsShowScreenShootRect")
                OnPropertyChanged("IsShowScreenShootRect");
        }

        public void UpdateCustomToDevice()
        {
            if (SettingRectChagned != null)
                SettingRectChagned(CUSTOM_HANDLE, _rect);
        }

        public void UpdateFullScreenToDevice()
        {
            if (SettingRectChagned != null)
                SettingRectChagned(FULLSCREEN_HANDLE, _rect);
        }

        public void CaptureInfoChanged(Camera device)
        {
            if (device.SetupInfo.Handle == FULLSCREEN_HANDLE)
                ProcessFullScreen(device.SetupInfo.Handle);
            else if (device.SetupInfo.Handle == CUSTOM_HANDLE)
                ProcessCustom(device.SetupInfo.Handle);
            else
                ProcessWindowTrace(device.SetupInfo.Handle);
        }

        /// <summary>
        /// Turns on dragging and starts polling the given window's rectangle.
        /// </summary>
        private void ProcessWindowTrace(IntPtr wndHandle)
        {
            if (_traceTimer != null)
            {
                _traceTimer.Stop();
                _traceTimer = null;
            }

            CanMove = true;

            _traceWnd = wndHandle;
            _traceTimer = new DispatcherTimer();
            // TimeSpan(long) takes 100 ns ticks, so 100,000 ticks is a 10 ms interval.
            _traceTimer.Interval = new TimeSpan(1000 * 100);
            _traceTimer.Tick += TraceWindowHandle;
            _traceTimer.Start();
        }
        /// <summary>
        /// Does nothing while the rectangle is hidden. Once the window is gone, it stops tracing
        /// and queues a report of the last rect under CUSTOM_HANDLE.
        /// </summary>
        private void TraceWindowHandle(object sender, EventArgs e)
        {
            if (IsShowScreenShootRect == false)
            {
                return;
            }
            if (IsWindow(_traceWnd) == false)
            {
                _traceTimer.Stop();
                _traceTimer = null;

                System.Windows.Application.Current.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    if (SettingRectChagned != null)
                        SettingRectChagned(CUSTOM_HANDLE, _rect);
                }));

            }
            else
            {
                CustomWindowBase.RECT rc = new CustomWindowBase.RECT();
                ScreenShotSettingItem.GetWindowRect(_traceWnd, ref rc);

                System.Windows.Application.Current.MainWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    // Converts physical to logical coordinates with rio = physical width / logical
                    // width. For a 3840-wide screen at X 3840 whose logical rect is 1920 wide at
                    // left 1920, rio is 2, and a window at 4000 maps to (4000-3840)/2+1920 = 2000.
                    var screens = System.Windows.Forms.Screen.AllScreens.ToList();
                    int index = MonitorManager.GetMonitorIndex(MonitorSymbolName);
                    // The screen index comes from MonitorSymbolName but the logical rect comes
                    // from MonitorName; if the index is out of range, Rect is left unchanged.
                    if (index >= 0 && screens != null && index < screens.Count)
                    {
                        System.Windows.Rect monitorRec = MonitorManager.GetMonitorLogicRec(MonitorName);
                        double rio = screens[index].Bounds.Width / monitorRec.Width;
                        double logicLeft = (rc.left - screens[index].Bounds.X) / rio + monitorRec.Left;
                        double logicTop = (rc.top - screens[index].Bounds.Y) / rio + monitorRec.Top;

                        Rect = new System.Windows.Rect(logicLeft, logicTop, rc.Width / rio, rc.Height / rio);
                    }
                }));
            }

        }

        /// <summary>
        /// Stops tracing, snaps Rect to the logical rectangle of MonitorName, and turns off
        /// dragging.
        /// </summary>
        private void ProcessFullScreen(IntPtr wndHandle)
        {
            if (_traceTimer != null)
            {
                _traceTimer.Stop();
                _traceTimer = null;
            }
            _traceWnd = wndHandle;

            // Full screen has a fixed rectangle, the monitor's, that the user cannot drag.
            Rect = MonitorManager.GetMonitorLogicRec(MonitorName);
            CanMove = false;
        }

        /// <summary>
        /// Stops tracing but keeps the current rect and allows dragging.
        /// </summary>
        private void ProcessCustom(IntPtr wndHandle)
        {
            if (_traceTimer != null)
            {
                _traceTimer.Stop();
                _traceTimer = null;
            }
            _traceWnd = wndHandle;

            CanMove = true;
        }

        /// <summary>
        /// Raises a change named CustomSelect as a signal; this class stores no value under that
        /// name.
        /// </summary>
        public void CustomSelectMode()
        {
            OnPropertyChanged("CustomSelect");
        }

        /// <summary>
        /// Notifies only on a real change, so timer ticks that find the same rectangle raise
        /// nothing.
        /// </summary>
        public System.Windows.Rect Rect
        {
            get
            {
                return _rect;
            }
            set
            {
                if (_rect != value)
                {
                    _rect = value;
                    OnPropertyChanged("Rect");
                }
            }
        }

        /// <summary>
        /// Read-only pass-through to MainModel; MainModel_PropertyChanged raises its change
        /// notification.
        /// </summary>
        public bool IsShowScreenShootRect
        {
            get
            {
                return MainModel.Instance.IsShowScreenShootRect;
            }
        }

        /// <summary>
        /// Unlike the other setters, this one notifies on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool CanMove
        {
            get
            {
                return _canMove;
            }
            set
            {
                _canMove = value;
                OnPropertyChanged("CanMove");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Used only to find the index in Screen.AllScreens, while MonitorName selects the logical
        /// rectangle.
        /// </summary>
        public string MonitorSymbolName { get => _monitorSymbolName; set { if (_monitorSymbolName != value) { _monitorSymbolName = value; OnPropertyChanged("MonitorSymbolName"); } } }
        public string MonitorName
        {
            get
            {
                return _monitorName;
            }
            set
            {
                if (_monitorName != value)
                {
                    _monitorName = value;
                    OnPropertyChanged("MonitorName");
                }
            }
        }
    }
}
