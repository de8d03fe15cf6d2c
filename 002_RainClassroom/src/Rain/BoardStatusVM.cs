namespace Rain
{
    public class BoardStatusVM : BaseVM
    {
        private bool _boardChecked;
        public bool BoardChecked { get { return _boardChecked; } set { Set(ref _boardChecked, value); } }
        private bool _boardLogoShow;
        public bool BoardLogoShow { get { return _boardLogoShow; } set { Set(ref _boardLogoShow, value); } }
        private bool _boardLoading;
        public bool BoardLoading { get { return _boardLoading; } set { Set(ref _boardLoading, value); } }
    }
}
