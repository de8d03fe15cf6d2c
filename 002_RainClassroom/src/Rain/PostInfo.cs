/*
 * Holds one post's content, picture and optional video details; only IsSend and VideoLocalPath go
 * through the base Set helper, while ID, Content, Pic and Video are plain auto-properties.
 */
namespace Rain
{
    /// <summary>
    /// A student's post: text, picture and/or video. VideoLocalPath is set once the video is downloaded.
    /// </summary>
    public class PostInfo : BaseVM
    {
        public class VideoInfo
        {
            public string url { get; set; }
            public double width { get; set; }
            public double height { get; set; }
        }

        private bool isSend;
        private string videoLocalPath;

        public int ID { get; set; }
        public string Content { get; set; }
        public string Pic { get; set; }
        public VideoInfo Video { get; set; }

        /// <summary>
        /// Computed on each read; Video's plain setter calls no Set, so a change to it is not
        /// announced through BaseVM.
        /// </summary>
        public bool HasVideo
        {
            get { return Video != null && !string.IsNullOrEmpty(Video.url); }
        }

        public bool IsSend
        {
            get { return isSend; }
            set { Set(ref isSend, value); }
        }

        public string VideoLocalPath
        {
            get { return videoLocalPath; }
            set { Set(ref videoLocalPath, value); }
        }
    }
}
