/*
 * A WPF user control that builds the settings panels for the selected capture source, either a
 * device or the virtual screen-capture source, and the AR sticker gallery. On each source
 * selection RefreshSettingList rebuilds three item lists (general, color sliders, control
 * sliders). AddSettingItem routes every item's PropertyChanged into one dispatcher,
 * OnPropertyChanged(object, args), which matches by item type and Name and calls a handler. Most
 * handlers store the choice through ConfigureUtils and then call ReloadSelectedCamera, which
 * reloads the source with an edited copy of its setup; screen-area changes go through
 * ReloadScreenCaptureArea, which also recomputes the capture rect. The sticker half merges saved,
 * sample and downloaded packs into one master list, filters it by category into the bound list,
 * and keeps the saved sticker configuration in step on import, delete and favorite.
 */
using Capture;
using MCLiveCapture.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Windows.Input;
using IPPCS;
using System.Windows.Media.Animation;

namespace MCLiveCapture
{
    /// <summary>
    /// SettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class SettingControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Field-like event, so inside this class the name also denotes the delegate itself;
        /// LoadStickers uses it that way when it wires sticker items.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for bindings on this control. The overload taking (object,
        /// PropertyChangedEventArgs) is a different method: it is the dispatcher that setting items
        /// report to.
        /// </summary>
        private void OnPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Each constant is shown as the item's title and is also the key the dispatcher and
        /// FindSettingItemByName compare against Name, so changing a string changes both the label
        /// and the routing.
        /// </summary>
        private static readonly String SettingItem_Name = "Name";
        private static readonly String SettingItem_AudioSource = "Audio Source";
        private static readonly String SettingItem_ScreenShot = "Screen Shot";
        private static readonly String SettingItem_FrameRate = "Frame Rate";
        private static readonly String SettingItem_Resolution = "Resolution";              //分辨率
        private static readonly String SettingItem_CaptureWindow = "Capture Window";
        private static readonly String SettingItem_Moniter = "Monitor Settings";
        private static readonly String SettingItem_VideoSource = "Video Source";
        private static readonly String SettingItem_MouseClickAnimation = "Mouse Click Animation";
        private static readonly String SettingItem_ShowKeyboardClick = "Show Keystrokes";
        private static readonly String SettingItem_AntiFlicker = "Anti Flicker";      // 抗频闪
        private static readonly String SettingItem_VideoLatency = "Video Latency";    //视频延时
        private static readonly String SettingItem_CodecType = "Codec Type";        //编码选项
        private static readonly String SettingItem_Filp = "Flip Horizontal";        //翻转图像
        /// <summary>
        /// Latency is offered and stored in steps of this many milliseconds: list index 4 stands
        /// for 4 × 30 = 120 ms.
        /// </summary>
        public static readonly int FRAME_LENGTH = 30;
        /// <summary>
        /// Frame rates offered for screen capture; a stored rate not in this array gives IndexOf
        /// -1, so the combo opens with nothing selected.
        /// </summary>
        private static readonly double[] FrameRates = { 15, 25, 30 };
        /// <summary>
        /// Fixed resolutions offered for device sources; FillResolutionComboBox appends the
        /// source's current size when it is not one of these.
        /// </summary>
        private static readonly String[] Resolutions = { "1920x1080", "1280x720", "800x448" };

        /// <summary>
        /// The codec combo lists AVC then MJPEG, so list index + 1 gives codec type 1 or 2.
        /// </summary>
        public static readonly String AVC = "AVC";
        public static readonly String MJPEG = "MJPEG";

        /// <summary>
        /// Static, so one instance is shared by every SettingControl; each Loaded replaces it with
        /// a new item and a new rect callback.
        /// </summary>
        private static ScreenShotSettingItem _screenShotSettingItem = null;

        private FilterSettingItem _selectedFilter = null;
        /// <summary>
        /// Set to true just before a deliberate clear of the sticker selection; the SelectedFilter
        /// setter only pushes a null to the source when this is true. FiltersButton_Click resets it
        /// to false.
        /// </summary>
        private bool _userUnselectedFilter = false;

        private List<SettingItemBase> _colorSettingsList = new List<SettingItemBase>();

