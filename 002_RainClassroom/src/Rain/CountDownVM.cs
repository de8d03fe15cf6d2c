namespace Rain
{
    public class CountDownVM : BaseVM
    {
        private bool _isSend;
        public bool IsSend { get { return _isSend; } set { Set(ref _isSend, value); } }
        private bool _hasLimit;
        public bool HasLimit { get { return _hasLimit; } set { Set(ref _hasLimit, value); } }
        private bool _almostEnd;
        public bool AlmostEnd { get { return _almostEnd; } set { Set(ref _almostEnd, value); } }
        private bool _ended;
        public bool Ended { get { return _ended; } set { Set(ref _ended, value); } }
        private string _cDTime;
        public string CDTime { get { return _cDTime; } set { Set(ref _cDTime, value); } }
    }
}
