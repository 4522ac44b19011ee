/*
 * Keeps every setting as flat string pairs in one dictionary, loaded once from Configure.xml and
 * saved back whole on each set. Keys are paths joined with backslashes: global ones such as
 * "Profile\Width", per-source ones such as id "cam1" giving "cam1\Latency", and volumes such as
 * "cam1\mic\Volume". Typed getters and setters turn values to and from invariant-culture text
 * through GetInt, GetBool and GetSize, which all go through GetValue. Reads and writes share one
 * lock around the cache, and Load re-reads the file only when the computed file path changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Capture;

namespace MCLiveCapture
{
    /// <summary>
    /// The program's kept choices, per device ID and global, in Configure.xml under SettingsFolderPath; every set
    /// writes the file through. A GetX(ref ...) answers false and leaves its arguments alone when nothing is kept.
    /// </summary>
    public static class ConfigureUtils
    {
        private const string ConfigureFileName = "Configure.xml";

        /// <summary>
        /// Guards _values and _loadedFile together; GetValue and SetValue both take it before
        /// calling Load.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// The cache of every key and value read from the file or set since; null until the first
        /// Load.
        /// </summary>
        private static Dictionary<string, string> _values;
        /// <summary>
        /// Path that _values came from and that SetValue saves to; null at first, so the first Load
        /// always reads the file.
        /// </summary>
        private static string _loadedFile;

        /// <summary>
        /// The program's folder in the user's application data; created when missing.
        /// </summary>
        public static string SettingsFolderPath
        {
            get
            {
                // The folder path is rebuilt on every access, and Load reads this property on each
                // get and set.
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MultiCamCapture");
                // CreateDirectory does nothing when the folder already exists, so reading the
                // property is harmless to repeat.
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static bool GetProfile(ref int width, ref int height)
        {
            return GetSize("Profile", ref width, ref height);
        }

        public static void SetProfile(int width, int height)
        {
            SetSize("Profile", width, height);
        }

        public static bool GetLastCheckTime(ref DateTime time)
        {
            string value = GetValue("LastCheckTime");
            if (value == null)
            {
                return false;
            }
            // RoundtripKind keeps the DateTimeKind that the "o" format in SetLastCheckTime writes,
            // so a UTC time comes back as UTC.
            time = DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return true;
        }

        public static void SetLastCheckTime(DateTime time)
        {
            SetValue("LastCheckTime", time.ToString("o", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Each flag is overwritten only when its key is kept, so the caller's starting values act
        /// as the defaults, one by one.
        /// </summary>
        public static void GetHardWareStatus(ref bool intel, ref bool cuda, ref bool amf)
        {
            GetBool("HardWare\\Intel", ref intel);
            GetBool("HardWare\\Cuda", ref cuda);
            GetBool("HardWare\\AMF", ref amf);
        }

        public static void SetHardWareStatus(bool intel, bool cuda, bool amf)
        {
            SetValue("HardWare\\Intel", intel.ToString());
            SetValue("HardWare\\Cuda", cuda.ToString());
            SetValue("HardWare\\AMF", amf.ToString());
        }

        /// <summary>A Capture.PerformanceLevel as int; Low (0) until profiled.</summary>
        public static int GetPerformanceLevel()
        {
            int level = 0;
            GetInt("PerformanceLevel", ref level);
            return level;
        }

        public static void SetPerformanceLevel(int level)
        {
            SetInt("PerformanceLevel", level);
        }

        public static void GetOpenVINOUseable(ref bool useable)
        {
            GetBool("OpenVINOUseable", ref useable);
        }

        /// <summary>
        /// The name the user gave the source, else the engine's name for the device.
        /// </summary>
        public static string GetSourceName(string id)
        {
            string name = GetValue(id + "\\SourceName");
            if (name != null)
            {
                return name;
            }
            // Without a user name, the engine's video devices are searched by ID; a device no
            // longer present gives an empty string.
            DeviceInfo device = CaptureManager.EnumerateDeviced(DeviceType.Video).FirstOrDefault(d => d.ID == id);
            return device != null ? device.Name : string.Empty;
        }

        public static void SetSourceName(string id, string name)
        {
            SetValue(id + "\\SourceName", name);
        }

        /// <summary>Whether the source records; true for a source never seen.</summary>
        public static bool GetCameraEnable(string id)
        {
            bool enable = true;
            GetBool(id + "\\CameraEnable", ref enable);
            return enable;
        }

        public static void SetCameraEnable(string id, bool enable)
        {
            SetValue(id + "\\CameraEnable", enable.ToString());
        }

        public static bool GetSourceLatency(string id, ref int latency)
        {
            return GetInt(id + "\\Latency", ref latency);
        }

        public static void SetSourceLatency(string id, int latency)
        {
            SetInt(id + "\\Latency", latency);
        }

        public static bool GetCodecType(string id, ref int codecType)
        {
            return GetInt(id + "\\CodecType", ref codecType);
        }

        public static void SetCodecType(string id, int codecType)
        {
            SetInt(id + "\\CodecType", codecType);
        }

        public static bool GetSourceResolution(string id, ref int width, ref int height)
        {
            return GetSize(id + "\\Resolution", ref width, ref height);
        }

        public static void SetSourceResolution(string id, int width, int height)
        {
            SetSize(id + "\\Resolution", width, height);
        }

        public static bool GetSourceVolume(string id, string audioId, ref int volume)
        {
            return GetInt(id + "\\" + audioId + "\\Volume", ref volume);
        }

        public static void SetSourceVolume(string id, string audioId, int volume)
        {
            SetInt(id + "\\" + audioId + "\\Volume", volume);
        }

        /// <summary>The ID of the source selected last; empty when none was.</summary>
        public static string GetSelectedCamera()
        {
            return GetValue("SelectedCamera") ?? string.Empty;
        }

        public static void SetSelectedCamera(string id)
        {
            SetValue("SelectedCamera", id);
        }

        /// <summary>The screen capture's frame rate; 30 until chosen.</summary>
        public static int GetScreenCaptureFrameRate()
        {
            int frameRate = 30;
            GetInt("ScreenCapture\\FrameRate", ref frameRate);
            return frameRate;
        }

        public static void SetScreenCaptureFrameRate(int frameRate)
        {
            SetInt("ScreenCapture\\FrameRate", frameRate);
        }

        /// <summary>Whether the screen capture animates mouse clicks; off until chosen.</summary>
        public static bool GetMouseClickAnimation()
        {
            bool enable = false;
            GetBool("ScreenCapture\\MouseClickAnimation", ref enable);
            return enable;
        }

        public static void SetMouseClickAnimation(bool enable)
        {
            SetValue("ScreenCapture\\MouseClickAnimation", enable.ToString());
        }

        /// <summary>Whether the screen capture shows keystrokes; off until chosen.</summary>
        public static bool GetShowKeyboardClick()
        {
            bool enable = false;
            GetBool("ScreenCapture\\ShowKeyboardClick", ref enable);
            return enable;
        }

        public static void SetShowKeyboardClick(bool enable)
        {
            SetValue("ScreenCapture\\ShowKeyboardClick", enable.ToString());
        }

        /// <summary>The custom region's aspect lock: 1 locked, 0 free (until chosen).</summary>
        public static int GetSelectAreaAysn()
        {
            int state = 0;
            GetInt("ScreenCapture\\SelectAreaAysn", ref state);
            return state;
        }

        public static void SetSelectAreaAysn(int state)
        {
            SetInt("ScreenCapture\\SelectAreaAysn", state);
        }

        /// <summary>
        /// Puts the kept monitor, window and region into the setup; leaves it alone when nothing is kept.
        /// </summary>
        public static void GetScreenCaptureArea(CameraSetupInfo setupInfo)
        {
            // The three are kept together, so the window's entry tells whether any is.
            string window = GetValue("ScreenCapture\\Window");
            if (window == null)
            {
                return;
            }
            // Edges are parsed before the handle check, in the order SetScreenCaptureArea writes
            // them: top, bottom, left, right.
            int[] edges = Array.ConvertAll(GetValue("ScreenCapture\\CapRect").Split(','), edge => int.Parse(edge, CultureInfo.InvariantCulture));
            // The monitor is applied even when a real window's handle makes the method return
            // below, leaving only Handle and CapRect untouched.
            setupInfo.MonitorIdentifer = GetValue("ScreenCapture\\Monitor");
            // The handle is kept as a 64-bit decimal string, so it reads back the same on 32- and
            // 64-bit processes.
            IntPtr handle = new IntPtr(long.Parse(window, CultureInfo.InvariantCulture));
            // A window's handle is only good in the session that chose it: the setup keeps its own.
            if (handle != ScreenShotSettingItem.FULLSCREEN_HANDLE && handle != ScreenShotSettingItem.CUSTOM_HANDLE)
            {
                return;
            }
            setupInfo.Handle = handle;
            setupInfo.CapRect = new CaptureRect(edges[0], edges[1], edges[2], edges[3]);
        }

        public static void SetScreenCaptureArea(CameraSetupInfo setupInfo)
        {
            CaptureRect rect = setupInfo.CapRect;
            SetValue("ScreenCapture\\Monitor", setupInfo.MonitorIdentifer);
            // Invariant culture keeps the commas as the only separators the reader's Split
            // expects.
            SetValue("ScreenCapture\\CapRect", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", rect.top, rect.bottom, rect.left, rect.right));
            // Whatever handle the setup holds is saved, but GetScreenCaptureArea restores only the
            // full-screen and custom-region handles.
            SetValue("ScreenCapture\\Window", setupInfo.Handle.ToInt64().ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Both halves must be kept: with only the width saved, this answers false and neither
        /// argument changes.
        /// </summary>
        private static bool GetSize(string key, ref int width, ref int height)
        {
            string w = GetValue(key + "\\Width");
            string h = GetValue(key + "\\Height");
            if (w == null || h == null)
            {
                return false;
            }
            // int.Parse throws FormatException on text that is not an integer, so a hand-edited
            // value can stop the caller.
            width = int.Parse(w, CultureInfo.InvariantCulture);
            height = int.Parse(h, CultureInfo.InvariantCulture);
            return true;
        }

        private static void SetSize(string key, int width, int height)
        {
            // For example SetSize("Profile", 1920, 1080) writes "Profile\Width" = "1920" and
            // "Profile\Height" = "1080", each with its own file write.
            SetInt(key + "\\Width", width);
            SetInt(key + "\\Height", height);
        }

        private static bool GetInt(string key, ref int result)
        {
            string value = GetValue(key);
            if (value == null)
            {
                return false;
            }
            result = int.Parse(value, CultureInfo.InvariantCulture);
            return true;
        }

        private static void SetInt(string key, int value)
        {
            SetValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        private static bool GetBool(string key, ref bool result)
        {
            string value = GetValue(key);
            if (value == null)
            {
                return false;
            }
            // bool.Parse takes "True" or "False" in any case, which matches what bool.ToString
            // writes in the setters.
            result = bool.Parse(value);
            return true;
        }

        private static string GetValue(string key)
        {
            lock (_lock)
            {
                string value;
                // Null for a missing key is the signal that every typed getter turns into "leave
                // the argument alone".
                return Load().TryGetValue(key, out value) ? value : null;
            }
        }

        /// <summary>
        /// Writes the whole file. Locked: the profile dialog sets from a worker thread.
        /// </summary>
        private static void SetValue(string key, string value)
        {
            lock (_lock)
            {
                Dictionary<string, string> values = Load();
                // The shared cache is changed before the file is written, so later gets see the
                // value at once.
                values[key] = value;

                // The whole document is rebuilt from the dictionary rather than edited, so the
                // file always mirrors the cache and any element other than Item is dropped.
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("Configure");
                doc.AppendChild(root);
                foreach (KeyValuePair<string, string> pair in values)
                {
                    XmlElement item = doc.CreateElement("Item");
                    item.SetAttribute("Key", pair.Key);
                    item.SetAttribute("Value", pair.Value);
                    root.AppendChild(item);
                }
                // Load at the top of this block has just set _loadedFile to the current path, so
                // the save goes to the file the cache came from.
                doc.Save(_loadedFile);
            }
        }

        /// <summary>
        /// Read from the file again only when its path changed (another user profile folder).
        /// </summary>
        private static Dictionary<string, string> Load()
        {
            // Recomputed on every call, so a change of the application-data folder is seen on the
            // next get or set.
            string file = Path.Combine(SettingsFolderPath, ConfigureFileName);
            if (file != _loadedFile)
            {
                // A fresh dictionary replaces the old cache, so values from a previous path are
                // not carried into the new file.
                _values = new Dictionary<string, string>();
                // With no file yet, the cache starts empty and every getter answers false or its
                // default until something is set.
                if (File.Exists(file))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(file);
                    foreach (XmlElement item in doc.GetElementsByTagName("Item"))
                    {
                        // When two Item elements share a Key, the later one in the file wins.
                        _values[item.GetAttribute("Key")] = item.GetAttribute("Value");
                    }
                }
                _loadedFile = file;
            }
            // The live cache itself is returned, not a copy; callers use it only while holding
            // _lock.
            return _values;
        }
    }
}
