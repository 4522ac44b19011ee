/*
 * Checks that Settings.Initialize reloads the shortcut switch and the hot keys from the current
 * store's file but leaves StartType and OutPutFormat as they were set before the call.
 */
using System;
using System.Windows.Input;
using Xunit;

namespace MCLiveCapture.Tests
{
    [Collection("Store")]
    public class SettingsTests
    {
        [Fact]
        public void InitializeKeepsTheHotKeysAndTheShortcutSwitch()
        {
            string store = StoreFixture.NewStore();
            // The test only works if these setters write through to the store's file, because
            // Initialize later has to find them there after the second store's values were set in
            // memory.
            Settings.Instance.IsEnableShortcutKeys = false;
            Settings.Instance.HotKeyList[0].HotKey = Key.F5;
            Settings.Instance.HotKeyList[1].HotKey = Key.A;
            // Other values in another store, then back: Initialize reads the first store's file.
            StoreFixture.NewStore();
            Settings.Instance.IsEnableShortcutKeys = true;
            Settings.Instance.HotKeyList[0].HotKey = Key.D1;
            Settings.Instance.HotKeyList[1].HotKey = Key.D2;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", store);
            // The start from the command line comes before Initialize, which leaves it alone.
            Settings.Instance.StartType = StartType.Videostudio;
            Settings.Instance.OutPutFormat = OutPutFormat.Unicode;

            Settings.Instance.Initialize();

            Assert.Equal(StartType.Videostudio, Settings.Instance.StartType);
            Assert.Equal(OutPutFormat.Unicode, Settings.Instance.OutPutFormat);
            Assert.False(Settings.Instance.IsEnableShortcutKeys);
            Assert.Equal(Key.F5, Settings.Instance.HotKeyList[0].HotKey);
            Assert.Equal(Key.A, Settings.Instance.HotKeyList[1].HotKey);
            // The third hot key was set in neither store, and after Initialize it is expected to
            // be D3.
            Assert.Equal(Key.D3, Settings.Instance.HotKeyList[2].HotKey);
        }
    }
}
