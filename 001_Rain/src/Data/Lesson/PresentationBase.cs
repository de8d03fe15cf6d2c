using Newtonsoft.Json;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// A presentation of the lesson, with the slide size the shape positions refer to.
    /// </summary>
    public class PresentationBase
    {
        [JsonIgnore]
        protected RainLessonBase Lesson;

        public PresentationBase(RainLessonBase lesson)
        {
            Lesson = lesson;
        }

        public int? PresentationID { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
