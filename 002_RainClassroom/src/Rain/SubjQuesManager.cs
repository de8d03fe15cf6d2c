using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Rain.Data;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// The replies to a subjective problem, paged from the server. Loads are called from worker
    /// threads; ReplyList changes on the thread that created the manager.
    /// </summary>
    public class SubjQuesManager
    {
        public delegate void DataLoadingEventHander();

        private readonly int lessonId;

        private readonly int problemId;

        private readonly SynchronizationContext ui = SynchronizationContext.Current;

        private RainUser user;

        public ObservableCollection<SubjQuesReplyInfo> ReplyList = new ObservableCollection<SubjQuesReplyInfo>();

        /// <summary>
        /// The reply shown; an empty one until a reply is loaded.
        /// </summary>
        public SubjQuesReplyInfo ReplyItem = new SubjQuesReplyInfo();

        public bool ShowProfile;

        public event DataLoadingEventHander DataLoading;

        public SubjQuesManager(int lessonId, int problemId)
        {
            this.lessonId = lessonId;
            this.problemId = problemId;
        }

        /// <summary>
        /// The user the server is asked for: the signed-in one unless set.
        /// </summary>
        public RainUser User
        {
            get { return user ?? ActiveUser(); }
            set { user = value; }
        }

        private static RainUser ActiveUser()
        {
            return Globals.ThisAddIn.ActiveUser;
        }

        /// <summary>
        /// Makes reply spid the ReplyItem: the listed one, or the server's when refresh is set or it
        /// is not listed. A failed request keeps the current one.
        /// </summary>
        public void GetReplyInfo(int spid, bool refresh)
        {
            SubjQuesReplyInfo item = refresh ? null : ReplyList.FirstOrDefault(r => r.ID == spid);
            if (item == null)
            {
                ReplyRet ret = PostManager.Request<ReplyRet>(User, "/api/subjective/reply_detail", new { lesson_id = lessonId, problem_id = problemId, reply_id = spid });
                item = ret?.reply;
            }
            if (item != null)
            {
                ReplyItem = item;
            }
        }

        /// <summary>
        /// Loads every page and appends the replies not yet listed; refresh empties the list first.
        /// DataLoading follows the last page.
        /// </summary>
        public void GetReplyList(bool refresh)
        {
            if (refresh)
            {
                OnUI(ReplyList.Clear);
            }
            int pages = 1;
            for (int page = 1; page <= pages; page++)
            {
                ReplyRet ret = PostManager.Request<ReplyRet>(User, "/api/subjective/reply_list", new { lesson_id = lessonId, problem_id = problemId, page, page_size = PostManager.PAGE_SIZE });
                if (ret == null)
                {
                    break;
                }
                pages = ret.num_pages;
                ShowProfile = ret.ShowProfile;
                OnUI(() =>
                {
                    foreach (SubjQuesReplyInfo reply in ret.replies_list.Where(r => !ReplyList.Any(l => l.ID == r.ID)))
                    {
                        ReplyList.Add(reply);
                    }
                });
            }
            DataLoading?.Invoke();
        }

        public void SubjReplySend(int spid, bool issend)
        {
            foreach (SubjQuesReplyInfo reply in ReplyList.Concat(new[] { ReplyItem }).Where(r => r.ID == spid))
            {
                reply.IsSend = issend;
            }
        }

        private void OnUI(Action action)
        {
            if (ui == null)
            {
                action();
            }
            else
            {
                ui.Send(_ => action(), null);
            }
        }

        private class ReplyRet : RainDataRet
        {
            public int num_pages;

            public SubjQuesReplyInfo reply;

            public List<SubjQuesReplyInfo> replies_list = new List<SubjQuesReplyInfo>();

            public bool ShowProfile { get; set; }
        }
    }
}
