// Stand-in for the capture engine (devices, preview, frames, recording): keeps each source's state
// in memory; offers only the engine's own virtual camera and microphone; no real device or renderer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Capture
{
    /// <summary>
    /// The capture engine. Sources are named by device ID; each keeps its setup, connection,
    /// preview, properties, mirroring, AR sticker, pause and recording state. Frames are black
    /// pictures of the source's size, audio is silence, and a recording writes an empty file named
    /// after the source into the record folder.
    /// </summary>
    public class CaptureManager
    {
        private const string VirtualCamera = "Cyrofen Screen Capture";
        private const string VirtualMicrophone = "Cyrofen Audio Recorder";
        private const int DefaultWidth = 1280;
        private const int DefaultHeight = 720;
        private const int AvcCodec = 1;
        private const int SilenceLevel = -96;
        private const int ConnectFailed = -1;

        private class Source
        {
            public CameraSetupInfo SetupInfo = new CameraSetupInfo();
            public bool Connected;
            public bool Previewing;
            public bool Paused;
            public bool Mirrored;
            public readonly Dictionary<PropertyID, int> Properties = new Dictionary<PropertyID, int>();
            public readonly HashSet<PropertyID> AutoProperties = new HashSet<PropertyID>();
            public string StickerPath;
            public double StickerX, StickerY, StickerWidth, StickerHeight;
            public int StickerFacePosition;
            public bool Recording;
            public bool RecordPaused;
            public string RecordAudioID;
            public int EncoderType;
            public string FilePath;
            public byte[] Pixels = new byte[0];
        }

        private static readonly ConcurrentDictionary<string, Source> _sources = new ConcurrentDictionary<string, Source>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static string _recordFolder = Environment.CurrentDirectory;
        private static string _selectedID;

        private CaptureManager()
        {
        }

        /// <summary>The engine.</summary>
        public static CaptureManager Instance { get; } = new CaptureManager();

        /// <summary>Raised when an audio endpoint comes or goes.</summary>
        public static event Action<int> AudioEndPointChangeEvent;
        /// <summary>Raised when a source fails.</summary>
        public static event Action<int> ErrorOccuredEvent;

        private static ulong Now { get { return (ulong)_clock.ElapsedMilliseconds; } }

        private static Source GetSource(string id)
        {
            return _sources.GetOrAdd(id, key => new Source());
        }

        private static Source Find(string id)
        {
            Source source;
            _sources.TryGetValue(id, out source);
            return source;
        }

        /// <summary>
        /// The devices of a kind: the engine's virtual camera (video) or virtual microphone (audio).
        /// </summary>
        public static IList<DeviceInfo> EnumerateDeviced(DeviceType type)
        {
            List<DeviceInfo> list = new List<DeviceInfo>();
            if (type == DeviceType.Video)
            {
                list.Add(new DeviceInfo(VirtualCamera, VirtualCamera, VirtualCamera, DeviceStatus.Normal, SourceType.BUILD_IN));
            }
            else if (type == DeviceType.Audio)
            {
                list.Add(new DeviceInfo(VirtualMicrophone, VirtualMicrophone, VirtualMicrophone, DeviceStatus.Normal, SourceType.BUILD_IN));
            }
            return list;
        }

        /// <summary>
        /// The monitors, identified by device name.
        /// </summary>
        public static IEnumerable<MonitorInfo> EnumerateMoniter()
        {
            foreach (Screen screen in Screen.AllScreens)
            {
                yield return new MonitorInfo
                {
                    mIdentifer = screen.DeviceName,
                    mMonitorName = screen.DeviceName.TrimStart('\\', '.'),
                    mRect = new CaptureRect(screen.Bounds.Top, screen.Bounds.Bottom, screen.Bounds.Left, screen.Bounds.Right)
                };
            }
        }

        /// <summary>
        /// Adds the titled main windows of the running applications to the list.
        /// </summary>
        public static void EnumerateAppWindow(ref List<AppWndInfo> list)
        {
            foreach (Process process in Process.GetProcesses())
            {
                if (process.MainWindowHandle != IntPtr.Zero && process.MainWindowTitle.Length > 0)
                {
                    list.Add(new AppWndInfo { Title = process.MainWindowTitle, hWindow = process.MainWindowHandle });
                }
            }
        }

        /// <summary>
        /// Creates (or re-creates) a source with a copy of its setup.
        /// </summary>
        public static void CreateCamera(string id, CameraSetupInfo info)
        {
            GetSource(id).SetupInfo.Copy(info);
        }

        /// <summary>
        /// Connects a device; 0 on success, -1 when the engine has no such device.
        /// </summary>
        public static int Connect(string id)
        {
            if (id != VirtualCamera && id != VirtualMicrophone)
            {
                return ConnectFailed;
            }
            GetSource(id).Connected = true;
            return 0;
        }

        /// <summary>
        /// Connects a video source that previews into the given windows; 0 on success. The stand-in
        /// renders into no window.
        /// </summary>
        public static int Connect(string id, IntPtr mainHwnd, IntPtr hwnd, bool thumbnailOnly = false)
        {
            return Connect(id);
        }

        /// <summary>
        /// Starts the preview of a connected source; false when it is not connected.
        /// </summary>
        public static bool Preview(string id)
        {
            Source source = GetSource(id);
            source.Previewing = source.Connected;
            return source.Previewing;
        }

        /// <summary>Stops the preview of a source.</summary>
        public static void Stop(string id)
        {
            GetSource(id).Previewing = false;
        }

        /// <summary>
        /// Deletes a source; a recording still running ends at the given time and its file is written.
        /// </summary>
        public static void Delete(string id, ulong timestamp, IntPtr hwnd)
        {
            Source source;
            if (_sources.TryRemove(id, out source) && source.Recording)
            {
                FinishRecord(source);
            }
        }

        /// <summary>
        /// Releases a device the program no longer uses: a source that is not connected is forgotten.
        /// </summary>
        public static void Remove(DeviceType type, string id)
        {
            Source source = Find(id);
            if (source != null && !source.Connected)
            {
                _sources.TryRemove(id, out source);
            }
        }

        /// <summary>Marks the selected source.</summary>
        public static void Select(string id)
        {
            _selectedID = id;
        }

        /// <summary>Pauses or resumes a (audio) source: a paused one delivers no new samples.</summary>
        public static void Pause(string id, bool pause)
        {
            GetSource(id).Paused = pause;
        }

        /// <summary>Whether a source previews.</summary>
        public static bool IsCameraRunning(string id)
        {
            Source source = Find(id);
            return source != null && source.Previewing;
        }

        /// <summary>Whether a source is a DV camcorder; the engine's virtual devices are not.</summary>
        public static bool IsDVCamcorder(string id)
        {
            return false;
        }

        /// <summary>Whether a source streams AVC (codec type 1).</summary>
        public static bool IsUseAvcStream(string id)
        {
            Source source = Find(id);
            return source != null && source.SetupInfo.CodecType == AvcCodec;
        }

        /// <summary>Whether a source streams compressed video (any codec type but 0).</summary>
        public static bool IsUseCompressedStream(string id)
        {
            Source source = Find(id);
            return source != null && source.SetupInfo.CodecType != 0;
        }

        /// <summary>
        /// The frame size of a source: its setup's size, or the device default 1280 x 720 when unset.
        /// </summary>
        public static void GetResolution(string id, ref int width, ref int height)
        {
            CameraSetupInfo info = GetSource(id).SetupInfo;
            width = info.Width > 0 ? info.Width : DefaultWidth;
            height = info.Height > 0 ? info.Height : DefaultHeight;
        }

        /// <summary>Sets a property of a source (value and whether it runs on auto).</summary>
        public static void SetProperty(string id, PropertyID prop, int value, bool auto)
        {
            Source source = GetSource(id);
            source.Properties[prop] = value;
            if (auto)
            {
                source.AutoProperties.Add(prop);
            }
            else
            {
                source.AutoProperties.Remove(prop);
            }
        }

        /// <summary>Mirrors the picture of a source or not.</summary>
        public static void SetMirrored(string id, IntPtr hwnd, bool mirrored)
        {
            GetSource(id).Mirrored = mirrored;
        }

        /// <summary>
        /// Puts an AR sticker (image file, place and size, face position) on a source, or takes it
        /// off when not enabled.
        /// </summary>
        public static void SetARSticker(string id, IntPtr hwnd, string filePath, double x, double y, double w, double h, bool enable, int facePosition)
        {
            Source source = GetSource(id);
            source.StickerPath = enable ? filePath : null;
            source.StickerX = x;
            source.StickerY = y;
            source.StickerWidth = w;
            source.StickerHeight = h;
            source.StickerFacePosition = facePosition;
        }

        /// <summary>
        /// The latest frame of a previewing source (black, of the source's size); null when it does
        /// not preview.
        /// </summary>
        public static FrameData GetFrameData(string id, IntPtr hwnd)
        {
            Source source = Find(id);
            if (source == null || !source.Previewing)
            {
                return null;
            }
            int width = 0, height = 0;
            GetResolution(id, ref width, ref height);
            if (source.Pixels.Length != width * 4 * height)
            {
                source.Pixels = new byte[width * 4 * height];
            }
            return new FrameData(width, height, Now, source.Pixels);
        }

        /// <summary>
        /// The audio level of a source: silence with the current engine time while it is connected
        /// and not paused; otherwise no newer sample than the given time.
        /// </summary>
        public static AudioLevel GetAudioLevel(string id, ulong time)
        {
            Source source = Find(id);
            bool live = source != null && source.Connected && !source.Paused;
            return new AudioLevel { left = SilenceLevel, right = SilenceLevel, time = live ? Now : time };
        }

        /// <summary>
        /// Sets the folder the recordings are written into.
        /// </summary>
        public static void SetRecordFolder(string folder)
        {
            _recordFolder = folder;
        }

        /// <summary>
        /// Starts recording a source with its audio into "&lt;record folder&gt;\&lt;display name&gt;.mp4".
        /// </summary>
        public static void StartRecord(string id, string audioId, ulong time, string displayName, int encoderType)
        {
            Source source = GetSource(id);
            source.FilePath = Path.Combine(_recordFolder, displayName + ".mp4");
            source.RecordAudioID = audioId;
            source.EncoderType = encoderType;
            source.RecordPaused = false;
            source.Recording = true;
        }

        /// <summary>Pauses or resumes the recording of a source.</summary>
        public static void PauseRecord(string id, ulong time, bool pause)
        {
            GetSource(id).RecordPaused = pause;
        }

        /// <summary>Stops the recording of a source and writes its file.</summary>
        public static void StopRecord(string id, ulong time)
        {
            Source source = Find(id);
            if (source != null && source.Recording)
            {
                FinishRecord(source);
            }
        }

        /// <summary>Stops the recording of a source and of the audio recorded into its file.</summary>
        public static void StopRecord(string id, string audioId, ulong time)
        {
            StopRecord(id, time);
        }

        /// <summary>Stops every recording and writes their files.</summary>
        public static void StopAllRecord()
        {
            foreach (Source source in _sources.Values)
            {
                if (source.Recording)
                {
                    FinishRecord(source);
                }
            }
        }

        /// <summary>Stops every preview.</summary>
        public static void StopAllRunning()
        {
            foreach (Source source in _sources.Values)
            {
                source.Previewing = false;
            }
        }

        /// <summary>The file of the last recording of a source; null when it never recorded.</summary>
        public static string GetFilePath(string id)
        {
            Source source = Find(id);
            return source == null ? null : source.FilePath;
        }

        private static void FinishRecord(Source source)
        {
            source.Recording = false;
            source.RecordPaused = false;
            Directory.CreateDirectory(Path.GetDirectoryName(source.FilePath));
            File.WriteAllBytes(source.FilePath, new byte[0]);
        }
    }
}
