/*
 * Data shapes for presentation changes. A shared op, lessonid and fullname are extended by
 * subclasses that carry added slides, one updated slide, slide ids to delete, or nested integer
 * lists for ordering. The collection properties are get-only and created in the constructors, so
 * callers fill them in place rather than assigning them.
 */
using Rain.Data.Lesson;
using System.Collections.Generic;

namespace RainClassroom
{
    public class PresChangeInfo
    {
        public string op { get; set; }
        public int lessonid { get; set; }
        public string fullname { get; set; }

        public PresChangeInfo()
        {
            op = null;
            lessonid = 0;
            fullname = null;
        }
    }

    public class AddPresInfo : PresChangeInfo
    {
        public int key { get; set; }
        public List<Lesson.Slide> data { get; }
        public List<SlideInfoIgnored> slideInfos { get; }


        public AddPresInfo() : base()
        {
            // -1 marks a key that has not been set.
            key = -1; 
            data = new List<Lesson.Slide>();
            slideInfos = new List<SlideInfoIgnored>();
        }
    }
    public class UpdatePresInfo : PresChangeInfo
    {
        public int key { get; set; }
        public Lesson.Slide data { get; }
        public SlideInfoIgnored slideInfo { get; }

        public UpdatePresInfo() : base()
        {
            key = -1;
            data = new Lesson.Slide();
            slideInfo = new SlideInfoIgnored();
        }
    }
    public class DeletePres
    {
        public int slide_id { get; set; }
        public DeletePres() 
        {
            // -1 marks a slide id that has not been set.
            this.slide_id = -1;
        }
    }
    public class DeletePresInfo : PresChangeInfo
    {
        public List<DeletePres> data { get; }
        public DeletePresInfo() : base()
        {
            data = new List<DeletePres>();
        }
    }
    public class SequencePresInfo : PresChangeInfo
    {
        /// <summary>
        /// Each inner list holds integers for one ordering entry. The class itself gives them no
        /// fixed length.
        /// </summary>
        public List<List<int>> data { get; }
        public SequencePresInfo() : base()
        {
            data = new List<List<int>>();
        }
    }
}
