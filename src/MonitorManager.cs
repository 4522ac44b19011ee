using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using Capture;

namespace MCLiveCapture
{
    /// <summary>
    /// Screen geometry for one monitor's capture-region overlay. Logical units are pixels divided by
    /// Settings ScaleX/Y times DpiX/Y / 96, so a custom region in logical units maps to the engine's pixels.
    /// </summary>
    public class MonitorManager
    {
        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out System.Drawing.Point point);

        private Rect _monitorRect;
        private double _dpiScaleX;
        private double _dpiScaleY;

        public MonitorManager(string monitorName)
            : this(GetMonitorLogicRec(monitorName), Settings.Instance.DpiX / 96.0, Settings.Instance.DpiY / 96.0)
        {
        }

        /// <summary>
        /// The DPI scale is in pixels per WPF unit.
        /// </summary>
        public MonitorManager(Rect monitorLogicRect, double dpiScaleX, double dpiScaleY)
        {
            _monitorRect = monitorLogicRect;
            _dpiScaleX = dpiScaleX;
            _dpiScaleY = dpiScaleY;
        }

        /// <summary>
        /// In logical units and desktop coordinates; empty (0,0,0,0) when no monitor has that name.
        /// </summary>
        public static Rect GetMonitorLogicRec(string monitorName)
        {
            foreach (MonitorInfo info in CaptureManager.EnumerateMoniter())
            {
                if (info.mMonitorName == monitorName)
                {
                    return CaptureRectToLogicRect(info.mRect, Settings.Instance.ScaleX * Settings.Instance.DpiX / 96.0, Settings.Instance.ScaleY * Settings.Instance.DpiY / 96.0);
                }
            }
            return new Rect();
        }

        public static Rect CaptureRectToLogicRect(CaptureRect rect, double scaleX, double scaleY)
        {
            return PixelToLogicRect(new Rect(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top), scaleX, scaleY);
        }

        /// <summary>
        /// The scale is in pixels per logical unit.
        /// </summary>
        public static Rect PixelToLogicRect(Rect pixelRect, double scaleX, double scaleY)
        {
            return new Rect(pixelRect.Left / scaleX, pixelRect.Top / scaleY, pixelRect.Width / scaleX, pixelRect.Height / scaleY);
        }

        /// <summary>
        /// Index in Screen.AllScreens of the screen whose device name is monitorSymbolName, or -1.
        /// </summary>
        public static int GetMonitorIndex(string monitorSymbolName)
        {
            return Array.FindIndex(Screen.AllScreens, s => s.DeviceName == monitorSymbolName);
        }

        /// <summary>
        /// Pixels per logical unit across the monitor; 1 when the monitor is not found.
        /// </summary>
        public static double GetMonitorSizeX(string monitorName, string monitorSymbolName)
        {
            int index = GetMonitorIndex(monitorSymbolName);
            Rect logicRect = GetMonitorLogicRec(monitorName);
            if (index < 0 || logicRect.Width == 0)
            {
                return 1;
            }
            return Screen.AllScreens[index].Bounds.Width / logicRect.Width;
        }

        /// <summary>
        /// The mouse cursor's screen position in pixels.
        /// </summary>
        public static Point GetCursorPoint()
        {
            System.Drawing.Point point;
            GetCursorPos(out point);
            return new Point(point.X, point.Y);
        }

        public Rect LogicRectToRelativeRect(Rect rect)
        {
            rect.Offset(-_monitorRect.Left, -_monitorRect.Top);
            return rect;
        }

        /// <summary>
        /// WPF units inside the overlay (which covers the monitor) to pixels from the monitor's top-left corner.
        /// </summary>
        public Point VisualToLogicalPoint(Point point)
        {
            return new Point(point.X * _dpiScaleX, point.Y * _dpiScaleY);
        }
    }
}