        private List<SettingItemBase> _settingsList = new List<SettingItemBase>();
        private List<SettingItemBase> _controlSettingList = new List<SettingItemBase>();
        /// <summary>
        /// Master sticker list. After LoadStickers index 0 holds the import button
        /// (AddFilterSettingItem), and newly imported stickers are inserted at index 1, right after
        /// it.
        /// </summary>
        private List<FilterSettingItem> _allFiltersSettingList = new List<FilterSettingItem>();
        /// <summary>
        /// The view bound to the gallery for the current category; RefreshARStickers replaces the
        /// whole collection rather than editing it.
        /// </summary>
        private ObservableCollection<FilterSettingItem> _filtersSettingList = new ObservableCollection<FilterSettingItem>();
        /// <summary>
        /// One keystroke overlay per control, shown and hidden through HookStart and HookStop.
        /// </summary>
        private ShowKeyboardWindow showKeyboardWindow = new ShowKeyboardWindow();
        private ARStickersCategories _aRStickers = ARStickersCategories.All;
        bool _isShowARStickersTextPanel = false;
        /// <summary>
        /// Set on right mouse button down over a sticker and read when the context menu opens;
        /// false suppresses the menu over the import button.
        /// </summary>
        bool _showARStickersContentMenu = true;
        /// <summary>
        /// The three commands are created on first access by their property getters.
        /// </summary>
        private ModelCommand _deleteStickerCommand = null;
        private ModelCommand _deleteAllStickerCommand = null;
        private ModelCommand _addToMyFavoritesCommand = null;
        public SettingControl()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            // The source-selection subscription is made once per instance here, not in OnLoaded
            // with the others.
            Camera.SelectedCameraChanged += OnSelectedCameraChanged;
        }

        /// <summary>
        /// Shows the new camera's lists and sticker; a cleared selection (null) is skipped.
        /// </summary>
        private void OnSelectedCameraChanged(Camera newSelectedCamera)
        {
            if (newSelectedCamera != null)
            {
                // Assigns the field directly, not the SelectedFilter setter, so showing the new
                // source's sticker does not reload that source. A selected filter of another type,
                // or none, shows no selection.
                _selectedFilter = newSelectedCamera.SelectedFilter as FilterSettingItem;
                OnPropertyChanged("SelectedFilter");
                RefreshSettingList();
            }
        }
        /// <summary>
        /// The lists are exposed as object for binding. RefreshSettingList swaps in new instances,
        /// so views only follow through the notifications it raises.
        /// </summary>
        public object ColorSettingsList { get { return _colorSettingsList; } }
        public object SettingsList { get { return _settingsList; } }
        public object ControlSettingList { get { return _controlSettingList; } }
        public object FiltersSettingList { get { return _filtersSettingList; } }
        /// <summary>
        /// The setter compares by reference and casts with as, so any value that is not a
        /// FilterSettingItem is stored as null.
        /// </summary>
        public object SelectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                if (value != _selectedFilter)
                {
                    _selectedFilter = value as FilterSettingItem;
                    OnPropertyChanged("SelectedFilter");
                    // Only an explicit clear takes the sticker off; a selection the list drops leaves it on.
                    if (Camera.SelectedCamera != null && (_selectedFilter != null || _userUnselectedFilter))
                    {
                        Camera.SelectedCamera.SelectedFilter = _selectedFilter;
                        // Reloads the source with an unchanged copy of its setup after the new
                        // filter has been set on the source.
                        ReloadSelectedCamera(setupInfo => { });
                    }
                }
            }
        }
        public double LeftTextSettingTitleWidth
        {
            get { return 150; }
        }
        public double RightTextSettingTitleWidth
        {
            get { return 150; }
        }
        /// <summary>
        /// Queried again on every read; the result stays false if GetOpenVINOUseable does not set
        /// it.
        /// </summary>
        public bool OpenVINOUseable
        {
            get
            {
                bool bUseable = false;
                ConfigureUtils.GetOpenVINOUseable(ref bUseable);
                return bUseable;
            }
        }
        void Instance_StateChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Maps a slider's Name to the engine property. The keys must match the names
        /// RefreshSettingList passes character for character, for example "Constrast" for contrast.
        /// Any other name, anti-flicker included, falls to the value one past Focus.
        /// </summary>
        private PropertyID GetPropertyId(String name)
        {
            PropertyID id = 0;
            switch (name)
            {
                case "Brightness": id = PropertyID.Brightness; break;
                case "Constrast": id = PropertyID.Contrast; break;
                case "Sharpness": id = PropertyID.Sharpness; break;
                case "Hue": id = PropertyID.Hue; break;
                case "Saturation": id = PropertyID.Saturation; break;
                case "Gamma": id = PropertyID.Gamma; break;
                case "WhiteBalance": id = PropertyID.WhiteBalance; break;
                case "BacklightCompensation": id = PropertyID.BacklightCompensation; break;
                case "Gain": id = PropertyID.Gain; break;
                case "Volume": id = PropertyID.Volume; break;
                case "Zoom": id = PropertyID.Zoom; break;
                case "Focus": id = PropertyID.Focus; break;
                case "Exposure": id = PropertyID.Exposure; break;
                case "Aperture (Iris)": id = PropertyID.Iris; break;
                case "Pan": id = PropertyID.Pan; break;
                case "Tilt": id = PropertyID.Tilt; break;
                default: id = PropertyID.Focus + 1; break;
            }
            return id;
        }

        /// <summary>
        /// sender is the slider; Volume goes to the source's microphone, kept per source and microphone.
        /// </summary>
        private void OnSettingsItemValueChanged(double value, object sender)
        {
            TitleSliderSettingItem item = sender as TitleSliderSettingItem;
            Camera camera = Camera.SelectedCamera;
            PropertyID id = GetPropertyId(item.Name);
            // An AutoButtonState of 2 sends the property in auto mode. The slider value is
            // truncated by the int cast, so 12.7 is sent as 12.
            bool isAuto = item.AutoButtonState == 2;
            if (id == PropertyID.Volume)
            {
                // Volume is set on the source's audio device id rather than its video id, and is
                // then stored for that source and microphone pair so RefreshAudioVolumeSlider can
                // show it again.
                CaptureManager.SetProperty(camera.AudioID, id, (int)value, isAuto);
                ConfigureUtils.SetSourceVolume(camera.ID, camera.AudioID, (int)value);
            }
            else
            {
                CaptureManager.SetProperty(camera.ID, id, (int)value, isAuto);
            }
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree. These handlers are
            // detached on Unloaded, and the sticker list is rebuilt each time.
            SmallWindow.Instance.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
            Capture.CaptureManager.ErrorOccuredEvent += OnErrorOccured;
            Instance_StateChanged(null, null);
            // A fresh screen-shot item on every load; its rect callback reloads the capture area
            // with the handle it reports.
            _screenShotSettingItem = new ScreenShotSettingItem(SettingItem_ScreenShot);
            // Custom region, full screen after Esc, or a closed window's last rect reaches the source here.
            _screenShotSettingItem.SettingRectChagned = (handle, rect) => ReloadScreenCaptureArea(setupInfo => setupInfo.Handle = handle);
            // The XAML binds to this control's lists, properties and commands.
            this.DataContext = this;
            LoadStickers();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            SmallWindow.Instance.PropertyChanged -= OnPropertyChanged;
            Capture.CaptureManager.ErrorOccuredEvent -= OnErrorOccured;
        }

        private void OnErrorOccured(int msg)
        {
        }

        /// <summary>
        /// Latency steps of FRAME_LENGTH ms, 0 to 10 steps; nIndex is the step of the kept latency.
        /// </summary>
        List<String> InitVideoLatency(ref int nIndex)
        {
            List<String> latencyItems = new List<string>();
            for (int i = 0; i <= 10; i++)
            {
                // Eleven entries, 0 ms to 300 ms in 30 ms steps.
                latencyItems.Add(string.Format("{0} ms", i * FRAME_LENGTH));
            }
            // Integer division rounds down to a step: a kept latency of 100 ms selects index 3,
            // shown as 90 ms.
            nIndex = Camera.SelectedCamera.GetLatency() / FRAME_LENGTH;
            return latencyItems;
        }
        void OnVideoLatencySelectChanged(int index)
        {
            // Applied to the source and kept in ms.
            Camera.SelectedCamera.SetLatency(index * FRAME_LENGTH);
        }
        /// <summary>
        /// Subscribed to the selected source's OnRefreshAudioSource in RefreshSettingList; it
        /// rebuilds the microphone combo.
        /// </summary>
        void RefreshAudioSource()
        {
            RefreshAudioList();
        }
        /// <summary>
        /// Wires every item into the dispatcher before adding it; text items also get the confirm
        /// callback that renames the source.
        /// </summary>
        private void AddSettingItem(ref List<SettingItemBase> list, SettingItemBase item)
        {
            item.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
            if (item is TextSettingItem)
            {
                (item as TextSettingItem).ConfirmTextValueChangeCallBack += OnConfirmTextValueChange;
            }
            list.Add(item);
        }
        /// <summary>
        /// Returns the name the source holds after DisplayName validates the new one; the text keeps it.
        /// </summary>
        private string OnConfirmTextValueChange(object sender, string oldValue, string newValue)
        {
            Camera camera = Camera.SelectedCamera;
            camera.DisplayName = newValue;
            return camera.DisplayName;
        }
        /// <summary>
        /// Builds a right-aligned label titled with the caption and hands it to
        /// InitCameraSettingInfo with a 150-wide header. FindResource throws if the style key is
        /// not found.
        /// </summary>
        private void AddLableSliderSettingInfo(String name, String title, PropertyID id, ref List<SettingItemBase> list, Visibility autoVis = Visibility.Visible)
        {
            Label lbl = new Label();
            lbl.Style = FindResource("Skin02_InformationLabel_Style") as Style;
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = title;
            lbl.ToolTip = title;
            lbl.HorizontalContentAlignment = HorizontalAlignment.Right;
            InitCameraSettingInfo(name, string.Empty, lbl, id, ref list, LeftTextSettingTitleWidth, autoVis);
        }
        /// <summary>
        /// Adds a slider with the control's range, step and default; a control the source lacks gets none.
        /// </summary>
        private void InitCameraSettingInfo(String name, String describe, UIElement title, PropertyID id, ref List<SettingItemBase> list, double headWidth = 20, Visibility autoVis = Visibility.Visible)
        {
            ControlInfo info;
            if (!Camera.SelectedCamera.CameraControlInfo.TryGetValue(id, out info))
            {
                return;
            }
            // The slider starts at the control's default rather than the value the source holds;
            // only Volume is then replaced by RefreshAudioVolumeSlider. The fifth argument is
            // false when Max does not exceed Min.
            TitleSliderSettingItem item = new TitleSliderSettingItem(name, info.Default, info.Default, info.AutoSupported, info.Max > info.Min, false);
            item.Title = title;
            item.HeaderWidth = headWidth;
            item.Min = info.Min;
            item.Max = info.Max;
            item.Step = info.Step;
            item.AutoVis = autoVis;
            AddSettingItem(ref list, item);
        }
        /// <summary>
        /// Own microphone first (EnumDevice omits bound ones), then the free ones, "Disabled" last.
        /// </summary>
        internal static List<String> FillAudioSource()
        {
            List<String> items = new List<String>();
            Camera camera = Camera.SelectedCamera;
            // A source with its microphone disabled lists only the devices EnumDevice returns.
            if (!camera.IsAudioDisabled)
            {
                items.Add(camera.AudioInfo.Name);
            }
            foreach (DeviceInfo info in MainWindow.Instance.EnumDevice(DeviceType.Audio))
            {
                items.Add(info.Name);
            }
            return items;
        }
        /// <summary>
        /// Anti-flicker has no named property: GetPropertyId gives the one past Focus. enabled: whether the
        /// source reports it; the index (0 off, 1 50 Hz, 2 60 Hz) is its default.
        /// </summary>
        int AntiFlickerSelectIndex(ref bool enabled)
        {
            ControlInfo info;
            enabled = Camera.SelectedCamera.CameraControlInfo.TryGetValue(GetPropertyId(SettingItem_AntiFlicker), out info);
            return enabled ? info.Default : 0;
        }
        private bool SupportMultiEncodeOption()
        {
            // The codec combo is created enabled only when the source uses a compressed stream.
            return Camera.SelectedCamera.IsUseCompressedStream;
        }
        List<String> FillCodecType(ref int selectIndex, ref bool supportMulti)
        {
            supportMulti = SupportMultiEncodeOption();
            List<String> items = new List<string>{ AVC, MJPEG };
            // Codec types: 1 AVC, 2 MJPEG (0, uncompressed, selects nothing).
            selectIndex = Camera.SelectedCamera.SetupInfo.CodecType - 1;
            return items;
        }

        List<String> FillFrameRateForScreenCapture(ref int selectIndex)
        {
            List<String> items = new List<string>();
            foreach (double frameRate in FrameRates)
            {
                // Entries read "15", "25" and "30"; a stored rate of 25 selects index 1.
                items.Add(frameRate.ToString());
            }
            selectIndex = Array.IndexOf(FrameRates, (double)Camera.SelectedCamera.SetupInfo.FrameRate);
            return items;
        }
        /// <summary>
        /// Reads the text currently selected in the resolution combo of the general list, which
        /// device sources alone have.
        /// </summary>
        string GetCurResString()
        {
            foreach (SettingItemBase item in _settingsList)
            {
                if (item.Name == SettingItem_Resolution)
                {
                    ComboSettingItem settingItem = item as ComboSettingItem;
                    List<string> list = settingItem.Items as List<string>;
                    // No selection (-1), an index past the end or no resolution item yields null.
                    if (settingItem.SelectIndex < 0 || settingItem.SelectIndex >= list.Count)
                        return null;
                    return list[settingItem.SelectIndex];
                }
            }
            return null;
        }
        bool GetCurrResolution(ref int width, ref int height)
        {
            string resItem = GetCurResString();
            if (resItem != null)
            {
                // Splits at the first 'x': "1280x720" gives width 1280 and height 720. Every entry
                // is built as width "x" height, so both halves are digits.
                int nPos = resItem.IndexOf('x');
                width = Convert.ToInt32(resItem.Substring(0, nPos));
                height = Convert.ToInt32(resItem.Substring(nPos + 1));
                return true;
            }
            else
            {
                width = 0;
                height = 0;
                return false;
            }
        }
        /// <summary>分辨率
        ///  
        /// </summary>
        List<String> FillResolutionComboBox(ref int index)
        {
            // The sizes the profile test rates, and the source's own size when it is none of them.
            List<String> items = new List<string>(Resolutions);
            string current = Camera.SelectedCamera.SetupInfo.Width + "x" + Camera.SelectedCamera.SetupInfo.Height;
            // A source running at 640x480 gets that entry appended as the fourth item, and index
            // becomes 3.
            if (!items.Contains(current))
            {
                items.Add(current);
            }
            index = items.IndexOf(current);
            return items;
        }

        /// <summary>
        /// Builds the three lists anew; the bound views take them up on the notifications at the end.
        /// </summary>
        void RefreshSettingList()
        {
            Camera camera = Camera.SelectedCamera;
            // Removed first, so each source is subscribed once however often it is selected.
            camera.OnRefreshAudioSource -= RefreshAudioSource;
            camera.OnRefreshAudioSource += RefreshAudioSource;

            double width = LeftTextSettingTitleWidth;
            int index = 0;
            bool enabled = false;
            _settingsList = new List<SettingItemBase>();
            // The name field is read-only while the source reports IsNameReadOnly; the dispatcher
            // updates this when recording starts or stops.
            AddSettingItem(ref _settingsList, new TextSettingItem(SettingItem_Name, SettingItem_Name, camera.DisplayName, width, camera.IsNameReadOnly));
            AddSettingItem(ref _settingsList, new TextSettingItem(SettingItem_VideoSource, SettingItem_VideoSource, camera.DeviceName, width));
            List<String> items = FillAudioSource();
            // Selects the source's own microphone by name; a name not in the list leaves index -1.
            ComboSettingItem combo = new ComboSettingItem(SettingItem_AudioSource, SettingItem_AudioSource, items, items.IndexOf(camera.AudioInfo.Name), width);
            combo.CustomizedControlType = "AudioSourceComboSettingControl";
            AddSettingItem(ref _settingsList, combo);
            items = FillCodecType(ref index, ref enabled);
            AddSettingItem(ref _settingsList, new ComboSettingItem(SettingItem_CodecType, SettingItem_CodecType, items, index, width, enabled));
            // The virtual screen-capture source gets monitor, window, frame-rate and click and
            // keystroke items; device sources get resolution, anti-flicker and mirroring. Both get
            // latency.
            if (IsSelectedVirtualCamera())
            {
                items = new List<String>();
                index = MainWindow.FillMonitorSettings(ref items);
                // Points the screen-shot item at the listed monitor before the monitor combo is
                // added.
                SetScreenShotMonitor(index);
                combo = new ComboSettingItem(SettingItem_Moniter, SettingItem_Moniter, items, index, width);
                combo.CustomizedControlType = "MonitorComboSettingControl";
                AddSettingItem(ref _settingsList, combo);
                items = new List<String>();
                MainWindow.FillCapWindowBoxForScreenCapture(ref items, ref index);
                combo = new ComboSettingItem(SettingItem_CaptureWindow, SettingItem_CaptureWindow, items, index, width);
                combo.CustomizedControlType = "CaptureWindowComboSettingControl";
                AddSettingItem(ref _settingsList, combo);
                // The screen-shot item lives as long as the control: listed, not subscribed again.
                _settingsList.Add(_screenShotSettingItem);
                items = FillFrameRateForScreenCapture(ref index);
                AddSettingItem(ref _settingsList, new ComboSettingItem(SettingItem_FrameRate, SettingItem_FrameRate, items, index, width));
                AddSettingItem(ref _settingsList, new NormalCheckBoxItem(SettingItem_MouseClickAnimation, camera.SetupInfo.EnableMouseClickAnimation));
                AddSettingItem(ref _settingsList, new NormalCheckBoxItem(SettingItem_ShowKeyboardClick, camera.SetupInfo.EnableShowKeyboardClick));
                // A kept custom region comes back from its capture rect.
                if (camera.SetupInfo.Handle == MainWindow.COSTUM_HANDLE)
                {
                    // The factor for each axis is Scale × Dpi / 96, the same one SetSetupInfo
                    // applies in the other direction.
                    _screenShotSettingItem.Rect = MonitorManager.CaptureRectToLogicRect(camera.SetupInfo.CapRect, Settings.Instance.ScaleX * Settings.Instance.DpiX / 96.0, Settings.Instance.ScaleY * Settings.Instance.DpiY / 96.0);
                }
                _screenShotSettingItem.CaptureInfoChanged(camera);
                // Shows or hides the keystroke overlay to match the kept setting, then places it
                // under the capture rect.
                SetShowKeyboardClickWindow(camera.SetupInfo.EnableShowKeyboardClick);
                SetShowKeyBoardWindowLocation();
            }
            else
            {
                items = FillResolutionComboBox(ref index);
                AddSettingItem(ref _settingsList, new ComboSettingItem(SettingItem_Resolution, SettingItem_Resolution, items, index, width));
                index = AntiFlickerSelectIndex(ref enabled);
                // Index 0 means off, 1 and 2 the two mains frequencies, matching the property
                // value AntiFlickerSelectIndex reads.
                items = new List<String> { StringTranslator.GetString("DisabledString"), "50 Hz", "60 Hz" };
                AddSettingItem(ref _settingsList, new ComboSettingItem(SettingItem_AntiFlicker, SettingItem_AntiFlicker, items, index, width, enabled));
                // The engine does not tell whether a source is mirrored; a source starts unmirrored.
                AddSettingItem(ref _settingsList, new NormalCheckBoxItem(SettingItem_Filp, false));
            }
            items = InitVideoLatency(ref index);
            AddSettingItem(ref _settingsList, new LatencyItem(SettingItem_VideoLatency, SettingItem_VideoLatency, items, index, width));

            // The names are the ones GetPropertyId matches.
            _colorSettingsList = new List<SettingItemBase>();
            AddLableSliderSettingInfo("Brightness", "Brightness", PropertyID.Brightness, ref _colorSettingsList);
            AddLableSliderSettingInfo("Constrast", "Contrast", PropertyID.Contrast, ref _colorSettingsList);
            AddLableSliderSettingInfo("Sharpness", "Sharpness", PropertyID.Sharpness, ref _colorSettingsList);
            AddLableSliderSettingInfo("Hue", "Hue", PropertyID.Hue, ref _colorSettingsList);
            AddLableSliderSettingInfo("Saturation", "Saturation", PropertyID.Saturation, ref _colorSettingsList);
            AddLableSliderSettingInfo("Gamma", "Gamma", PropertyID.Gamma, ref _colorSettingsList);
            AddLableSliderSettingInfo("WhiteBalance", "White Balance", PropertyID.WhiteBalance, ref _colorSettingsList);
            AddLableSliderSettingInfo("BacklightCompensation", "Backlight Compensation", PropertyID.BacklightCompensation, ref _colorSettingsList);
            AddLableSliderSettingInfo("Gain", "Gain", PropertyID.Gain, ref _colorSettingsList);
            AddLableSliderSettingInfo("Volume", "Volume", PropertyID.Volume, ref _colorSettingsList);
            _controlSettingList = new List<SettingItemBase>();
            AddLableSliderSettingInfo("Zoom", "Zoom", PropertyID.Zoom, ref _controlSettingList);
            AddLableSliderSettingInfo("Focus", "Focus", PropertyID.Focus, ref _controlSettingList);
            AddLableSliderSettingInfo("Exposure", "Exposure", PropertyID.Exposure, ref _controlSettingList);
            AddLableSliderSettingInfo("Aperture (Iris)", "Aperture (Iris)", PropertyID.Iris, ref _controlSettingList);
            AddLableSliderSettingInfo("Pan", "Pan", PropertyID.Pan, ref _controlSettingList);
            AddLableSliderSettingInfo("Tilt", "Tilt", PropertyID.Tilt, ref _controlSettingList);
            // Runs after the color list exists, because it looks up the Volume slider there.
            RefreshAudioVolumeSlider(camera.AudioID);

            // The three lists are new objects, so bindings need these notifications to pick them
            // up.
            OnPropertyChanged("SettingsList");
            OnPropertyChanged("ColorSettingsList");
            OnPropertyChanged("ControlSettingList");
        }
        /// <summary>
        /// Single entry point for changes reported by setting items and by SmallWindow. Within each
        /// type branch the helpers return true as soon as the item's Name matches, even when its
        /// index is out of range, so later handlers are not tried.
        /// </summary>
        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DetectButtonClicked")
            {
                OnDetectButtonClicked();
            }
            else if (sender is SmallWindow && e.PropertyName == "IsRecord")
            {
                (FindSettingItemByName(_settingsList, SettingItem_Name) as TextSettingItem).IsReadOnly = Camera.SelectedCamera.IsNameReadOnly;
            }
            else if (sender is TitleSliderSettingItem && (e.PropertyName == "CurValue" || e.PropertyName == "AutoButtonState"))
            {
                OnSettingsItemValueChanged((sender as TitleSliderSettingItem).CurValue, sender);
            }
            else if (sender is NormalCheckBoxItem && e.PropertyName == "IsChecked")
            {
                NormalCheckBoxItem chkBox = sender as NormalCheckBoxItem;
                if (DealCheckBoxItemCheckedChanged(chkBox, SettingItem_Filp, OnFlipHorizontalChkBoxChecked)) return;
                if (DealCheckBoxItemCheckedChanged(chkBox, SettingItem_MouseClickAnimation, OnMouseClickEnabledChkBoxChecked)) return;
                DealCheckBoxItemCheckedChanged(chkBox, SettingItem_ShowKeyboardClick, OnShowKeyboardClickEnabledChkBoxChecked);
            }
            else if (sender is LatencyItem && e.PropertyName == "SelectIndex")
            {
                DealLatencyItemSelectChanged(sender as LatencyItem, SettingItem_VideoLatency, OnVideoLatencySelectChanged);
            }
            else if (sender is ComboSettingItem && e.PropertyName == "SelectIndex")
            {
                ComboSettingItem combo = sender as ComboSettingItem;
                // Audio source and resolution handlers receive the selected text; frame rate,
                // anti-flicker and capture window receive the index; codec type uses the
                // two-argument overload and is always passed as a manual choice.
                if (DealComboSettingItemSelectChanged(combo, SettingItem_AudioSource, OnAudioSourceChanged)) return;
                if (DealComboSettingItemSelectChanged(combo, SettingItem_Resolution, OnResolutionChanged)) return;
                if (DealComboSettingItemSelectChanged(combo, SettingItem_FrameRate, OnFrameRateSelectChanged)) return;
                if (DealComboSettingItemSelectChanged(combo, SettingItem_CodecType, OnCodecTypeSelectChanged)) return;
                if (DealComboSettingItemSelectChanged(combo, SettingItem_AntiFlicker, OnAntiFlickerSelectChanged)) return;
                if (DealComboSettingItemSelectChanged(combo, SettingItem_CaptureWindow, OnCaptureWindowChanged)) return;
                // The monitor handler receives the index and the entry text joined by an
                // underscore.
                DealComboMonitorSelectChanged(combo, SettingItem_Moniter, OnMoniterChanged);
            }
        }
        /// <summary>
        /// Returns true when the item's Name matches, whether or not an action is given, so the
        /// caller stops looking.
        /// </summary>
        bool DealCheckBoxItemCheckedChanged(NormalCheckBoxItem chkBox, string Name, System.Action<bool> action)
        {
            if (chkBox.Name == Name)
            {
                if (action != null)
                {
                    action(chkBox.IsChecked);
                }
                return true;
            }
            return false;
        }
        bool DealLatencyItemSelectChanged(LatencyItem item, string Name, System.Action<int> action)
        {
            if (item.Name == Name)
            {
                List<string> list = item.Items as List<string>;
                // The action runs only for an index inside the item's list; -1 or an index past
                // the end is dropped.
                if (list != null && item.SelectIndex >= 0 && item.SelectIndex < list.Count)
                {
                    if (action != null)
                    {
                        action(item.SelectIndex);
                    }
                }
                return true;
            }
            return false;
        }
        bool DealComboSettingItemSelectChanged(ComboSettingItem combo, string Name, System.Action<int> action)
        {
            if (combo.Name == Name)
            {
                List<string> list = combo.Items as List<string>;
                if (list != null && combo.SelectIndex >= 0 && combo.SelectIndex < list.Count)
                {
                    if (action != null)
                    {
                        action(combo.SelectIndex);
                    }
                }
                return true;
            }
            return false;
        }
        bool DealComboSettingItemSelectChanged(ComboSettingItem combo, string Name, System.Action<int, bool> action)
        {
            if (combo.Name == Name)
            {
                List<string> list = combo.Items as List<string>;
                if (list != null && combo.SelectIndex >= 0 && combo.SelectIndex < list.Count)
                {
                    if (action != null)
                    {
                        // The second argument is always true here, so OnCodecTypeSelectChanged
                        // stores the choice.
                        action(combo.SelectIndex, true);
                    }
                }
                return true;
            }
            return false;
        }

        bool DealComboMonitorSelectChanged(ComboSettingItem combo, string Name, System.Action<string> action)
        {
            if (combo.Name == Name)
            {
                List<string> list = combo.Items as List<string>;
                if (list == null || combo.SelectIndex < 0 || combo.SelectIndex >= list.Count) return true;
                if (action != null)
                {
                    // Index 1 on an entry named "Display" gives "1_Display". OnMoniterChanged
                    // reads only the digits before the first underscore, so underscores in the
                    // name do no harm.
                    action(combo.SelectIndex + "_" + list[combo.SelectIndex]);
                }
                return true;
            }
            return false;
        }

        bool DealComboSettingItemSelectChanged(ComboSettingItem combo, string Name, System.Action<string> action)
        {
            if (combo.Name == Name)
            {
                List<string> list = combo.Items as List<string>;
                if (list != null && combo.SelectIndex >= 0 && combo.SelectIndex < list.Count)
                {
                    if (action != null)
                    {
                        action(list[combo.SelectIndex]);
                    }
                }
                return true;
            }
            return false;
        }
        private bool IsSelectedVirtualCamera() //模拟摄像头
        {
            // The virtual screen-capture source is told apart from devices by its ID alone.
            return Camera.SelectedCamera.ID.Equals(MainWindow.VIRTUAL_CAMERA);
        }
        /// <summary>
        /// index 0 AVC, 1 MJPEG (codec types 1, 2). A manual choice is kept with the resolution, as
        /// Initialize reads the kept codec only together with the kept resolution.
        /// </summary>
        void OnCodecTypeSelectChanged(int index, bool bManul)
        {
            Camera camera = Camera.SelectedCamera;
            // List index 0 becomes codec type 1, index 1 becomes type 2.
            int codecType = index + 1;
            if (bManul)
            {
                ConfigureUtils.SetCodecType(camera.ID, codecType);
                // The current resolution is stored together with the codec so both are present
                // when the source is initialized again.
                ConfigureUtils.SetSourceResolution(camera.ID, camera.SetupInfo.Width, camera.SetupInfo.Height);
            }
            ReloadSelectedCamera(setupInfo => setupInfo.CodecType = codecType);
        }
        void OnFrameRateSelectChanged(int itemIndex)
        {
            // The index was checked against the list by the dispatcher; index 2 gives 30.
            int frameRate = Convert.ToInt32(FrameRates[itemIndex]);
            // Kept first: the screen source's Initialize reads it back when it reloads.
            ConfigureUtils.SetScreenCaptureFrameRate(frameRate);
            ReloadSelectedCamera(setupInfo => setupInfo.FrameRate = frameRate);
        }
        void OnMouseClickEnabledChkBoxChecked(bool isChecked)
        {
            // Kept first: the source's Initialize reads it back when it reloads.
            ConfigureUtils.SetMouseClickAnimation(isChecked);
            ReloadSelectedCamera(setupInfo => setupInfo.EnableMouseClickAnimation = isChecked);
        }
        void OnShowKeyboardClickEnabledChkBoxChecked(bool isChecked)
        {
            // Stored first, then the source reloads, then the overlay follows the new state and
            // position.
            ConfigureUtils.SetShowKeyboardClick(isChecked);
            ReloadSelectedCamera(setupInfo => setupInfo.EnableShowKeyboardClick = isChecked);
            SetShowKeyboardClickWindow(isChecked);
            SetShowKeyBoardWindowLocation();
        }
        void OnFlipHorizontalChkBoxChecked(bool isChecked)
        {
            // Applied to the running source only and not stored, which is why a refresh shows the
            // box unchecked.
            CaptureManager.SetMirrored(Camera.SelectedCamera.ID, Camera.SelectedCamera.Hwnd, isChecked);
        }

        private void SetShowKeyboardClickWindow(bool isShow)
        {
            if (isShow)
            {
                // The keyboard hook starts before the window is shown, and the window is only
                // shown when it is not already visible.
                showKeyboardWindow.HookStart();
                showKeyboardWindow.Owner = null;
                if (!showKeyboardWindow.IsVisible)
                    showKeyboardWindow.Show();
            }
            else
            {
                // Stopping the hook also hides the window.
                showKeyboardWindow.HookStop();
                showKeyboardWindow.Owner = null;
            }
        }
        /// <summary>
        /// Fills CapRect from the handle already in setupInfo, so the handle and monitor must be
        /// set before this runs. Any other handle keeps the rect the copy came with.
        /// </summary>
        private void SetSetupInfo(CameraSetupInfo setupInfo)
        {
            if (setupInfo.Handle == MainWindow.FULLSCREEN_HANDLE)
            {
                CaptureRect rect = new CaptureRect();
                // Takes the bounds of the monitor whose identifier matches. If none matches, the
                // rect stays at its default value.
                foreach (MonitorInfo info in CaptureManager.EnumerateMoniter())
                {
                    if (info.mIdentifer.Equals(setupInfo.MonitorIdentifer))
                    {
                        rect.top = info.mRect.top;
                        rect.bottom = info.mRect.bottom;
                        rect.left = info.mRect.left;
                        rect.right = info.mRect.right;
                        break;
                    }
                }
                // CaptureRect takes its edges in the order top, bottom, left, right.
                setupInfo.CapRect = new CaptureRect(rect.top, rect.bottom, rect.left, rect.right);
            }
            else if (setupInfo.Handle == MainWindow.COSTUM_HANDLE)
            {
                // Logical units are turned into pixels per axis: Left 100 at ScaleX 1 and DpiX 144
                // becomes 100 × 1 × 1.5 = 150. Convert.ToInt32 rounds to the nearest integer.
                setupInfo.CapRect = new CaptureRect(Convert.ToInt32(_screenShotSettingItem.Rect.Top * Settings.Instance.ScaleY * (Settings.Instance.DpiY / 96f)),
                    Convert.ToInt32(_screenShotSettingItem.Rect.Bottom * Settings.Instance.ScaleY * (Settings.Instance.DpiY / 96f)),
                    Convert.ToInt32(_screenShotSettingItem.Rect.Left * Settings.Instance.ScaleX * (Settings.Instance.DpiX / 96f)),
                    Convert.ToInt32(_screenShotSettingItem.Rect.Right * Settings.Instance.ScaleX * (Settings.Instance.DpiX / 96f)));
            }
        }
        void OnAntiFlickerSelectChanged(int itemIndex)
        {
            // See AntiFlickerSelectIndex for the property.
            CaptureManager.SetProperty(Camera.SelectedCamera.ID, GetPropertyId(SettingItem_AntiFlicker), itemIndex, false);
        }
        /// <summary>
        /// Reloads the selected source with a copy of its setup changed by change.
        /// </summary>
        private void ReloadSelectedCamera(Action<CameraSetupInfo> change)
        {
            // The change is made on a new CameraSetupInfo filled by Copy, not on the source's own
            // SetupInfo object, and that copy is what Reload receives.
            CameraSetupInfo setupInfo = new CameraSetupInfo();
            setupInfo.Copy(Camera.SelectedCamera.SetupInfo);
            change(setupInfo);
            Camera.SelectedCamera.Reload(setupInfo);
        }
        /// <summary>
        /// The new area becomes the capture rect and is kept before the reload (which reads it back);
        /// then the screen-shot item and the keystroke window follow.
        /// </summary>
        private void ReloadScreenCaptureArea(Action<CameraSetupInfo> change)
        {
            ReloadSelectedCamera(setupInfo =>
            {
                // The change runs first because SetSetupInfo reads the Handle and MonitorIdentifer
                // it sets.
                change(setupInfo);
                SetSetupInfo(setupInfo);
                ConfigureUtils.SetScreenCaptureArea(setupInfo);
            });
            // Runs after the reload so the item reads the source's new setup.
            _screenShotSettingItem.CaptureInfoChanged(Camera.SelectedCamera);
            SetShowKeyBoardWindowLocation();
        }
        /// <summary>
        /// When the captured window goes away, capture falls back to the full area of the current
        /// monitor.
        /// </summary>
        void OnCaptureWindowDestroyed()
        {
            ReloadScreenCaptureArea(setupInfo => setupInfo.Handle = MainWindow.FULLSCREEN_HANDLE);
        }
        void OnMoniterChanged(string monitor)
        {
            // monitor is "<index>_<name>", the index being the monitor's place in the engine's list.
            MonitorInfo info = SetScreenShotMonitor(Convert.ToInt32(monitor.Substring(0, monitor.IndexOf('_'))));
            ReloadScreenCaptureArea(setupInfo => setupInfo.MonitorIdentifer = info.mIdentifer);
        }
        /// <summary>
        /// index: place in the engine's list. The symbol name is set first, as the overlay moves on it.
        /// </summary>
        private MonitorInfo SetScreenShotMonitor(int index)
        {
            // ElementAt throws for an index below zero or past the number of monitors.
            MonitorInfo info = CaptureManager.EnumerateMoniter().ElementAt(index);
            _screenShotSettingItem.MonitorSymbolName = info.mIdentifer;
            _screenShotSettingItem.MonitorName = info.mMonitorName;
            return info;
        }
        void OnCaptureWindowChanged(int itemIndex)
        {
            // The handle comes from the combo index. The area is reloaded first; only the custom
            // entry then opens the selection overlay.
            IntPtr handle = MainWindow.GetHandleByIndex(itemIndex);
            ReloadScreenCaptureArea(setupInfo => setupInfo.Handle = handle);
            if (handle == MainWindow.COSTUM_HANDLE)
            {
                // Show returns with the overlay loaded and listening, so it takes the custom selection.
                ScreenShotWindow.ShowWindow(_screenShotSettingItem);
                _screenShotSettingItem.CustomSelectMode();
            }
        }
        /// <summary>
        /// Shows the volume kept for the source with this microphone (the control's default when none is).
        /// </summary>
        void RefreshAudioVolumeSlider(String audioId)
        {
            TitleSliderSettingItem item = FindSettingItemByName(_colorSettingsList, "Volume") as TitleSliderSettingItem;
            if (item == null)
            {
                return;
            }
            // Starts from the slider's default; GetSourceVolume overwrites it only when a volume
            // is stored for this source and microphone.
            int volume = item.DefaultValue;
            ConfigureUtils.GetSourceVolume(Camera.SelectedCamera.ID, audioId, ref volume);
            item.CurValue = volume;
        }
        /// <summary>
        /// "Disabled" unlinks the microphone; choosing the one the source has does nothing.
        /// </summary>
        void OnAudioSourceChanged(String AudioSourceName)
        {
            Camera camera = Camera.SelectedCamera;
            if (AudioSourceName.Equals(camera.AudioInfo.Name))
            {
                return;
            }
            // Find returns null when no device has the chosen name; the copy then receives null.
            DeviceInfo audio = MainWindow.Instance.EnumDevice(DeviceType.Audio).Find(d => d.Name == AudioSourceName);
            ReloadSelectedCamera(setupInfo => setupInfo.AudioInfo.Copy(audio));
            // Uses camera.AudioID after the reload, so the slider shows the volume stored for the
            // newly linked microphone.
            RefreshAudioVolumeSlider(camera.AudioID);
        }
        /// <summary>
        /// resolution is "WxH"; kept with the codec, as Initialize reads them only together.
        /// </summary>
        void OnResolutionChanged(String resolution)
        {
            Camera camera = Camera.SelectedCamera;
            int width = 0, height = 0;
            // Width and height come from the combo's current entry through GetCurrResolution, not
            // from the parameter.
            GetCurrResolution(ref width, ref height);
            ConfigureUtils.SetSourceResolution(camera.ID, width, height);
            // The current codec is stored alongside the new resolution for the same reason
            // OnCodecTypeSelectChanged stores both.
            ConfigureUtils.SetCodecType(camera.ID, camera.SetupInfo.CodecType);
            ReloadSelectedCamera(setupInfo =>
            {
                setupInfo.Width = width;
                setupInfo.Height = height;
            });
        }

        private void OnDetectButtonClicked()
        {
            // The measurement window is not offered while recording.
            if (SmallWindow.Instance.IsRecord) return;
            AdjustWindow adjust = new AdjustWindow();
            adjust.ShowDialog();
            // A negative result means no latency was measured, so nothing changes.
            if (adjust.OcrLatency < 0)
            {
                return;
            }
            int latency = Convert.ToInt32(adjust.OcrLatency / FRAME_LENGTH);
            // The measured latency becomes whole steps, capped at the last entry: 95 ms gives step
            // 3 (90 ms); 400 ms gives 13, capped to 10 (300 ms).
            latency = Math.Min(latency, 10);
            OnVideoLatencySelectChanged(latency);
            foreach (SettingItemBase item in _settingsList)
            {
                if (item.Name == SettingItem_VideoLatency)
                {
                    (item as LatencyItem).SelectIndex = latency;
                    break;
                }
            }
        }

        /// <summary>
        /// Shared click handler; the button's Name chooses the action and unknown names do nothing.
        /// </summary>
        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null) return;
            if (button.Name == "resetButton")
            {
                // Each slider goes back to its default through CurValue, which the dispatcher
                // watches, so the source receives the value as it would from a drag.
                foreach (SettingItemBase attr in _colorSettingsList)
                {
                    if (attr is TitleSliderSettingItem)
                    {
                        (attr as TitleSliderSettingItem).CurValue = (attr as TitleSliderSettingItem).DefaultValue;
                    }
                }
            }
            else if(button.Name == "controlResetButton")
            {
                foreach (SettingItemBase attr in _controlSettingList)
                {
                    if (attr is TitleSliderSettingItem)
                    {
                        (attr as TitleSliderSettingItem).CurValue = (attr as TitleSliderSettingItem).DefaultValue;
                    }
                }
            }
            else if(button.Name == "stickersResetButton")
            {
                // Flag first so the setter below also takes the sticker off the source.
                _userUnselectedFilter = true;
                SelectedFilter = null;
            }
        }

        private SettingItemBase FindSettingItemByName(List<SettingItemBase> list, string name)
        {
            // Returns the first item with that Name, or null when there is none.
            return list.Find(i => i.Name == name); 
        }

        /// <summary>
        /// 设置显示按键提示框的位置
        /// </summary>
        private void SetShowKeyBoardWindowLocation()
        {
            System.Windows.Rect rect = _screenShotSettingItem.Rect;
            // Passes the capture rect's left and bottom edges with its size; the overlay places
            // itself from these values.
            showKeyboardWindow.SetLocation(rect.Left, rect.Bottom, rect.Width, rect.Height);
        }

        private void LoadStickers()
        {
            // Rebuilds the master list from scratch; the import button always comes first.
            _allFiltersSettingList.Clear();
            _allFiltersSettingList.Add(new AddFilterSettingItem());

            // A missing or empty saved list counts as a first start, so the bundled samples come
            // back once every saved entry is gone.
            if (FilterConfigureUtils.Instance.FilterItems != null && FilterConfigureUtils.Instance.FilterItems.Count != 0)
            {
                foreach (var item in FilterConfigureUtils.Instance.FilterItems)
                {
                    // Saved entries whose image file no longer exists are skipped but stay in the
                    // saved list.
                    if (!System.IO.File.Exists(item.FilePath)) continue;
                    FilterSettingItem sitem = new FilterSettingItem(item.FilePath, System.IO.Path.GetFileName(item.FilePath));
                    sitem.FacePosition = item.Position;
                    sitem.RecordPositionX = item.RecordPositionX;
                    sitem.RecordPositionY = item.RecordPositionY;
                    sitem.RecordWidth = item.RecordWidth;
                    sitem.RecordHeight = item.RecordHeight;
                    sitem.Categories = item.Categories;
                    sitem.IsSampleFilter = item.IsSampleFilter;
                    // A saved entry without a display name keeps the one the item was given from
                    // its file name.
                    sitem.DisplayName = item.DisplayName ?? sitem.DisplayName;
                    // Adds the control's subscribers as they are at this moment, so the sticker
                    // forwards its changes to those handlers.
                    sitem.PropertyChanged += PropertyChanged;
                    _allFiltersSettingList.Add(sitem);
                }
                
            }//第一次启动  添加示例滤镜
            else
            {
                LoadStickersAsFirstTime();
            }
            //加载解码包  每次都加载 可能有些包过期
            String allFiltersDir = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Cyrofen AR Stickers");
            if (System.IO.Directory.Exists(allFiltersDir))
            {
                DirectoryInfo filtersDir = new DirectoryInfo(allFiltersDir);
                foreach (DirectoryInfo di in filtersDir.GetDirectories())
                {
                    // Each pack folder is searched for a config in the current UI culture first,
                    // then in en-US; folders with neither are skipped.
                    string configPath = System.IO.Path.Combine(di.FullName, Thread.CurrentThread.CurrentUICulture.Name, "ARStickers.xml");
                    if (!System.IO.File.Exists(configPath))
                    {
                        configPath = System.IO.Path.Combine(di.FullName, "en-US", "ARStickers.xml");
                    }
                    if (System.IO.File.Exists(configPath))
                    {
                        List<FilterItem> filterItems = FilterConfigureUtils.LoadFilters(configPath, di.FullName);
                        if (filterItems == null) continue;
                        for (int i = 0; i < filterItems.Count; i++)
                        {
                            FilterItem filter = filterItems[i];
                            int findindex = _allFiltersSettingList.FindIndex(o => o.FilePath == filter.FilePath);
                            // A sticker whose file path is already listed is not added twice, so
                            // reloading does not duplicate packs.
                            if (findindex != -1) continue;
                            // Pack stickers are marked as samples, so the delete rules treat them
                            // like the bundled ones.
                            filter.IsSampleFilter = true;
                            FilterSettingItem sitem = new FilterSettingItem(filter.FilePath, System.IO.Path.GetFileName(filter.FilePath));
                            sitem.FacePosition = filter.Position;
                            sitem.RecordPositionX = filter.RecordPositionX;
                            sitem.RecordPositionY = filter.RecordPositionY;
                            sitem.RecordWidth = filter.RecordWidth;
                            sitem.RecordHeight = filter.RecordHeight;
                            sitem.Categories = filter.Categories;
                            sitem.IsSampleFilter = filter.IsSampleFilter;
                            sitem.DisplayName = filter.DisplayName;
                            sitem.PropertyChanged += PropertyChanged;
                            _allFiltersSettingList.Add(sitem);
                            FilterConfigureUtils.Instance.AddFilter(filter);
                        }
                        // Saved once per pack folder that had a config, after its new entries are
                        // added.
                        FilterConfigureUtils.Instance.SaveXML();
                    }
                }
            }

            // The view is rebuilt for the category currently shown.
            RefreshARStickers(ARStickers);
        }

        private void LoadStickersAsFirstTime()
        {
            String exedir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            String resourcePath = System.IO.Path.Combine(exedir, "SampleFilters");
            // The bundled samples sit in a folder beside the executable, with their config in a
            // culture folder there and en-US as the fallback.
            String configPath = System.IO.Path.Combine(exedir, Thread.CurrentThread.CurrentUICulture.Name, "ARStickers.xml");
            //判断是否存在配置文件，若没有则去en-US文件夹下寻找
            if (System.IO.Directory.Exists(resourcePath))
            {
                if (!System.IO.File.Exists(configPath))
                {
                    configPath = System.IO.Path.Combine(exedir, "en-US", "ARStickers.xml");
                }
                List<FilterItem> filterItems = FilterConfigureUtils.LoadFilters(configPath, resourcePath);
                if (filterItems != null)
                {
                    foreach (FilterItem item in filterItems)
                    {
                        FilterSettingItem sitem = new FilterSettingItem(item.FilePath, System.IO.Path.GetFileName(item.FilePath));
                        sitem.FacePosition = item.Position;
                        sitem.RecordPositionX = item.RecordPositionX;
                        sitem.RecordPositionY = item.RecordPositionY;
                        sitem.RecordWidth = item.RecordWidth;
                        sitem.RecordHeight = item.RecordHeight;
                        sitem.Categories = item.Categories;
                        sitem.IsSampleFilter = item.IsSampleFilter;
                        sitem.DisplayName = item.DisplayName;
                        sitem.PropertyChanged += PropertyChanged;
                        _allFiltersSettingList.Add(sitem);
                        // Each sample is also written to the saved configuration, so later loads
                        // take the saved-list branch.
                        FilterConfigureUtils.Instance.AddFilter(item);
                    }
                    FilterConfigureUtils.Instance.SaveXML();
                }
            }
        }

        /// <summary>
        /// Rebuilds the microphone entries and selects the source's microphone again by name; does
        /// nothing before the general list holds an audio item.
        /// </summary>
        public void RefreshAudioList()
        {
            var audioSetting = FindSettingItemByName(_settingsList, SettingItem_AudioSource) as ComboSettingItem;
            if (audioSetting == null)
                return;
            List<String> items = FillAudioSource();
            audioSetting.Items = items;
            audioSetting.SelectIndex = items.IndexOf(Camera.SelectedCamera.AudioInfo.Name);
        }

        public ARStickersCategories ARStickers
        {
            get { return _aRStickers; }
            set
            {
                if (_aRStickers != value)
                {
                    _aRStickers = value;
                    OnPropertyChanged("ARStickers");
                    // Rebuilds the view whenever the category actually changes.
                    RefreshARStickers(value);
                }
            }
        }

        public Boolean IsShowARStickersTextPanel
        {
            get { return _isShowARStickersTextPanel; }
            set
            {
                // Plays the show or hide storyboard only when the value actually changes.
                if(_isShowARStickersTextPanel != value)
                {
                    _isShowARStickersTextPanel = value;
                    OnPropertyChanged("IsShowARStickersTextPanel");
                    if(value)
                    {
                        Storyboard showARStickersTextPanel = FindResource("OnShowARStickersTextPanel") as Storyboard;
                        if (showARStickersTextPanel != null) showARStickersTextPanel.Begin();
                    }
                    else
                    {
                        Storyboard hideARStickersTextPanel = FindResource("OnHideARStickersTextPanel") as Storyboard;
                        if (hideARStickersTextPanel != null) hideARStickersTextPanel.Begin();
                    }
                }
            }
        }

        private void RefreshARStickers(ARStickersCategories categories)
        {
            
            if(categories == ARStickersCategories.All)
            {
                // The All view is a copy of the master list, including the import button at index
                // 0.
                _filtersSettingList = new ObservableCollection<FilterSettingItem>(_allFiltersSettingList);
            }
            else
            {
                // A sticker is kept when its category flags include every flag of the view: a
                // sticker marked Hats and MyFavorites shows under both Hats and MyFavorites.
                _filtersSettingList = new ObservableCollection<FilterSettingItem>(_allFiltersSettingList.FindAll(x=>(x.Categories & categories) == categories));
                // Category views get a new import button at the front, since the filter does not
                // carry the master's one over.
                _filtersSettingList.Insert(0, new AddFilterSettingItem());
            }
            OnPropertyChanged("FiltersSettingList");
        }

        private void FiltersButton_Click(object sender, RoutedEventArgs e)
        {
            // Cleared so that a selection change caused by the click is not taken as a deliberate
            // clear.
            _userUnselectedFilter = false;
            object data = (sender as Button).DataContext;
            if(data is AddFilterSettingItem)
            {
                using (System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog())
                {
                    dlg.Filter = @"Png files (*.png)|*.png";
                    dlg.ValidateNames = false;
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ImportFilterDialog wnd = new ImportFilterDialog();
                        wnd.FilePath = dlg.FileName;
                        if (wnd.ShowDialog() == true)
                        {
                            var now = DateTime.Now;
                            // The copy gets a time-based file name in the sticker folder;
                            // File.Copy overwrites any file of the same name.
                            String copypath = System.IO.Path.Combine(FilterConfigureUtils.Instance.FilterFolder, "filter_" +
                                now.ToString("yyyyMMdd_HHmm_ffffff") + ".png");
                            System.IO.File.Copy(wnd.FilePath, copypath, true);
                            FilterItem item = new FilterItem()
                            {
                                SavedTime = now,
                                FilePath = copypath,
                                Position = wnd.FacePosition,
                                RecordPositionX = wnd.RecordPositionX,
                                RecordPositionY = wnd.RecordPositionY,
                                RecordWidth = wnd.RecordWidth,
                                RecordHeight = wnd.RecordHeight,
                                Categories = this.ARStickers,
                                IsSampleFilter = false,
                                DisplayName =System.IO.Path.GetFileNameWithoutExtension(wnd.FilePath),
                                FilterVersion = FilterConfigureUtils.CurrentARFilterVersion
                            };
                            // The new sticker goes first in the saved list and second in the
                            // master list, right after the import button.
                            FilterConfigureUtils.Instance.InsertItem(0, item);
                            FilterSettingItem sitem = new FilterSettingItem(item.FilePath, System.IO.Path.GetFileName(item.FilePath));
                            sitem.FacePosition = item.Position;
                            sitem.RecordHeight = item.RecordHeight;
                            sitem.RecordWidth = item.RecordWidth;
                            sitem.RecordPositionX = item.RecordPositionX;
                            sitem.RecordPositionY = item.RecordPositionY;
                            sitem.Categories = item.Categories;
                            sitem.IsSampleFilter = item.IsSampleFilter;
                            sitem.DisplayName = item.DisplayName;
                            _allFiltersSettingList.Insert(1, sitem);
                            RefreshARStickers(ARStickers);

                            // In this start mode the image is also copied to a second sticker
                            // folder under its own file name, and that entry stores only the file
                            // name and is marked as a sample.
                            if (Settings.Instance.StartType == StartType.SuperMode)
                            {
                                copypath = System.IO.Path.Combine(FilterConfigureUtils.SuperModeInstance.FilterFolder, System.IO.Path.GetFileName(wnd.FilePath));
                                System.IO.File.Copy(wnd.FilePath, copypath, true);
                                item = new FilterItem()
                                {
                                    SavedTime = DateTime.Now,
                                    FilePath = System.IO.Path.GetFileName(copypath),
                                    Position = wnd.FacePosition,
                                    RecordPositionX = wnd.RecordPositionX,
                                    RecordPositionY = wnd.RecordPositionY,
                                    RecordWidth = wnd.RecordWidth,
                                    RecordHeight = wnd.RecordHeight,
                                    Categories = this.ARStickers,
                                    IsSampleFilter = true,
                                    DisplayName = System.IO.Path.GetFileNameWithoutExtension(wnd.FilePath),
                                    FilterVersion = FilterConfigureUtils.CurrentARFilterVersion
                                };
                                FilterConfigureUtils.SuperModeInstance.AddItem(item);
                            }
                            // Selecting the import through the setter applies it to the source,
                            // and the list scrolls to show it.
                            SelectedFilter = sitem;
                            FiltersListBox.ScrollIntoView(SelectedFilter);      //保证所选二级滤镜始终保持在可视区域内
                        }
                    }
                }
            }
            else
            {
                // A click on another sticker selects it; a click on the sticker already selected
                // clears it and takes it off the source.
                if(data!= _selectedFilter)
                {
                    SelectedFilter = (sender as Button).DataContext;
                }
                else //取消选中
                {
                    _userUnselectedFilter = true;
                    SelectedFilter = null;
                }
            }
        }

        private void FilterButton_MouseEnter(object sender, MouseEventArgs e)
        {
            object data = (sender as Button).DataContext;
            AddFilterSettingItem sitem = data as AddFilterSettingItem;
            // Hover styling only applies to the import button.
            if (sitem != null)
            {
                sitem.SetButtonHover();
            }
        }

        private void FilterButton_MouseLeave(object sender, MouseEventArgs e)
        {
            object data = (sender as Button).DataContext;
            AddFilterSettingItem sitem = data as AddFilterSettingItem;
            if (sitem != null)
            {
                sitem.SetButtonDefault();
            }
        }
        private void FilterButton_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;
            object data = btn.DataContext;
            if (data is AddFilterSettingItem)
            {
                // Right-clicking the import button marks the event handled and blocks the context
                // menu; any other sticker allows it.
                _showARStickersContentMenu = false;
                e.Handled = true;
            }
            else
            {
                _showARStickersContentMenu = true;
            }
        }
        private void FiltersListBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Cancels the menu when the last right-click was on the import button.
            if (!_showARStickersContentMenu) e.Handled = true;
        }
        private void ARStickersCategories_Click(object sender, RoutedEventArgs e)
        {
            StateButton btn = sender as StateButton;
            if (btn == null) return;
            // A category button and its icon select the same category; unknown names leave the
            // category unchanged.
            switch(btn.Name)
            {
                case "ARStickersMyFavorites":
                case "ARStickersMyFavoritesIcon":
                    ARStickers = ARStickersCategories.MyFavorites;
                    break;
                case "ARStickersAll":
                case "ARStickersAllIcon":
                    ARStickers = ARStickersCategories.All;
                    break;
                case "ARStickersAccessories":
                case "ARStickersAccessoriesIcon":
                    ARStickers = ARStickersCategories.Accessories;
                    break;
                case "ARStickersAnimals":
                case "ARStickersAnimalsIcon":
                    ARStickers = ARStickersCategories.Animals;
                    break;
                case "ARStickersGlasses":
                case "ARStickersGlassesIcon":
                    ARStickers = ARStickersCategories.Glasses;
                    break;
                case "ARStickersHats":
                case "ARStickersHatsIcon":
                    ARStickers = ARStickersCategories.Hats;
                    break;
                case "ARStickersMouth":
                case "ARStickersMouthIcon":
                    ARStickers = ARStickersCategories.Mouth;
                    break;
            }
        }

        private void ShowARStickersTextButton_Click(object sender, RoutedEventArgs e)
        {
            IsShowARStickersTextPanel = !IsShowARStickersTextPanel;
        }

        public ModelCommand DeleteStickerCommand
        {
            get
            {
                if (_deleteStickerCommand == null)
                {
                    _deleteStickerCommand = new ModelCommand(ExecuteSDeleteStickerCommandAction, CanExecuteDeleteStickerCommand);
                }
                return _deleteStickerCommand;
            }
        }

        private Boolean CanExecuteDeleteStickerCommand(object arg)
        {
            // && binds tighter than ||: a user sticker can always be deleted; a sample only from
            // the MyFavorites view and only while it is a favorite. A sample under Hats therefore
            // cannot be deleted.
            return (SelectedFilter != null &&
                (!_selectedFilter.IsSampleFilter
                || (_selectedFilter.Categories & ARStickersCategories.MyFavorites) == ARStickersCategories.MyFavorites
                && this.ARStickers == ARStickersCategories.MyFavorites));
        }
        private void ExecuteSDeleteStickerCommandAction(object obj)
        {
            if (SelectedFilter != null)
            {
                FilterSettingItem sitem = (SelectedFilter) as FilterSettingItem;
                if (sitem != null)
                {
                    // Deletion only acts while the sticker tab is the selected tab.
                    if (settingTab.SelectedItem == filtersSettingItem)
                    {
                        // XOR is zero only when the sticker's categories are exactly the viewed
                        // one. That case, or the All view, removes the sticker entirely; otherwise
                        // only the viewed category is taken off it.
                        if ((_selectedFilter.Categories ^ ARStickers) == 0 || ARStickers == ARStickersCategories.All)
                        {
                            
                            FilterConfigureUtils.Instance.RemoveFilter(sitem.FilePath);
                            _allFiltersSettingList.Remove(_selectedFilter);
                        }
                        else
                        {
                            // Replaced by a copy with fewer categories; saved time and display name are kept.
                            int itemIndex = FilterConfigureUtils.Instance.FilterItems.FindIndex(o => o.FilePath == this._selectedFilter.FilePath);
                            if (itemIndex != -1)
                            {
                                FilterItem item = new FilterItem()
                                {
                                    SavedTime = FilterConfigureUtils.Instance.FilterItems[itemIndex].SavedTime,
                                    DisplayName = FilterConfigureUtils.Instance.FilterItems[itemIndex].DisplayName,
                                    FilePath = _selectedFilter.FilePath,
                                    Position = this._selectedFilter.FacePosition,
                                    RecordPositionX = _selectedFilter.RecordPositionX,
                                    RecordPositionY = _selectedFilter.RecordPositionY,
                                    RecordWidth = _selectedFilter.RecordWidth,
                                    RecordHeight = _selectedFilter.RecordHeight,
                                    Categories = _selectedFilter.Categories ^ ARStickers,
                                    IsSampleFilter = _selectedFilter.IsSampleFilter,
                                    FilterVersion = FilterConfigureUtils.CurrentARFilterVersion
                                };
                                FilterConfigureUtils.Instance.RefreshFiler(itemIndex, item);
                            }
                            itemIndex = _allFiltersSettingList.FindIndex(o => o.FilePath == _selectedFilter.FilePath);
                            if(itemIndex != -1)
                            {
                                _allFiltersSettingList[itemIndex].Categories = _selectedFilter.Categories ^ ARStickers;
                            }
                        }
                        // Clears the selection the same way as a user clear, taking the sticker
                        // off the source, then rebuilds the view.
                        _userUnselectedFilter = true;
                        SelectedFilter = null;
                        RefreshARStickers(ARStickers);
                    }
                }
            }
        }
        public ModelCommand DeleteAllStickerCommand
        {
            get
            {
                if (_deleteAllStickerCommand == null)
                {
                    _deleteAllStickerCommand = new ModelCommand(ExecuteSDeleteAllStickerCommandAction, CanExecuteDeleteAllStickerCommand);
                }
                return _deleteAllStickerCommand;
            }
        }
        private Boolean CanExecuteDeleteAllStickerCommand(object arg)
        {
            bool bRet = false;
            // In MyFavorites the import button is the one extra entry, so more than one entry
            // means at least one favorite.
            if(ARStickers == ARStickersCategories.MyFavorites)  bRet = _filtersSettingList.Count > 1;     
            else 
            {
                for (int i = 0; i < _filtersSettingList.Count; i++)
                {
                    // Elsewhere at least one user-imported sticker must be shown; samples and the
                    // import button do not count.
                    if (_filtersSettingList[i].IsSampleFilter == false && _filtersSettingList[i].IsImportButton == false)
                    {
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }
        private void ExecuteSDeleteAllStickerCommandAction(object obj)
        {
            // As in resetButton_Click: flag, then clear the selection (sticker off the source), then rebuild.
            _userUnselectedFilter = true;
            SelectedFilter = null;
            // All view: user stickers leave the saved config; LoadStickers keeps the import button and samples.
            if (ARStickers == ARStickersCategories.All)
            {
                // Only user stickers leave the saved list; LoadStickers then rebuilds the master
                // list from what remains.
                FilterConfigureUtils.Instance.FilterItems.RemoveAll(x=>!x.IsSampleFilter);
                FilterConfigureUtils.Instance.SaveXML();
                LoadStickers();
            }
            else
            {
                // i advances only when an item is kept, since RemoveAt shifts the next item into
                // position i.
                for (int i = 0; i < _allFiltersSettingList.Count;)
                {
                    // Stickers outside the current view are skipped, and so are samples unless the
                    // view is MyFavorites.
                    if(!_filtersSettingList.Contains(_allFiltersSettingList[i]) || _allFiltersSettingList[i].IsSampleFilter == true  && !(ARStickers == ARStickersCategories.MyFavorites)) 
                    {
                        i++;
                        continue;
                    }
                    int itemIndex = FilterConfigureUtils.Instance.FilterItems.FindIndex(o => o.FilePath == _allFiltersSettingList[i].FilePath);
                    // A sticker whose categories are exactly the viewed one is removed from both
                    // lists; any other loses the viewed flags by XOR, as in single delete.
                    if ((_allFiltersSettingList[i].Categories ^ ARStickers) == 0)
                    {
                        _allFiltersSettingList.RemoveAt(i);
                        if (itemIndex != -1)
                        {
                            FilterConfigureUtils.Instance.FilterItems.RemoveAt(itemIndex);
                        }
                    }
                    else
                    {
                        _allFiltersSettingList[i].Categories = _allFiltersSettingList[i].Categories ^ ARStickers;
                        if (itemIndex != -1)
                        {
                            FilterItem item = new FilterItem()
                            {
                                SavedTime = FilterConfigureUtils.Instance.FilterItems[itemIndex].SavedTime,
                                DisplayName = FilterConfigureUtils.Instance.FilterItems[itemIndex].DisplayName,
                                FilePath = _allFiltersSettingList[i].FilePath,
                                Position = _allFiltersSettingList[i].FacePosition,
                                RecordPositionX = _allFiltersSettingList[i].RecordPositionX,
                                RecordPositionY = _allFiltersSettingList[i].RecordPositionY,
                                RecordWidth = _allFiltersSettingList[i].RecordWidth,
                                RecordHeight = _allFiltersSettingList[i].RecordHeight,
                                Categories = _allFiltersSettingList[i].Categories,
                                IsSampleFilter = _allFiltersSettingList[i].IsSampleFilter,
                                FilterVersion = FilterConfigureUtils.CurrentARFilterVersion
                            };
                            FilterConfigureUtils.Instance.RefreshFiler(itemIndex, item);
                        }
                        i++;
                    }
                }
                // Saved once after the loop, then the view is rebuilt.
                FilterConfigureUtils.Instance.SaveXML();
                RefreshARStickers(ARStickers);
            }
        }

        public ModelCommand AddToMyFavoritesCommand
        {
            get
            {
                if (_addToMyFavoritesCommand == null)
                {
                    _addToMyFavoritesCommand = new ModelCommand(ExecuteAddToMyFavoritesCommandCommandAction, CanExecuteAddToMyFavoritesCommandCommand);
                }
                return _addToMyFavoritesCommand;
            }
        }

        private Boolean CanExecuteAddToMyFavoritesCommandCommand(object arg)
        {
            bool bRet = false;
            if (_selectedFilter != null)
            {
                // Offered outside the MyFavorites view and only for a sticker that is not already
                // a favorite.
                bRet = ARStickers != ARStickersCategories.MyFavorites
                    && (_selectedFilter.Categories & ARStickersCategories.MyFavorites) != ARStickersCategories.MyFavorites;
            }
            return bRet;
        }
        private void ExecuteAddToMyFavoritesCommandCommandAction(object obj)
        {
            // The saved entry is replaced by a copy with the favorite flag added, keeping its
            // saved time and display name.
            int itemIndex = FilterConfigureUtils.Instance.FilterItems.FindIndex(o => o.FilePath == _selectedFilter.FilePath);
            if (itemIndex != -1)
            {
                FilterItem item = new FilterItem()
                {
                    SavedTime = FilterConfigureUtils.Instance.FilterItems[itemIndex].SavedTime,
                    DisplayName = FilterConfigureUtils.Instance.FilterItems[itemIndex].DisplayName,
                    FilePath = _selectedFilter.FilePath,
                    Position = _selectedFilter.FacePosition,
                    RecordPositionX = _selectedFilter.RecordPositionX,
                    RecordPositionY = _selectedFilter.RecordPositionY,
                    RecordWidth = _selectedFilter.RecordWidth,
                    RecordHeight = _selectedFilter.RecordHeight,
                    Categories = _selectedFilter.Categories | ARStickersCategories.MyFavorites,
                    IsSampleFilter = _selectedFilter.IsSampleFilter,
                    FilterVersion = FilterConfigureUtils.CurrentARFilterVersion
                };
                FilterConfigureUtils.Instance.RefreshFiler(itemIndex, item);
            }
            itemIndex = _allFiltersSettingList.FindIndex(o => o.FilePath == _selectedFilter.FilePath);
            if (itemIndex != -1)
            {
                _allFiltersSettingList[itemIndex].Categories = _allFiltersSettingList[itemIndex].Categories | ARStickersCategories.MyFavorites;
            }
            // The selected item gets the flag as well, so the command conditions reflect it right
            // away.
            _selectedFilter.Categories = _selectedFilter.Categories | ARStickersCategories.MyFavorites;
        }
    }
}
