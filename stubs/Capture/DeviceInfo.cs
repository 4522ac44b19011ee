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
    /// A property of a source. The camera controls run from Brightness to Focus; a value past Focus
    /// names no property.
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
    /// A capture device: ID, display name, serial string (pairs a camera with its microphone),
    /// status and source type. Equal when all of these are equal.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>Creates a device description.</summary>
        public DeviceInfo(string id, string name, string serial, DeviceStatus status, SourceType sourceType)
        {
            ID = id;
            Name = name;
            SerailString = serial;
            Status = status;
            Sourcetype = sourceType;
        }

        /// <summary>Device ID.</summary>
        public string ID { get; private set; }
        /// <summary>Display name.</summary>
        public string Name { get; private set; }
        /// <summary>Serial string shared by the parts of one physical device.</summary>
        public string SerailString { get; private set; }
        /// <summary>Device status.</summary>
        public DeviceStatus Status { get; private set; }
        /// <summary>Source type.</summary>
        public SourceType Sourcetype { get; private set; }

        /// <summary>
        /// Takes over every value of another device description.
        /// </summary>
        public void Copy(DeviceInfo other)
        {
            ID = other.ID;
            Name = other.Name;
            SerailString = other.SerailString;
            Status = other.Status;
            Sourcetype = other.Sourcetype;
        }

        /// <summary>
        /// True for a device description with the same values.
        /// </summary>
        public override bool Equals(object obj)
        {
            DeviceInfo other = obj as DeviceInfo;
            return other != null && ID == other.ID && Name == other.Name && SerailString == other.SerailString
                && Status == other.Status && Sourcetype == other.Sourcetype;
        }

        /// <summary>Hash of the ID.</summary>
        public override int GetHashCode()
        {
            return ID == null ? 0 : ID.GetHashCode();
        }
    }

    /// <summary>
    /// How a source is set up: linked audio, size, codec, frame rate and, for the screen source,
    /// the monitor, captured window and region. A new one has the "Disabled" audio and no size
    /// (0 x 0). Equal when all values are equal; Copy is deep.
    /// </summary>
    public class CameraSetupInfo
    {
        private const string Disabled = "Disabled";

        /// <summary>The linked audio device; "Disabled" when none.</summary>
        public DeviceInfo AudioInfo { get; set; } = new DeviceInfo(Disabled, Disabled, Disabled, DeviceStatus.Invalid, SourceType.Video);
        /// <summary>Captured screen region in pixels.</summary>
        public CaptureRect CapRect { get; set; }
        /// <summary>Stream codec: 0 uncompressed, 1 AVC, 2 MJPEG.</summary>
        public int CodecType { get; set; }
        /// <summary>Whether mouse clicks are animated in the screen capture.</summary>
        public bool EnableMouseClickAnimation { get; set; }
        /// <summary>Whether typed keys are shown in the screen capture.</summary>
        public bool EnableShowKeyboardClick { get; set; }
        /// <summary>Screen capture frame rate.</summary>
        public int FrameRate { get; set; }
        /// <summary>Captured window: full screen, custom region or an application window.</summary>
        public IntPtr Handle { get; set; }
        /// <summary>Frame width; 0 when unset.</summary>
        public int Width { get; set; }
        /// <summary>Frame height; 0 when unset.</summary>
        public int Height { get; set; }
        /// <summary>Identifier of the captured monitor.</summary>
        public string MonitorIdentifer { get; set; }

        /// <summary>
        /// Takes over every value of another setup; the audio device is copied, not shared.
        /// </summary>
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

        /// <summary>
        /// True for a setup with the same values.
        /// </summary>
        public override bool Equals(object obj)
        {
            CameraSetupInfo other = obj as CameraSetupInfo;
            return other != null && AudioInfo.Equals(other.AudioInfo) && CapRect.Equals(other.CapRect)
                && CodecType == other.CodecType && EnableMouseClickAnimation == other.EnableMouseClickAnimation
                && EnableShowKeyboardClick == other.EnableShowKeyboardClick && FrameRate == other.FrameRate
                && Handle == other.Handle && Width == other.Width && Height == other.Height
                && MonitorIdentifer == other.MonitorIdentifer;
        }

        /// <summary>Hash of the audio device and the size.</summary>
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
        /// <summary>Creates a rectangle from its edges.</summary>
        public CaptureRect(int top, int bottom, int left, int right)
        {
            this.top = top;
            this.bottom = bottom;
            this.left = left;
            this.right = right;
        }

        /// <summary>Top edge.</summary>
        public int top;
        /// <summary>Bottom edge.</summary>
        public int bottom;
        /// <summary>Left edge.</summary>
        public int left;
        /// <summary>Right edge.</summary>
        public int right;

        /// <summary>Width in pixels.</summary>
        public int Width { get { return right - left; } }
        /// <summary>Height in pixels.</summary>
        public int Height { get { return bottom - top; } }
    }

    /// <summary>
    /// A monitor the screen source can capture.
    /// </summary>
    public class MonitorInfo
    {
        /// <summary>Monitor identifier.</summary>
        public string mIdentifer;
        /// <summary>Name shown to the user.</summary>
        public string mMonitorName;
        /// <summary>Monitor bounds in pixels.</summary>
        public CaptureRect mRect;
    }

    /// <summary>
    /// An application window the screen source can follow.
    /// </summary>
    public class AppWndInfo
    {
        /// <summary>Window title.</summary>
        public string Title;
        /// <summary>Window handle.</summary>
        public IntPtr hWindow;
    }

    /// <summary>
    /// Audio level of both channels in dB (0 is full scale) and the engine time of the sample.
    /// </summary>
    public struct AudioLevel
    {
        /// <summary>Left channel level in dB.</summary>
        public int left;
        /// <summary>Right channel level in dB.</summary>
        public int right;
        /// <summary>Engine time of the sample in ms.</summary>
        public ulong time;
    }

    /// <summary>
    /// Range of one camera control: minimum, maximum, step, default and whether it can run on auto.
    /// </summary>
    public class ControlInfo
    {
        /// <summary>Creates a control range.</summary>
        public ControlInfo(int min, int max, int step, int defaultValue, bool autoSupported)
        {
            Min = min;
            Max = max;
            Step = step;
            Default = defaultValue;
            AutoSupported = autoSupported;
        }

        /// <summary>Lowest value.</summary>
        public int Min { get; private set; }
        /// <summary>Highest value.</summary>
        public int Max { get; private set; }
        /// <summary>Step between values.</summary>
        public int Step { get; private set; }
        /// <summary>Device default.</summary>
        public int Default { get; private set; }
        /// <summary>Whether the device can set the control itself.</summary>
        public bool AutoSupported { get; private set; }
    }

    /// <summary>
    /// The camera controls a source offers. The stand-in's virtual camera offers every control
    /// from Brightness to Focus as 0..255, step 1, default 128; white balance, exposure and focus
    /// can run on auto.
    /// </summary>
    public class ControlItems
    {
        /// <summary>Control ranges by property.</summary>
        public readonly Dictionary<PropertyID, ControlInfo> _ControlInfos = new Dictionary<PropertyID, ControlInfo>();

        /// <summary>Fills the virtual camera's controls.</summary>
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
