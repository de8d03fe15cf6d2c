using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RainClassroom
{
    /// <summary>
    /// Base of the meeting windows that show members in video views (PreviewForm, MembersForm). Each view holds one
    /// member, keyed by the uid the RTC engine knows it by (tag; the lecturer's is the lesson's IdentityId), and its
    /// video surface is the window the engine renders into. Views before firstMember are kept by ClearView.
    /// </summary>
    public class MeetingViewForm : RainForms.ShadowForm
    {
        protected class View
        {
            public Panel Box, Video;
            public Label Label;
            public string tag = "", name;
            public Image icon;
            public bool audio, video;
        }

        /// <summary>
        /// No separate skin window: the shadow comes from ShadowForm.
        /// </summary>
        public Form skin;

        protected readonly List<View> views = new List<View>();
        protected int firstMember;
        private readonly Timer _talkingTimer = new Timer { Interval = 1000 };

        public MeetingViewForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Color.FromArgb(30, 30, 30);
            ForeColor = Color.White;
            ShowInTaskbar = false;
            TopMost = true;
            SkinMobile = true;
            StartPosition = FormStartPosition.Manual;
            _talkingTimer.Tick += (s, e) =>
            {
                _talkingTimer.Stop();
                foreach (View v in views)
                    v.Box.BackColor = BackColor;
            };
        }

        protected View NewView(Rectangle bounds)
        {
            View v = new View { Box = new Panel { Bounds = bounds, Padding = new Padding(2) } };
            v.Video = new Panel { Dock = DockStyle.Fill, BackColor = Color.Black, BackgroundImageLayout = ImageLayout.Zoom };
            v.Label = new Label { Dock = DockStyle.Bottom, Height = 20, TextAlign = ContentAlignment.MiddleCenter };
            v.Box.Controls.Add(v.Video);
            v.Box.Controls.Add(v.Label);
            Controls.Add(v.Box);
            views.Add(v);
            return v;
        }

        /// <summary>
        /// The icon shows while the video is off; a member with the microphone off is greyed.
        /// </summary>
        protected void SetView(View v, string tag, string name, Image icon, bool audio, bool video)
        {
            v.tag = tag ?? "";
            v.name = name;
            v.icon = icon;
            v.audio = audio;
            v.video = video;
            ShowState(v);
        }

        protected void ShowState(View v)
        {
            v.Label.Text = v.name;
            v.Label.ForeColor = v.audio ? Color.White : Color.Gray;
            v.Video.BackgroundImage = v.video ? null : v.icon;
        }

        protected View Find(string uid)
        {
            return string.IsNullOrEmpty(uid) ? null : views.Find(v => v.tag == uid);
        }

        public IntPtr GetViewHandle(int index)
        {
            return index >= 0 && index < views.Count ? views[index].Video.Handle : IntPtr.Zero;
        }

        public void SetTalking(string uid)
        {
            View v = Find(uid);
            if (v != null)
            {
                v.Box.BackColor = Color.LimeGreen;
                _talkingTimer.Stop();
                _talkingTimer.Start();
            }
        }

        public void SetMemAudio(string uid, bool available)
        {
            View v = Find(uid);
            if (v != null)
            {
                v.audio = available;
                ShowState(v);
            }
        }

        /// <summary>
        /// The member's video surface when it is shown and the video is opened; IntPtr.Zero otherwise.
        /// </summary>
        public IntPtr GetMemVideoHandle(string uid, bool open)
        {
            View v = Find(uid);
            if (v == null)
                return IntPtr.Zero;
            v.video = open;
            ShowState(v);
            return open ? v.Video.Handle : IntPtr.Zero;
        }

        public bool RemoveInView(uint meetingUID)
        {
            return Find(meetingUID.ToString()) != null;
        }

        public void ClearView()
        {
            for (int i = firstMember; i < views.Count; i++)
                SetView(views[i], "", "", null, false, false);
        }

        /// <summary>
        /// The video surface of every shown member by uid, the lecturer's too when withLecturer.
        /// </summary>
        public Dictionary<string, IntPtr> GetAllinView(bool withLecturer)
        {
            string lecturer = Globals.ThisAddIn.ActiveLesson != null ? Globals.ThisAddIn.ActiveLesson.IdentityId : "";
            var all = new Dictionary<string, IntPtr>();
            foreach (View v in views)
            {
                if (v.tag.Length > 0 && (withLecturer || v.tag != lecturer))
                    all[v.tag] = v.Video.Handle;
            }
            return all;
        }

        protected static Button NewButton(Control parent, Image image, string text, EventHandler click)
        {
            Button b = new Button { Image = image, Text = text, Size = new Size(40, 36), FlatStyle = FlatStyle.Flat, ForeColor = Color.White, TextImageRelation = TextImageRelation.ImageAboveText };
            b.FlatAppearance.BorderSize = 0;
            b.Click += click;
            parent.Controls.Add(b);
            return b;
        }
    }
}
