using System.Collections.Generic;
using Rain.Data;

namespace Rain.Lesson
{
    /// <summary>
    /// Answer statistics of a choice or poll problem: how many chose each option.
    /// </summary>
    public class ProblemResultsRet : RainRet
    {
        public int ProblemID { get; set; }

        public int Members { get; set; }

        public int Participants { get; set; }

        public int Total { get; set; }

        public string Answer { get; set; }

        public int RightCount { get; set; }

        public List<OptionResult> Data { get; set; } = new List<OptionResult>();

        public class OptionResult
        {
            public string label;

            public int value;
        }
    }
}
