/*
 * Checks that the static audio-device registry keeps a single entry when the same device ID is
 * added twice, so its state carries across every test in the process.
 */
using Capture;
using Xunit;

namespace MCLiveCapture.Tests
{
    public class AudioDeviceTests
    {
        [Fact]
        public void AddingOneIdTwiceKeepsOneEntry()
        {
            AudioDevice.AddAudioDevice(new AudioDevice(new DeviceInfo("mic-twice", "Mic", "sn-1", DeviceStatus.Normal, SourceType.Video)));
            AudioDevice.AddAudioDevice(new AudioDevice(new DeviceInfo("mic-twice", "Mic again", "sn-1", DeviceStatus.Normal, SourceType.Video)));

            // The second add has another name but the same ID; Assert.Single fails unless exactly
            // one enumerated device has that ID.
            Assert.Single(AudioDevice.Enum(), d => d.Info.ID == "mic-twice");
        }
    }
}
