/*
 * A WPF Grid that shows live frames from CaptureManager in a child Image control. Once loaded it
 * hooks CompositionTarget.Rendering, and on each render pass it pulls the frame for ID and Hwnd.
 * It copies that frame into an IopBitmap whose IoBitmap is the Image's Source, then raises
 * CameraImageRefreshEvent. It can also create a hidden Win32 popup window whose handle goes with
 * each frame request. Unloading unhooks rendering and removes the Image, and it destroys the
 * window only if this grid created it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Capture;
using System.Windows.Interop;

namespace MCLiveCapture
{
    public class InlayGrid : Grid
    {
        /// <summary>
        /// Added to Children only while the grid is loaded, and its Source is kept pointing at
        /// mIopBitmap.IoBitmap.
        /// </summary>
        public System.Windows.Controls.Image mWPFImage;    // The WPF control to image rendering
        /// <summary>
        /// Replaced whenever the frame size changes; its RawData is the buffer that frames are
        /// copied into.
        /// </summary>
        private IopBitmap mIopBitmap;        // The image bitmap
        /// <summary>
        /// RenderingTime of the last pass that drew a frame; a pass reporting the same time is
        /// skipped.
        /// </summary>
        private TimeSpan mLastWPFRender;     // The last time rendering was performed
        public InlayGrid()
        {
            // The parameterless constructor always creates its own Win32 window.
            Init(true);
        }
        public InlayGrid(bool needCreateWindow)
        {
            Init(needCreateWindow);
        }
        private void Init(bool needCreateWindow)
        {
            mWPFImage = new System.Windows.Controls.Image();
            mWPFImage.SnapsToDevicePixels = true;
            mWPFImage.UseLayoutRounding = true;
            // Uniform stretch keeps the frame's aspect ratio inside the grid.
            mWPFImage.Stretch = System.Windows.Media.Stretch.Uniform;

            // Must run after mWPFImage exists, because it assigns the Image's Source.
            InitIopBitmap();

            Loaded += OnLoaded;
            Unloaded += OnUnLoaded;

            // Recorded so that OnUnLoaded destroys only a window this grid created; a handle
            // assigned through Hwnd is only cleared.
            _createWindow = needCreateWindow;
            if (needCreateWindow)
                CreateWin32Window();
        }
        /// <summary>
        /// Pulls one frame on demand without the rendering-time check or the refresh event; unlike
        /// CompositionTarget_Rendering it does not require a non-zero Hwnd.
        /// </summary>
        public void RenderingDirect()
        {
            if (string.IsNullOrEmpty(ID))
                return;
            var sample = CaptureManager.GetFrameData(ID, Hwnd);
            // An empty frame is still released before returning, so the sample is never leaked.
            if (sample == null || sample.width == 0 || sample.height == 0)
            {
                // Although not real error in our case, but it is not a proper call if called no sample is available...
                sample?.Release();
                return;
            }
            UpdateIopBitmap(sample);
            // Released after UpdateIopBitmap, because the pixels have by then been copied into the
            // bitmap.
            sample.Release();
        }
        public static readonly RoutedEvent CameraImageRefreshEvent = EventManager.RegisterRoutedEvent("CameraImageRefreshEvent",
 RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InlayGrid));
        public void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (Hwnd == IntPtr.Zero || string.IsNullOrEmpty(ID))
                return;

            // A null argument yields TimeSpan.Zero; otherwise the args are cast to
            // RenderingEventArgs. For example, if two passes both report 00:00:01.016, the second
            // one returns at the next check.
            TimeSpan lastRender = e != null ? ((RenderingEventArgs)e).RenderingTime : TimeSpan.Zero;
            if (mLastWPFRender == lastRender)
                return;

            var sample = CaptureManager.GetFrameData(ID, Hwnd);
            if (sample == null || sample.width == 0 || sample.height == 0)
            {
                sample?.Release();
                return; // No new samples
            }
            var timestamp = sample.timestamp;
            UpdateIopBitmap(sample);
            // Raised only after the bitmap is invalidated, so handlers see the new pixels; the
            // event bubbles up the tree.
            RaiseEvent(new RoutedEventArgs(CameraImageRefreshEvent));
            sample.Release();
            mLastSampleDisplayTime = timestamp;
            // Set only after a frame was drawn, so when a frame was empty the next pass with the
            // same RenderingTime tries again.
            mLastWPFRender = lastRender;
        }
        public Image GetImage()
        {
            // The returned Image shares the current IoBitmap; if the size later changes,
            // mIopBitmap is replaced and this Image keeps the old source.
            Image img=new Image();
            img.Source = mIopBitmap.IoBitmap;
            return img;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Guards against a repeated Loaded event subscribing the handler twice or adding the
            // Image twice.
            if (!_isLoaded)
            {
                _isLoaded = true;
                CompositionTarget.Rendering += new System.EventHandler(CompositionTarget_Rendering);
                Children.Add(mWPFImage);
            }
        }
        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            // A new delegate instance still unsubscribes, because delegates compare equal by
            // target and method.
            CompositionTarget.Rendering -= new System.EventHandler(CompositionTarget_Rendering);
            Children.Remove(mWPFImage);

            if (hWnd != IntPtr.Zero)
            {
                if (_createWindow)
                    DestroyWindow(hWnd);
                hWnd = IntPtr.Zero;
            }
            _isLoaded = false;
        }

        [DllImport("user32.dll", EntryPoint = "CreateWindowEx", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateWindowEx(
           int dwExStyle,
           string lpszClassName,
           string lpszWindowName,
           int style,
           int x,
           int y,
           int width,
           int height,
           IntPtr hwndParent,
           IntPtr hMenu,
           IntPtr hInst,
           [MarshalAs(UnmanagedType.AsAny)] object pvParam);

        [DllImport("user32.dll", EntryPoint = "DestroyWindow", CharSet = CharSet.Auto)]
        public static extern bool DestroyWindow(IntPtr hWnd);

        private const int GWL_USERDATA = -21;

        private bool _createWindow = true;
        private IntPtr hWnd = IntPtr.Zero;
        private bool _isLoaded = false;
        public IntPtr Hwnd { get { return hWnd; } set { hWnd = value; } }
        public string ID { get; set; }

        private void CreateWin32Window()
        {
            if (hWnd == IntPtr.Zero)
            {
                // Creates a zero-sized, parentless popup of the "static" class, and only when no
                // handle exists yet.
                hWnd = InlayGrid.CreateWindowEx(
                    0,                          // Extended style
                    "static",                   // Class Name, can be for example "static", "button", "listbox", "SysTreeView32", etc.
                    "",                         // Window title
                    unchecked((int)0x86000000), // WS_POPUP | WS_CLIPSIBLINGS | WS_CLIPCHILDREN
                    0,                          // X (position: left)
                    0,                          // Y (position: top)
                    0,                          // Width of window
                    0,                          // Height of window
                    IntPtr.Zero,                // hWndParent = parent window
                    IntPtr.Zero,                // hMenu = Handle to a menu or Control ID   
                    IntPtr.Zero,                // hInst = Instance handle
                    0);                         // Param = any param

                try
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    if (errorCode != 0)
                        throw new Win32Exception(Marshal.GetLastWin32Error());

                }
                catch (Exception ex)
                {
                    string message = ex.Message;
                }
                // Stores this value in the window's GWL_USERDATA slot.
                SetWindowLongPtr(hWnd, GWL_USERDATA, new IntPtr(0x7b));
            }
        }

        private ulong mLastSampleDisplayTime = 0;
        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        private static extern void SetLastError(UInt32 dwErrCode);

        /// <summary>
        /// Clears the last error first so that a zero previous value can be told apart from a
        /// failure. It returns 0 when the old value was non-zero, and otherwise GetLastWin32Error.
        /// </summary>
        public static int SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            InlayGrid.SetLastError(0);
            IntPtr previousValue;
            // 64-bit processes call SetWindowLongPtr; 32-bit ones call SetWindowLong, with the
            // value narrowed to Int32.
            if (IntPtr.Size == 8)
                previousValue = InlayGrid.SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
            else
                previousValue = new IntPtr(InlayGrid.SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
            if (previousValue != IntPtr.Zero)
                return 0;
            return Marshal.GetLastWin32Error();
        }

        private void InitIopBitmap()
        {
            if (mIopBitmap != null)
                mIopBitmap.Dispose();

            // A 1x1 black placeholder gives the Image a source before the first frame arrives.
            mIopBitmap = new IopBitmap(1, 1);
            unsafe
            {
                try
                {
                    uint* data = (uint*)(void*)mIopBitmap.RawData;
                    *data = 0x00000000; // Black 
                }
                catch { }
            }
            mWPFImage.Source = mIopBitmap.IoBitmap;
            // Invalidate makes the written pixel visible.
            mIopBitmap.IoBitmap.Invalidate();
        }

        private bool UpdateIopBitmap(FrameData sample)
        {
            int w = sample.width;
            int h = sample.height;

            // Reinitialize the image

            if (mIopBitmap != null)
            {
                // Note: As SourceChanged not alway raised, check it manually and reinit bitmap
                if ((mWPFImage != null && mWPFImage.Source != mIopBitmap.IoBitmap) ||
                    mIopBitmap.Width != w || mIopBitmap.Height != h)
                {
                    mIopBitmap.Dispose();
                    mIopBitmap = null;
                }
            }

            if (mIopBitmap == null)
            {
                mIopBitmap = new IopBitmap(w, h);
                mWPFImage.Source = mIopBitmap.IoBitmap;
            }

            try
            {
                // Copies the frame using the bitmap's own stride; if the copy throws, the error is
                // ignored and the bitmap keeps its previous pixels.
                sample.ReadBuffer(mIopBitmap.RawData, mIopBitmap.Width, mIopBitmap.Height, mIopBitmap.Stride);
            }
            catch { }

            this.mIopBitmap.IoBitmap.Invalidate();

            // Keeps Source in sync in case the bitmap was recreated above.
            if (mWPFImage.Source != mIopBitmap.IoBitmap)
                mWPFImage.Source = mIopBitmap.IoBitmap;

            // Returns true on every path.
            return true;
        }
    }
}
