using Xunit;

namespace MCLiveCapture.Tests
{
    [Collection("Store")]
    public class SettingsTests
    {
        [Fact]
        public void InitializeKeepsTheStartFromTheCommandLine()
        {
            StoreFixture.NewStore();
            Settings.Instance.StartType = StartType.Videostudio;
            Settings.Instance.OutPutFormat = OutPutFormat.Unicode;

            Settings.Instance.Initialize();

            Assert.Equal(StartType.Videostudio, Settings.Instance.StartType);
            Assert.Equal(OutPutFormat.Unicode, Settings.Instance.OutPutFormat);
        }
    }
}
