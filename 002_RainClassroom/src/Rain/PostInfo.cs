namespace Rain
{
    /// <summary>
    /// A student's post (declared for the overlay; the post list fills it).
    /// </summary>
    public class PostInfo : BaseVM
    {
        public class VideoInfo
        {
            public double width { get; set; }
            public double height { get; set; }
        }

        private bool isSend;

        public int ID { get; set; }
        public bool HasVideo { get; set; }
        public VideoInfo Video { get; set; }

        public bool IsSend
        {
            get { return isSend; }
            set { Set(ref isSend, value); }
        }
    }
}
