using System.Collections.Generic;
using Rain.Data;

namespace Rain.Lesson
{
    /// <summary>
    /// The presentation as the server shows it to the teacher: the doubt count of each slide.
    /// </summary>
    public class PresentationInfoRet : RainRet
    {
        public List<LessonSlide> LessonSlides { get; set; }

        public class LessonSlide
        {
            public int ID;

            public int Doubt_Count;
        }
    }
}
