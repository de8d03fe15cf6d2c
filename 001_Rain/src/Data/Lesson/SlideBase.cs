using System.Collections.Generic;
using System.Windows.Media;
using Newtonsoft.Json;
using Rain.PPTalk;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// A slide of the presentation as the add-in sends it. The local file paths come separately, in
    /// SlideInfoIgnored.
    /// </summary>
    public class SlideBase
    {
        protected string _thumbnail;

        protected ImageSource _thumbnailImg;

        protected int _doubtCount;

        public SlideBase(int index)
        {
            SlideIndex = index;
        }

        public int? SlideID { get; set; }

        public int SlideIndex { get; set; }

        public string Cover { get; set; }

        public string Thumbnail { get; set; }

        public List<ShapeBase> Shapes { get; set; } = new List<ShapeBase>();

        [JsonIgnore]
        public string CoverLocalPath { get; set; }

        [JsonIgnore]
        public string ThumbnailLocalPath
        {
            get { return _thumbnail; }
        }

        [JsonIgnore]
        public ImageSource ThumbnailImg
        {
            get { return _thumbnailImg; }
        }

        [JsonIgnore]
        public virtual string IndexStr
        {
            get { return SlideIndex.ToString(); }
        }

        [JsonIgnore]
        public virtual int Doubt_Count
        {
            get { return _doubtCount; }
            set { _doubtCount = value; }
        }
    }
}
