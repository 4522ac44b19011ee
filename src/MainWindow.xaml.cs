/*
 * Main window that hosts one large preview control and a panel of camera thumbnails, and keeps
 * them in step with the capture devices the system reports. On load it builds the preview camera,
 * enumerates audio and video devices, adds a thumbnail per video device and links each to a
 * microphone, then hooks WM_DEVICECHANGE and WM_HOTKEY through a Win32Hook. A device arrival or
 * removal re-enumerates on a background thread, which posts UpdateAudioDevice and UpdateCamera
 * back to the dispatcher. Those two fill the cached lists _devicesVideo and _devicesAudio, which
 * EnumDevice and RemoveDevices read. Frames of the selected thumbnail are mirrored into the
 * preview, and hotkeys select a thumbnail by number, while static helpers fill the monitor and
 * window lists for screen-capture setup.
 */
using Capture;
using MCLiveCapture.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MCLiveCapture
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : CustomWindowBase, INotifyPropertyChanged
    {
        private static readonly int WM_DEVICECHANGE = 0x0219;
        private static readonly int WM_HOTKEY = 0x0312;
        private static readonly int DBT_DEVTYP_DEVICEINTERFACE = 0x05;

        /// <summary>
        /// Sentinel handles stored in WindowMap: zero marks full-screen capture and 1 marks a
        /// custom region, so neither is a real window handle.
        /// </summary>
        public static readonly IntPtr FULLSCREEN_HANDLE = IntPtr.Zero;
        public static readonly IntPtr COSTUM_HANDLE = new IntPtr(1);

        public static readonly string VIRTUAL_CAMERA = "Cyrofen Screen Capture";
        public static readonly string VIRTUAL_MICROPHONE = "Cyrofen Audio Recorder";
        public static readonly string DISABLED = "Disabled";
        public static readonly string BUILD_IN_AUDIO = "Built-in Audio Source";
        /// <summary>
        /// Placeholder meaning no microphone; EnumDevice appends it as the last audio entry, and
        /// UpdateAudioDevice copies it into a camera's audio setup to reset it.
        /// </summary>
        public static readonly DeviceInfo DEFAULTINFO = new DeviceInfo(DISABLED, StringTranslator.GetString("DisabledString"), DISABLED, DeviceStatus.Invalid, SourceType.Video);
        public static readonly DeviceInfo BUILD_IN_AUDIOINFO = new DeviceInfo(BUILD_IN_AUDIO, BUILD_IN_AUDIO, BUILD_IN_AUDIO, DeviceStatus.Invalid, SourceType.Video);

        public static MainWindow _instance = null;
        /// <summary>
        /// Lazily creates the window on first access; the getter itself takes no lock.
        /// </summary>
        public static MainWindow Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MainWindow();
                }
                return _instance;
            }
        }

        [DllImport(@"CaptureUtils.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetMoniterCount();
        [DllImport(@"CaptureUtils.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong GetTimerTickCount();
        [DllImport(@"CaptureUtils.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong GetCurrMillis();

        [DllImport("User32.dll", PreserveSig = true, SetLastError = false)]
        public static extern bool GetWindowRect(IntPtr hwnd, ref RECT rect);

        [DllImport("EDSDK.dll")]
        public static extern uint EdsInitializeSDK();
        [DllImport("EDSDK.dll")]
        public static extern uint EdsTerminateSDK();


        /// <summary>
        /// Maps a position in the capture-window list to a window handle;
        /// FillCapWindowBoxForScreenCapture rebuilds it and GetHandleByIndex reads it, and both are
        /// static, so it is shared by every caller.
        /// </summary>
        public static Dictionary<int, IntPtr> WindowMap = new Dictionary<int, IntPtr>();
        private Camera _mainCamera;
        private double cameraThumbnailWidth;
        private Win32Hook _hook = new Win32Hook();
        /// <summary>
        /// Set only when EdsInitializeSDK returns 0, so Window_Closing calls EdsTerminateSDK only
        /// after a successful init.
        /// </summary>
        private bool EdsSDKLoaded = false;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        public event RoutedEventHandler SelectCameraImageChange;
        public double CameraListWidth
        {
            // Normal state gives 424; Maximized and Minimized both give 792. OnWindowStateChanged
            // raises the change, so bindings re-read it.
            get { return this.WindowState == WindowState.Normal ? 424 : 792; }
        }

        public int CameraCount
        {
            // Counts every child of CameraPanel; AddCameraToPanel and Camera_OnRemoved raise the
            // change notification.
            get { return this.CameraPanel.Children.Count; }
        }

        public MainWindow()
        {
            InitializeComponent();
            this.SizeChanged += OnSizeChanged;
            this.StateChanged += new EventHandler(OnWindowStateChanged);
            this.MCCTitle.Content = "MultiCam Capture Lite";

            // The SDK result is checked only against 0; any other code leaves EdsSDKLoaded false
            // and the window still opens.
            if (EdsInitializeSDK() == 0)
            {
                EdsSDKLoaded = true;
            }
        }
        void OnChkAudioEndPoint(int msg)
        {
            // Raised from CaptureManager, so the work is posted to the UI thread before touching
            // Camera controls.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                IList<DeviceInfo> audio = CaptureManager.EnumerateDeviced(DeviceType.Audio);
                foreach (Camera camera in Camera.Enum())
                {
                    // Cameras with no audio or with Disabled audio are skipped; any other camera
                    // whose audio ID is absent from the fresh enumeration gets Audio_Unloaded.
                    if (camera.AudioInfo != null && !camera.AudioInfo.ID.Equals(DISABLED))
                    {
                        bool bRemove = true;
                        foreach (DeviceInfo info in audio)
                        {
                            if (info.ID.Equals(camera.AudioInfo.ID))
                            {
                                bRemove = false;
                                break;
                            }
                        }
                        if (bRemove)
                        {
                            camera.Audio_Unloaded();
                        }
                    }
                }
            }));
        }
        void Minimize_Click(object sender, RoutedEventArgs e)
        {
            // Detaches SmallWindow from this window first, so minimizing the owner does not also
            // hide it.
            SmallWindow.Instance.Owner = null;
            WindowState = WindowState.Minimized;
        }

        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("CameraListWidth");
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var performanceTest = new PerformanceTestLog("MCC Lite");
            performanceTest.OutputLog("\tMCLiveCapture Window Start");
            performanceTest.StartWatch();

            var manager = CaptureManager.Instance;

            // Centres a 1024-wide window horizontally on the primary screen, e.g. a 1920-wide
            // screen gives Left = 448.
            this.Left = (SystemParameters.PrimaryScreenWidth - 1024) / 2;
            // The preview camera must exist before any thumbnail, because AddCamera passes
            // _mainCamera.Hwnd to each new Camera.
            _mainCamera = new Camera(null, IntPtr.Zero, false);
            _mainCamera.PlayWindowHorizontalAlignment = HorizontalAlignment.Center;
            _mainCamera.Margin = new Thickness(0, 0, 0, 0);
            _mainCamera.IsShowEnableButton = false;
            _mainCamera.Initialize();
            this.previewContentHolder.Content = _mainCamera;


            AddHandler(InlayGrid.CameraImageRefreshEvent, new RoutedEventHandler(OnCameraImageRefresh));
            AddHandler(Keyboard.KeyUpEvent, new RoutedEventHandler(OnWindowKeyUp));
            Camera.MainCamera = _mainCamera;

            performanceTest.StartWatch();
            // Order matters: both updates must run before RemoveDevices and AddAll, which iterate
            // _devicesVideo and _devicesAudio and throw while those are null.
            UpdateAudioDevice();
            UpdateCamera();
            RemoveDevices();
            performanceTest.OutputLog("\t\tUpdateCamera, UpdateAudioDeviceuse, RemoveDevices, use time:{0}ms", performanceTest.ElapsedTime);

            // register the handler that is called back for arrival and departure of a device
            _hook.InitializeHwndSource(this);
            // A device arrival or removal starts the background re-enumeration in
            // OnDeviceChanging.
            _hook.AddHandler(WM_DEVICECHANGE, OnDeviceChanging);
            // wParam is the id Settings.RegisterHotKey gave the key: its KeyType.
            _hook.AddHandler(WM_HOTKEY, (msg, wParam, lParam) => { OnHotKey((KeyType)(int)wParam); return true; });
            this.OnSizeChanged(null, null);

            performanceTest.StartWatch();
            // Adds every enumerated video device not already bound to a camera, whatever its
            // status, unlike UpdateCamera, which adds only Normal ones; AddCamera skips IDs
            // already in the panel.
            AddAll();
            performanceTest.OutputLog("\t\tAdd Devices, use time:{0}ms", performanceTest.ElapsedTime);


            // Subscribed only after the thumbnails exist, so an endpoint change can unload audio
            // from cameras that are already listed.
            CaptureManager.AudioEndPointChangeEvent += OnChkAudioEndPoint;
            CaptureManager.Connect(VIRTUAL_MICROPHONE);
            performanceTest.OutputLog("\t\tWindow_Loaded, use total time:{0}ms", performanceTest.TotalElapsedTime);
        }

        public static RECT GetWindowRecByIndex(int index)
        {
            RECT rect = new RECT();
            GetWindowRect(GetHandleByIndex(index), ref rect);
            return rect;
        }

        public static IntPtr GetHandleByIndex(int index)
        {
            // An index outside the map returns IntPtr.Zero, which equals FULLSCREEN_HANDLE, so a
            // bad index reads as full-screen capture.
            if (index < 0 || index >= WindowMap.Count)
            {
                return IntPtr.Zero;
            }
            return WindowMap[index];
        }

        /// <summary>
        /// Appends every monitor name to the list and returns the position of the first one whose
        /// identifier matches the selected camera's. With no match it writes the first monitor's
        /// identifier into the camera's setup and returns 0. Needs a non-null
        /// Camera.SelectedCamera.
        /// </summary>
        public static int FillMonitorSettings(ref List<string> list)
        {
            int selectedIndex = -1;
            int i = 0;
            string firstIdentifer = "";
            foreach (var moniter in CaptureManager.EnumerateMoniter())
            {
                list.Add(moniter.mMonitorName);
                if (selectedIndex < 0 && moniter.mIdentifer.Equals(Camera.SelectedCamera.SetupInfo.MonitorIdentifer))
                {
                    selectedIndex = i;
                }
                // The post-increment tests the old value, so only the first monitor's identifier
                // is kept.
                if (i++ == 0)
                    firstIdentifer = moniter.mIdentifer;
            }
            if (selectedIndex < 0)
            {
                Camera.SelectedCamera.SetupInfo.MonitorIdentifer = firstIdentifer;
                selectedIndex = 0;
            }
            return selectedIndex;
        }

        /// <summary>
        /// Rebuilds the list and WindowMap together: positions 0 and 1 are full-screen and custom,
        /// and application windows follow from 2. For example, the third window found (i = 2) is
        /// listed and mapped at 4. The index stays 0 (full-screen) when the selected handle matches
        /// nothing.
        /// </summary>
        public static void FillCapWindowBoxForScreenCapture(ref List<string> list, ref int index)
        {
            index = 0;
            int i = 0;

            WindowMap.Clear();

            WindowMap[0] = FULLSCREEN_HANDLE;
            WindowMap[1] = COSTUM_HANDLE;

            string fullscreenString = StringTranslator.GetString("FullScreen_Label");

            list.Add(fullscreenString);
            list.Add(StringTranslator.GetString("Custom_Label"));
            List<AppWndInfo> windowList = new List<AppWndInfo>();

            CaptureManager.EnumerateAppWindow(ref windowList);

            for (i = 0; i < windowList.Count; ++i)
            {
                AppWndInfo info = windowList[i];
                list.Add(info.Title);
                WindowMap[i + 2] = info.hWindow;
                // Select the current one, it skips fullscreen and costum
                if (info.hWindow == Camera.SelectedCamera.SetupInfo.Handle)
                {
                    index = i + 2;
                }
            }
            // If it's not fullscreen and not app window, it must be a custom capture window
            if (Camera.SelectedCamera.SetupInfo.Handle == COSTUM_HANDLE)
            {
                // The custom check runs after the loop, so it overrides any window match.
                index = 1;
            }
        }

        void OnCameraImageRefresh(Object sender, RoutedEventArgs e)
        {
            // The event comes from a tile's InlayGrid; only the selected camera's frames are
            // mirrored. The preview shares the thumbnail's ImageSource rather than holding its own.
            if (SelectedCamera == null || e.Source != SelectedCamera.inlayGrid) { return; }
            _mainCamera.inlayGrid.mWPFImage.Source = this.SelectedCamera.inlayGrid.mWPFImage.Source;
            // Raised with null sender and args, so handlers must read the state they need from
            // this window.
            if (SelectCameraImageChange != null)
            {
                SelectCameraImageChange(null, null);
            }
        }

        private void OnWindowKeyUp(object sender, RoutedEventArgs e)
        {
            // Keys released while a TextBox has focus are ignored, so typing into a field does not
            // fire hotkeys.
            if (!(e is System.Windows.Input.KeyEventArgs keyEventArgs) || e.OriginalSource is TextBox)
            {
                return;
            }
            OnHotKey(HotKeyItem.GetNumByKey(keyEventArgs.Key));
        }

        /// <summary>
        /// From a key release in the window or a system-wide WM_HOTKEY; "Preview source N" selects camera N.
        /// </summary>
        private void OnHotKey(KeyType keyType)
        {
            // Takes the first configured hotkey whose key maps to the same KeyType.
            var hotKey = Settings.Instance.HotKeyList.Find(i => HotKeyItem.GetNumByKey(i.HotKey) == keyType);

            if (hotKey == null || !hotKey.Describe.Contains(Camera.PREVIEWSOURCE))
            {
                return;
            }
            try
            {
                string cameraIndexString = hotKey.Describe;
                // Keeps the text after the PREVIEWSOURCE prefix as a 1-based number; for example,
                // a suffix of "3" selects CameraPanel.Children[2]. A non-numeric suffix or an
                // index outside the panel throws and is caught below, so the key does nothing.
                cameraIndexString = cameraIndexString.Substring(Camera.PREVIEWSOURCE.Length, cameraIndexString.Length - Camera.PREVIEWSOURCE.Length);
                int cameraIndex = Convert.ToInt32(cameraIndexString);

                (CameraPanel.Children[cameraIndex - 1] as Camera).Select(true);
            }
            catch (System.Exception)
            {

            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        void RemoveDevices()
        {
            // Asks CaptureManager to remove every device found by the last enumeration; both lists
            // must be filled first.
            foreach (var info in _devicesVideo)
            {
                CaptureManager.Remove(DeviceType.Video, info.ID);
            }
            foreach (var info in _devicesAudio)
            {
                CaptureManager.Remove(DeviceType.Audio, info.ID);
            }
        }
        /// <summary>
        /// Runs on the background thread from OnDeviceChanging; the 800 ms sleeps keep it off the
        /// UI thread, and audio is queued before cameras so UpdateCamera's microphone mapping sees
        /// the new audio list.
        /// </summary>
        public void UpdateDevice()
        {
            Thread.Sleep(800);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(UpdateAudioDevice));
            Thread.Sleep(800);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(UpdateCamera));
        }
        bool OnDeviceChanging(int msg, IntPtr wParam, IntPtr lParam)
        {
            var action = (DbtHookAction)(int)wParam;
            if (action == DbtHookAction.DBT_DEVICEARRIVAL || action == DbtHookAction.DBT_DEVICEREMOVECOMPLETE)
            {
                // check if message is for a specific device or volume
                int devType = Marshal.ReadInt32(lParam, 4);
                if (devType == DBT_DEVTYP_DEVICEINTERFACE)
                {
                    DEV_BROADCAST_DEVICEINTERFACE devInterface = (DEV_BROADCAST_DEVICEINTERFACE)
                        Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));
                    // Only interface-class GUIDs tested here as video or audio trigger a refresh;
                    // any other device change is ignored.
                    bool bVideo = devInterface.dbcc_classguid == new Guid("65E8773D-8F56-11D0-A3B9-00A0C9223196");
                    bool bAudio = devInterface.dbcc_classguid == new Guid("a5dcbf10-6530-11d2-901f-00c04fb951ed");
                    if (bVideo || bAudio)
                    {
                        Thread thread = new Thread(UpdateDevice);
                        thread.IsBackground = true;
                        thread.Priority = ThreadPriority.Normal;
                        thread.Start();
                    }
                }
            }
            return false;
        }

        IList<DeviceInfo> _devicesVideo = null;
        /// <summary>
        /// Removes thumbnails whose ID no longer appears in the video enumeration, then adds any
        /// Normal device. AddCamera's duplicate check keeps cameras that are already shown.
        /// </summary>
        void UpdateCamera()
        {
            var manager = CaptureManager.Instance;
            _devicesVideo = CaptureManager.EnumerateDeviced(DeviceType.Video);

            var camearList = Camera.Enum();

            List<string> camearIDList = new List<string>();
            List<Camera> removeList = new List<Camera>();
            foreach (var info in _devicesVideo)
            {
                camearIDList.Add(info.ID);
            }
            foreach (var camera in camearList)
            {
                if (!camearIDList.Contains(camera.ID))
                {
                    removeList.Add(camera);
                }
            }
            // Remove unpluged cameras
            foreach (var camera in removeList)
            {
                // Camera_OnRemoved only takes the control out of the panel and raises CameraCount.
                Camera_OnRemoved(camera);
            }

            // Add new plugged cameras
            foreach (var info in _devicesVideo)
            {
                if (info.Status == DeviceStatus.Normal)
                {
                    this.AddCamera(info, null, true);
                }
            }
        }

        IList<DeviceInfo> _devicesAudio = null;
        void UpdateAudioDevice()
        {
            var manager = CaptureManager.Instance;
            _devicesAudio = CaptureManager.EnumerateDeviced(DeviceType.Audio);
            List<string> deviceID = new List<string>();

            foreach (var info in _devicesAudio)
            {
                // Only Normal devices are registered, but every ID is recorded, which the reload
                // rule below depends on.
                if (info.Status == DeviceStatus.Normal)
                {
                    this.AddAudioDevice(info);
                }
                deviceID.Add(info.ID);
            }

            // Cameras whose microphone ID has vanished are reloaded with a copy of their setup,
            // with audio reset to Disabled, so camera.SetupInfo itself is not edited before
            // Reload. deviceID also holds non-Normal devices, so a device that is present but not
            // Normal does not reset its camera. A camera without audio, or already Disabled, is left as it is.
            foreach (var camera in Camera.CameraList)
            {
                if (camera.AudioInfo != null && !camera.AudioInfo.ID.Equals(DISABLED) && !deviceID.Contains(camera.AudioInfo.ID))
                {
                    CameraSetupInfo info = new CameraSetupInfo();
                    info.Copy(camera.SetupInfo);
                    info.AudioInfo.Copy(DEFAULTINFO);
                    camera.Reload(info, false);
                }
            }

            // Runs last, so the settings list reflects both the new devices and any audio reset
            // above.
            this.settingControl.RefreshAudioList();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Clears cameras and audio devices before the SDK is shut down; the flag is cleared so
            // a later call does not terminate twice.
            Camera.Clear();
            AudioDevice.Clear();
            if (EdsSDKLoaded)
            {
                EdsTerminateSDK();
                EdsSDKLoaded = false;
            }
        }

        /// <summary>
        /// Needs a prior UpdateCamera or UpdateAudioDevice call, since a null list throws here.
        /// Devices already bound to a camera are left out: a camera by its ID, a microphone by the
        /// cameras' audio IDs.
        /// </summary>
        public List<DeviceInfo> EnumDevice(DeviceType type)
        {
            // Video reads _devicesVideo and Audio reads _devicesAudio.
            IList<DeviceInfo> devices = type == DeviceType.Video ? _devicesVideo : _devicesAudio;
            List<DeviceInfo> list = new List<DeviceInfo>();
            foreach (var info in devices)
            {
                bool bound = type == DeviceType.Video
                    ? Camera.Contains(info.ID)
                    : Camera.Enum().Any(c => c.AudioInfo.ID == info.ID);
                if (!bound)
                {
                    list.Add(info);
                }
            }
            if (type == DeviceType.Audio)
            {
                // The appended Disabled entry is always last in the audio list, which
                // MapMicrophoneForCamera uses as its fallback.
                list.Add(DEFAULTINFO);
            }
            return list;
        }

        /// <summary>
        /// Linear search by ID over Camera.Enum(); returns null when no camera has that ID.
        /// </summary>
        private Camera GetCamera(DeviceInfo info)
        {
            foreach (var item in Camera.Enum())
            {
                if (item.ID.Equals(info.ID))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by serial string in three steps: first a registered AudioDevice, then an unbound
        /// enumerated microphone, and otherwise the last EnumDevice entry, which is the Disabled
        /// placeholder. Needs _devicesAudio filled.
        /// </summary>
        private void MapMicrophoneForCamera(Camera camera)
        {
            var deviceInfo = camera.Info;

            foreach (var item in AudioDevice.Enum())
            {
                if (deviceInfo.SerailString.Equals(item.Info.SerailString))
                {
                    camera.LinkToAudio(item.Info);
                    return;
                }
            }
            var list = this.EnumDevice(DeviceType.Audio);

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].SerailString.Equals(deviceInfo.SerailString))
                {
                    camera.LinkToAudio(list[i]);
                    return;
                }
            }
            camera.LinkToAudio(list[list.Count - 1]);
        }
        private void AddCameraToPanel(Camera camera)
        {
            CameraPanel.Children.Add(camera);
            OnPropertyChanged("CameraCount");
        }
        /// <summary>
        /// Registers the device, then links it to the first camera whose current audio serial
        /// string matches; later matching cameras are not linked.
        /// </summary>
        private void AddAudioDevice(DeviceInfo info)
        {
            AudioDevice.AddAudioDevice(new AudioDevice(info));
            foreach (var item in Camera.Enum())
            {
                if (item.AudioInfo.SerailString.Equals(info.SerailString))
                {
                    item.LinkToAudio(info);
                    return;
                }
            }
        }
        /// <summary>
        /// A video ID already present in the panel returns at once, so repeated enumeration is
        /// harmless. With bAutoMapMicrophone the microphone is found by serial string; otherwise
        /// the audio from info is used, and a null info links none.
        /// </summary>
        private void AddCamera(DeviceInfo video, CameraSetupInfo info = null, bool bAutoMapMicrophone = false)
        {
            // Check if already added
            foreach (Camera item in CameraPanel.Children)
            {
                if (item.ID == video.ID)
                {
                    return;
                }
            }

            // Every thumbnail is 200 wide.
            cameraThumbnailWidth = 200;
            var camera = new Camera(video, _mainCamera.Hwnd, true);
            camera.DataContext = this;
            camera.Width = cameraThumbnailWidth;
            camera.SetupInfo = info;
            camera.HorizontalAlignment = HorizontalAlignment.Left;
            camera.VerticalAlignment = VerticalAlignment.Center;
            camera.OnRemoved += Camera_OnRemoved;
            camera.SetDisplayName(ConfigureUtils.GetSourceName(video.ID));
            // A camera whose Initialize returns false is not added to the panel.
            if (camera.Initialize())
            {
                AddCameraToPanel(camera);
            }
            if (bAutoMapMicrophone)
            {
                //Find out microphone to map
                MapMicrophoneForCamera(camera);
            }
            else
            {
                if (info != null)
                {
                    camera.LinkToAudio(info.AudioInfo);
                }
            }
        }

        void AddAll()
        {
            var videos = EnumDevice(DeviceType.Video);
            foreach (var info in videos)
            {
                AddCamera(info, null, true);
            }
        }

        private void Camera_OnRemoved(Camera camera)
        {
            CameraPanel.Children.Remove(camera);
            OnPropertyChanged("CameraCount");
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Dragging starts only when the press lands inside WindowTitle's bounds, which stand
            // in for a caption bar on this custom window.
            Point curPoint = e.GetPosition(this.WindowTitle);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (curPoint.X >= 0 && curPoint.X < this.WindowTitle.ActualWidth &&
                    curPoint.Y >= 0 && curPoint.Y < this.WindowTitle.ActualHeight)
                {
                    this.DragMove();
                }
            }
        }

        public void SetWindowEnable(bool enable)
        {
            this.IsEnabled = enable;
        }

        public Camera SelectedCamera
        {
            // Reads the static Camera.SelectedCamera, so every window sees the same selection.
            get { return Camera.SelectedCamera; }
        }
    }
}
