/*
 * Shows six members' video views in two rows of three below a top bar (back, previous and next
 * page, member count) and above a tool bar. The lecturer's view is bound by SetLecturerIcon;
 * students are bound by meeting uid through SetStudentMem or AddMember2Panel, which hand back the
 * video surfaces for the caller to give to the RTC engine. The audio and video buttons flip the
 * active user's MM state and redraw the lecturer's view before raising their events with the new
 * value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rain.Data;
using Resources = RainData.Properties.Resources;

namespace RainClassroom
{
    /// <summary>
    /// All meeting members, one page of six views: on the first page the lecturer and five students. The caller
    /// pages through RainUser.MM; the tools (audio, video, share, silence all, end) are hidden while sharing the
    /// screen. The audio and video buttons set the meeting state before their events are raised.
    /// </summary>
    public class MembersForm : MeetingViewForm
    {
        /// <summary>
        /// Size of one view in pixels and views per row.
        /// </summary>
        private const int ViewW = 240, ViewH = 180, Columns = 3;

        public event Action<bool> OnAudioClick, OnVideoClick, OnShareScreenClick;
        public event Action OnSilenceOnClick, OnEndMeetingClick, OnBackClick, OnNaviLeftClick, OnNaviRightClick;

        private readonly Label _total;
        private readonly FlowLayoutPanel _tools;
        private readonly Button _audioBtn, _videoBtn;
        private string _lecturer = "";

        public MembersForm()
        {
            // The 40-pixel top bar spans the three columns: 720 pixels.
            FlowLayoutPanel top = new FlowLayoutPanel { Bounds = new Rectangle(0, 0, ViewW * Columns, 40) };
            Controls.Add(top);
            NewButton(top, Resources.close_dialog2, null, (s, e) => OnBackClick?.Invoke());
            NewButton(top, null, "<", (s, e) => OnNaviLeftClick?.Invoke());
            NewButton(top, null, ">", (s, e) => OnNaviRightClick?.Invoke());
            _total = new Label { AutoSize = true, Padding = new Padding(8) };
            top.Controls.Add(_total);
            // View i sits at column i % 3 and row i / 3: view 4 lands at (240, 220).
            for (int i = 0; i < 6; i++)
                NewView(new Rectangle(i % Columns * ViewW, 40 + i / Columns * ViewH, ViewW, ViewH));
            // The tool bar starts below the two rows of views, at y 400.
            _tools = new FlowLayoutPanel { Bounds = new Rectangle(0, 40 + 2 * ViewH, ViewW * Columns, 40) };
            Controls.Add(_tools);
            _audioBtn = NewButton(_tools, Resources.mute, null, (s, e) =>
            {
                // The new value is stored in MM before the event, so handlers read the state they
                // are told.
                bool on = !Globals.ThisAddIn.ActiveUser.MM.AudioOn;
                Globals.ThisAddIn.ActiveUser.MM.AudioOn = on;
                SetLecturerState(on, Globals.ThisAddIn.ActiveUser.MM.VideoOn);
                OnAudioClick?.Invoke(on);
            });
            _videoBtn = NewButton(_tools, Resources.live_video, null, (s, e) =>
            {
                bool on = !Globals.ThisAddIn.ActiveUser.MM.VideoOn;
                Globals.ThisAddIn.ActiveUser.MM.VideoOn = on;
                SetLecturerState(Globals.ThisAddIn.ActiveUser.MM.AudioOn, on);
                OnVideoClick?.Invoke(on);
            });
            NewButton(_tools, Resources.screenshot, null, (s, e) => OnShareScreenClick?.Invoke(true));
            // The silence-all and end buttons are 80 wide so that their text fits beside the
            // image.
            NewButton(_tools, Resources.mute, Resources.onmute, (s, e) => OnSilenceOnClick?.Invoke()).Width = 80;
            NewButton(_tools, Resources.close_live, Resources.btntextend, (s, e) => OnEndMeetingClick?.Invoke()).Width = 80;
            // Height reaches the tool bar's bottom: 40 + 360 + 40 = 440.
            ClientSize = new Size(ViewW * Columns, _tools.Bottom);
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Every view holds a member.
        /// </summary>
        public bool FullView
        {
            // The lecturer's view counts too, so FullView is false until SetLecturerIcon has set a
            // non-empty id or a student takes view 0.
            get { return views.TrueForAll(v => v.tag.Length > 0); }
        }

        public void SetLecturerIcon(string name, string id, Image icon, bool audio, bool video)
        {
            // Set before SetLecturerState, which finds the lecturer's view by this id.
            _lecturer = id;
            SetView(views[0], id, name, icon, audio, video);
            SetLecturerState(audio, video);
        }

        private void SetLecturerState(bool audio, bool video)
        {
            _audioBtn.Text = audio ? Resources.onmute : Resources.off_mute;
            _videoBtn.FlatAppearance.BorderSize = video ? 0 : 1;
            // When view 0 has since been given to a student, no view is found and only the buttons
            // change.
            View v = Find(_lecturer);
            if (v != null)
            {
                v.audio = audio;
                v.video = video;
                ShowState(v);
            }
        }

        public bool IsLectureVisible()
        {
            // False when no lecturer has been set or view 0 now holds someone else.
            return _lecturer.Length > 0 && views[0].tag == _lecturer;
        }

        /// <summary>
        /// Shows the students from view start on, emptying the views after them, and returns each student's video
        /// surface.
        /// </summary>
        public Dictionary<StudentInfo, IntPtr> SetStudentMem(List<StudentInfo> students, int start)
        {
            var pairs = new Dictionary<StudentInfo, IntPtr>();
            // start is a view index: 3 students from start 1 fill views 1 to 3 and empty views 4
            // and 5, leaving view 0 as it is.
            for (int i = start; i < views.Count; i++)
            {
                StudentInfo s = i - start < students.Count ? students[i - start] : null;
                if (s == null)
                {
                    SetView(views[i], "", "", null, false, false);
                    continue;
                }
                // The tag is the meeting uid as text, which Find and RemoveInView match; no icon
                // is given, so a student with video off shows a black surface.
                SetView(views[i], s.MeetingUID.ToString(), s.Name, null, s.Audio, s.Video);
                pairs[s] = views[i].Video.Handle;
            }
            return pairs;
        }

        /// <summary>
        /// Puts a new member into the first empty view and returns its video surface; IntPtr.Zero when the page is
        /// full.
        /// </summary>
        public IntPtr AddMember2Panel(StudentInfo mem)
        {
            // A member already shown keeps their view, so a repeated join does not take a second
            // one; otherwise the first empty view is used, which is view 0 when it holds no one.
            View v = Find(mem.MeetingUID.ToString()) ?? views.Find(x => x.tag.Length == 0);
            if (v == null)
                return IntPtr.Zero;
            SetView(v, mem.MeetingUID.ToString(), mem.Name, null, mem.Audio, mem.Video);
            return v.Video.Handle;
        }

        public void SetTotal(int total)
        {
            _total.Text = total.ToString();
        }

        public void SetToolPanelVisible(bool visible)
        {
            _tools.Visible = visible;
        }
    }
}
