/*
 * Gathers the values for one quiz result as independent bindable fields: flags for collected,
 * has-result, no-turn-in and failed, times kept as strings, and one LocalPublishTime DateTime. No
 * member computes or checks any other, so whoever fills it must keep them consistent.
 */
namespace Rain
{
    /// <summary>
    /// The result of a paper quiz as the pie chart panel shows it.
    /// </summary>
    public class PaperResVM : BaseVM
    {
        private bool _isCollected;
        public bool IsCollected { get { return _isCollected; } set { Set(ref _isCollected, value); } }
        private string _cDTime;
        public string CDTime { get { return _cDTime; } set { Set(ref _cDTime, value); } }
        private string _duration;
        public string Duration { get { return _duration; } set { Set(ref _duration, value); } }
        private bool _hasResult;
        public bool HasResult { get { return _hasResult; } set { Set(ref _hasResult, value); } }
        private bool _noTurnin;
        public bool NoTurnin { get { return _noTurnin; } set { Set(ref _noTurnin, value); } }
        private string _deadline;
        public string Deadline { get { return _deadline; } set { Set(ref _deadline, value); } }
        private string _publishTime;
        public string PublishTime { get { return _publishTime; } set { Set(ref _publishTime, value); } }
        /// <summary>
        /// The only typed time here; CDTime, Duration, Deadline and PublishTime are plain strings,
        /// so nothing in this class converts between them and this value.
        /// </summary>
        private System.DateTime _localPublishTime;
        public System.DateTime LocalPublishTime { get { return _localPublishTime; } set { Set(ref _localPublishTime, value); } }
        private bool _failed;
        public bool Failed { get { return _failed; } set { Set(ref _failed, value); } }
    }
}
