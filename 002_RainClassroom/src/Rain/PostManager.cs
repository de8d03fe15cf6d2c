using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rain.Data;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// The posts of a lesson: the post list (newest first, paged from the server), the post word
    /// cloud with its counts, the posts behind a word, and the posts' videos. Loading runs on
    /// background threads; the lists change on the thread that asked for them.
    /// </summary>
    public class PostManager
    {
        public delegate void DataLoadingEventHander();

        public delegate void PostAddedEventHander(int postid);

        public delegate void BoolChangedEventHander(bool value);

        public delegate void WordleAddedEventHander(int value);

        public delegate void VideoDownloadCompletedEventHander();

        internal const int PAGE_SIZE = 20;

        private readonly int lessonId;

        private RainUser user;

        private SynchronizationContext ui;

        private Dictionary<string, int> wordleInfo = new Dictionary<string, int>();

        public ObservableCollection<PostInfo> PostList = new ObservableCollection<PostInfo>();

        public ObservableCollection<PostInfo> WordleList = new ObservableCollection<PostInfo>();

        public PostListRet Posts = new PostListRet();

        /// <summary>
        /// Cleared while the post list is hidden: loading stops after the current page.
        /// </summary>
        public bool DataShow;

        public event DataLoadingEventHander DataLoading;

        public event PostAddedEventHander PostAdded;

        public event BoolChangedEventHander ShowProfileChanged;

        public event BoolChangedEventHander HasAnyTextChanged;

        public event WordleAddedEventHander WordleAdded;

        public event VideoDownloadCompletedEventHander VideoDownloadCompleted;

        public PostManager(int lessonId)
        {
            this.lessonId = lessonId;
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
        /// Loads the pages in order and puts each post not yet listed at its place in the server's
        /// order, so a selection stays on its post. DataLoading follows the first page; PostAdded
        /// follows the page that lists postid, or the last page when none does (postid -1: never).
        /// </summary>
        public void GetPostList(int postid)
        {
            ui = SynchronizationContext.Current;
            RainUser u = User;
            new Thread(() =>
            {
                bool added = postid == -1;
                int pages = 1;
                int known = 0;
                for (int page = 1; page <= pages; page++)
                {
                    PostListRet ret = Request<PostListRet>(u, "/api/post/page-list", new { lesson_id = lessonId, page, page_size = PAGE_SIZE });
                    if (ret != null)
                    {
                        pages = ret.num_pages;
                        int start = known;
                        OnUI(() =>
                        {
                            for (int i = 0; i < ret.posts_list.Count; i++)
                            {
                                if (GetSelectedIndex(ret.posts_list[i].ID) < 0)
                                {
                                    PostList.Insert(Math.Min(start + i, PostList.Count), ret.posts_list[i]);
                                }
                            }
                        });
                        known += ret.posts_list.Count;
                        if (page == 1)
                        {
                            SetPosts(ret);
                        }
                    }
                    if (page == 1)
                    {
                        DataLoading?.Invoke();
                    }
                    if (!added && (GetSelectedIndex(postid) >= 0 || ret == null || page == pages || !DataShow))
                    {
                        added = true;
                        PostAdded?.Invoke(postid);
                    }
                    if (ret == null || !DataShow)
                    {
                        break;
                    }
                }
            }) { IsBackground = true }.Start();
        }

        private void SetPosts(PostListRet ret)
        {
            PostListRet old = Posts;
            Posts = ret;
            if (old.ShowProfile != ret.ShowProfile)
            {
                ShowProfileChanged?.Invoke(ret.ShowProfile);
            }
            if (old.HasText != ret.HasText)
            {
                HasAnyTextChanged?.Invoke(ret.HasText);
            }
        }

        public int GetSelectedIndex(int postid)
        {
            for (int i = 0; i < PostList.Count; i++)
            {
                if (PostList[i].ID == postid)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The server's count of posts the teacher has not seen; 0 when it cannot be asked.
        /// </summary>
        public int GetUnreadPostNum()
        {
            PostListRet ret = Request<PostListRet>(User, "/api/post/unread", new { lesson_id = lessonId }, 3000);
            return ret == null ? 0 : ret.unread_num;
        }

        public void PostSend(int postid, bool issend)
        {
            foreach (PostInfo post in PostList.Concat(WordleList).Where(p => p.ID == postid))
            {
                post.IsSend = issend;
            }
        }

        /// <summary>
        /// The words of the post word cloud; each word's count is kept for GetWorldeCount.
        /// </summary>
        public List<IWord> GetPostWordle()
        {
            PostListRet ret = Request<PostListRet>(User, "/api/post/wordle", new { lesson_id = lessonId });
            List<WordItem> items = ret == null ? new List<WordItem>() : ret.wordle_list;
            Dictionary<string, int> info = new Dictionary<string, int>();
            foreach (WordItem item in items)
            {
                info[item.word] = item.num;
            }
            wordleInfo = info;
            return items.Select(i => (IWord)new Word(i.word, i.num)).ToList();
        }

        /// <summary>
        /// An unknown word gives 0.
        /// </summary>
        public int GetWorldeCount(string text)
        {
            int count;
            return wordleInfo.TryGetValue(text, out count) ? count : 0;
        }

        /// <summary>
        /// Loads the posts that mention word into WordleList; WordleAdded reports how many, including 0.
        /// </summary>
        public void GetPWordleList(string word)
        {
            ui = SynchronizationContext.Current;
            WordleList.Clear();
            RainUser u = User;
            new Thread(() =>
            {
                PostListRet ret = Request<PostListRet>(u, "/api/post/wordle_detail", new { lesson_id = lessonId, word });
                List<PostInfo> posts = ret == null ? new List<PostInfo>() : ret.posts_list;
                OnUI(() => posts.ForEach(WordleList.Add));
                WordleAdded?.Invoke(posts.Count);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Downloads the post's video to a temporary file once and sets its VideoLocalPath;
        /// VideoDownloadCompleted follows, also when the download failed. type "wordle" looks in
        /// WordleList first.
        /// </summary>
        public void DownloadVideo(int postid, string type)
        {
            ui = SynchronizationContext.Current;
            IEnumerable<PostInfo> lists = type == "wordle" ? WordleList.Concat(PostList) : PostList.Concat(WordleList);
            PostInfo post = lists.FirstOrDefault(p => p.ID == postid);
            if (post == null || !post.HasVideo)
            {
                return;
            }
            new Thread(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(post.VideoLocalPath) || !File.Exists(post.VideoLocalPath))
                    {
                        string path = Path.Combine(Path.GetTempPath(), "post_" + post.ID + Path.GetExtension(new Uri(post.Video.url).AbsolutePath));
                        File.WriteAllBytes(path, RainClassroom.Utils.DownloadData(post.Video.url));
                        OnUI(() => post.VideoLocalPath = path);
                    }
                }
                catch
                {
                }
                VideoDownloadCompleted?.Invoke();
            }) { IsBackground = true }.Start();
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

        /// <summary>
        /// POSTs args with the user's credentials and reads the reply's Data into a T; null when the
        /// call or the reply fails.
        /// </summary>
        internal static T Request<T>(RainUser u, string path, object args, int timeout = 100000) where T : RainDataRet
        {
            JObject body = JObject.FromObject(new
            {
                user_id = u.UserID,
                auth = u.Auth,
                API_Version = "1.6",
                Locale = ResourcesManager.CurrentUsedCultureName
            });
            body.Merge(JObject.FromObject(args));
            CallRet callRet = RainClassroom.Utils.PostJSON(path, body, timeout);
            if (callRet.OK)
            {
                try
                {
                    T ret = JsonConvert.DeserializeObject<T>(callRet.Response);
                    if (ret.OK)
                    {
                        JsonConvert.PopulateObject(ret.Data.ToString(), ret);
                        return ret;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// A reply of the post API: a page of posts, the word cloud or the unread count.
        /// </summary>
        public class PostListRet : RainDataRet
        {
            public int num_pages;

            public int unread_num;

            public List<PostInfo> posts_list = new List<PostInfo>();

            public List<WordItem> wordle_list = new List<WordItem>();

            /// <summary>
            /// Some post has text, so the post word cloud can be shown.
            /// </summary>
            public bool HasText { get; set; }

            public bool ShowProfile { get; set; }
        }
    }
}
