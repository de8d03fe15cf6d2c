using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Rain;
using Rain.Data;

namespace RainClassroom
{
    /// <summary>
    /// The teacher's papers and the quizzes sent from them (RainUser.PM). PathList is the root of the
    /// quiz directory, PaperQuizList the folder opened in it. Called on the UI thread, which the lists
    /// are bound on.
    /// </summary>
    public class PaperQuizManager
    {
        private readonly RainUser user;

        public ObservableCollection<PaperQuizInfo> PathList { get; } = new ObservableCollection<PaperQuizInfo>();

        public ObservableCollection<PaperQuizInfo> PaperQuizList { get; } = new ObservableCollection<PaperQuizInfo>();

        public PaperQuizManager(RainUser user)
        {
            this.user = user;
        }

        public void GetPaperQuizDirectory()
        {
            LoadDirectory(PathList, 0);
        }

        public void UpdatePaperQuizDirectory(int directId)
        {
            LoadDirectory(PaperQuizList, directId);
        }

        /// <summary>
        /// The list is emptied first, so a failed request leaves it empty.
        /// </summary>
        private void LoadDirectory(ObservableCollection<PaperQuizInfo> list, int directId)
        {
            list.Clear();
            CallRet ret = Utils.PostJSON("/api/quiz/paper_directory_pc", new
            {
                user_id = user.UserID,
                auth = user.Auth,
                version = "1.6",
                language = ResourcesManager.CurrentUsedCultureName,
                direct_id = directId
            });
            if (!ret.OK)
            {
                return;
            }
            try
            {
                DirectoryRet dr = JsonConvert.DeserializeObject<DirectoryRet>(ret.Response);
                if (dr.OK && dr.Data != null)
                {
                    foreach (PaperQuizInfo pq in dr.Data)
                    {
                        list.Add(pq);
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Asks the server to send the paper to the active lesson. The quiz itself arrives later, as
        /// QuizSended.
        /// </summary>
        public bool SendQuiz(ref PaperQuizInfo pq)
        {
            CallRet ret = Utils.PostJSON("/api/quiz/quiz_send_pc", new
            {
                user_id = user.UserID,
                auth = user.Auth,
                version = "1.6",
                language = ResourcesManager.CurrentUsedCultureName,
                lesson_id = Globals.ThisAddIn.ActiveLesson.ID,
                paper_id = pq.Paper_id
            });
            try
            {
                return ret.OK && JsonConvert.DeserializeObject<RainRet>(ret.Response).OK;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Puts the new quiz in front of its paper in each list that shows the paper; a quiz already
        /// listed is not added again.
        /// </summary>
        public void QuizSended(QuizNew item)
        {
            foreach (ObservableCollection<PaperQuizInfo> list in new[] { PathList, PaperQuizList })
            {
                int index = -1;
                for (int i = 0; i < list.Count; i++)
                {
                    if (!list[i].IsFolder && !list[i].IsPaper && list[i].Quiz_id == item.Quiz_id)
                    {
                        index = -1;
                        break;
                    }
                    if (index < 0 && list[i].IsPaper && list[i].Paper_id == item.Paper_id)
                    {
                        index = i;
                    }
                }
                if (index >= 0)
                {
                    list.Insert(index, new PaperQuizInfo
                    {
                        Direct_id = list[index].Direct_id,
                        Paper_id = item.Paper_id,
                        Quiz_id = item.Quiz_id,
                        Title = item.Title,
                        PublishTime = item.PublishTime
                    });
                }
            }
        }

        public void QuizCollected(int quizid)
        {
            foreach (ObservableCollection<PaperQuizInfo> list in new[] { PathList, PaperQuizList })
            {
                foreach (PaperQuizInfo pq in list)
                {
                    if (!pq.IsFolder && !pq.IsPaper && pq.Quiz_id == quizid)
                    {
                        pq.IsCollected = true;
                    }
                }
            }
        }

        private class DirectoryRet : RainRet
        {
            public List<PaperQuizInfo> Data { get; set; }
        }
    }
}
