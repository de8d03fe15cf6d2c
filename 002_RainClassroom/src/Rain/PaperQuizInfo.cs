using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Rain
{
    /// <summary>
    /// An entry of the teacher's quiz directory: a folder (Direct_id), a paper not yet sent
    /// (Paper_id) or a quiz sent from a paper (Quiz_id).
    /// </summary>
    public class PaperQuizInfo : BaseVM
    {
        private string _publishTime;
        private bool _isCollected;
        private string _cDTime;

        public int Direct_id { get; set; }
        public int Paper_id { get; set; }
        public int Quiz_id { get; set; }
        public string Title { get; set; }
        public bool IsFolder { get; set; }
        public bool IsPaper { get; set; }

        public bool IsCollected { get { return _isCollected; } set { Set(ref _isCollected, value); } }

        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss"; LocalPublishTime holds it as a DateTime.
        /// </summary>
        public string PublishTime
        {
            get { return _publishTime; }
            set
            {
                _publishTime = value;
                DateTime t;
                LocalPublishTime = DateTime.TryParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t) ? t : DateTime.MinValue;
            }
        }

        [JsonIgnore]
        public DateTime LocalPublishTime { get; private set; }

        /// <summary>
        /// Time since the quiz was sent, while it is not collected.
        /// </summary>
        [JsonIgnore]
        public string CDTime { get { return _cDTime; } set { Set(ref _cDTime, value); } }
    }
}
