/*
 * Checks how ConfigureUtils keeps and reads back per-source name and enable state, the profile
 * size, the last check time and the screen capture area. Each test first points XDG_CONFIG_HOME at
 * an empty folder through StoreFixture.NewStore. The profile test then switches to a second store
 * and back, so the values must come from the file and not from memory.
 */
using System;
using Capture;
using Xunit;

namespace MCLiveCapture.Tests
{
    [Collection("Store")]
    public class ConfigureUtilsTests
    {
        [Fact]
        public void SourceNameAndCameraEnableAreKeptAndNeverStoredAnswersFalse()
        {
            StoreFixture.NewStore();
            ConfigureUtils.SetSourceName("cam-1", "Desk");
            ConfigureUtils.SetCameraEnable("cam-1", false);

            Assert.Equal("Desk", ConfigureUtils.GetSourceName("cam-1"));
            Assert.False(ConfigureUtils.GetCameraEnable("cam-1"));
            // cam-2 was never written, yet its camera still counts as enabled.
            Assert.True(ConfigureUtils.GetCameraEnable("cam-2"));
            int latency = 7;
            // Only the name and enable state were stored for cam-1, so the latency getter answers
            // false and leaves the ref value at 7.
            Assert.False(ConfigureUtils.GetSourceLatency("cam-1", ref latency));
            Assert.Equal(7, latency);
        }

        [Fact]
        public void ProfileAndLastCheckTimeAreKeptAndMissingOnesAnswerFalse()
        {
            string store = StoreFixture.NewStore();
            int width = 0;
            int height = 0;
            DateTime lastCheck = DateTime.MinValue;
            Assert.False(ConfigureUtils.GetProfile(ref width, ref height));
            Assert.False(ConfigureUtils.GetLastCheckTime(ref lastCheck));

            // Assert.Equal on DateTime compares ticks, so the stored time must come back with full
            // precision, not rounded to seconds.
            DateTime now = DateTime.Now;
            ConfigureUtils.SetProfile(1280, 720);
            ConfigureUtils.SetLastCheckTime(now);
            // Another store and back: the values are read again from the file.
            StoreFixture.NewStore();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", store);

            Assert.True(ConfigureUtils.GetProfile(ref width, ref height));
            Assert.Equal(1280, width);
            Assert.Equal(720, height);
            Assert.True(ConfigureUtils.GetLastCheckTime(ref lastCheck));
            Assert.Equal(now, lastCheck);
        }

        [Fact]
        public void AKeptCustomRegionComesBackButAKeptWindowLeavesTheSetupsOwnHandle()
        {
            StoreFixture.NewStore();
            CameraSetupInfo kept = new CameraSetupInfo { MonitorIdentifer = "DISPLAY2", Handle = new IntPtr(1), CapRect = new CaptureRect(80, 320, 150, 450) };
            ConfigureUtils.SetScreenCaptureArea(kept);
            CameraSetupInfo restored = new CameraSetupInfo();
            ConfigureUtils.GetScreenCaptureArea(restored);
            Assert.Equal(kept, restored);

            // Once a nonzero window handle is kept, reading the area back into a fresh object
            // leaves that object's handle at zero rather than copying the kept one.
            kept.Handle = new IntPtr(0x40A2C);
            ConfigureUtils.SetScreenCaptureArea(kept);
            restored = new CameraSetupInfo();
            ConfigureUtils.GetScreenCaptureArea(restored);
            Assert.Equal(IntPtr.Zero, restored.Handle);
        }
    }
}
