using System;
using System.Collections.Generic;
using Capture;

namespace MCLiveCapture
{
    /// <summary>
    /// A microphone present on the system. The static list holds one entry per device ID.
    /// </summary>
    public class AudioDevice
    {
        private static List<AudioDevice> _devices = new List<AudioDevice>();
        private DeviceInfo _info;

        public AudioDevice(DeviceInfo info)
        {
            _info = info;
        }

        public DeviceInfo Info
        {
            get { return _info; }
        }

        /// <summary>
        /// Adds the device unless one with the same ID is already listed.
        /// </summary>
        public static void AddAudioDevice(AudioDevice device)
        {
            if (!_devices.Exists(d => d.Info.ID == device.Info.ID))
            {
                _devices.Add(device);
            }
        }

        /// <summary>
        /// Releases every listed device in the engine and empties the list.
        /// </summary>
        public static void Clear()
        {
            while (_devices.Count > 0)
            {
                CaptureManager.Delete(_devices[0].Info.ID, 0, IntPtr.Zero);
                _devices.RemoveAt(0);
            }
        }

        public static IEnumerable<AudioDevice> Enum()
        {
            return _devices;
        }
    }
}
