using System;
using Rain.PPTalk;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// The per-slide state the add-in keeps out of the slide JSON (local files, problem state) and
    /// sends beside it, one entry per slide in slide order.
    /// </summary>
    public class SlideInfoIgnored
    {
        public int? SlideIndex { get; set; }

        public string ThumbnailLocalPath { get; set; }

        public string CoverLocalPath { get; set; }

        public int? ProblemID { get; set; }

        public bool? HasCountableAnswers { get; set; }

        public RemarkLocal RemarkRich { get; set; }

        public bool IsSend { get; set; }

        public DateTime? EndTime { get; set; }

        public DateTime? StartTime { get; set; }
    }
}
