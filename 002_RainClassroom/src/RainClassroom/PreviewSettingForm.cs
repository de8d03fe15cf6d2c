/*
 * The form only draws controls and raises events; the meeting itself is run by the handlers. The
 * caller sets the avatar with SetLecturerIcon and the starting switches with SetAudioVideoState.
 * It then receives the microphone and camera clicks, and the video event carries the preview
 * panel's handle to render into. The avatar is kept in _icon so the panel can swap between it and
 * a blank background whenever the camera switch changes; turning video on always clears the
 * background.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Resources = RainData.Properties.Resources;

namespace RainClassroom
{
    /// <summary>
    /// Before a meeting starts: the lecturer's camera preview (or avatar), the microphone and camera switches, the
    /// device settings and the start button. A switch sets the meeting state (RainUser.MM) before its event is
    /// raised; the settings button hides this form until the settings are closed.
    /// </summary>
    public class PreviewSettingForm : RainForms.ShadowForm
    {
        public delegate void CloseEventHander();
        public delegate void StartMeetingEventHander();
        public delegate void AudioClickEventHander(bool state);
        public delegate void VideoClickEventHander(bool state, IntPtr handle);
        public delegate void MeetingSettingEventHander();

        public event CloseEventHander OnClose;
        public event StartMeetingEventHander OnStartMeeting;
        public event AudioClickEventHander OnAudioClick;
        public event VideoClickEventHander OnVideoClick;
        public event MeetingSettingEventHander OnMeetingSettingClick;

        private readonly Panel _preview;
        private readonly CheckBox _audio, _video;
        /// <summary>
        /// The last avatar given, kept so it can be put back when the camera is switched off; null
        /// until SetLecturerIcon.
        /// </summary>
        private Image _icon;

        public PreviewSettingForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            SkinMobile = true;
            BackColor = Color.FromArgb(30, 30, 30);
            ClientSize = new Size(480, 430);
            _preview = new Panel { Bounds = new Rectangle(0, 40, 480, 320), BackColor = Color.Black, BackgroundImageLayout = ImageLayout.Center };
            Controls.Add(_preview);
            Controls.Add(NewButton(Resources.close_dialog2, null, new Rectangle(440, 2, 36, 36), (s, e) => OnClose?.Invoke()));
            _audio = new CheckBox { Appearance = Appearance.Button, Image = Resources.mute, Bounds = new Rectangle(10, 370, 50, 50), FlatStyle = FlatStyle.Flat };
            _video = new CheckBox { Appearance = Appearance.Button, Image = Resources.live_video, Bounds = new Rectangle(70, 370, 50, 50), FlatStyle = FlatStyle.Flat };
            Controls.Add(_audio);
            Controls.Add(_video);
            Controls.Add(NewButton(Resources.settings, null, new Rectangle(130, 370, 50, 50), (s, e) =>
            {
                // The form is only hidden, not closed, so its state and its preview handle remain
                // for when the handler shows it again.
                Hide();
                OnMeetingSettingClick?.Invoke();
            }));
            Controls.Add(NewButton(null, Resources.interactstart, new Rectangle(330, 375, 140, 40), (s, e) => OnStartMeeting?.Invoke()));
            _audio.Click += (s, e) =>
            {
                // Click fires after the CheckBox has toggled, so Checked is already the new state.
                // The shared meeting state is written before the event is raised, so handlers can
                // read it.
                Globals.ThisAddIn.ActiveUser.MM.AudioOn = _audio.Checked;
                OnAudioClick?.Invoke(_audio.Checked);
            };
            _video.Click += (s, e) =>
            {
                Globals.ThisAddIn.ActiveUser.MM.VideoOn = _video.Checked;
                _preview.BackgroundImage = _video.Checked ? null : _icon;
                OnVideoClick?.Invoke(_video.Checked, _preview.Handle);
            };
        }

        private static Button NewButton(Image image, string text, Rectangle bounds, EventHandler click)
        {
            Button b = new Button { Image = image, Text = text, Bounds = bounds, FlatStyle = FlatStyle.Flat, ForeColor = Color.White };
            // Image buttons are borderless, while text-only buttons keep a 1-pixel border.
            b.FlatAppearance.BorderSize = image == null ? 1 : 0;
            b.Click += click;
            return b;
        }

        /// <summary>
        /// Shown in the preview while the camera is off.
        /// </summary>
        public void SetLecturerIcon(Image icon)
        {
            _icon = icon;
            _preview.BackgroundImage = _video.Checked ? null : icon;
        }

        public void SetAudioVideoState(bool audio, bool video)
        {
            // Setting Checked from code does not raise Click, so this neither writes RainUser.MM
            // nor raises the audio or video events.
            _audio.Checked = audio;
            _video.Checked = video;
            _preview.BackgroundImage = video ? null : _icon;
        }

        public IntPtr GetPreviewHandle()
        {
            // Reading Handle creates the panel's window if it does not exist yet.
            return _preview.Handle;
        }
    }
}
