using System;
using System.Windows;
using Xunit;

namespace MCLiveCapture.Tests
{
    public class ScreenShotSettingItemTests
    {
        [Fact]
        public void CustomRectAndFullScreenReachTheSourceWithTheHandlesTheSetupMatches()
        {
            ScreenShotSettingItem item = new ScreenShotSettingItem("Screen Shot");
            IntPtr handle = new IntPtr(-1);
            Rect passed = Rect.Empty;
            item.SettingRectChagned = (h, r) => { handle = h; passed = r; };
            Rect region = new Rect(100, 50, 640, 360);
            item.Rect = region;

            item.UpdateCustomToDevice();

            // SettingControl.SetSetupInfo tells them apart by MainWindow.COSTUM_HANDLE (1) and
            // MainWindow.FULLSCREEN_HANDLE (0).
            Assert.Equal(new IntPtr(1), handle);
            Assert.Equal(region, passed);

            item.UpdateFullScreenToDevice();

            Assert.Equal(IntPtr.Zero, handle);
        }
    }
}
