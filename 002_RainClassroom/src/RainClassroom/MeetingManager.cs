using System;
using System.Collections.Generic;
using System.Linq;
using Rain.Data;

namespace RainClassroom
{
    /// <summary>
    /// The meeting of the active user (RainUser.MM): the lecturer's own audio, video and screen-share state, the
    /// students in the meeting keyed by their meeting (RTC) uid, the members heard last and the page shown in the
    /// members form. A student's user id keeps its meeting uid until RemoveUID, so a leave can still be matched to
    /// the views after the member is gone.
    /// </summary>
    public class MeetingManager
    {
        public bool AudioOn { get; set; } = true;
        public bool VideoOn { get; set; } = true;
        public bool ScreenShare { get; set; }
        public string TalkingNames { get; set; } = "";

        public Dictionary<uint, StudentInfo> MeetingMemberDict { get; } = new Dictionary<uint, StudentInfo>();

        /// <summary>
        /// In the order the members were added, loudest first as the volume callback adds them.
        /// </summary>
        public Dictionary<uint, StudentInfo> TalkingDict { get; } = new Dictionary<uint, StudentInfo>();

        private readonly Dictionary<string, uint> _uids = new Dictionary<string, uint>();

        /// <summary>
        /// 1-based page of the members form. Page 1 holds the lecturer and 5 students, later pages PageCount students.
        /// </summary>
        public int PageIndex { get; set; } = 1;
        public int PageCount { get; } = 6;

        public void AddMember(StudentInfo mem)
        {
            if (mem == null || mem.MeetingUID == 0)
                return;
            MeetingMemberDict[mem.MeetingUID] = mem;
            _uids[mem.UID.ToString()] = mem.MeetingUID;
        }

        public void RemoveMember(string uid)
        {
            MeetingMemberDict.Remove(GetMeetingUID(uid));
        }

        public void RemoveUID(string uid)
        {
            if (uid != null)
                _uids.Remove(uid);
        }

        /// <summary>
        /// 0 when the user id is unknown.
        /// </summary>
        public uint GetMeetingUID(string uid)
        {
            uint muid;
            return uid != null && _uids.TryGetValue(uid, out muid) ? muid : 0;
        }

        public StudentInfo GetStudent(uint meetingUID)
        {
            StudentInfo s;
            return MeetingMemberDict.TryGetValue(meetingUID, out s) ? s : null;
        }

        /// <summary>
        /// At most count members from index start, in the order they joined; null when start is outside the list.
        /// </summary>
        public List<StudentInfo> GetArange(int start, int count)
        {
            if (start < 0 || start >= MeetingMemberDict.Count || count <= 0)
                return null;
            return MeetingMemberDict.Values.Skip(start).Take(count).ToList();
        }

        public void AddTalkingMember(StudentInfo s)
        {
            if (s != null && !TalkingDict.ContainsKey(s.MeetingUID))
                TalkingDict.Add(s.MeetingUID, s);
        }

        public void RemoveTalkingMember(string uid)
        {
            TalkingDict.Remove(GetMeetingUID(uid));
        }

        public void SetMemberAudioState(uint meetingUID, bool available)
        {
            StudentInfo s = GetStudent(meetingUID);
            if (s != null)
                s.Audio = available;
        }

        public void SetMemberVideoState(uint meetingUID, bool available)
        {
            StudentInfo s = GetStudent(meetingUID);
            if (s != null)
                s.Video = available;
        }

        /// <summary>
        /// Asks the server for the members; each one arrives as a meeting join (App.MeetingUserJoin).
        /// </summary>
        public void GetMeetingMembers()
        {
            App app = Globals.ThisAddIn;
            if (app.ActiveLesson != null && app.RainMessager != null)
                app.RainMessager.Send(new { action = "meetingmembers", lessonid = app.ActiveLesson.ID });
        }

        public void Clear()
        {
            MeetingMemberDict.Clear();
            TalkingDict.Clear();
            _uids.Clear();
            TalkingNames = "";
            PageIndex = 1;
        }
    }
}
