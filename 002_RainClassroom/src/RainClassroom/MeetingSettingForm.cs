/*
 * The form only builds controls and raises events, and the caller owns the devices, the volumes
 * and the tests. The caller fills the three dictionaries and calls SetDevices to bind them to the
 * lists. It then pushes volumes and level readings back in through the setter methods. Each row's
 * test button is a toggle CheckBox: checking it raises the start event with the selected device
 * id, and unchecking it raises the stop event. The _silent flag is set only for the length of one
 * slider assignment, so the caller can move a slider without its own volume event coming back to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Resources = RainData.Properties.Resources;

namespace RainClassroom
{
    /// <summary>
    /// Meeting devices: microphone, speaker and camera (device ids to names, filled by the caller, then SetDevices),
    /// their volumes and tests. A test button starts the test of the chosen device and stops it on the next click.
    /// Volumes are 0-100.
    /// </summary>
    public class MeetingSettingForm : RainForms.ShadowForm
    {
        public event Action<string> OnStartInputTest, OnStartOutputTest;
        /// <summary>
        /// The second argument is the handle of the black preview panel, so the video test can draw
        /// into it.
        /// </summary>
        public event Action<string, IntPtr> OnStartVideoTest;
        public event Action OnStopInputTest, OnStopOutputTest, OnStopVideoTest, OnClose;
        public event Action<int> OnInputVolumeChange, OnOutputVolumeChange;

        public Dictionary<string, string> InputDevices { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> OutputDevices { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> VideoDevices { get; } = new Dictionary<string, string>();

        /// <summary>
        /// No separate skin window: the shadow comes from ShadowForm.
        /// </summary>
        public Form skin;

        private readonly ComboBox _input, _output, _video;
        private readonly TrackBar _inputVolume, _outputVolume;
        private readonly ProgressBar _inputBar, _outputBar;
        private readonly Panel _videoView;
        private bool _silent;

        public MeetingSettingForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            SkinMobile = true;
            ClientSize = new Size(420, 440);
            Button close = new Button { Image = Resources.close_dialog2, Bounds = new Rectangle(380, 4, 36, 36), FlatStyle = FlatStyle.Flat };
            close.FlatAppearance.BorderSize = 0;
            close.Click += (s, e) => OnClose?.Invoke();
            Controls.Add(close);
            // Rows are 80 pixels apart (44, 124, 204). A row with volume uses the space under its
            // list for the slider and the level bar.
            _input = Row(44, Resources.mute, true, out _inputVolume, out _inputBar, (on, id) =>
            {
                if (on) OnStartInputTest?.Invoke(id); else OnStopInputTest?.Invoke();
            });
            _output = Row(124, Resources.sound2, true, out _outputVolume, out _outputBar, (on, id) =>
            {
                if (on) OnStartOutputTest?.Invoke(id); else OnStopOutputTest?.Invoke();
            });
            _inputVolume.ValueChanged += (s, e) => { if (!_silent) OnInputVolumeChange?.Invoke(_inputVolume.Value); };
            _outputVolume.ValueChanged += (s, e) => { if (!_silent) OnOutputVolumeChange?.Invoke(_outputVolume.Value); };
            // The preview panel starts just under the video row (204 + 36 = 240), in the space a
            // volume slider would take in the other rows.
            _videoView = new Panel { Bounds = new Rectangle(60, 240, 240, 180), BackColor = Color.Black };
            Controls.Add(_videoView);
            // The video row has no volume, so its slider and level outputs are discarded and stay
            // null.
            _video = Row(204, Resources.live_video, false, out _, out _, (on, id) =>
            {
                if (on) OnStartVideoTest?.Invoke(id, _videoView.Handle); else OnStopVideoTest?.Invoke();
            });
        }

        /// <summary>
        /// A device row: icon, device list and test button, with a volume slider and a level bar when hasVolume.
        /// </summary>
        private ComboBox Row(int y, Image icon, bool hasVolume, out TrackBar volume, out ProgressBar level, Action<bool, string> test)
        {
            Controls.Add(new PictureBox { Image = icon, Bounds = new Rectangle(10, y, 36, 36), SizeMode = PictureBoxSizeMode.Zoom });
            // SetDevices binds KeyValuePair items to this list: the Value (the name) is shown and
            // the Key (the id) becomes SelectedValue.
            ComboBox list = new ComboBox { Bounds = new Rectangle(60, y + 6, 240, 24), DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Value", ValueMember = "Key" };
            CheckBox testBtn = new CheckBox { Appearance = Appearance.Button, Bounds = new Rectangle(310, y + 4, 100, 28), Image = Resources.sound1 };
            // Fires on both checking and unchecking. The id is the dictionary key, or null when
            // the list is unbound or has nothing selected.
            testBtn.CheckedChanged += (s, e) => test(testBtn.Checked, list.SelectedValue as string);
            Controls.Add(list);
            Controls.Add(testBtn);
            volume = null;
            level = null;
            if (hasVolume)
            {
                volume = new TrackBar { Bounds = new Rectangle(60, y + 34, 240, 30), Maximum = 100, TickStyle = TickStyle.None };
                level = new ProgressBar { Bounds = new Rectangle(310, y + 40, 100, 10), Maximum = 100 };
                Controls.Add(volume);
                Controls.Add(level);
            }
            return list;
        }

        public void SetDevices()
        {
            // ToList copies the pairs as they are now, so later changes to a dictionary show only
            // after another call. An empty dictionary unbinds its list instead of binding an empty
            // one.
            _input.DataSource = InputDevices.Count > 0 ? InputDevices.ToList() : null;
            _output.DataSource = OutputDevices.Count > 0 ? OutputDevices.ToList() : null;
            _video.DataSource = VideoDevices.Count > 0 ? VideoDevices.ToList() : null;
        }

        /// <summary>
        /// Moves the slider; silent keeps OnInputVolumeChange from being raised for it.
        /// </summary>
        public void SetInputVolume(int volume, bool silent)
        {
            SetVolume(_inputVolume, volume, silent);
        }

        public void SetOutputVolume(int volume, bool silent)
        {
            SetVolume(_outputVolume, volume, silent);
        }

        private void SetVolume(TrackBar bar, int volume, bool silent)
        {
            // The flag covers only the synchronous ValueChanged raised by this assignment and is
            // cleared right after, so user drags still raise events. For example,
            // SetInputVolume(150, true) moves the slider to 100 and raises no OnInputVolumeChange.
            _silent = silent;
            bar.Value = Math.Max(0, Math.Min(100, volume));
            _silent = false;
        }

        public void SetInputBarVaule(int value)
        {
            // Clamped because a ProgressBar throws when Value is outside 0 to Maximum (100); a
            // reading of -5 shows as 0.
            _inputBar.Value = Math.Max(0, Math.Min(100, value));
        }

        public void SetOutputBarVaule(int value)
        {
            _outputBar.Value = Math.Max(0, Math.Min(100, value));
        }
    }
}
