using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rain.Data;
using Resources = RainData.Properties.Resources;

namespace RainClassroom
{
    /// <summary>
    /// The meeting window beside the slide show: the lecturer's own view (view 0), the members talking now
    /// (views 1..count-1, shown while MultiVisible), their names, and the meeting buttons. The audio and video
    /// buttons set the meeting state (RainUser.MM) before their events are raised.
    /// </summary>
    public class PreviewForm : MeetingViewForm
    {
        private const int ViewW = 200, ViewH = 150, ToolH = 40;

        public event Action<bool> OnAudioClick, OnVideoClick, OnShareScreenClick;
        public event Action OnClose, OnAllMembersClick, OnTalkingMembersClick, OnMinisizeClick, OnSelfClick;

        public int count = 4;
        public bool MultiVisible { get; private set; } = true;

        private bool _selfVisible = true, _minimized;
        private readonly Label _talkingLabel;
        private readonly FlowLayoutPanel _tools;
        private readonly Button _audioBtn, _videoBtn;

        public PreviewForm()
        {
            firstMember = 1;
            for (int i = 0; i < count; i++)
                NewView(new Rectangle(0, i * ViewH, ViewW, ViewH));
            _talkingLabel = new Label { Height = 20, Width = ViewW, AutoEllipsis = true };
            _tools = new FlowLayoutPanel { Height = ToolH, Width = ViewW };
            Controls.Add(_talkingLabel);
            Controls.Add(_tools);
            _audioBtn = NewButton(_tools, Resources.mute, null, (s, e) =>
            {
                SetLecturerAudio(!views[0].audio);
                Globals.ThisAddIn.ActiveUser.MM.AudioOn = views[0].audio;
                OnAudioClick?.Invoke(views[0].audio);
            });
            _videoBtn = NewButton(_tools, Resources.live_video, null, (s, e) =>
            {
                SetLecturerVideo(!views[0].video);
                Globals.ThisAddIn.ActiveUser.MM.VideoOn = views[0].video;
                OnVideoClick?.Invoke(views[0].video);
            });
            NewButton(_tools, Resources.screenshot, null, (s, e) => OnShareScreenClick?.Invoke(true));
            NewButton(_tools, Resources.r_rollcall, null, (s, e) => OnAllMembersClick?.Invoke());
            NewButton(_tools, Resources.posts, null, (s, e) =>
            {
                MultiVisible = !MultiVisible;
                SetHeight();
                OnTalkingMembersClick?.Invoke();
            });
            NewButton(_tools, Resources.min_live, null, (s, e) =>
            {
                _minimized = !_minimized;
                SetHeight();
                OnMinisizeClick?.Invoke();
            });
            NewButton(_tools, Resources.close_dialog2, null, (s, e) => OnClose?.Invoke());
            views[0].Box.Click += (s, e) =>
            {
                _selfVisible = !_selfVisible;
                SetHeight();
                OnSelfClick?.Invoke();
            };
            SetBaseHeight();
        }

        public void SetLecturerIcon(string name, Image icon, bool audio, bool video)
        {
            SetView(views[0], Globals.ThisAddIn.ActiveLesson.IdentityId, name, icon, audio, video);
            SetLecturerAudio(audio);
            SetLecturerVideo(video);
        }

        public void SetLecturerAudio(bool state)
        {
            views[0].audio = state;
            ShowState(views[0]);
            _audioBtn.Text = state ? Resources.onmute : Resources.off_mute;
        }

        public void SetLecturerVideo(bool state)
        {
            views[0].video = state;
            ShowState(views[0]);
            _videoBtn.FlatAppearance.BorderSize = state ? 0 : 1;
        }

        public void SetSelfVisible()
        {
            _selfVisible = true;
            _minimized = false;
            SetHeight();
        }

        /// <summary>
        /// Puts the window at the right edge of a screen of the given size.
        /// </summary>
        public void SetWinPos(int screenWidth, int screenHeight)
        {
            Location = new Point(screenWidth - Width - 20, Math.Max(0, (screenHeight - Height) / 4));
        }

        public void SetTalkingLabel(string text)
        {
            _talkingLabel.Text = text;
        }

        /// <summary>
        /// Puts a talking member into view index and returns its video surface (IntPtr.Zero for no such view).
        /// </summary>
        public IntPtr SetTalkingMem(StudentInfo stu, int index)
        {
            if (index < firstMember || index >= views.Count)
                return IntPtr.Zero;
            SetView(views[index], stu.MeetingUID.ToString(), stu.Name, null, stu.Audio, stu.Video);
            return views[index].Video.Handle;
        }

        /// <summary>
        /// Every talking view by its video surface (all available), and the views holding a member by uid.
        /// </summary>
        public Dictionary<string, ViewInfo> GetViewInfo(ref Dictionary<IntPtr, ViewInfo> dict)
        {
            var byTag = new Dictionary<string, ViewInfo>();
            for (int i = firstMember; i < views.Count; i++)
            {
                ViewInfo info = new ViewInfo { handle = views[i].Video.Handle, index = i, available = true, tag = views[i].tag };
                dict[info.handle] = info;
                if (info.tag.Length > 0)
                    byTag[info.tag] = info;
            }
            return byTag;
        }

        /// <summary>
        /// Only the lecturer's view and the tools.
        /// </summary>
        public void SetBaseHeight()
        {
            LayoutViews(false);
        }

        /// <summary>
        /// The lecturer's view and, while MultiVisible, the views holding a talking member.
        /// </summary>
        public void SetHeight()
        {
            LayoutViews(MultiVisible);
        }

        private void LayoutViews(bool members)
        {
            int y = 0;
            for (int i = 0; i < views.Count; i++)
            {
                bool show = !_minimized && (i == 0 ? _selfVisible : members && views[i].tag.Length > 0);
                views[i].Box.Visible = show;
                if (show)
                {
                    views[i].Box.Top = y;
                    y += ViewH;
                }
            }
            _talkingLabel.Top = y;
            _tools.Top = y + _talkingLabel.Height;
            ClientSize = new Size(ViewW, _tools.Bottom);
        }
    }
}
