/*
 * Checks SignInList, the roster behind roll call. Cards are drawn in a cycle, and only a reply
 * with status 200 and a participant list replaces the roster. The called list puts the newest
 * calls first and records only students on the roster.
 */
using System.Collections.Generic;
using System.Linq;
using Rain;
using Rain.Data;
using Xunit;

namespace RainClassroom.Tests
{
    public class RollCallTests
    {
        /// <summary>
        /// Builds a server reply whose students are named "s" plus their uid, so a name can be
        /// checked against its uid.
        /// </summary>
        private static SignInListRet Reply(int status, params int[] uids)
        {
            return new SignInListRet { Status = status, Participations = uids.Select(u => new StudentInfo { UID = u, Name = "s" + u }).ToList() };
        }

        private static SignInList WithStudents(params int[] uids)
        {
            var list = new SignInList();
            list.SetList(Reply(200, uids));
            return list;
        }

        [Fact]
        public void RollingGoesRoundTheStudents()
        {
            var list = WithStudents(1, 2, 3);

            // Four draws over three students wrap back to the first. An empty list gives null
            // instead of a card.
            Assert.Equal(new[] { 1, 2, 3, 1 }, Enumerable.Range(0, 4).Select(_ => list.GetNextCard().UID));
            Assert.Null(new SignInList().GetNextCard());
        }

        [Fact]
        public void AFailedReplyKeepsTheList()
        {
            var list = WithStudents(1, 2);
            // Neither a 500 reply nor a 200 reply with no participant list replaces the two loaded
            // students.
            list.SetList(Reply(500, 7));
            list.SetList(new SignInListRet { Status = 200 });

            Assert.Equal(2, list.Count);
            Assert.Equal("s2", list.GetCardByUID(2).Name);
            Assert.Null(list.GetCardByUID(7));
        }

        [Fact]
        public void CalledStudentsComeFirstAndOnlyKnownOnesAreRecorded()
        {
            var list = WithStudents(1, 2, 3);
            list.SetCalledList(new List<StudentInfo> { list.GetCardByUID(3) });
            list.RollCall(2);
            // Uid 9 is not on the roster, so this call leaves no trace.
            list.RollCall(9);
            list.RollCall(1);

            Assert.Equal(new[] { 1, 2 }, list.GetCalledListTop(2).Select(s => s.UID));
            // The latest call comes first, then the earlier call, then the preset called list. The
            // full page holds all three, so its size is at least three.
            Assert.Equal(new[] { 1, 2, 3 }, list.GetCalledListTop(SignInList.CalledListPageSize).Select(s => s.UID));
        }
    }
}
