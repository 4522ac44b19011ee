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
            Assert.True(ConfigureUtils.GetCameraEnable("cam-2"));
            int latency = 7;
            Assert.False(ConfigureUtils.GetSourceLatency("cam-1", ref latency));
            Assert.Equal(7, latency);
        }
    }
}
