namespace RainClassroom
{
    /// <summary>
    /// A quiz sent from a paper, as the server announces it ("quizsended").
    /// </summary>
    public class QuizNew
    {
        public int Quiz_id { get; set; }
        public int Paper_id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public string PublishTime { get; set; }
    }
}
