using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml;

namespace MCLiveCapture
{
    /// <summary>
    /// The program's settings: command-line start, recording folder and name, hot keys and screen metrics.
    /// What the user sets is kept in Settings.xml under ConfigureUtils.SettingsFolderPath.
    /// </summary>
    public class Settings : INotifyPropertyChanged
    {
        [DllImport("user32.dll", EntryPoint = "RegisterHotKey")]
        private static extern bool RegisterSystemHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", EntryPoint = "UnregisterHotKey")]
        private static extern bool UnregisterSystemHotKey(IntPtr hWnd, int id);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// GetDeviceCaps indexes: HORZRES and VERTRES give the screen size this process sees,
        /// DESKTOPHORZRES and DESKTOPVERTRES the real one; they differ only under DPI
        /// virtualization.
        /// </summary>
        private const int HORZRES = 8;
        private const int VERTRES = 10;
        private const int DESKTOPVERTRES = 117;
        private const int DESKTOPHORZRES = 118;

        /// <summary>
        /// Preview hot keys use the id (int)HotKeyItem.GetNumByKey(key), 1..116; the exit key's is above them.
        /// </summary>
        private const uint ExitHotKeyId = 0xBFFF;

        /// <summary>As Camera.PREVIEWSOURCE (not read from there, so this class stays free of WPF controls).</summary>
        private const string PreviewSource = "Preview source ";
        private const int PreviewSourceCount = 9;

        private static readonly Settings _instance = new Settings();

        private List<HotKeyItem> _hotKeyList;
        private bool _isEnableShortcutKeys = false;
        private bool _isStayOnTop = false;
        private string _projectName = "Project";
        private string _videoStorePath;
        private ProjectSaveType _projectSaveType = ProjectSaveType.Video;
        private float _dpiX;
        private float _dpiY;
        private float _scaleX;
        private float _scaleY;

        public event PropertyChangedEventHandler PropertyChanged;

        private Settings()
        {
            List<HotKeyItem> hotKeys = new List<HotKeyItem>();
            for (int i = 1; i <= PreviewSourceCount; i++)
            {
                // Key.D0 + i walks the digit keys: i = 1 gives "Preview source 1" on D1, up to D9
                // for i = 9.
                hotKeys.Add(new HotKeyItem(PreviewSource + i, Key.D0 + i));
            }
            // Not through HotKeyList: its setter would Save, writing these defaults over
            // Settings.xml before Initialize reads it.
            AttachHotKeys(hotKeys);
        }

        public static Settings Instance
        {
            get { return _instance; }
        }

        public StartType StartType { get; set; }

        public OutPutFormat OutPutFormat { get; set; }

        public string LastRecordFolder { get; set; }

        /// <summary>"Preview source 1".."Preview source 9" on the digit keys by default.</summary>
        public List<HotKeyItem> HotKeyList
        {
            get
            {
                return _hotKeyList;
            }
            set
            {
                // Always saves and notifies, even for the same list; the old list's items stop
                // saving on change.
                AttachHotKeys(value);
                Save();
                OnPropertyChanged("HotKeyList");
            }
        }

        /// <summary>Whether the hot keys are registered at start.</summary>
        public bool IsEnableShortcutKeys
        {
            get
            {
                return _isEnableShortcutKeys;
            }
            set
            {
                if (_isEnableShortcutKeys != value)
                {
                    _isEnableShortcutKeys = value;
                    Save();
                    OnPropertyChanged("IsEnableShortcutKeys");
                }
            }
        }

        public bool IsStayOnTop
        {
            get
            {
                return _isStayOnTop;
            }
            set
            {
                if (_isStayOnTop != value)
                {
                    _isStayOnTop = value;
                    Save();
                    OnPropertyChanged("IsStayOnTop");
                }
            }
        }

        /// <summary>The recordings' folder name under VideoStorePath.</summary>
        public string ProjectName
        {
            get
            {
                return _projectName;
            }
            set
            {
                if (_projectName != value)
                {
                    _projectName = value;
                    Save();
                    OnPropertyChanged("ProjectName");
                }
            }
        }

