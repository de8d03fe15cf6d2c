using System.Collections.Generic;
using Rain.Data;

namespace Rain.Lesson
{
    /// <summary>
    /// Answer statistics of a fill-in-the-blank problem, keyed by blank.
    /// </summary>
    public class BlankResultsRet : RainRet
    {
        public int ProblemID { get; set; }

        public int Members { get; set; }

        public int Participants { get; set; }

        public int Total { get; set; }

        public int RightCount { get; set; }

        public Dictionary<string, BlankResult> Data { get; set; } = new Dictionary<string, BlankResult>();

        public class BlankResult
        {
            public string answer;

            public int count;

            public int answered_count;
        }
    }
}
