/*
 * Window base class that hooks native messages to control maximized and drag-resize sizes, and
 * that supplies drag, double-click and restore-on-drag behaviour for a custom title bar. Once the
 * native handle exists, the window adds itself to a static handle-to-window map and installs
 * WindowProc. The map lets WmGetMinMaxInfo reach the window's MinWidth and MinHeight from a raw
 * handle, and the entry is removed on Closed. WM_GETMINMAXINFO sets the maximized area from the
 * nearest monitor's working area, trimmed for an auto-hidden taskbar. WM_SIZING keeps drag-resizes
 * within MaxWidth and MaxHeight. The header handlers share mouseDelta, which is set on press, read
 * on move and cleared on release.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace MCLiveCapture.Controls
{
    public class CustomWindowBase : Window
    {
        /// <summary>
        /// Two-int point in the layout used inside MINMAXINFO.
        /// </summary>
        public struct POINT
        {
            public int x;
            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Declared as a class so that GetMonitorInfo receives a reference and fills it in place.
        /// cbSize is preset to the marshalled size, which the native call reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }

        public struct RECT
        {
            public int left, top, right, bottom;

            public int Width
            {
                get
                {
                    return Math.Abs(right - left);
                }
            }

            public int Height
            {
                get
                {
                    return bottom - top;
                }
            }

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc)
            {
                left = rcSrc.left;
                top = rcSrc.top;
                right = rcSrc.right;
                bottom = rcSrc.bottom;
            }

            public bool IsEmpty
            {
                get
                {
                    // A rectangle with zero or negative width or height counts as empty.
                    return left >= right || top >= bottom;
                }
            }

            public static readonly RECT Empty = new RECT();

            public override string ToString()
            {
                if (this == Empty)
                {
                    return "RECT {Empty}";
                }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }

            public override bool Equals(object obj)
            {
                if (!(obj is RECT))
                {
                    return false;
                }

                return (this == (RECT)obj);
            }

            /// <summary>Returns the HashCode for this RECT.</summary>
            public override int GetHashCode()
            {
                // Sums the four sides, so (0,0,10,10) and (10,10,0,0) share a hash code. Equality
                // still compares each side separately.
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }

            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom;
            }

            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }

        /// <summary>
        /// Read from and written back to the lParam of WM_GETMINMAXINFO with Marshal.PtrToStructure
        /// and StructureToPtr, so the field order must follow the native structure.
        /// </summary>
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        /// <summary>
        /// Layout used to read and rewrite the drag rectangle that WM_SIZING passes in lParam, in
        /// device pixels.
        /// </summary>
        private struct wRECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        #region Properties

        private static readonly DependencyProperty CanMaximizeProperty =
            DependencyProperty.Register("CanMaximize", typeof(bool), typeof(CustomWindowBase),
            new UIPropertyMetadata(true));

        /// <summary>
        /// Shared by all instances and keyed by native window handle. Dictionary.Add throws
        /// ArgumentException if the same handle is added twice.
        /// </summary>
        static Dictionary<IntPtr, CustomWindowBase> windows = new Dictionary<IntPtr, CustomWindowBase>();

        public static readonly DependencyProperty IsMaximizedProperty = DependencyProperty.Register("IsMaximized",
                typeof(bool), typeof(CustomWindowBase), new PropertyMetadata(false));
        #endregion

        private HwndSource m_HwndSource = null;

        #region Constructors

        /// <summary>
        /// Setup waits for SourceInitialized because the native handle, and with it the message
        /// hook, only exists from that point.
        /// </summary>
        public CustomWindowBase()
        {
            SourceInitialized += Window_SourceInitialized;

            Closed += WindowBase_Closed;

            StateChanged += Window_StateChanged;
        }
        #endregion

        #region Implementation

        public bool CanMaximize
        {
            get { return (bool)GetValue(CanMaximizeProperty); }
            set { SetValue(CanMaximizeProperty, value); }
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            // Registering before AddHook means every WM_GETMINMAXINFO the hook receives finds this
            // window in the map.
            windows.Add(handle, this);

            m_HwndSource = HwndSource.FromHwnd(handle);
            HwndSource.FromHwnd(handle).AddHook(WindowProc);

            // Seeds IsMaximized from the window's starting state. After that, Window_StateChanged
            // keeps it in step.
            IsMaximized = WindowState == WindowState.Maximized;
        }

        /// <summary>
        /// Returns zero for every message, and only handled tells WPF whether a message was
        /// consumed. An override that does not call this base loses both sizing behaviours.
        /// </summary>
        protected virtual IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(hwnd, lParam);
                    // Marked handled only after WmGetMinMaxInfo has written its values back into
                    // lParam.
                    handled = true;
                    break;

                case WM_EXITSIZEMOVE:
                    break;

                case WM_SIZING:
                    // m_HwndSource is set in Window_SourceInitialized just before the hook is
                    // installed. This check guards the DIP conversions below.
                    if (m_HwndSource != null)
                    {
                        wRECT rc = (wRECT)Marshal.PtrToStructure(lParam, typeof(wRECT));
                        // The proposed rectangle is in device pixels. Its size is converted to
                        // DIPs so that it can be compared with MaxWidth and MaxHeight.
                        Point wpfSize = m_HwndSource.CompositionTarget.TransformFromDevice.Transform(new Point(rc.Right - rc.Left, rc.Bottom - rc.Top));
                        Point size = wpfSize;

                        Point maxSize = new Point(this.MaxWidth, this.MaxHeight);
                        // MaxWidth defaults to infinity. A zero, negative or infinite limit leaves
                        // that dimension unclamped.
                        if (this.MaxWidth > 0 && !Double.IsInfinity(this.MaxWidth))
                        {
                            size.X = Math.Min(size.X, maxSize.X);
                        }
                        if (this.MaxHeight > 0 && !Double.IsInfinity(this.MaxHeight))
                        {
                            size.Y = Math.Min(size.Y, maxSize.Y);
                        }

                        // The excess is taken back to device pixels, the units of rc.
                        Point diff = m_HwndSource.CompositionTarget.TransformToDevice.Transform(new Point(wpfSize.X - size.X, wpfSize.Y - size.Y));
                        // The casts truncate toward zero, dropping any fractional pixel of excess.
                        // When the window is within both limits, diff is (0,0) and rc is written
                        // back unchanged.
                        int diffX = (int)diff.X;
                        int diffY = (int)diff.Y;

                        // wParam names the edge or corner being dragged, and only those edges
                        // move, so the opposite side stays put. At 96 DPI, with wpfSize.X 900 and
                        // size.X 800, diffX is 100 and a right-edge drag pulls Right in by 100.
                        switch ((int)wParam)
                        {
                            case WMSZ_LEFT:
                                rc.Left += diffX;
                                break;
                            case WMSZ_RIGHT:
                                rc.Right -= diffX;
                                break;
                            case WMSZ_TOP:
                                rc.Top += diffY;
                                break;
                            case WMSZ_BOTTOM:
                                rc.Bottom -= diffY;
                                break;
                            case WMSZ_TOPLEFT:
                                rc.Top += diffY;
                                rc.Left += diffX;
                                break;
                            case WMSZ_TOPRIGHT:
                                rc.Top += diffY;
                                rc.Right -= diffX;
                                break;
                            case WMSZ_BOTTOMLEFT:
                                rc.Bottom -= diffY;
                                rc.Left += diffX;
                                break;
                            case WMSZ_BOTTOMRIGHT:
                                rc.Bottom -= diffY;
                                rc.Right -= diffX;
                                break;
                        }
                        // handled stays false, so later processing of the message sees the
                        // rewritten rectangle.
                        Marshal.StructureToPtr(rc, lParam, true);
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        const int WM_GETMINMAXINFO = 0x0024;

        const int WM_EXITSIZEMOVE = 0x0232;

        const int WM_SIZING = 532;

        const int WM_WINDOWPOSCHANGING = 0x0046;

        const int WM_WINDOWPOSCHANGED = 0x0047;

        /// <summary>
        /// The last monitor info read by WmGetMinMaxInfo. It is kept so that a minimized window
        /// reuses the values from before it was minimized.
        /// </summary>
        MONITORINFO _monitorInfo;

        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Gets the window's monitor, or the nearest one when the window lies on none. If no
            // monitor is returned, mmi is written back exactly as the system supplied it.
            var monitor = MonitorFromWindow(hwnd, Screen.MONITOR_DEFAULTTONEAREST);

            if (monitor != System.IntPtr.Zero)
            {
                // Fresh monitor info is read unless the window is minimized and a cached copy
                // already exists.
                if ((WindowState != System.Windows.WindowState.Minimized) || (null == _monitorInfo))
                {
                    MONITORINFO monitorInfo = new MONITORINFO();

                    GetMonitorInfo(monitor, monitorInfo);
                    _monitorInfo = monitorInfo;
                }

                var rcWorkingArea = _monitorInfo.rcWork;
                var rcMonitorArea = _monitorInfo.rcMonitor;

                // Maximized position is the working area's offset from the monitor's origin, and
                // maximized size is the working area's size. For a 1920x1080 monitor at (0,0) with
                // a 40-pixel taskbar on top, rcWork is (0,40,1920,1080), which gives ptMaxPosition
                // (0,40) and ptMaxSize (1920,1040).
                mmi.ptMaxPosition.x = Math.Abs(rcWorkingArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkingArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkingArea.right - rcWorkingArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkingArea.bottom - rcWorkingArea.top);
                if (windows.ContainsKey(hwnd))
                {
                    // The DPI of the window's device context scales MinWidth and MinHeight, which
                    // are in DIPs, to device pixels. For example, MinWidth 400 at 144 DPI becomes
                    // 600.
                    System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(hwnd);
                    float dpiX = g.DpiX;
                    float dpiY = g.DpiY;
                    g.Dispose();

                    // Convert.ToInt16 rounds to the nearest integer and throws OverflowException
                    // for results outside the Int16 range.
                    mmi.ptMinTrackSize.x = System.Convert.ToInt16(windows[hwnd].MinWidth * (dpiX / 96));
                    mmi.ptMinTrackSize.y = System.Convert.ToInt16(windows[hwnd].MinHeight * (dpiY / 96));
                    // Vertical drag-resizing is capped at the working-area height in every state.
                    // The horizontal cap is set only while maximized; otherwise it keeps the value
                    // the system supplied.
                    mmi.ptMaxTrackSize.y = mmi.ptMaxSize.y;

                    if (WindowState == WindowState.Maximized)
                    {
                        mmi.ptMaxTrackSize.x = mmi.ptMaxSize.x;
                    }

                    // Runs after the maximum values are set, because it trims them by one pixel.
                    mmi = AdjustWorkingAreaForAutoHide(monitor, mmi);
                }
            }

            Marshal.StructureToPtr(mmi, lParam, true);
        }

        /// <summary>
        /// adjust avartar size if there is an autohided taskbar.
        /// </summary>
        private MINMAXINFO AdjustWorkingAreaForAutoHide(IntPtr monitor, MINMAXINFO mmi)
        {
            // Returns mmi unchanged when no taskbar window is found, when the taskbar is on
            // another monitor, when it is not auto-hide, or when its edge is not one of the four
            // known values.
            IntPtr windowHandle = Screen.FindWindow(Screen.TaskBarName, null);
            if (windowHandle == IntPtr.Zero)
            {
                return mmi;
            }

            IntPtr hmon = MonitorFromWindow(windowHandle, Screen.MONITOR_DEFAULTTONEAREST);
            if (!monitor.Equals(hmon))
            {
                return mmi;
            }

            var abd = new Screen.APPBARDATA();
            // SHAppBarMessage reads cbSize and hWnd. ABM_GETTASKBARPOS then fills abd.rc with the
            // taskbar rectangle, which GetEdge classifies.
            abd.cbSize = Marshal.SizeOf(abd);
            abd.hWnd = windowHandle;
            Screen.SHAppBarMessage((int)Screen.ABMsg.ABM_GETTASKBARPOS, ref abd);

            int uEdge = Screen.GetEdge(abd.rc);

            bool autoHide = Screen.IsAutoHide((Screen.AppBarStates)Screen.SHAppBarMessage((int)Screen.ABMsg.ABM_GETSTATE, ref abd));
            if (!autoHide)
            {
                return mmi;
            }

            // Takes one pixel off the maximized size and the track size on the side where the
            // auto-hidden taskbar sits. For the left and top edges, the maximized position also
            // moves inward by one pixel. With ptMaxSize.y at 1080 and a bottom taskbar, the window
            // maximizes to 1079 pixels high.
            switch (uEdge)
            {
                case (int)Screen.ABEdge.ABE_LEFT:
                    mmi.ptMaxPosition.x += 1;
                    mmi.ptMaxTrackSize.x -= 1;
                    mmi.ptMaxSize.x -= 1;
                    break;

                case (int)Screen.ABEdge.ABE_RIGHT:
                    mmi.ptMaxSize.x -= 1;
                    mmi.ptMaxTrackSize.x -= 1;
                    break;

                case (int)Screen.ABEdge.ABE_TOP:
                    mmi.ptMaxPosition.y += 1;
                    mmi.ptMaxTrackSize.y -= 1;
                    mmi.ptMaxSize.y -= 1;
                    break;

                case (int)Screen.ABEdge.ABE_BOTTOM:
                    mmi.ptMaxSize.y -= 1;
                    mmi.ptMaxTrackSize.y -= 1;
                    break;

                default:
                    return mmi;
            }
            return mmi;
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {
            // Each removal is followed at once by break, so the enumerator is never advanced after
            // the dictionary changes.
            foreach (KeyValuePair<IntPtr, CustomWindowBase> pair in windows)
            {
                if (pair.Value == this)
                {
                    windows.Remove(pair.Key);
                    break;
                }
            }
        }

        public bool IsMaximized
        {
            get { return (bool)GetValue(IsMaximizedProperty); }
            set { SetValue(IsMaximizedProperty, value); }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            IsMaximized = WindowState == WindowState.Maximized;
        }

        public void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles maximize only when CanMaximize is true. With CanMaximize
            // false, a double-click matches neither branch and does nothing.
            if (e.ClickCount > 1 && CanMaximize)
            {
                Maximize_Click(sender, new RoutedEventArgs());
            }
            else if (e.ClickCount == 1)
            {
                if (WindowState == System.Windows.WindowState.Maximized)
                {
                    // While maximized, a press only records the pointer. Restoring and dragging
                    // wait until Header_MouseMove sees enough movement.
                    mouseDelta = e.GetPosition(this);
                }
                else if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // DragMove is called only while the left button is down, because it throws
                    // InvalidOperationException otherwise.
                    DragMove();
                }
            }
        }

        public void Maximize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = (WindowState == System.Windows.WindowState.Maximized) ? System.Windows.WindowState.Normal : System.Windows.WindowState.Maximized;
        }

        public void Header_MouseMove(object sender, MouseEventArgs e)
        {
            // Acts only while maximized and after Header_MouseLeftButtonDown has recorded a press.
            // A press at exactly (0,0) looks the same as no press.
            if (((WindowState != WindowState.Maximized)) || ((mouseDelta.X == 0) && (mouseDelta.Y == 0)))
                return;

            var diff = e.GetPosition(this) - mouseDelta;
            // The movement must exceed the system drag threshold on at least one axis before the
            // window is restored.
            if (e.LeftButton == MouseButtonState.Pressed &&
               (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                TurnOffMaximizeAndCalcMousePos(e);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            }
        }

        private void TurnOffMaximizeAndCalcMousePos(MouseEventArgs e)
        {
            // ws holds the maximized width, captured before the state change shrinks ActualWidth
            // to the restored width.
            var ws = this.ActualWidth;
            this.Top = 0;
            WindowState = WindowState.Normal;
            Point relativePoint = e.GetPosition(this);

            // Centres the restored window on the pointer, kept within the old maximized width.
            // With ws 1920 and a restored width of 800, pointer X 1500 gives x 1100 and Left 1100.
            // Pointer X 1800 gives x 1400, which would run past 1920, so Left becomes 1120. A
            // negative x leaves Left at 0.
            var x = relativePoint.X - this.ActualWidth / 2;

            double l = 0;
            if (x > 0)
            {
                l = (x + this.ActualWidth) < ws ? x : ws - this.ActualWidth;
            }

            // When the pointer's screen X is beyond the primary screen's width, Left is shifted by
            // that width so the window lands past the primary screen.
            if (this.PointToScreen(new Point(relativePoint.X, 0)).X > SystemParameters.PrimaryScreenWidth)
                l = l + SystemParameters.PrimaryScreenWidth;

            this.Left = l;
        }

        public void Header_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing mouseDelta stops Header_MouseMove from restoring the window until the next
            // press while maximized.
            mouseDelta.X = mouseDelta.Y = 0;
        }

        private Point mouseDelta;
        #endregion



        /// <summary>
        /// Fills the caller's MONITORINFO in place. Its cbSize must already be set, which the
        /// class's field initializer does.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        /// <summary>
        /// The values wParam takes in WM_SIZING, naming the dragged edge or corner.
        /// </summary>
        internal const int
               WMSZ_BOTTOM = 6,
               WMSZ_BOTTOMLEFT = 7,
               WMSZ_BOTTOMRIGHT = 8,
               WMSZ_LEFT = 1,
               WMSZ_RIGHT = 2,
               WMSZ_TOP = 3,
               WMSZ_TOPLEFT = 4,
               WMSZ_TOPRIGHT = 5;
    }
}
