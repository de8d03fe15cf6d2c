/*
 * Describes a MOOC video or audio item: title, link, course details, cover, ID and file type. A
 * static table keyed by int holds items. A static placeholder item takes its text fields from
 * resource strings.
 */
using System.Collections.Generic;

namespace Rain.Video
{
    public class MOOCVideo
    {
        public static Dictionary<int, MOOCVideo> MOOCVideoTable = new Dictionary<int, MOOCVideo>();

        public static MOOCVideo LoadingMOOCVideo = null;

        public string Title { get; set; }

        public string URL { get; set; }

        public string Course { get; set; }

        public string Chapter { get; set; }

        public string Lecturer { get; set; }

        public string College { get; set; }

        public string Cover { get; set; }

        public int ID { get; set; }

        /// <summary>
        /// 2 is audio; anything else is video.
        /// </summary>
        public int file_type { get; set; }

        static MOOCVideo()
        {
            ApplyResources();
        }

        /// <summary>
        /// Rebuilds the placeholder from the current resource culture with a null URL. The static
        /// constructor calls this only once, so the text changes with the language only if this is
        /// called again.
        /// </summary>
        internal static void ApplyResources()
        {
            LoadingMOOCVideo = new MOOCVideo(null, RainData.Properties.Resources.String_VIDEO_MOOC_PREVIEW_TITLETEXT_LOADING, RainData.Properties.Resources.String_VIDEO_MOOC_PREVIEW_GENERALTEXT_LOADING, RainData.Properties.Resources.String_VIDEO_MOOC_PREVIEW_GENERALTEXT_LOADING, RainData.Properties.Resources.String_VIDEO_MOOC_PREVIEW_GENERALTEXT_LOADING, RainData.Properties.Resources.String_VIDEO_MOOC_PREVIEW_GENERALTEXT_LOADING);
        }

        /// <summary>
        /// ID, Cover and file_type are not set here and stay 0 or null until assigned.
        /// </summary>
        public MOOCVideo(string url, string title, string course, string chapter, string lecturer, string college)
        {
            this.URL = url;
            this.Title = title;
            this.Course = course;
            this.Chapter = chapter;
            this.Lecturer = lecturer;
            this.College = college;
        }
    }

}
