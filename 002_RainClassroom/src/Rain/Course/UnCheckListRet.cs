using System.Collections.Generic;
using Rain.Data;
using static RainClassroom.Globals;

namespace Rain.Course
{
    /// <summary>
    /// All of the lesson's members who have not signed in.
    /// </summary>
    public class UnCheckListRet : CheckListRet
    {
        /// <summary>
        /// Null when the request or the reply fails.
        /// </summary>
        public List<MemberCheckin> GetUnCheckList()
        {
            RainClassroom.RainUser user = ThisAddIn.ActiveUser;
            CallRet ret = RainClassroom.Utils.PostJSON("/api/lesson/uncheckin_list", new
            {
                user_id = user.UserID,
                auth = user.Auth,
                version = "1.6",
                lang = ResourcesManager.CurrentUsedCultureName,
                lesson_id = ThisAddIn.ActiveLesson.ID
            });
            return ret.OK ? Read(ret.Response) : null;
        }
    }
}
