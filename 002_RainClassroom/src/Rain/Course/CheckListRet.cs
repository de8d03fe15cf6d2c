using System.Collections.Generic;
using Rain.Data;
using static RainClassroom.Globals;

namespace Rain.Course
{
    /// <summary>
    /// One page of the lesson's members who signed in (or, with checkedIn false, who did not).
    /// </summary>
    public class CheckListRet : RainDataRet
    {
        public int pageSize;

        public int totalNum;

        public List<MemberCheckin> memberList;

        /// <summary>
        /// Null when the request or the reply fails.
        /// </summary>
        public List<MemberCheckin> GetCheckList(int page, bool checkedIn)
        {
            RainClassroom.RainUser user = ThisAddIn.ActiveUser;
            CallRet ret = RainClassroom.Utils.PostJSON("/api/lesson/checkin_list", new
            {
                user_id = user.UserID,
                auth = user.Auth,
                version = "1.6",
                lang = ResourcesManager.CurrentUsedCultureName,
                lesson_id = ThisAddIn.ActiveLesson.ID,
                page = page,
                checkin = checkedIn
            });
            return ret.OK ? Read(ret.Response) : null;
        }

        internal List<MemberCheckin> Read(string response)
        {
            try
            {
                PopulateReply(response);
                if (OK)
                {
                    return memberList;
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
