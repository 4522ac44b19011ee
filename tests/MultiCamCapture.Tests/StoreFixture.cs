using System;
using System.IO;

namespace MCLiveCapture.Tests
{
    /// <summary>
    /// Points the program's store (the user's application data under Mono) at a fresh folder.
    /// </summary>
    public static class StoreFixture
    {
        public static string NewStore()
        {
            string folder = Path.Combine(Path.GetTempPath(), "mcc-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            return folder;
        }
    }
}
