using System.Windows;
using Capture;
using Xunit;

namespace MCLiveCapture.Tests
{
    public class MonitorManagerTests
    {
        [Fact]
        public void ARegionOnAMonitorAtAnOffsetIsMadeRelativeToThatMonitor()
        {
            // A 2880 x 1620 px monitor right of a 1920 px one, shown at scale 1.5.
            Rect monitor = MonitorManager.PixelToLogicRect(new Rect(1920, 0, 2880, 1620), 1.5, 1.5);
            MonitorManager manager = new MonitorManager(monitor, 1.5, 1.5);

            Assert.Equal(new Rect(1280, 0, 1920, 1080), monitor);
            Assert.Equal(new Rect(100, 60, 640, 360), manager.LogicRectToRelativeRect(new Rect(1380, 60, 640, 360)));
        }

        [Fact]
        public void AKeptCustomCaptureRectComesBackAsTheRegionItWasMadeFrom()
        {
            // The region (100, 40, 200 x 120) scaled by 1.5 across and 2 down: top 80, bottom 320, left 150, right 450.
            Assert.Equal(new Rect(100, 40, 200, 120), MonitorManager.CaptureRectToLogicRect(new CaptureRect(80, 320, 150, 450), 1.5, 2));
        }
    }
}
