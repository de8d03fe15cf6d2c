/*
 * Holds the active presentation for a lesson. The constructor builds a Presentation from the
 * lesson and starts an empty slide info list, leaving lessonid and fullname unset.
 */
using Newtonsoft.Json.Linq;
using Rain;
using Rain.Data;
using Rain.Data.Lesson;
using RainData;
using System.Collections.Generic;

namespace RainClassroom.Lesson
{
    public class ActivePresRet
    {
        public int? lessonid;
        public string fullname;
        public Presentation presentation;
        public List<SlideInfoIgnored> slideinfos;

        public ActivePresRet(RainLesson lesson)
        {
            presentation = new Presentation(lesson);
            slideinfos = new List<SlideInfoIgnored>();
        }
    }
}
