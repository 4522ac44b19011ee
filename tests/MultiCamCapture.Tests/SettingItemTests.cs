using System.Collections.Generic;
using Xunit;

namespace MCLiveCapture.Tests
{
    public class SettingItemTests
    {
        [Fact]
        public void AChangeAndANotifiedNameReachPropertyChangedAndTheSameValueDoesNot()
        {
            NormalCheckBoxItem item = new NormalCheckBoxItem("Flip Horizontal", false);
            List<string> changed = new List<string>();
            item.PropertyChanged += (sender, e) => changed.Add(((SettingItemBase)sender).Name + ":" + e.PropertyName);

            item.IsChecked = true;
            item.IsChecked = true;
            // The latency view's Detect button reports this way.
            item.Notify("DetectButtonClicked");

            Assert.True(item.IsChecked);
            Assert.Equal(new[] { "Flip Horizontal:IsChecked", "Flip Horizontal:DetectButtonClicked" }, changed);
        }

        [Fact]
        public void TheConfirmCallbackDecidesTheKeptTextAndARejectedEditStillNotifies()
        {
            TextSettingItem item = new TextSettingItem("Name", "Name", "Desk", 150, false);
            List<string> changed = new List<string>();
            item.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // Like SettingControl's rename: a bad name keeps the old one, a good one is kept trimmed.
            item.ConfirmTextValueChangeCallBack = (sender, oldValue, newValue) => newValue.Contains("/") ? oldValue : newValue.TrimStart(' ');

            item.TextValue = "a/b";
            Assert.Equal("Desk", item.TextValue);

            item.TextValue = "  Stage";
            Assert.Equal("Stage", item.TextValue);
            // The rejected edit notifies too, so a bound box reloads the old text.
            Assert.Equal(new[] { "TextValue", "TextValue" }, changed);
        }
    }
}
