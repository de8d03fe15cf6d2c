namespace Rain
{
    /// <summary>
    /// The post shown in the post viewer.
    /// </summary>
    public class PostVM : PicTextVM
    {
        private bool _hasVideo;
        public bool HasVideo { get { return _hasVideo; } set { Set(ref _hasVideo, value); } }
        private bool _showText;
        public bool ShowText { get { return _showText; } set { Set(ref _showText, value); } }
        private bool _showVideo;
        public bool ShowVideo { get { return _showVideo; } set { Set(ref _showVideo, value); } }
        private bool _showLoading;
        public bool ShowLoading { get { return _showLoading; } set { Set(ref _showLoading, value); } }
        private double _videoScale;
        public double VideoScale { get { return _videoScale; } set { Set(ref _videoScale, value); } }

        /// <summary>
        /// Shows the post's video if it has one, else its picture, else its text, at the normal
        /// size; sending stays enabled while the post has not been sent.
        /// </summary>
        public void SetModel(PostInfo item)
        {
            ID = item.ID;
            HasVideo = item.HasVideo;
            HasPic = RainClassroom.Utils.ContainsPicExtension(item.Pic);
            HasText = !string.IsNullOrEmpty(item.Content);
            ShowVideo = HasVideo;
            ShowPic = !HasVideo && HasPic;
            ShowText = !ShowVideo && !ShowPic;
            ShowLoading = false;
            SendEnable = !item.IsSend;
            ClearStatus();
        }

        /// <summary>
        /// Back to the normal size, angle and place.
        /// </summary>
        public void ClearStatus()
        {
            ZoomScale = 1;
            RotateAngle = 0;
            MinScaleEnable = true;
            MaxScaleEnable = true;
            TranslateX = 0;
            TranslateY = 0;
        }
    }
}
