using System.Collections.Generic;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// Score distribution of a quiz: how many students scored within each range.
    /// </summary>
    public class QuizResultsRetBase : RainRet
    {
        public List<QuizScoreRange> Data { get; set; } = new List<QuizScoreRange>();

        public int Total { get; set; }

        /// <summary>
        /// Pie colours, one per range in turn.
        /// </summary>
        protected static readonly string[] PieColors = { "#639EF4", "#08BC72", "#F5A623", "#F26D5F", "#9B9B9B" };
    }

    public class QuizScoreRange
    {
        public double from;

        public double to;

        public int count;
    }
}
