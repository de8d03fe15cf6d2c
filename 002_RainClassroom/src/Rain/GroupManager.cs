using System.Collections.Generic;
using Newtonsoft.Json;
using Rain.Data;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// The groupings of the lesson's classroom (RainLesson.GM), offered when a short-answer problem is
    /// sent to groups.
    /// </summary>
    public class GroupManager
    {
        private readonly int classroomId;

        public List<GroupInfo> GroupList { get; private set; } = new List<GroupInfo>();

        public GroupManager(int classroomId)
        {
            this.classroomId = classroomId;
        }

        /// <summary>
        /// A failed request keeps the list of the last call.
        /// </summary>
        public void GetGroupList()
        {
            RainUser user = Globals.ThisAddIn.ActiveUser;
            CallRet ret = RainClassroom.Utils.PostJSON("/api/lesson/group_list_pc", new
            {
                user_id = user.UserID,
                auth = user.Auth,
                version = "1.6",
                language = ResourcesManager.CurrentUsedCultureName,
                classroom_id = classroomId
            });
            if (ret.OK)
            {
                try
                {
                    GroupListRet gr = JsonConvert.DeserializeObject<GroupListRet>(ret.Response);
                    if (gr.OK)
                    {
                        GroupList = gr.Data ?? new List<GroupInfo>();
                    }
                }
                catch (System.Exception ex)
                {
                    Globals.ThisAddIn.log("Get Group List Error. " + ex.Message, Definations.LogLevel.Error);
                }
            }
        }

        private class GroupListRet : RainRet
        {
            public List<GroupInfo> Data { get; set; }
        }
    }

    /// <summary>
    /// A grouping of the classroom's students into GroupCount groups.
    /// </summary>
    public class GroupInfo
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public int GroupCount { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