        /// <summary>
        /// Ends with '\'; FileUtil.GetDefaultStorePath (Videos\MultiCam Capture\) until set.
        /// </summary>
        public string VideoStorePath
        {
            get
            {
                if (string.IsNullOrEmpty(_videoStorePath))
                {
                    _videoStorePath = FileUtil.GetDefaultStorePath();
                }
                // The default is cached in the field, so the next Save writes it to Settings.xml.
                return _videoStorePath;
            }
            set
            {
                if (_videoStorePath != value)
                {
                    _videoStorePath = value;
                    Save();
                    OnPropertyChanged("VideoStorePath");
                }
            }
        }

        public ProjectSaveType ProjectSaveType
        {
            get
            {
                return _projectSaveType;
            }
            set
            {
                if (_projectSaveType != value)
                {
                    _projectSaveType = value;
                    Save();
                    OnPropertyChanged("ProjectSaveType");
                }
            }
        }

        /// <summary>The hot-key id of Esc while a custom region is chosen.</summary>
        public uint ExitCustomID
        {
            get { return ExitHotKeyId; }
        }

        /// <summary>The virtual screen in device pixels.</summary>
        public Rect TotalRect
        {
            get
            {
                Rectangle screen = System.Windows.Forms.SystemInformation.VirtualScreen;
                // VirtualScreen is in the pixels this process sees: a 1536-wide screen with ScaleX
                // 1.25 gives 1920 device pixels.
                return new Rect(screen.Left * ScaleX, screen.Top * ScaleY, screen.Width * ScaleX, screen.Height * ScaleY);
            }
        }

        /// <summary>Device pixels per pixel this process sees, horizontally (1 unless DPI-virtualized).</summary>
        public float ScaleX
        {
            get
            {
                ReadScreenMetrics();
                return _scaleX;
            }
        }

        /// <summary>Device pixels per pixel this process sees, vertically.</summary>
        public float ScaleY
        {
            get
            {
                ReadScreenMetrics();
                return _scaleY;
            }
        }

        public float DpiX
        {
            get
            {
                ReadScreenMetrics();
                return _dpiX;
            }
        }

        public float DpiY
        {
            get
            {
                ReadScreenMetrics();
                return _dpiY;
            }
        }

        /// <summary>
        /// Leaves StartType and OutPutFormat (set from the command line before) as they are.
        /// </summary>
        public void Initialize()
        {
            string file = FilePath;
            // Without Settings.xml the constructor's defaults stay.
            if (!File.Exists(file))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlElement root = doc.DocumentElement;
            // Fields are written directly, so nothing is saved and no PropertyChanged is raised;
            // bindings read earlier keep old values until refreshed. A missing or malformed
            // attribute throws, leaving the fields read so far already changed.
            _isEnableShortcutKeys = bool.Parse(root.GetAttribute("IsEnableShortcutKeys"));
            _isStayOnTop = bool.Parse(root.GetAttribute("IsStayOnTop"));
            _projectName = root.GetAttribute("ProjectName");
            _videoStorePath = root.GetAttribute("VideoStorePath");
            _projectSaveType = (ProjectSaveType)Enum.Parse(typeof(ProjectSaveType), root.GetAttribute("ProjectSaveType"));

            List<HotKeyItem> hotKeys = new List<HotKeyItem>();
            foreach (XmlElement hotKey in root.GetElementsByTagName("HotKey"))
            {
                // Key holds the number of a WPF Key; Save must write the same number through
                // HotKeyValue.
                hotKeys.Add(new HotKeyItem(hotKey.GetAttribute("Describe"), (Key)int.Parse(hotKey.GetAttribute("Key"), CultureInfo.InvariantCulture)));
            }
            // The file's list replaces the defaults; a file with no HotKey elements leaves no
            // preview keys.
            AttachHotKeys(hotKeys);
        }

        /// <summary>Re-raises ProjectName so a bound box shows the kept name again.</summary>
        public void RefreshProjectName()
        {
            OnPropertyChanged("ProjectName");
        }

