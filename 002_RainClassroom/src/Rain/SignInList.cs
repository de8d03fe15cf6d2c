using System.Collections.Generic;
using System.Threading;
using Rain.Data;

namespace Rain
{
    /// <summary>
    /// The students signed in to the active lesson, kept up to date by worker threads.
    /// </summary>
    public class SignInList
    {
        private List<StudentInfo> _students = new List<StudentInfo>();
        private List<Thread> _threads = new List<Thread>();
        private int _lessonID;

        /// <summary>
        /// A different lesson stops the updates and empties the list.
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
                }
                _lessonID = value;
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
    }
}
