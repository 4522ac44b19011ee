/*
 * Checks that codec type, resolution and latency written for one device ID come back only under
 * that ID, and that a never-written ID reads as absent.
 */
using Xunit;

namespace MCLiveCapture.Tests
{
    /// <summary>
    /// The Store collection runs these tests one at a time, which is needed because NewStore
    /// changes XDG_CONFIG_HOME for the whole process.
    /// </summary>
    [Collection("Store")]
    public class ConfigureUtilsSourceTests
    {
        [Fact]
        public void CodecResolutionAndLatencyAreKeptApartByDeviceId()
        {
            StoreFixture.NewStore();
            ConfigureUtils.SetCodecType("cam-1", 1);
            ConfigureUtils.SetSourceResolution("cam-1", 1920, 1080);
            ConfigureUtils.SetSourceLatency("cam-1", 90);
            ConfigureUtils.SetCodecType("cam-2", 2);
            ConfigureUtils.SetSourceResolution("cam-2", 800, 448);
            ConfigureUtils.SetSourceLatency("cam-2", 0);

            int codec = 0, width = 0, height = 0, latency = -1;
            Assert.True(ConfigureUtils.GetCodecType("cam-1", ref codec));
            Assert.True(ConfigureUtils.GetSourceResolution("cam-1", ref width, ref height));
            Assert.True(ConfigureUtils.GetSourceLatency("cam-1", ref latency));
            Assert.Equal(new[] { 1, 1920, 1080, 90 }, new[] { codec, width, height, latency });

            Assert.True(ConfigureUtils.GetCodecType("cam-2", ref codec));
            Assert.True(ConfigureUtils.GetSourceResolution("cam-2", ref width, ref height));
            Assert.True(ConfigureUtils.GetSourceLatency("cam-2", ref latency));
            Assert.Equal(new[] { 2, 800, 448, 0 }, new[] { codec, width, height, latency });

            // cam-3 was never written, so the getter answers false.
            Assert.False(ConfigureUtils.GetCodecType("cam-3", ref codec));
        }
    }
}
