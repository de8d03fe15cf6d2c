/*
 * Checks that hiding a WMPForm takes its player out of full screen and pauses playback.
 */
using RainClassroom.Video;
using WMPLib;
using Xunit;

namespace RainClassroom.Tests
{
    // The media forms with the player stand-in (stubs/WindowsMediaPlayer.cs); they run under Xvfb.
    public class WMPFormTests
    {
        /// <summary>
        /// Exposes the form's RainPlayer through a property the test can drive and inspect.
        /// </summary>
        private class Video : WMPForm
        {
            public AxWMPLib.AxWindowsMediaPlayer Player { get { return RainPlayer; } }
        }

        [Fact]
        public void HidingLeavesFullScreenAndPauses()
        {
            using (var form = new Video())
            {
                form.Player.URL = "http://localhost/v.mp4";
                form.Player.Ctlcontrols.play();
                form.Player.fullScreen = true;
                // The form is shown while the player is playing in full screen, so hiding it has
                // both states to undo.
                form.Show();
                form.Hide();

                Assert.Equal(WMPPlayState.wmppsPaused, form.Player.playState);
                Assert.False(form.Player.fullScreen);
            }
        }
    }
}
