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
    /// preview, pause and recording state. Frames are black pictures of the source's size, audio
    /// is silence, and a recording writes an empty file named after the source into the record folder.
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
            public bool Recording;
            public string FilePath;
            public byte[] Pixels = new byte[0];
        }

        private static readonly ConcurrentDictionary<string, Source> _sources = new ConcurrentDictionary<string, Source>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static string _recordFolder = Environment.CurrentDirectory;

        private CaptureManager()
        {
        }

        public static CaptureManager Instance { get; } = new CaptureManager();

        public static event Action<int> AudioEndPointChangeEvent;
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

        public static void CreateCamera(string id, CameraSetupInfo info)
        {
            GetSource(id).SetupInfo.Copy(info);
        }

        public static int Connect(string id)
        {
            if (id != VirtualCamera && id != VirtualMicrophone)
            {
                return ConnectFailed;
            }
            GetSource(id).Connected = true;
            return 0;
        }

        public static int Connect(string id, IntPtr mainHwnd, IntPtr hwnd, bool thumbnailOnly = false)
        {
            return Connect(id);
        }

        public static bool Preview(string id)
        {
            Source source = GetSource(id);
            source.Previewing = source.Connected;
            return source.Previewing;
        }

        public static void Stop(string id)
        {
            GetSource(id).Previewing = false;
        }

        public static void Delete(string id, ulong timestamp, IntPtr hwnd)
        {
            Source source;
            if (_sources.TryRemove(id, out source) && source.Recording)
            {
                FinishRecord(source);
            }
        }

        public static void Remove(DeviceType type, string id)
        {
            Source source = Find(id);
            if (source != null && !source.Connected)
            {
                _sources.TryRemove(id, out source);
            }
        }

        public static void Select(string id)
        {
        }

        public static void Pause(string id, bool pause)
        {
            GetSource(id).Paused = pause;
        }

        public static bool IsCameraRunning(string id)
        {
            Source source = Find(id);
            return source != null && source.Previewing;
        }

        public static bool IsDVCamcorder(string id)
        {
            return false;
        }

        public static bool IsUseAvcStream(string id)
        {
            Source source = Find(id);
            return source != null && source.SetupInfo.CodecType == AvcCodec;
        }

        public static bool IsUseCompressedStream(string id)
        {
            Source source = Find(id);
            return source != null && source.SetupInfo.CodecType != 0;
        }

        public static void GetResolution(string id, ref int width, ref int height)
        {
            CameraSetupInfo info = GetSource(id).SetupInfo;
            width = info.Width > 0 ? info.Width : DefaultWidth;
            height = info.Height > 0 ? info.Height : DefaultHeight;
        }

        public static void SetProperty(string id, PropertyID prop, int value, bool auto)
        {
        }

        public static void SetMirrored(string id, IntPtr hwnd, bool mirrored)
        {
        }

        public static void SetARSticker(string id, IntPtr hwnd, string filePath, double x, double y, double w, double h, bool enable, int facePosition)
        {
        }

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

        public static AudioLevel GetAudioLevel(string id, ulong time)
        {
            Source source = Find(id);
            bool live = source != null && source.Connected && !source.Paused;
            return new AudioLevel { left = SilenceLevel, right = SilenceLevel, time = live ? Now : time };
        }

        public static void SetRecordFolder(string folder)
        {
            _recordFolder = folder;
        }

        public static void StartRecord(string id, string audioId, ulong time, string displayName, int encoderType)
        {
            Source source = GetSource(id);
            source.FilePath = Path.Combine(_recordFolder, displayName + ".mp4");
            source.Recording = true;
        }

        public static void PauseRecord(string id, ulong time, bool pause)
        {
        }

        public static void StopRecord(string id, ulong time)
        {
            Source source = Find(id);
            if (source != null && source.Recording)
            {
                FinishRecord(source);
            }
        }

        public static void StopRecord(string id, string audioId, ulong time)
        {
            StopRecord(id, time);
        }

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

        public static void StopAllRunning()
        {
            foreach (Source source in _sources.Values)
            {
                source.Previewing = false;
            }
        }

        public static string GetFilePath(string id)
        {
            Source source = Find(id);
            return source == null ? null : source.FilePath;
        }

        private static void FinishRecord(Source source)
        {
            source.Recording = false;
            Directory.CreateDirectory(Path.GetDirectoryName(source.FilePath));
            File.WriteAllBytes(source.FilePath, new byte[0]);
        }
    }
}
