namespace Rain
{
    /// <summary>
    /// The posts of a lesson (declared for RainLesson and the overlay; the post list comes with the posts).
    /// </summary>
    public class PostManager
    {
        public PostManager(int lessonId)
        {
            LessonID = lessonId;
        }

        public int LessonID { get; private set; }
    }
}
