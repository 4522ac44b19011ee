using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace MCLiveCapture
{
    /// <summary>
    /// wParam of WM_DEVICECHANGE.
    /// </summary>
    enum DbtHookAction
    {
        DBT_DEVICEARRIVAL = 0x8000,
        DBT_DEVICEREMOVECOMPLETE = 0x8004
    }

    /// <summary>
    /// Win32 DEV_BROADCAST_DEVICEINTERFACE: the lParam of a device-interface WM_DEVICECHANGE, and
    /// the filter given to RegisterDeviceNotification.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct DEV_BROADCAST_DEVICEINTERFACE
    {
        public int dbcc_size;
        public int dbcc_devicetype;
        public int dbcc_reserved;
        public Guid dbcc_classguid;
        public char dbcc_name;
    }

    /// <summary>
    /// Hooks a window's message loop and hands chosen messages to their handlers. The window is
    /// also registered for device-interface arrival and removal broadcasts.
    /// </summary>
    class Win32Hook
    {
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x0;
        private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x4;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 0x5;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags);

        private Dictionary<int, Func<int, IntPtr, IntPtr, bool>> _handlers = new Dictionary<int, Func<int, IntPtr, IntPtr, bool>>();

        /// <summary>
        /// The window must have its handle (call after SourceInitialized).
        /// </summary>
        public void InitializeHwndSource(Window window)
        {
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            source.AddHook(WndProc);
            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_size = Marshal.SizeOf(filter);
            filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            RegisterDeviceNotification(source.Handle, ref filter, DEVICE_NOTIFY_WINDOW_HANDLE | DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
        }

        /// <summary>
        /// True from the handler marks the message handled.
        /// </summary>
        public void AddHandler(int msg, Func<int, IntPtr, IntPtr, bool> handler)
        {
            _handlers[msg] = handler;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            Func<int, IntPtr, IntPtr, bool> handler;
            if (_handlers.TryGetValue(msg, out handler))
            {
                handled = handler(msg, wParam, lParam);
            }
            return IntPtr.Zero;
        }
    }
}
