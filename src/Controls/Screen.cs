/*
 * Describes one display monitor by its native handle, with bounds and working area in both device
 * pixels and WPF device-independent units, plus static lookups from a point, rectangle, visual or
 * window handle. The static constructor records once whether multiple monitors are supported and
 * reads the system DPI from the desktop device context. Every DIP-pixel conversion in the class
 * uses those two stored DPI values. Without multi-monitor support, every lookup yields the
 * PRIMARY_MONITOR sentinel, which the constructor turns into the full screen size. The taskbar
 * helpers are shared by GetVirtualWorkArea and by CustomWindowBase.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace MCLiveCapture.Controls
{
    public class Screen
    {
        private static bool s_MultiMonitorSupport;

        private static int s_DpiX;

        private static int s_DpiY;

        /// <summary>
        /// Sentinel handle passed to the constructor on the single-monitor path. It is only
        /// compared and is never passed to a native call.
        /// </summary>
        public const int PRIMARY_MONITOR = unchecked((int)0xBAADF00D);

        public const int MONITOR_DEFAULTTOPRIMARY = 0x00000001;

        public const int MONITOR_DEFAULTTONEAREST = 0x00000002;
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(POINT pt, int dwFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromRect(ref RECT rect, int dwFlags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(
            HandleRef hmonitor,
            [In, Out]
            MONITORINFOEX monitorInfo);

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        [DllImport("User32.dll")]
        private static extern IntPtr GetDC(HandleRef hWnd);

        [DllImport("User32.dll")]
        private static extern int ReleaseDC(HandleRef hWnd, HandleRef hDC);

        [DllImport("GDI32.dll")]
        private static extern int GetDeviceCaps(HandleRef hDC, int nIndex);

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

        #region static methodshelpers

        static Screen()
        {
            // A nonzero result turns on multi-monitor support, which decides whether the lookups
            // below query Win32 or fall back to the primary screen.
            s_MultiMonitorSupport = GetSystemMetrics(80) != 0;
            // DPI is read once here, so no conversion in this class sees a later change to the
            // system DPI.
            InitDpi();
        }

        public static Screen FromPoint(Point point)
        {
            // The DIP point is scaled to device pixels with the system DPI before the lookup. At
            // 144 DPI, (100,200) becomes (150,300).
            return FromPixelPoint(ConvertToDevicePixels(point));
        }

        public static Screen FromPixelPoint(Point point)
        {
            if (s_MultiMonitorSupport)
            {
                // Coordinates are truncated to whole pixels. A point that lies on no monitor maps
                // to the nearest one.
                return new Screen(MonitorFromPoint(new POINT((int)point.X, (int)point.Y),
                                                  MONITOR_DEFAULTTONEAREST));
            }
            else
            {
                return new Screen((IntPtr)PRIMARY_MONITOR);
            }
        }

        public static Screen FromRect(Rect rect)
        {
            return FromPixelRect(ConvertToDevicePixels(rect));
        }

        public static Screen FromPixelRect(Rect rect)
        {
            if (s_MultiMonitorSupport)
            {
                // The rectangle's edges are truncated into the native layout. MonitorFromRect
                // picks the monitor with the largest overlap, or the nearest one when nothing
                // overlaps.
                RECT rc = new RECT();
                rc.Left = (int)rect.Left;
                rc.Top = (int)rect.Top;
                rc.Right = (int)rect.Right;
                rc.Bottom = (int)rect.Bottom;
                return new Screen(MonitorFromRect(ref rc, MONITOR_DEFAULTTONEAREST));
            }
            else
            {
                return new Screen((IntPtr)PRIMARY_MONITOR);
            }
        }

        public static Screen FromVisual(Visual visual)
        {
            // The cast throws InvalidCastException when the visual's source is not an HwndSource.
            // A visual with no source returns null.
            var hwndSource = (HwndSource)PresentationSource.FromVisual(visual);
            if (hwndSource != null)
            {
                return FromHandleInternal(hwndSource.Handle);
            }
            return null;
        }

        public static Screen FromHandle(IntPtr hwnd)
        {
            return FromHandleInternal(hwnd);
        }

        internal static Screen FromHandleInternal(IntPtr hwnd)
        {
            if (s_MultiMonitorSupport)
            {
                return new Screen(MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST));
            }
            else
            {
                return new Screen((IntPtr)PRIMARY_MONITOR);
            }
        }

        #endregion
        #region private members

        private Rect m_WorkingArea = Rect.Empty;

        private Rect m_PixelWorkingArea = Rect.Empty;

        private Rect m_Bounds = Rect.Empty;

        private Rect m_PixelBounds = Rect.Empty;

        private IntPtr m_hMonitor;

        private string m_DeviceName;

        private bool m_IsPrimary;

        #endregion

        internal Screen(IntPtr monitor)
        {
            m_hMonitor = monitor;
            // The single-monitor path uses the full screen metrics. Here the working area equals
            // the bounds, with no taskbar taken off.
            if (!s_MultiMonitorSupport || m_hMonitor == (IntPtr)PRIMARY_MONITOR)
            {
                m_DeviceName = "DISPLAY";
                m_IsPrimary = true;
                m_PixelBounds = new Rect(0,
                                    0,
                                    GetSystemMetrics(SM_CXSCREEN),
                                    GetSystemMetrics(SM_CYSCREEN));
                m_PixelWorkingArea = m_PixelBounds;
            }
            else
            {
                MONITORINFOEX mi = new MONITORINFOEX();
                // GetMonitorInfo reads cbSize to learn that it was given the extended structure,
                // which carries szDevice.
                mi.cbSize = Marshal.SizeOf(mi);
                GetMonitorInfo(new HandleRef(this, m_hMonitor), mi);
                m_DeviceName = new string(mi.szDevice);
                // szDevice is a fixed 32-character buffer, so the NULs after the name are trimmed.
                m_DeviceName = m_DeviceName.TrimEnd((char)0);
                m_IsPrimary = ((mi.dwFlags & MONITORINFOF_PRIMARY) != 0);
                RECT rc = mi.rcMonitor;
                // Native rectangles store right and bottom edges, while Rect takes width and
                // height, so each is a difference. For example, rcMonitor (1920,0,3840,1080)
                // becomes Rect(1920,0,1920,1080).
                m_PixelBounds = new Rect(rc.Left,
                    rc.Top,
                    rc.Right - rc.Left,
                    rc.Bottom - rc.Top);
                rc = mi.rcWork;
                m_PixelWorkingArea = new Rect(rc.Left,
                    rc.Top,
                    rc.Right - rc.Left,
                    rc.Bottom - rc.Top);
            }

            // Convert pixels to WPF DIPs.
            m_Bounds = ConvertFromDevicePixels(m_PixelBounds);
            m_WorkingArea = ConvertFromDevicePixels(m_PixelWorkingArea);
        }

        #region properties

        public string DeviceName
        {
            get { return m_DeviceName; }
        }

        public bool IsPrimary
        {
            get { return m_IsPrimary; }
        }

        public Rect Bounds
        {
            get { return m_Bounds; }
        }

        public Rect PixelBounds
        {
            get { return m_PixelBounds; }
        }

        public Rect WorkingArea
        {
            get { return m_WorkingArea; }
        }

        public Rect PixelWorkingArea
        {
            get { return m_PixelWorkingArea; }
        }

        public int DpiX
        {
            get { return s_DpiX; }
        }

        public int DpiY
        {
            get { return s_DpiY; }
        }

        #endregion

        #region overrides

        /// <summary>
        /// Screens are equal when they wrap the same monitor handle, so all screens built on the
        /// single-monitor path are equal to each other.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Screen)
            {
                Screen screen = (Screen)obj;
                if (m_hMonitor == screen.m_hMonitor)
                {
                    return true;
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            return m_hMonitor.GetHashCode();
        }

        #endregion
        #region calculations

        public static Point PointToNormalizedScreen(Visual visual, Point relToVisual)
        {
            try
            {
                var relToScreen = visual.PointToScreen(relToVisual);
                var source = PresentationSource.FromVisual(visual);
                // M11 and M22 of TransformToDevice are the horizontal and vertical scale factors,
                // such as 1.5 at 144 DPI. Dividing by them turns the device-pixel screen point
                // into DIPs.
                double dpiX = source.CompositionTarget.TransformToDevice.M11;
                double dpiY = source.CompositionTarget.TransformToDevice.M22;
                return new Point(relToScreen.X / dpiX, relToScreen.Y / dpiY);

            }
            catch (InvalidOperationException)
            {
                // PointToScreen throws InvalidOperationException when the visual is not connected
                // to a PresentationSource; the main window's centre is returned instead, in DIPs.
                var window = System.Windows.Application.Current.MainWindow;
                return ConvertFromDevicePixels(window.PointToScreen(
                    new Point(window.Width * 0.5, window.Height * 0.5)));
            }
        }

        private static void InitDpi()
        {
            HandleRef desktopWindow = new HandleRef(null, IntPtr.Zero);
            // GetDC with a null window handle returns the device context for the whole screen. It
            // is released after the two reads.
            HandleRef dc = new HandleRef(null, GetDC(desktopWindow));
            // LOGPIXELSX and LOGPIXELSY give the logical DPI, which is 96 at 100% scaling.
            s_DpiX = GetDeviceCaps(dc, LOGPIXELSX);
            s_DpiY = GetDeviceCaps(dc, LOGPIXELSY);
            ReleaseDC(desktopWindow, dc);
        }

        // Converts device pixels to WPF DIPs.
        private static Rect ConvertFromDevicePixels(Rect rect)
        {
            Point topLeft = ConvertFromDevicePixels(rect.TopLeft);
            Point bottomRight = ConvertFromDevicePixels(rect.BottomRight);
            // Converting both corners, rather than only width and height, scales the rectangle's
            // position along with its size.
            return new Rect(topLeft, bottomRight);
        }

        // Converts WPF default DIPs (device independent pixels)
        // to device pixels.
        private static Rect ConvertToDevicePixels(Rect rect)
        {
            Point topLeft = ConvertToDevicePixels(rect.TopLeft);
            Point bottomRight = ConvertToDevicePixels(rect.BottomRight);
            return new Rect(topLeft, bottomRight);
        }

        // Converts device pixels to WPF DIPs.
        private static Point ConvertFromDevicePixels(Point point)
        {
            // At 144 DPI, 1920 device pixels become 1920 × 96 / 144 = 1280 DIPs.
            point.X = ((point.X * 96.0) / s_DpiX);
            point.Y = ((point.Y * 96.0) / s_DpiY);
            return point;
        }

        // Converts WPF default DIPs (device independent pixels)
        // to device pixels.
        private static Point ConvertToDevicePixels(Point point)
        {
            // Inverse of ConvertFromDevicePixels: at 144 DPI, 1280 DIPs become 1920 pixels.
            point.X = ((point.X * s_DpiX) / 96.0);
            point.Y = ((point.Y * s_DpiY) / 96.0);
            return point;
        }

        public static Rect GetVirtualWorkArea(Rect windowBoundsRect)
        {
            // The window rectangle is in DIPs and selects the nearest monitor. Both rectangles are
            // truncated to integers for the containment test.
            var screen = Screen.FromRect(windowBoundsRect);

            var rScreen = new System.Drawing.Rectangle(
                (int)screen.Bounds.Left,
                (int)screen.Bounds.Top,
                (int)screen.Bounds.Width,
                (int)screen.Bounds.Height
            );
            var rMainWindow = new System.Drawing.Rectangle(
                (int)windowBoundsRect.Left,
                (int)windowBoundsRect.Top,
                (int)windowBoundsRect.Width,
                (int)windowBoundsRect.Height
            );
            // When the window lies wholly inside that monitor, edges included, the monitor's full
            // bounds are returned, not its working area.
            if (rScreen.Contains(rMainWindow))
                return screen.Bounds;
            else
            {
                // Otherwise the result starts as the whole virtual screen, in DIPs.
                var retValue = new Rect()
                {
                    X = SystemParameters.VirtualScreenLeft,
                    Y = SystemParameters.VirtualScreenTop,
                    Width = SystemParameters.VirtualScreenWidth,
                    Height = SystemParameters.VirtualScreenHeight,
                };

                // If no taskbar window is found, or the taskbar is auto-hide, the virtual screen
                // is returned untrimmed.
                var windowHandle = FindWindow(TaskBarName, null);
                if (windowHandle == IntPtr.Zero)
                {
                    return retValue;
                }

                var abd = new APPBARDATA();
                abd.cbSize = Marshal.SizeOf(abd);
                abd.hWnd = windowHandle;
                SHAppBarMessage((int)ABMsg.ABM_GETTASKBARPOS, ref abd);

                bool autoHide = IsAutoHide(
                    (AppBarStates)SHAppBarMessage((int)ABMsg.ABM_GETSTATE, ref abd));
                if (autoHide)
                {
                    return retValue;
                }

                // With a 40-pixel taskbar at the bottom of a 3840x1080 virtual screen at 96 DPI,
                // the height becomes 1040. For a left taskbar, X moves right by its width and
                // Width drops by the same amount. The taskbar size is taken to DIPs first.
                int uEdge = GetEdge(abd.rc);
                Point barSize = ConvertFromDevicePixels(new Point(abd.rc.Right - abd.rc.Left, abd.rc.Bottom - abd.rc.Top));
                switch (uEdge)
                {
                    case (int)ABEdge.ABE_LEFT:
                        retValue.X += barSize.X;
                        retValue.Width -= barSize.X;
                        break;
                    case (int)ABEdge.ABE_RIGHT:
                        retValue.Width -= barSize.X;
                        break;
                    case (int)ABEdge.ABE_TOP:
                        retValue.Y += barSize.Y;
                        retValue.Height -= barSize.Y;
                        break;
                    case (int)ABEdge.ABE_BOTTOM:
                        retValue.Height -= barSize.Y;
                        break;
                }
                return retValue;
            }
        }

        private const int SM_CXSCREEN = 0;

        private const int SM_CYSCREEN = 1;

        [StructLayout(LayoutKind.Sequential)]
        public class MONITORINFOEX
        {
            public int cbSize;

            public RECT rcMonitor;

            public RECT rcWork;

            public int dwFlags;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] szDevice;
        }

        private const int MONITORINFOF_PRIMARY = 0x00000001;

        private const int LOGPIXELSX = 88;

        private const int LOGPIXELSY = 90;
        /// <summary>
        /// Window class name passed to FindWindow to locate the taskbar.
        /// </summary>
        public static string TaskBarName = "Shell_TrayWnd";

        /// <summary>
        /// Passed by reference to SHAppBarMessage, which reads cbSize and hWnd. For
        /// ABM_GETTASKBARPOS it fills rc with the taskbar rectangle in device pixels.
        /// </summary>
        public struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public bool lParam;
        }

        public enum ABEdge
        {
            ABE_LEFT = 0,
            ABE_TOP = 1,
            ABE_RIGHT = 2,
            ABE_BOTTOM = 3
        }

        public enum ABMsg
        {
            ABM_NEW = 0,
            ABM_REMOVE = 1,
            ABM_QUERYPOS = 2,
            ABM_SETPOS = 3,
            ABM_GETSTATE = 4,
            ABM_GETTASKBARPOS = 5,
            ABM_ACTIVATE = 6,
            ABM_GETAUTOHIDEBAR = 7,
            ABM_SETAUTOHIDEBAR = 8,
            ABM_WINDOWPOSCHANGED = 9,
            ABM_SETSTATE = 10
        }

        /// <summary>
        /// ABM_GETSTATE returns these bits as flags. IsAutoHide tests only the AutoHide bit.
        /// </summary>
        [System.Flags]
        public enum AppBarStates
        {
            AutoHide = 1,
            AlwaysOnTop = 2
        }

        /// <summary>
        /// Native rectangle layout of four edges, used in the monitor info and appbar data.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32", EntryPoint = "FindWindow", SetLastError = true)]
        public static extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("shell32", CallingConvention = CallingConvention.StdCall)]

        public static extern uint SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        public static bool IsAutoHide(AppBarStates sHAppRes)
        {
            return (sHAppRes & AppBarStates.AutoHide) != 0;
        }
        /// <summary>
        /// Classifies the taskbar's edge from its rectangle alone. When Top equals Left, as for
        /// (0,0,40,1080), a tall rectangle means left and a wide one means top. Otherwise, Top
        /// greater than Left means bottom, and anything else means right. On a 1920x1080 screen,
        /// (0,1040,1920,1080) has Top 1040 &gt; Left 0, so it is bottom, and (1880,0,1920,1080) has
        /// Top 0 &lt; Left 1880, so it is right.
        /// </summary>
        public static int GetEdge(RECT rc)
        {
            int uEdge = -1;
            if (rc.Top == rc.Left && rc.Bottom > rc.Right)

                uEdge = (int)ABEdge.ABE_LEFT;

            else if (rc.Top == rc.Left && rc.Bottom < rc.Right)

                uEdge = (int)ABEdge.ABE_TOP;

            else if (rc.Top > rc.Left)

                uEdge = (int)ABEdge.ABE_BOTTOM;

            else

                uEdge = (int)ABEdge.ABE_RIGHT;

            return uEdge;
        }
        #endregion

    }

}
