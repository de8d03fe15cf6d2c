using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Rain.Data;
using Rain.Definations;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// The students signed in to the active lesson, kept up to date by worker threads, and the
    /// students the roll call chose, newest first. The roll call's steps go to the server in the
    /// shape the server sends them to the other screens (RainMessager.Route); the server answers
    /// a pause with "rollstop", naming the student chosen.
    /// </summary>
    public class SignInList
    {
        public const int CalledListPageSize = 4;
        private const int UPDATE_INTERVAL = 10000;
        private List<StudentInfo> _students = new List<StudentInfo>();
        private List<StudentInfo> _called = new List<StudentInfo>();
        private List<Thread> _threads = new List<Thread>();
        private AutoResetEvent _update = new AutoResetEvent(false);
        private int _lessonID;
        private int _next = -1;

        /// <summary>
        /// A different lesson stops the updates and empties the lists; a lesson starts them.
        /// </summary>
        public int LessonID
        {
            get { return _lessonID; }
            set
            {
                if (_lessonID != value)
                {
                    AbortThreads();
                    lock (_students)
                    {
                        _students.Clear();
                    }
                    lock (_called)
                    {
                        _called.Clear();
                    }
                }
                _lessonID = value;
                if (value > 0)
                {
                    StartUpdateList();
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_students)
                {
                    return _students.Count;
                }
            }
        }

        public void AbortThreads()
        {
            lock (_threads)
            {
                foreach (Thread thread in _threads)
                {
                    if (thread.IsAlive)
                    {
                        thread.Abort();
                    }
                }
                _threads.Clear();
            }
        }

        /// <summary>
        /// Loads the list of the lesson now, and every UPDATE_INTERVAL ms on the worker thread
        /// this starts if none runs.
        /// </summary>
        public void StartUpdateList()
        {
            lock (_threads)
            {
                _update.Set();
                if (!_threads.Exists(t => t.IsAlive))
                {
                    Thread thread = new Thread(UpdateList) { IsBackground = true };
                    _threads.Add(thread);
                    thread.Start(_lessonID);
                }
            }
        }

        private void UpdateList(object lessonId)
        {
            while (true)
            {
                _update.WaitOne(UPDATE_INTERVAL);
                try
                {
                    RainUser user = Globals.ThisAddIn.ActiveUser;
                    CallRet ret = RainClassroom.Utils.PostJSON("/api/lesson/participation_list", new
                    {
                        user_id = user.UserID,
                        auth = user.Auth,
                        version = "1.6",
                        lang = ResourcesManager.CurrentUsedCultureName,
                        lesson_id = (int)lessonId
                    });
                    if (ret.OK)
                    {
                        SetList(JsonConvert.DeserializeObject<SignInListRet>(ret.Response));
                    }
                }
                catch (Exception ex) when (!(ex is ThreadAbortException))
                {
                    Globals.ThisAddIn.log("Update participations failed. " + ex.Message, LogLevel.ERROR);
                }
            }
        }

        /// <summary>
        /// Takes the list of a successful reply; a failed reply keeps the list as it was.
        /// </summary>
        public void SetList(SignInListRet ret)
        {
            if (ret != null && ret.OK && ret.Participations != null)
            {
                lock (_students)
                {
                    _students.Clear();
                    _students.AddRange(ret.Participations);
                }
            }
        }

        public StudentInfo GetCardByUID(int uid)
        {
            lock (_students)
            {
                return _students.Find(s => s.UID == uid);
            }
        }

        /// <summary>
        /// The students in turn for the rolling card, from the first again after the last; null
        /// while the list is empty.
        /// </summary>
        public StudentInfo GetNextCard()
        {
            lock (_students)
            {
                if (_students.Count == 0)
                {
                    return null;
                }
                _next = (_next + 1) % _students.Count;
                return _students[_next];
            }
        }

        /// <summary>
        /// Puts the student first in the called list; a UID not in the list is not recorded.
        /// </summary>
        public void RollCall(int uid)
        {
            StudentInfo si = GetCardByUID(uid);
            if (si != null)
            {
                lock (_called)
                {
                    _called.Insert(0, si);
                }
            }
        }

        public List<StudentInfo> GetCalledListTop(int count)
        {
            lock (_called)
            {
                return _called.Take(count).ToList();
            }
        }

        /// <summary>
        /// The server's answer to CalledList: the latest calls of the lesson, newest first.
        /// </summary>
        public void SetCalledList(List<StudentInfo> list)
        {
            lock (_called)
            {
                _called.Clear();
                _called.AddRange(list);
            }
        }

        /// <summary>
        /// Asks for a page of the lesson's latest calls; the server answers with "calledlist".
        /// </summary>
        public static void CalledList(int lessonId, int msgId, int page, int pageSize)
        {
            Send(new { action = "calledlist", lessonid = lessonId, msgid = msgId, page = page, pagesize = pageSize });
        }

        /// <summary>
        /// The roll call is ready here, with count students to call.
        /// </summary>
        public static void CallWokeUp(int lessonId, int? msgId, int count)
        {
            Send(new { action = "showrollcallready", lessonid = lessonId, msgid = msgId, count = count });
        }

        public static void CallStarted(int lessonId, int? msgId)
        {
            Send(new { action = "showrollcallstart", lessonid = lessonId, msgid = msgId });
        }

        public static void CallPause(int lessonId, int msgId)
        {
            Send(new { action = "showrollcallpause", lessonid = lessonId, msgid = msgId });
        }

        /// <summary>
        /// The roll stopped here on the student the server chose at dt.
        /// </summary>
        public static void CallPaused(int lessonId, int? msgId, int uid, long dt)
        {
            Send(new { action = "rollstop", lessonid = lessonId, msgid = msgId, uid = uid, dt = dt });
        }

        private static void Send(object msg)
        {
            Globals.ThisAddIn.RainMessager.Send(msg);
        }
    }
}
