/*
 * Checks two things in ResourcesManager: how it folds culture names into its two supported
 * languages, and how a culture change passes through the read and write handlers and the
 * CultureChanged event. The handlers and the event are static state, so the second test detaches
 * everything it attached in finally, and later tests don't see its handlers.
 */
using System.Collections.Generic;
using System.Globalization;
using Rain;
using Xunit;

namespace RainClassroom.Tests
{
    public class ResourcesManagerTests
    {
        /// <summary>
        /// Matching ignores case, so ZH-chs gives zh-CN. Other Chinese variants such as zh-TW, any
        /// other culture, and null all fall back to en-US.
        /// </summary>
        [Theory]
        [InlineData("zh-CN", "zh-CN")]
        [InlineData("ZH-chs", "zh-CN")]
        [InlineData("zh-TW", "en-US")]
        [InlineData("fr-FR", "en-US")]
        [InlineData(null, "en-US")]
        public void NamesMapToTheTwoLanguages(string name, string expected)
        {
            Assert.Equal(expected, ResourcesManager.AdjustCultureName(name));
        }

        [Fact]
        public void CultureChangeIsRaisedOnlyOnAChangeAndWrittenThroughTheHandlers()
        {
            string stored = "en-US";
            var written = new List<string>();
            int changed = 0;
            ResourcesManager.ReadLanguageConfigHandler read = () => stored;
            ResourcesManager.WriteLanguageConfigHandler write = n => { written.Add(n); stored = n; };
            System.EventHandler onChange = (s, e) => changed++;
            ResourcesManager.Initialize(read, write);
            ResourcesManager.CultureChanged += onChange;
            try
            {
                // Applying the stored en-US once settles the current culture. The counter is then
                // reset, and the second apply shows that no event fires when nothing changes.
                ResourcesManager.ConfigCultureName = "en-US";
                ResourcesManager.ApplyCulture();
                changed = 0;
                ResourcesManager.ApplyCulture();
                Assert.Equal(0, changed);

                // zh-chs is adjusted to zh-CN before it is written, and the change raises exactly
                // one event.
                ResourcesManager.ChangeCulture("zh-chs");
                Assert.Equal(new[] { "zh-CN" }, written);
                Assert.Equal(1, changed);
                Assert.Equal("zh-CN", ResourcesManager.CurrentUsedCultureName);

                ResourcesManager.ChangeCulture("zh-CN");
                Assert.Single(written);
                Assert.Equal(1, changed);

                // An unsupported culture is written as the en-US fallback, and the resources
                // culture follows it.
                ResourcesManager.ChangeCulture("de-DE");
                Assert.Equal("en-US", written[1]);
                Assert.Equal(CultureInfo.GetCultureInfo("en-US"), ResourcesManager.CurrentResourcesCulture);
            }
            finally
            {
                ResourcesManager.OnReadLanguageConfig -= read;
                ResourcesManager.OnWriteLanguageConfig -= write;
                ResourcesManager.CultureChanged -= onChange;
            }
        }
    }
}