        /// <summary>
        /// Every item's previous key (OldKey) is unregistered before any key is registered.
        /// </summary>
        public void RegisterHotKey()
        {
            // Zero until MainWindow's native window exists, so call this only after that window is
            // created.
            IntPtr handle = new WindowInteropHelper(MainWindow.Instance).Handle;
            // Every old and current key is released before any is registered, so a key that moves
            // from one item to another is free when its new item registers it.
            foreach (HotKeyItem item in _hotKeyList)
            {
                UnregisterSystemHotKey(handle, (int)HotKeyItem.GetNumByKey(item.OldKey));
                UnregisterSystemHotKey(handle, (int)HotKeyItem.GetNumByKey(item.HotKey));
            }
            foreach (HotKeyItem item in _hotKeyList)
            {
                KeyType type = HotKeyItem.GetNumByKey(item.HotKey);
                if (type != KeyType.None)
                {
                    // Modifiers 0: the bare key, with no Ctrl, Alt or Shift.
                    RegisterSystemHotKey(handle, (int)type, 0, (uint)KeyInterop.VirtualKeyFromKey(item.HotKey));
                }
            }
        }

        private static string FilePath
        {
            get { return Path.Combine(ConfigureUtils.SettingsFolderPath, "Settings.xml"); }
        }

        /// <summary>Takes the list and keeps it whenever one of its keys changes.</summary>
        private void AttachHotKeys(List<HotKeyItem> hotKeys)
        {
            // Unhook the old items so edits to a replaced list no longer write the file.
            if (_hotKeyList != null)
            {
                foreach (HotKeyItem item in _hotKeyList)
                {
                    item.PropertyChanged -= OnHotKeyItemChanged;
                }
            }
            _hotKeyList = hotKeys;
            foreach (HotKeyItem item in hotKeys)
            {
                item.PropertyChanged += OnHotKeyItemChanged;
            }
        }

        private void OnHotKeyItemChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a new key is saved; other property changes are not.
            if (e.PropertyName == "HotKey")
            {
                Save();
            }
        }

        private void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Settings");
            doc.AppendChild(root);
            root.SetAttribute("IsEnableShortcutKeys", _isEnableShortcutKeys.ToString());
            root.SetAttribute("IsStayOnTop", _isStayOnTop.ToString());
            root.SetAttribute("ProjectName", _projectName);
            // Null until VideoStorePath is first read or set.
            root.SetAttribute("VideoStorePath", _videoStorePath ?? string.Empty);
            root.SetAttribute("ProjectSaveType", _projectSaveType.ToString());
            // Hot keys are written in list order, which Initialize keeps when reading them back.
            foreach (HotKeyItem item in _hotKeyList)
            {
                XmlElement hotKey = doc.CreateElement("HotKey");
                hotKey.SetAttribute("Describe", item.Describe);
                hotKey.SetAttribute("Key", item.HotKeyValue.ToString(CultureInfo.InvariantCulture));
                root.AppendChild(hotKey);
            }
            // Overwrites the whole file with every field; ConfigureUtils.SettingsFolderPath has
            // already created the folder.
            doc.Save(FilePath);
        }

        /// <summary>Reads DPI and DPI virtualization once, from the desktop.</summary>
        private void ReadScreenMetrics()
        {
            // Zero means not read yet; the desktop's metrics are taken once per run, so a later
            // DPI change is not seen.
            if (_dpiX != 0)
            {
                return;
            }
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                IntPtr hdc = graphics.GetHdc();
                // The float cast avoids integer division: 1920 / 1536 is 1 as int but 1.25 here.
                // Equal sizes give 1.
                _scaleX = (float)GetDeviceCaps(hdc, DESKTOPHORZRES) / GetDeviceCaps(hdc, HORZRES);
                _scaleY = (float)GetDeviceCaps(hdc, DESKTOPVERTRES) / GetDeviceCaps(hdc, VERTRES);
                // The Graphics cannot be used while its HDC is held, so the DPI is read after
                // release.
                graphics.ReleaseHdc(hdc);
                _dpiY = graphics.DpiY;
                // _dpiX is the read-once flag, so it is set last, after the scales.
                _dpiX = graphics.DpiX;
            }
        }

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
