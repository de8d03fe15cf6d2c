/*
 * The tests pin down MeetingManager's member bookkeeping. Members are keyed by meeting UID, a
 * separate map links the string UID to that meeting UID, talking members are kept in order, and
 * the members are paged. Each student made by Stu gets meeting UID 1000 plus its UID, so student 3
 * is looked up as 1003.
 */
using System.Linq;
using Rain.Data;
using Xunit;

namespace RainClassroom.Tests
{
    public class MeetingManagerTests
    {
        private static StudentInfo Stu(int uid)
        {
            return new StudentInfo { UID = uid, Name = "s" + uid, MeetingUID = (uint)(1000 + uid) };
        }

        private static MeetingManager WithMembers(int count)
        {
            var mm = new MeetingManager();
            for (int i = 1; i <= count; i++)
                mm.AddMember(Stu(i));
            return mm;
        }

        [Fact]
        public void JoinIsKeyedByMeetingUidAndRejoinReplaces()
        {
            var mm = WithMembers(2);
            var again = Stu(1);
            mm.AddMember(again);
            // A student whose MeetingUID is left at 0 is not added: the count stays 2 and its UID
            // maps to 0.
            mm.AddMember(new StudentInfo { UID = 9 });

            Assert.Equal(2, mm.MeetingMemberDict.Count);
            Assert.Same(again, mm.GetStudent(1001));
            Assert.Equal(1002u, mm.GetMeetingUID("2"));
            Assert.Equal(0u, mm.GetMeetingUID("9"));
        }

        [Fact]
        public void LeaveKeepsTheUidUntilRemoveUID()
        {
            var mm = WithMembers(2);
            mm.RemoveMember("1");

            Assert.Null(mm.GetStudent(1001));
            Assert.Equal(1001u, mm.GetMeetingUID("1"));
            mm.RemoveUID("1");
            Assert.Equal(0u, mm.GetMeetingUID("1"));
            Assert.NotNull(mm.GetStudent(1002));
        }

        [Fact]
        public void TalkingMembersKeepTheirOrderAndAreAddedOnce()
        {
            var mm = WithMembers(3);
            mm.AddTalkingMember(mm.GetStudent(1003));
            mm.AddTalkingMember(mm.GetStudent(1001));
            mm.AddTalkingMember(mm.GetStudent(1003));
            mm.AddTalkingMember(mm.GetStudent(1002));
            mm.RemoveTalkingMember("1");

            // Student 3 keeps its place from its first add, and the repeated add neither moves it
            // nor duplicates it.
            Assert.Equal(new[] { "s3", "s2" }, mm.TalkingDict.Select(p => p.Value.Name));
        }

        [Fact]
        public void PagesFollowTheMembersFormLayout()
        {
            // Page 1: the lecturer and 5 students; later pages 6 students from PageIndex * PageCount - 1.
            var mm = WithMembers(13);

            Assert.Equal(new[] { "s1", "s2", "s3", "s4", "s5" }, mm.GetArange(0, 5).Select(s => s.Name));
            // With PageCount 6, page 2 starts at index 5 (s6) and page 3 at index 11, which holds
            // only s12 and s13. Page 4 starts at index 17, past the 13 members, and gives null
            // rather than an empty list, as does an empty manager.
            Assert.Equal("s6", mm.GetArange(1 * mm.PageCount - 1, 6).First().Name);
            Assert.Equal(new[] { "s12", "s13" }, mm.GetArange(2 * mm.PageCount - 1, 6).Select(s => s.Name));
            Assert.Null(mm.GetArange(3 * mm.PageCount - 1, 6));
            Assert.Null(new MeetingManager().GetArange(0, 5));
        }

        [Fact]
        public void ClearEmptiesTheMeetingAndGoesBackToPageOne()
        {
            var mm = WithMembers(7);
            mm.AddTalkingMember(mm.GetStudent(1001));
            mm.PageIndex = 2;
            // Clear also empties the UID map, so UID 1 maps to 0 again, and it resets PageIndex to
            // 1.
            mm.Clear();

            Assert.Empty(mm.MeetingMemberDict);
            Assert.Empty(mm.TalkingDict);
            Assert.Equal(0u, mm.GetMeetingUID("1"));
            Assert.Equal(1, mm.PageIndex);
        }
    }
}
