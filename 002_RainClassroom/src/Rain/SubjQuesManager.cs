namespace Rain
{
    /// <summary>
    /// The replies to a subjective problem (declared for RainProblem and the overlay; the reply list comes with the replies).
    /// </summary>
    public class SubjQuesManager
    {
        public SubjQuesManager(int lessonId, int problemId)
        {
            LessonID = lessonId;
            ProblemID = problemId;
        }

        public int LessonID { get; private set; }
        public int ProblemID { get; private set; }
    }
}
