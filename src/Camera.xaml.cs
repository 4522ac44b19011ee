/*
 * Camera is a WPF tile for one capture source. It keeps every live tile in the static CameraList,
 * tracks the single selection in SelectedCamera, and treats the static MainCamera as the large
 * preview. Each tile drives the CaptureManager lifecycle: Initialize deletes any old instance,
 * then creates and connects the camera and starts preview. Load then restores the selection, audio
 * and volume from ConfigureUtils. Unloaded releases the video and audio and removes the tile.
 * While loaded, every rendered frame polls the audio level to draw two level meters and to blink
 * the record flag during recording. RecordEnable, DisplayName and Reload rebuild the capture
 * pipeline, and they persist their changes through ConfigureUtils.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Capture;

namespace MCLiveCapture
{
    public partial class Camera : UserControl, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the bindings in the XAML. Many setters also raise the names
        /// of derived properties such as IsShowTopMask, because those getters have no change events
        /// of their own.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        /// <summary>
        /// Static, so one handler list is shared by all tiles. SelectedCamera invokes it whenever
        /// the selection changes to a different value, including null.
        /// </summary>
        public delegate void SelectedCameraChangedEvent(Camera newSelectedCamera);
        public static SelectedCameraChangedEvent SelectedCameraChanged = null;
        public delegate void CameraEnabledEvent(Camera camera);
        /// <summary>
        /// Invoked by RestartPreview only after preview has started and the audio info has been
        /// restored.
        /// </summary>
        public static CameraEnabledEvent CameraEnabled = null;
        /// <summary>
        /// Must be assigned before any non-placeholder Camera is constructed, because the
        /// constructor shows MainCamera.HostBorder.
        /// </summary>
        public static Camera MainCamera;
        /// <summary>
        /// 定义摄像头窗口的显示位置
        /// </summary>
        public static readonly DependencyProperty PlayWindowHorizontalAlignmentProperty 
            = DependencyProperty.Register("PlayWindowHorizontalAlignment"
            , typeof(HorizontalAlignment), typeof(Camera), new PropertyMetadata(HorizontalAlignment.Center));

        public HorizontalAlignment PlayWindowHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(PlayWindowHorizontalAlignmentProperty); }
            set { SetValue(PlayWindowHorizontalAlignmentProperty, value); }
        }

        public static readonly DependencyProperty PlayWindowVerticalAlignmentProperty
            = DependencyProperty.Register("PlayWindowVerticalAlignment"
            , typeof(VerticalAlignment), typeof(Camera), new PropertyMetadata(VerticalAlignment.Center));
        public VerticalAlignment PlayWindowVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(PlayWindowVerticalAlignmentProperty); }
            set { SetValue(PlayWindowVerticalAlignmentProperty, value); }
        }
        /// <summary>
        /// Chooses a 4:3 layout (true) or a 16:9 layout (false) for the main camera. Changing it
        /// re-runs the size calculation immediately.
        /// </summary>
        public bool IsStandard
        {
          get
          {
            return _isStandard;
          }
          set
          {
            if (_isStandard != value)
            {
              _isStandard = value;
              OnSizeChanged(null, null);
            }
          }
        }
        private bool _isStandard = true;
        /// <summary>
        /// Upper bound on how many cameras in CameraList may be running at once, as checked by
        /// CanEnableMoreCamera.
        /// </summary>
        private static int stream_limit = 2;

        /// <summary>
        /// Counts the running cameras in CameraList and returns false as soon as the count reaches
        /// stream_limit. With a limit of 2, one running camera gives true and two give false. A
        /// running caller is counted like any other camera.
        /// </summary>
        private static bool CanEnableMoreCamera()
        {
            int n = 0;
            foreach (Camera c in CameraList)
            {
                if (CaptureManager.IsCameraRunning(c.ID)
                    && ++n >= stream_limit)
                {
                    return false;
                }
            }
            return true;
        }

        public delegate void OnRemovedDelegate(Camera camera);
        public delegate void OnRefreshAudioSourceDelegate();
        public delegate void OnRefreshAudioSliderDelegate(string audioID);
        public event OnRemovedDelegate OnRemoved = null;
        public event OnRefreshAudioSourceDelegate OnRefreshAudioSource = null;
        public event OnRefreshAudioSliderDelegate OnRefreshAudioSlider = null;

        #region Audio
        #region calculate level

        //起始颜色： 0 0xff 0
        //终止颜色： 0xff 0 0
        private Color startColor = Color.FromArgb(255, 0, 255, 0);
        /// <summary>
        /// Meter bars blend from startColor (green) at the left to endColor (red) at the right.
        /// </summary>
        private Color endColor = Color.FromArgb(255, 255, 0, 0);

        /// <summary>
        /// Linear blend across the bar index. Index 0 gives startColor, and index nCount/2 gives
        /// the midpoint blend. The last bar, nCount-1, stops just short of endColor. nCount 0
        /// returns startColor and avoids a divide by zero. WPF Color arithmetic works on the scRGB
        /// channels.
        /// </summary>
        private Color calcGradientColor(int index, int nCount)
        {
            if (0 == nCount)
            {
                return startColor;
            }
            return startColor + (endColor - startColor) * (float)(index * 1.0 / nCount);
        }

        #endregion

        /// <summary>
        /// Each bar takes RECT_WIDTH pixels of the meter: a 3-pixel rectangle plus a 1-pixel left
        /// margin. initAudioLevel uses the same value to decide how many bars fit.
        /// </summary>
        readonly static int RECT_WIDTH = 4;
        /// <summary>
        /// The last level reading. Its time is passed back to CaptureManager.GetAudioLevel, so only
        /// newer samples count as fresh, and its left and right values are the starting point for
        /// the decay.
        /// </summary>
        private AudioLevel _preLevel = new AudioLevel();
        Shape generateAudioRect(int index, int nCount)
        {
            Rectangle rect = new Rectangle();
            rect.Width = RECT_WIDTH - 1;
            rect.Height = this.AudioLeftLevel.ActualHeight;
            rect.Visibility = Visibility.Visible;
            rect.Fill = new SolidColorBrush(calcGradientColor(index, nCount));
            rect.Margin = new Thickness(1/*dpi*/, 0, 0, 0);

            return rect;
        }

    /// <summary>
    /// Counts consecutive frames whose fresh right-channel level is below the floor, for audio IDs
    /// containing the text checked in levelTimer_Tick. After 20 such frames both meters are
    /// cleared.
    /// </summary>
    private int silence = 0;
    /// <summary>
    /// The meter range in level units: a level of -sensibility or lower shows no bars, and 0 shows
    /// every bar.
    /// </summary>
    private int sensibility = 55;
    public bool IsDVCamcorder { get { return CaptureManager.IsDVCamcorder(ID); } }
    /// <summary>
    /// With no id, reconnects the audio device already linked in AudioInfo. For a DV camcorder
    /// nothing is connected; the built-in audio info is copied into AudioInfo instead, which also
    /// changes SetupInfo.AudioInfo, since AudioInfo returns that object. The meters are rebuilt
    /// only on the non-DV path, so their bar count follows the current panel width.
    /// </summary>
    public void Audio_load(string id = null)
    {
      if (IsDVCamcorder == false)
      {
        if (id == null && AudioInfo != null)
        {
          id = AudioInfo.ID;
        }
        CaptureManager.Connect(id);
        initAudioLevel(AudioLeftLevel);
        initAudioLevel(AudioRightLevel);
      }
      else
      {
        AudioInfo.Copy(MainWindow.BUILD_IN_AUDIOINFO);
      }
    }
    /// <summary>
    /// Releases the linked audio device. Only the selected tile notifies listeners, because the
    /// shared audio source list follows the selection.
    /// </summary>
    public void Audio_Unloaded()
    {
      CaptureManager.Delete(AudioInfo.ID, 0, IntPtr.Zero);

      if (IsSelect && OnRefreshAudioSource != null)
      {
        this.OnRefreshAudioSource();
      }
    }
        /// <summary>
        /// init rect in container
        /// </summary>
        /// <param name="panel"></param>
        public void initAudioLevel(StackPanel panel)
        {
            // UpdateLayout is needed so that ActualWidth reflects the current layout before the
            // bar count is taken. A 100-pixel panel gives 100/4 = 25 bars. All bars start hidden,
            // and RefreshAudioLevel reveals them.
            panel.Children.Clear();
            panel.UpdateLayout();
            int nCount = (int)(panel.ActualWidth / RECT_WIDTH);
            for (int i = 0; i < nCount; ++i)
            {
                Shape rect = generateAudioRect(i, nCount);
                rect.Visibility = Visibility.Hidden;
                panel.Children.Add(rect);
            }
        }
        /// <summary>
        /// Disabled tiles report MainWindow.DISABLED instead of the real device ID, so level
        /// polling and StartRecord use that value while recording is off.
        /// </summary>
        public string AudioID
        {
            get
            {
                if (RecordEnable)
                {
                    return AudioInfo.ID;
                }
                return MainWindow.DISABLED;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Runs on every WPF render frame. A fresh sample replaces _preLevel. Otherwise each
        /// channel falls by 10 per frame, floored at -sensibility. For example, with sensibility
        /// 55, a stale left level of -20 shows as -30, -40, -50, then -55. A level L at or above
        /// the floor lights (L+55)/55 of the bars. At -55 no bar is lit.
        /// </summary>
        private void levelTimer_Tick(object sender, EventArgs e)
        {
            AudioLevel level = CaptureManager.GetAudioLevel(AudioID, _preLevel.time);
            if (level.time > _preLevel.time)
            {
                _preLevel = level;
            }
            else
            {
                level.left = Math.Max(-sensibility, _preLevel.left - 10);
                level.right = Math.Max(-sensibility, _preLevel.right - 10);
                level.time = _preLevel.time;
                _preLevel = level;
            }
            if (level.left >= -sensibility)
            {
                int all = level.left + sensibility;
                Debug.Assert(all >= 0);
                RefreshAudioLevel(AudioLeftLevel, all);
            }
            if (level.right >= -sensibility)
            {
                int all = level.right + sensibility;
                Debug.Assert(all >= 0);
                RefreshAudioLevel(AudioRightLevel, all);
            }
            else if (AudioInfo.ID.Contains("Cyrofen") && ++silence >= 20)
            {
                silence = 0;
                RefreshAudioLevel(AudioLeftLevel, 0);
                RefreshAudioLevel(AudioRightLevel, 0);
            }

            // While FlagFlick is on, the flag switches brushes every half of a 1000-tick period of
            // the shared timer.
            if (FlagFlick)
            {
                ulong time = MainWindow.GetTimerTickCount();
                time = time % 1000;
                if (time < 500)
                {
                    RecordFlag.Fill = RecordFlagNormalBrush;
                }
                else
                {
                    RecordFlag.Fill = RecordFlagFlickBrush;
                }
            }
        }

        /// <summary>
        /// Blocks until CaptureManager.Stop returns. StopAsync runs it on a background thread, so a
        /// pending stop does not keep the process alive.
        /// </summary>
        public void Stop()
        {
            CaptureManager.Stop(ID);
        }

        public void StopAsync()
        {
            Thread stopThread = new Thread(Stop);
            stopThread.IsBackground = true;
            stopThread.Priority = ThreadPriority.Normal;
            stopThread.Start();
        }

        /// <summary>
        /// The lit count is the fraction level/sensibility of the bars, truncated. For example, 35
        /// of 55 with 50 bars gives 31 lit bars. Bars below visibleCount are shown and the rest are
        /// hidden, so the meter grows from the green end. The loop re-checks Children.Count and
        /// stops if the panel has fewer children than at the start.
        /// </summary>
        private void RefreshAudioLevel(StackPanel panel, double level)
        {
            int n = panel.Children.Count;
            int visibleCount = (int)(level / sensibility * n);

            for (int i = 0; i < n; ++i)
            {
                if (i >= panel.Children.Count)
                    return;
                if (i < visibleCount)
                {
                    panel.Children[i].Visibility = Visibility.Visible;
                }
                else
                {
                    panel.Children[i].Visibility = Visibility.Hidden;
                }
            }
        }
        #endregion

        #region Properties
        static Camera _selectedCamera = null;
        /// <summary>
        /// Static, because only one tile is selected at a time. The setter fires
        /// SelectedCameraChanged only when the value actually changes.
        /// </summary>
        public static Camera SelectedCamera
        {
            get
            {
                return _selectedCamera;
            }
            set
            {
                if (_selectedCamera != value)
                {
                    _selectedCamera = value;
                    if (SelectedCameraChanged != null)
                        SelectedCameraChanged(value);
                }
            }
        }

        /// <summary>
        /// Returns true when no camera matches cameraName, so unknown sources count as having audio
        /// disabled.
        /// </summary>
        public static bool IsCameraAudioDisabled(string cameraName)
        {
            foreach (Camera camera in CameraList)
            {
                // Expects cameraName to end with the display name followed by exactly 4 more
                // characters. Example: a 20-character name and a 6-character display name compare
                // characters 10 to 15. A camera whose display name does not fit is skipped.
                int startIndex = cameraName.Length - camera.DisplayName.Length - 4;
                if (startIndex < 0)
                    continue;
                string realCameraName = cameraName.Substring(startIndex, camera.DisplayName.Length);
                if (camera.DisplayName.Equals(realCameraName))
                {
                    return camera.IsAudioDisabled;
                }
            }
            return true;
        }
        /// <summary>
        /// Holds every non-placeholder tile in construction order. The constructor adds tiles;
        /// Unloaded, a failed Initialize and Clear remove them. Index 0 is the default fallback for
        /// selection.
        /// </summary>
        public static List<Camera> CameraList = new List<Camera>();
        public static IEnumerable<Camera> Enum()
        {
            return CameraList;
        }
        /// <summary>
        /// True when at least one tile has recording enabled.
        /// </summary>
        public static bool CanRecord()
        {
            int enabledCount = 0;
            foreach (Camera camera in CameraList)
            {
                if (camera.RecordEnable)
                {
                    enabledCount++;
                }
            }

            return (enabledCount > 0);
        }
        public static void SelectFirstCanRecordCamera()
        {
            foreach (Camera camera in CameraList)
            {
                if (camera.RecordEnable)
                {
                    camera.Select(true);
                    break;
                }
            }
        }
        public static bool Contains(string id)
        {
            foreach (Camera camera in CameraList)
            {
                if (camera.ID == id)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Deletes every capture instance with one shared timestamp and empties the list from the
        /// front. It changes neither SelectedCamera nor any selection handler.
        /// </summary>
        public static void Clear()
        {
            ulong timestamp = MainWindow.GetTimerTickCount();
            while (CameraList.Count > 0)
            {

                CaptureManager.Delete(CameraList[0].ID, timestamp, CameraList[0].Hwnd);
                CameraList.RemoveAt(0);
            }
        }
        /// <summary>
        /// Out-of-range indexes are ignored. A negative index is not guarded by this check.
        /// </summary>
        public static void SelectIndexOf(int index)
        {
            if (index < CameraList.Count)
            {
                CameraList[index].Select(true);
            }
        }

        public string EnableButtonTooltip
        {
            get
            {
                if (RecordEnable)
                    return StringTranslator.GetString("DisableRecording");
                else
                    return StringTranslator.GetString("EnableRecording");
            }
        }
        public bool IsSelect { get { return SelectedCamera == this; } }
        public DeviceInfo Info { get; set; }
        public IntPtr MainHwnd { get; set; }
        /// <summary>
        /// Window handle of the inlay grid that hosts the native preview, or IntPtr.Zero while
        /// there is no inlay grid.
        /// </summary>
        public IntPtr Hwnd
        {
            get
            {
                return inlayGrid != null ? inlayGrid.Hwnd : IntPtr.Zero;
            }
        }
        /// <summary>
        /// Placeholders have no Info, so ID is the empty string and DeviceName is string.Empty.
        /// </summary>
        public string ID { get { return Info != null ? Info.ID : ""; } }
        public string DeviceName { get { return (Info == null) ? string.Empty : Info.Name; } }
        public string FilePath { get { return CaptureManager.GetFilePath(ID); } }
        private string _displayName = string.Empty;
        /// <summary>
        /// A rejected name keeps the old value, but the setter still raises DisplayName so the
        /// bound text box shows the kept name again. It then persists that name and force-reloads
        /// from copies of the setup and audio info, which tears down and recreates the capture
        /// instance.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                if (_displayName != value)
                {
                    if (GetNewName(_displayName, ref value))
                    {
                        _displayName = value;
                    }
                    this.OnPropertyChanged("DisplayName");
                    ConfigureUtils.SetSourceName(ID, DisplayName);
                    CameraSetupInfo newSetupInfo = new CameraSetupInfo();
                    newSetupInfo.Copy(SetupInfo);
                    newSetupInfo.AudioInfo.Copy(AudioInfo);
                    Reload(newSetupInfo, true);
                }
            }
        }
        public object SelectedFilter { get; set; }

        /// <summary>
        /// Only leading spaces are trimmed, and the trimmed text goes back through ref. For
        /// example, "  Desk" is checked as "Desk". An illegal path character shows the rename
        /// warning. A length that fails returns false without any message.
        /// </summary>
        private bool GetNewName(string oldValue, ref string newValue)
        {
            newValue = newValue.TrimStart(new char[] { ' ' });
            if (!FileUtil.IslegalFilePath(newValue))
            {
                WarnWindow.ShowMessage(StringTranslator.GetString("SettingControl.RenameSourceErrorString"), null);
                return false;
            }

            if (!FileUtil.IsSourceNameLenthLegal(newValue))
            {
                return false;
            }
            else
            {
                string tempDisplayName = newValue;
                // The comparison ignores case. A clash with the selected camera is allowed because
                // focusing the name box selects this camera, so its own current name does not
                // count. Another source's name shows the same warning as an illegal one.
                Camera camera = CameraList.Find(delegate (Camera cam) { return cam.DisplayName.ToLower() == tempDisplayName.ToLower(); });
                if (camera != null && camera != SelectedCamera)
                {
                    WarnWindow.ShowMessage(StringTranslator.GetString("SettingControl.RenameSourceErrorString"), null);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Names cannot be edited while SmallWindow is recording. OnSmallWindowPropertyChanged
        /// raises the change when IsRecord changes.
        /// </summary>
        public bool IsNameReadOnly { get { return SmallWindow.Instance.IsRecord; } }
        /// <summary>
        /// This is the same object as SetupInfo.AudioInfo, so Copy calls on AudioInfo change
        /// SetupInfo as well.
        /// </summary>
        public DeviceInfo AudioInfo { get { return SetupInfo.AudioInfo; } }
        public Dictionary<PropertyID, ControlInfo> CameraControlInfo { get { return _CameraControlInfo._ControlInfos; } }
        private CameraSetupInfo _SetupInfo = new CameraSetupInfo();
        /// <summary>
        /// The setter copies the incoming values into the existing object and ignores null, so
        /// references already held to SetupInfo and AudioInfo stay current.
        /// </summary>
        public CameraSetupInfo SetupInfo
        {
            set
            {
                if (value != null)
                {
                    _SetupInfo.Copy(value);
                }
            }
            get { return _SetupInfo; }
        }
        private ControlItems _CameraControlInfo = new ControlItems();
        private bool _isShowEnableButton = true;
        public bool IsShowEnableButton
        {
            get
            {
                return _isShowEnableButton;
            }
            set
            {
                if (_isShowEnableButton != value)
                {
                    _isShowEnableButton = value;
                    this.OnPropertyChanged("IsShowEnableButton");
                    this.OnPropertyChanged("IsShowTopMask");
                    this.OnPropertyChanged("IsShowTotalMask");
                }
            }
        }

        // 录制摄像头时，显示顶部遮罩层
        public bool IsShowTopMask
        {
            get
            {
                return IsShowEnableButton && RecordEnable;
            }
        }
        // 未录制摄像头时，显示整个遮罩层
        public bool IsShowTotalMask
        {
            get
            {
                return IsShowEnableButton && !RecordEnable;
            }
        }
        /// <summary>
        /// Holds the audio info that StopPreview sets aside while recording is disabled, so that
        /// RestartPreview can restore it.
        /// </summary>
        private CameraSetupInfo _generalInfo = new CameraSetupInfo();
        private bool _recordEnable = true;
        /// <summary>
        /// Outside recording, enabling restarts preview; a result of 0 means the stream limit was
        /// reached and -1 means preview failed. Either failure reverts the field, shows a message
        /// and returns before the flag is persisted. On failure RestartPreview itself assigns
        /// false, which re-enters this setter and runs the disabling path first. During recording
        /// only disabling is accepted, and preview keeps running.
        /// </summary>
        public bool RecordEnable
        {
            get
            {
                return _recordEnable;
            }
            set
            {
                if (!SmallWindow.Instance.IsRecord && _recordEnable != value)
                {
                    _recordEnable = value;
                    if (RecordEnable)
                    {
                        int rs = RestartPreview();
                        if (rs <= 0)
                        {
                            _recordEnable = false;

                            if (rs < 0)
                                FileUtil.ShowWebcamOccupiedMessage();
                            else
                                FileUtil.ShowLiteLimitMsg();

                            return;
                        }
                    }
                    else
                    {
                        StopPreview();
                    }
                    if (this == SelectedCamera)
                        SelectedCameraChanged(this);

                    if (AudioInfo != null)
                        CaptureManager.Pause(AudioInfo.ID, RecordEnable ? false : true);
                    // Turning off the built-in source also turns off SmallWindow's
                    // minimize-while-recording option.
                    if (RecordEnable == false && Info.Sourcetype == SourceType.BUILD_IN)
                    {
                        SmallWindow.Instance.IsMinimizeWhileRecording = false;
                    }
                    this.OnPropertyChanged("RecordEnable");
                    this.OnPropertyChanged("IsShowTotalMask");
                    this.OnPropertyChanged("IsShowTopMask");
                    this.OnPropertyChanged("EnableButtonTooltip");
                }
                else if (SmallWindow.Instance.IsRecord && value == false)
                {
                    _recordEnable = value;
                    this.OnPropertyChanged("RecordEnable");
                    this.OnPropertyChanged("IsShowTotalMask");
                    this.OnPropertyChanged("IsShowTopMask");
                    this.OnPropertyChanged("EnableButtonTooltip");
                }

                // Reached by every assignment except a failed enable, so the stored flag follows
                // _recordEnable even when the value was unchanged or rejected.
                ConfigureUtils.SetCameraEnable(ID, _recordEnable);
            }
        }
        /// <summary>
        /// The margin, mask width and mask height follow the main window state: smaller values for
        /// Normal, larger ones for Maximized, and 0 when minimized or when there is no main window.
        /// OnWindowStateChanged raises all three.
        /// </summary>
        public Thickness ItemMargin
        {
            get
            {
                if (MainWindow.Instance == null)
                    return new Thickness(0);
                else if (MainWindow.Instance.WindowState == WindowState.Normal)
                    return new Thickness(11, 0, 0, 16);
                else if (MainWindow.Instance.WindowState == WindowState.Maximized)
                    return new Thickness(20, 0, 0, 20);
                else
                    return new Thickness(0);
            }
        }

        public double TopMaskWidth
        {
            get
            {
                if (MainWindow.Instance == null)
                    return 0;
                else if (MainWindow.Instance.WindowState == WindowState.Normal)
                    return 200;
                else if (MainWindow.Instance.WindowState == WindowState.Maximized)
                    return 375;
                else
                    return 0;
            }
        }

        public double TopMaskHeight
        {
            get
            {
                if (MainWindow.Instance == null)
                    return 0;
                else if (MainWindow.Instance.WindowState == WindowState.Normal)
                    return 29;
                else if (MainWindow.Instance.WindowState == WindowState.Maximized)
                    return 55;
                else
                    return 0;
            }
        }

        private bool _flagFlick = false;

        private static readonly SolidColorBrush RecordFlagNormalBrush = Application.Current.FindResource("Skin02_CameraRecordFlagNormal_Brush") as SolidColorBrush;
        private static readonly SolidColorBrush RecordFlagFlickBrush = Application.Current.FindResource("Skin02_CameraRecordFlagFlick_Brush") as SolidColorBrush;

        /// <summary>
        /// levelTimer_Tick only alternates the brushes while this flag is on, so turning it off
        /// puts the normal brush back explicitly.
        /// </summary>
        public bool FlagFlick
        {
            get
            {
                return _flagFlick;
            }

            set
            {
                if (_flagFlick != value)
                {
                    _flagFlick = value;
                    if (!_flagFlick)
                    {
                        RecordFlag.Fill = RecordFlagNormalBrush;
                    }
                    this.OnPropertyChanged("FlagFlick");
                }
            }
        }
        #endregion

        #region enclosed
        public readonly static string PREVIEWSOURCE = "Preview source ";
        private string PreviewName = PREVIEWSOURCE;
        /// <summary>
        /// A null info builds a placeholder that is not listed, has no border and cannot be
        /// clicked. Real tiles join CameraList and select themselves on a left click. Both kinds
        /// follow main window state changes. MainWindow.Instance must already exist.
        /// </summary>
        public Camera(DeviceInfo info, IntPtr mainHwnd, bool isStandard)
        {
            InitializeComponent();

            _isStandard = isStandard;
            Info = info;
            MainHwnd = mainHwnd;
            if (info != null) //not placeholder
            {
                CameraList.Add(this);
                DockPanel.Visibility = Visibility.Visible;
                this.MouseLeftButtonDown += CameraRect_MouseLeftButtonDown;
                MainCamera.HostBorder.Visibility = Visibility.Visible;
            }
            else
            {
                CameraBorder.BorderThickness = new Thickness(0);
                HostBorder.Visibility = System.Windows.Visibility.Hidden;
            }
            MainWindow.Instance.StateChanged += OnWindowStateChanged;
        }

        /// <summary>
        /// Returns early on a zero or NaN size. The main camera keeps its full width and derives
        /// the height: 800 wide gives 600 in 4:3 or 450 in 16:9. Other tiles use fixed sizes,
        /// 200x112 in Normal or 375x210 otherwise, plus the DockPanel height. UpdateLayout must run
        /// before HostBorder is measured to size the inlay, and the audio meters are then rebuilt
        /// for the new width.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
          if ((this.ActualHeight == 0 || this.ActualWidth == 0 || Double.IsNaN(this.ActualHeight) || Double.IsNaN(this.ActualWidth)))
          {
            return;
          }          
          bool isMainCamera = (this == MainCamera);
          double innerwidth, innerheight;
          if (this == MainCamera)
          {
            double acw = this.ActualWidth / (IsStandard ? 4 : 16);
            innerwidth = (IsStandard ? 4 : 16) * acw;
            innerheight = (IsStandard ? 3 : 9) * acw;
          }
          else
          {
            innerwidth = MainWindow.Instance.WindowState == WindowState.Normal ? 200 : 375;
            innerheight = MainWindow.Instance.WindowState == WindowState.Normal ? 112 : 210;
            Width = innerwidth;
          }
          MainGrid.Width = innerwidth;
          MainGrid.Height = innerheight + (isMainCamera ? 0 : DockPanel.Height);


          MainGrid.UpdateLayout();
          Resize(HostBorder.ActualWidth, HostBorder.ActualHeight);
          Audio_load(null);
        }

        private void CameraRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Info != null)
            {
                Select(true);
            }
        }

        /// <summary>
        /// Releases the capture instance. If this tile was selected, the selection moves to a
        /// neighbour: the second tile when this one is first, otherwise the first. For example, in
        /// [A,B,C], removing A selects B and removing C selects A. The tile stays in CameraList,
        /// and a sole selected tile leaves SelectedCamera null.
        /// </summary>
        private void RemoveSelf()
        {
            if (Info != null)
            {
                CaptureManager.Delete(ID, 0, Hwnd);
                if (IsSelect)
                {
                    SelectedCamera = null;
                    for (int i = 0; i < CameraList.Count; ++i)
                    {
                        if (this.ID.Equals(CameraList[i].ID))
                        {
                            if (i == 0 && CameraList.Count > 1)
                            {
                                SelectedCamera = CameraList[1];
                                return;
                            }
                            else if (i > 0)
                            {
                                SelectedCamera = CameraList[0];
                                return;
                            }
                        }
                    }
                }
            }
        }

        private void Camera_Loaded(object sender, RoutedEventArgs e)
        {
            // Level polling runs every frame from here until Unloaded.
            CompositionTarget.Rendering += levelTimer_Tick;
            Load();
        }

        /// <summary>
        /// A placeholder only stops the level polling. A real tile stops its recording and detaches
        /// its handlers, releases audio and video, leaves CameraList, and hands the selection to
        /// the first remaining tile; if none remains, the selection is cleared.
        /// </summary>
        private void Camera_Unloaded(object sender, RoutedEventArgs e)
        {
            CompositionTarget.Rendering -= levelTimer_Tick;
            if (Info == null)
                return;

            SmallWindow.Instance.StopCameraRecord(ID);
            SmallWindow.Instance.PropertyChanged -= OnSmallWindowPropertyChanged;
            MainWindow.Instance.StateChanged -= OnWindowStateChanged;
            Audio_Unloaded();
            CaptureManager.Delete(ID, 0, Hwnd);
            CameraList.Remove(this);
            if (SelectedCamera == this && CameraList.Count > 0)
            {
                SelectedCamera = null;
                CameraList[0].Select(true);
            }
            else if (SelectedCamera == this && CameraList.Count == 0)
            {
                Select(false);
            }
        }
        /// <summary>
        /// Nothing happens unless a listener has subscribed to OnRemoved. Initialize also calls
        /// this when Connect fails.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (OnRemoved != null)
            {
                CaptureManager.Remove(DeviceType.VIRTUAL_WINDOW, ID);
                OnRemoved(this);
            }
        }
        
        /// <summary>
        /// Audio counts as disabled when the linked audio ID equals MainWindow.DEFAULTINFO's ID.
        /// StopRecord uses this to choose the overload without audio.
        /// </summary>
        public bool IsAudioDisabled { get { return AudioInfo.ID.Equals(MainWindow.DEFAULTINFO.ID); } }

        void Resize(double width, double height)
        {
            inlayGrid.Width = width;
            inlayGrid.Height = height;
        }

        /// <summary>
        /// The main camera is skipped because its size follows its own width rather than the window
        /// state.
        /// </summary>
        void OnWindowStateChanged(object sender, EventArgs e)
        {
            if (this == MainCamera)
                return;
            NotifyWindowStateChanged();
            OnSizeChanged(null, null);
        }

        private void NotifyWindowStateChanged()
        {
            this.OnPropertyChanged("ItemMargin");
            this.OnPropertyChanged("TopMaskWidth");
            this.OnPropertyChanged("TopMaskHeight");
            this.OnPropertyChanged("IsShowTopMask");
            this.OnPropertyChanged("IsShowTotalMask");
        }

        private void EnableButton_Click(object sender, RoutedEventArgs e)
        {
            RecordEnable = !RecordEnable;
        }

        private void OnSmallWindowPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsRecord")
            {
                this.OnPropertyChanged("IsNameReadOnly");
            }
            if (e.PropertyName == "IsRecord" || e.PropertyName == "IsPause")
            {
                // The flag blinks only for an enabled tile while recording is running and not
                // paused.
                this.FlagFlick = RecordEnable && SmallWindow.Instance.IsRecord && !SmallWindow.Instance.IsPause;
            }
        }


        /// <summary>
        /// Return moves keyboard focus to the next element below, so the name box loses focus.
        /// </summary>
        private void TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Down));
            }
        }

        /// <summary>
        /// Returns 1 on success, 0 when CanEnableMoreCamera refuses, and -1 when preview fails to
        /// start. The old instance is deleted before it is recreated and reconnected. On success
        /// the stored latency is reapplied and the audio info set aside by StopPreview is restored,
        /// after which CameraEnabled is invoked.
        /// </summary>
        public int RestartPreview()
        {
            CaptureManager.Delete(ID, 0, Hwnd);
            CaptureManager.CreateCamera(ID, SetupInfo);
            CaptureManager.Connect(ID, MainHwnd, Hwnd, this != SelectedCamera);
            bool isFilterValue = CanEnableMoreCamera();
            if (!isFilterValue || !CaptureManager.Preview(ID))
            {
                RecordEnable = false;
                return isFilterValue ? -1 : 0;
            }

            if (ID.Equals(MainWindow.VIRTUAL_CAMERA)) CaptureManager.SetMirrored(ID, Hwnd, false);

            int latency = 0;
            if (ConfigureUtils.GetSourceLatency(ID, ref latency)) CaptureManager.SetProperty(ID, PropertyID.Latency, latency, false);

            AudioInfo.Copy(_generalInfo.AudioInfo);
            CameraEnabled?.Invoke(this);
            return 1;
        }

        /// <summary>
        /// Sets the current audio info aside in _generalInfo and resets SetupInfo.AudioInfo to a
        /// fresh CameraSetupInfo's default, so a disabled tile keeps no linked audio.
        /// RestartPreview undoes this.
        /// </summary>
        public void StopPreview()
        {
            CaptureManager.Delete(ID, 0, Hwnd);
            _generalInfo.AudioInfo.Copy(AudioInfo);
            SetupInfo.AudioInfo.Copy(new CameraSetupInfo().AudioInfo);
        }

        /// <summary>
        /// Audio changes are applied first, and anything other than DISABLED is reconnected. The
        /// video pipeline is rebuilt when forced, or when a real tile's setup differs. The rebuild
        /// can move the selection through RemoveSelf, and it skips Load if Initialize fails. The AR
        /// sticker always ends up set from a FilterSettingItem in SelectedFilter, or cleared.
        /// </summary>
        public void Reload(CameraSetupInfo setupInfo,bool bForce = false)
        {
            if (!setupInfo.AudioInfo.Equals(SetupInfo.AudioInfo))
            {
                SetupInfo.AudioInfo.Copy(setupInfo.AudioInfo);
            }
            if (!setupInfo.AudioInfo.ID.Equals(MainWindow.DISABLED))
            {
                Audio_load(setupInfo.AudioInfo.ID);
            }
            if (bForce ||
                (Info != null
                && SetupInfo.Equals(setupInfo) == false))
            {
                SetupInfo = setupInfo;
                RemoveSelf();
                if (Initialize())
                {
                    Load();
                }
            }
            if (SelectedFilter is FilterSettingItem s)
            {
                CaptureManager.SetARSticker(ID, Hwnd, s.FilePath, s.RecordPositionX, s.RecordPositionY, s.RecordWidth, s.RecordHeight, true, s.FacePosition);
            }
            else
            {
                CaptureManager.SetARSticker(ID, Hwnd, string.Empty, 0, 0, 0, 0, false, 1);
            }
        }
        /// <summary>
        /// Reads back the resolution the device actually connected with, which may differ from the
        /// one requested.
        /// </summary>
        void GetConfiguredResolution()
        {
            int width = 0, height = 0;
            CaptureManager.GetResolution(ID, ref width, ref height);
            SetupInfo.Width = width;
            SetupInfo.Height = height;
        }
        public static Camera GetScreenCapture()
        {
            foreach (Camera camera in Enum())
            {
                if (camera.ID.Equals(MainWindow.VIRTUAL_CAMERA))
                {
                    return camera;
                }
            }
            return null;
        }
        /// <summary>
        /// Fills in a resolution only when width or height is still 0: the ConfigureUtils profile
        /// when available, otherwise 800x448.
        /// </summary>
        void GetRecommendedResolution()
        {
            if (SetupInfo.Width == 0 || SetupInfo.Height == 0)
            {
                //according to the specification of hardware
                int width = 0, height = 0;
                if (ConfigureUtils.GetProfile(ref width, ref height))
                {
                    SetupInfo.Width = width;
                    SetupInfo.Height = height;
                }
                else //unsupported
                {
                    SetupInfo.Width = 800;
                    SetupInfo.Height = 448;
                }
            }
        }
        /// <summary>
        /// Deletes any old video and audio instances, then loads screen capture settings for the
        /// virtual camera. A stored codec is applied only when a stored resolution can be read as
        /// well. Otherwise the virtual camera picks codec 1 when the performance level is above 1,
        /// and 2 when it is not. A non-zero Connect result removes the tile and returns false.
        /// Success restores the stored enable flag, then disables the tile if the stream limit is
        /// reached or preview fails.
        /// </summary>
        public bool Initialize()
        {
            inlayGrid.ID = ID;
            CaptureManager.Delete(ID, 0, Hwnd);
            CaptureManager.Delete(AudioInfo.ID, 0, IntPtr.Zero);

            if (ID.Equals(MainWindow.VIRTUAL_CAMERA)
                && SetupInfo != null)
            {
                SetupInfo.FrameRate = ConfigureUtils.GetScreenCaptureFrameRate();
                SetupInfo.EnableMouseClickAnimation = ConfigureUtils.GetMouseClickAnimation();
                SetupInfo.EnableShowKeyboardClick = ConfigureUtils.GetShowKeyboardClick();
                ConfigureUtils.GetScreenCaptureArea(SetupInfo);
            }


            int codecType = 0;
            int width = 0, height = 0;
            if (ConfigureUtils.GetCodecType(ID, ref codecType) && ConfigureUtils.GetSourceResolution(ID, ref width, ref height))
            {
                SetupInfo.CodecType = codecType;
                SetupInfo.Width = width;
                SetupInfo.Height = height;
            }
            else if (ID.Equals(MainWindow.VIRTUAL_CAMERA))
            {

                SetupInfo.CodecType = ConfigureUtils.GetPerformanceLevel() > 1 ? 1 : 2;
            }
            CaptureManager.CreateCamera(ID, SetupInfo);
            int latency = 0;
            if (ConfigureUtils.GetSourceLatency(ID, ref latency)) CaptureManager.SetProperty(ID, PropertyID.Latency, latency, false);
            if (0 != CaptureManager.Connect(ID, MainHwnd, Hwnd))
            {
                Remove_Click(null, null);
                CameraList.Remove(this);
                return false;
            }

            if (ID.Equals(MainWindow.VIRTUAL_CAMERA)) CaptureManager.SetMirrored(ID, Hwnd, false);

            GetConfiguredResolution();
            if (!string.IsNullOrEmpty(ID))
                RecordEnable = ConfigureUtils.GetCameraEnable(ID);
            if (!CanEnableMoreCamera() || !CaptureManager.Preview(ID))
                RecordEnable = false;

            return true;
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps repeated Load calls from adding the SmallWindow
        /// handler twice. The size, audio and stored volume are applied only while recording is
        /// enabled.
        /// </summary>
        public void Load()
        {
            if (this != MainCamera)
            {
                SmallWindow.Instance.PropertyChanged -= OnSmallWindowPropertyChanged;
                SmallWindow.Instance.PropertyChanged += OnSmallWindowPropertyChanged;
            }
            SelectCfgCamera();
            if (RecordEnable)
            {
                OnSizeChanged(null, null);
                Audio_load(null);

                int volume = 0;
                if (ConfigureUtils.GetSourceVolume(ID, AudioID, ref volume)) CaptureManager.SetProperty(AudioID, PropertyID.Volume, volume, false);

                this.OnPropertyChanged("IsShowEnableButton");
                this.OnPropertyChanged("IsShowTotalMask");
                this.OnPropertyChanged("IsShowTopMask");
            }
        }

        /// <summary>
        /// Every tile runs this from Load. When the configured camera is enabled and listed, only
        /// that tile selects itself. Otherwise the first record-enabled tile is selected, or
        /// CameraList[0] when none is enabled, which needs a non-empty list.
        /// </summary>
        void SelectCfgCamera()
        {
            string cfgCamera = ConfigureUtils.GetSelectedCamera();
            bool isVideoEnable = ConfigureUtils.GetCameraEnable(cfgCamera) && Camera.Contains(cfgCamera);
            if (isVideoEnable)
            {
                if (cfgCamera == ID)
                    Select(true);
            }
            else
            {
                Camera canRecordCamera = Camera.CameraList.Find(x => x.RecordEnable == true);
                if (canRecordCamera != null)
                    canRecordCamera.Select(true);
                else
                    Camera.CameraList[0].Select(true);
            }
        }

        /// <summary>
        /// While recording, a disabled tile cannot be selected. Selecting first deselects the
        /// previous tile, then informs CaptureManager, persists the choice and closes the
        /// screenshot windows unless this is the screen capture source. IsSelect is raised in every
        /// case that gets past the first check.
        /// </summary>
        public void Select(bool bSelect)
        {
            if (bSelect && RecordEnable == false && SmallWindow.Instance.IsRecord)
            {
                return;
            }
            if (bSelect == false)
            {
                SelectedCamera = null;
            }
            if (bSelect && SelectedCamera != this && Info != null)
            {
                if (SelectedCamera != null)
                {
                    SelectedCamera.Select(false);
                }

                CaptureManager.Select(Info.ID);
                ConfigureUtils.SetSelectedCamera(Info.ID);
                SelectedCamera = this;

                if (ID != MainWindow.VIRTUAL_CAMERA)
                {
                    ScreenShotWindow.ShutDown();
                    ScreenShotSelectArea.ShutDown();
                }
                MainCamera.Visibility = Visibility.Visible;
            }
            this.OnPropertyChanged("IsSelect");
        }
        public bool IsUseAvcStream { get { return CaptureManager.IsUseAvcStream(ID); } }
        public bool IsUseCompressedStream { get { return CaptureManager.IsUseCompressedStream(ID); } }

        /// <summary>
        /// Disabled tiles do not record. The device name passed to the recording is DisplayName.
        /// </summary>
        public void StartRecord(ulong dTime, int encoderType)
        {
            if (!RecordEnable)
                return;
            CaptureManager.StartRecord(ID, AudioID, dTime, DisplayName, encoderType);
        }

        /// <summary>
        /// This overload exists for ParameterizedThreadStart: the boxed time is converted to ulong,
        /// and the Intel encoder setting from MainModel is used.
        /// </summary>
        public void StartRecord(object obj)
        {
            StartRecord(Convert.ToUInt64(obj), MainModel.IntelEncoder);
        }

        /// <summary>
        /// StartRecordAsync and ResumeRecordAsync start threads with the default foreground
        /// setting, unlike StopAsync.
        /// </summary>
        public void StartRecordAsync(ulong uTime)
        {
            Thread t1 = new Thread(new ParameterizedThreadStart(StartRecord));
            t1.Start(uTime);
        }

        public void ResumeRecord(object obj)
        {
            CaptureManager.PauseRecord(ID, Convert.ToUInt64(obj), false);
        }
        public void ResumeRecordAsync(ulong uTime)
        {
            Thread t1 = new Thread(new ParameterizedThreadStart(ResumeRecord));
            t1.Start(uTime);
        }

        public void PauseRecord(ulong uTime, bool pause)
        {
            CaptureManager.PauseRecord(ID, uTime, pause);
        }

        public void StopRecord(ulong dTime = 0)
        {
            if (IsAudioDisabled)
            {
                CaptureManager.StopRecord(ID, dTime);
            }
            else
            {
                CaptureManager.StopRecord(ID, AudioInfo.ID, dTime);
            }
        }

        /// <summary>
        /// A null info is ignored. Otherwise the device becomes the linked audio and is connected
        /// right away.
        /// </summary>
        public void LinkToAudio(DeviceInfo info)
        {
            if (info != null)
            {
                SetupInfo.AudioInfo.Copy(info);
                Audio_load(info.ID);
            }
        }

        /// <summary>
        /// The kept video latency in ms, 0 when none is kept.
        /// </summary>
        public int GetLatency()
        {
            int latency = 0;
            return ConfigureUtils.GetSourceLatency(ID, ref latency) ? latency : 0;
        }

        /// <summary>
        /// Applies the video latency in ms to the source and keeps it.
        /// </summary>
        public void SetLatency(int latency)
        {
            // Applies the latency to the live source first and then stores it. Initialize and
            // RestartPreview reapply the stored value from ConfigureUtils.
            CaptureManager.SetProperty(ID, PropertyID.Latency, latency, false);
            ConfigureUtils.SetSourceLatency(ID, latency);
        }

        public void Notify(string property)
        {
            OnPropertyChanged(property);
        }

        /// <summary>
        /// Unlike the DisplayName setter, this skips validation, persistence and reload, and only
        /// updates the shown name.
        /// </summary>
        public void SetDisplayName(string name)
        {
            _displayName = name;
            OnPropertyChanged("DisplayName");
        }

        /// <summary>
        /// Focusing the name box selects this tile, which GetNewName relies on to let the tile keep
        /// its own current name.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            Select(true);
        }
        #endregion
    }
}
