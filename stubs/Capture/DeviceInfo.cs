// Stand-in for the capture engine's data types (devices, setups, levels, monitors, camera controls):
// plain values with the engine's names; no real device behind them.
using System;
using System.Collections.Generic;

namespace Capture
{
    /// <summary>
    /// Kind of device the engine enumerates or removes.
    /// </summary>
    public enum DeviceType
    {
        Video,
        Audio,
        VIRTUAL_WINDOW
    }

    /// <summary>
    /// Whether a device can be used.
    /// </summary>
    public enum DeviceStatus
    {
        Normal,
        Invalid
    }

    /// <summary>
    /// Where a device comes from: a plugged-in device or one built into the engine.
    /// </summary>
    public enum SourceType
    {
        Video,
        BUILD_IN
    }

    /// <summary>
    /// Encoding performance tier found by profiling.
    /// </summary>
    public enum PerformanceLevel
    {
        Low = 0,
        Medium = 1,
        High = 2
    }

    /// <summary>
    /// A property of a source; the camera controls run from Brightness to Focus.
    /// </summary>
    public enum PropertyID
    {
        Volume,
        Latency,
        Brightness,
        Contrast,
        Hue,
        Saturation,
        Sharpness,
        Gamma,
        WhiteBalance,
        BacklightCompensation,
        Gain,
        Pan,
        Tilt,
        Zoom,
        Exposure,
        Iris,
        Focus
    }

    /// <summary>
    /// A capture device; the serial string pairs a camera with its microphone.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(string id, string name, string serial, DeviceStatus status, SourceType sourceType)
        {
            ID = id;
            Name = name;
            SerailString = serial;
            Status = status;
            Sourcetype = sourceType;
        }

        public string ID { get; private set; }
        public string Name { get; private set; }
        public string SerailString { get; private set; }
        public DeviceStatus Status { get; private set; }
        public SourceType Sourcetype { get; private set; }

        public void Copy(DeviceInfo other)
        {
            ID = other.ID;
            Name = other.Name;
            SerailString = other.SerailString;
            Status = other.Status;
            Sourcetype = other.Sourcetype;
        }

        public override bool Equals(object obj)
        {
            DeviceInfo other = obj as DeviceInfo;
            return other != null && ID == other.ID && Name == other.Name && SerailString == other.SerailString
                && Status == other.Status && Sourcetype == other.Sourcetype;
        }

        public override int GetHashCode()
        {
            return ID == null ? 0 : ID.GetHashCode();
        }
    }

    /// <summary>
    /// How a source is set up: audio, size, codec, frame rate and the screen source's area.
    /// </summary>
    public class CameraSetupInfo
    {
        private const string Disabled = "Disabled";

        public DeviceInfo AudioInfo { get; set; } = new DeviceInfo(Disabled, Disabled, Disabled, DeviceStatus.Invalid, SourceType.Video);
        public CaptureRect CapRect { get; set; }
        public int CodecType { get; set; }
        public bool EnableMouseClickAnimation { get; set; }
        public bool EnableShowKeyboardClick { get; set; }
        public int FrameRate { get; set; }
        public IntPtr Handle { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string MonitorIdentifer { get; set; }

        public void Copy(CameraSetupInfo other)
        {
            AudioInfo.Copy(other.AudioInfo);
            CapRect = other.CapRect;
            CodecType = other.CodecType;
            EnableMouseClickAnimation = other.EnableMouseClickAnimation;
            EnableShowKeyboardClick = other.EnableShowKeyboardClick;
            FrameRate = other.FrameRate;
            Handle = other.Handle;
            Width = other.Width;
            Height = other.Height;
            MonitorIdentifer = other.MonitorIdentifer;
        }

        public override bool Equals(object obj)
        {
            CameraSetupInfo other = obj as CameraSetupInfo;
            return other != null && AudioInfo.Equals(other.AudioInfo) && CapRect.Equals(other.CapRect)
                && CodecType == other.CodecType && EnableMouseClickAnimation == other.EnableMouseClickAnimation
                && EnableShowKeyboardClick == other.EnableShowKeyboardClick && FrameRate == other.FrameRate
                && Handle == other.Handle && Width == other.Width && Height == other.Height
                && MonitorIdentifer == other.MonitorIdentifer;
        }

        public override int GetHashCode()
        {
            return (AudioInfo.GetHashCode() * 31 + Width) * 31 + Height;
        }
    }

    /// <summary>
    /// A rectangle in screen pixels.
    /// </summary>
    public struct CaptureRect
    {
        public CaptureRect(int top, int bottom, int left, int right)
        {
            this.top = top;
            this.bottom = bottom;
            this.left = left;
            this.right = right;
        }

        public int top;
        public int bottom;
        public int left;
        public int right;

        public int Width { get { return right - left; } }
        public int Height { get { return bottom - top; } }
    }

    /// <summary>
    /// A monitor the screen source can capture.
    /// </summary>
    public class MonitorInfo
    {
        public string mIdentifer;
        public string mMonitorName;
        public CaptureRect mRect;
    }

    /// <summary>
    /// An application window the screen source can follow.
    /// </summary>
    public class AppWndInfo
    {
        public string Title;
        public IntPtr hWindow;
    }

    /// <summary>
    /// Audio level of both channels in dB (0 is full scale) and the engine time of the sample.
    /// </summary>
    public struct AudioLevel
    {
        public int left;
        public int right;
        public ulong time;
    }

    /// <summary>
    /// Range of one camera control: minimum, maximum, step, default and whether it can run on auto.
    /// </summary>
    public class ControlInfo
    {
        public ControlInfo(int min, int max, int step, int defaultValue, bool autoSupported)
        {
            Min = min;
            Max = max;
            Step = step;
            Default = defaultValue;
            AutoSupported = autoSupported;
        }

        public int Min { get; private set; }
        public int Max { get; private set; }
        public int Step { get; private set; }
        public int Default { get; private set; }
        public bool AutoSupported { get; private set; }
    }

    /// <summary>
    /// The camera controls a source offers: every control from Brightness to Focus, 0..255.
    /// </summary>
    public class ControlItems
    {
        public readonly Dictionary<PropertyID, ControlInfo> _ControlInfos = new Dictionary<PropertyID, ControlInfo>();

        public ControlItems()
        {
            for (PropertyID id = PropertyID.Brightness; id <= PropertyID.Focus; id++)
            {
                bool auto = id == PropertyID.WhiteBalance || id == PropertyID.Exposure || id == PropertyID.Focus;
                _ControlInfos[id] = new ControlInfo(0, 255, 1, 128, auto);
            }
        }
    }
}
