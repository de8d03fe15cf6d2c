namespace Rain
{
    public class AppBtnVM : BaseVM
    {
        private bool _appBtnVisible = true;
        public bool AppBtnVisible { get { return _appBtnVisible; } set { Set(ref _appBtnVisible, value); } }
        private bool _hideOptions;
        public bool HideOptions { get { return _hideOptions; } set { Set(ref _hideOptions, value); } }
        private bool _mouseCapture;
        public bool MouseCapture { get { return _mouseCapture; } set { Set(ref _mouseCapture, value); } }
        private bool _redOn;
        public bool RedOn { get { return _redOn; } set { Set(ref _redOn, value); } }
    }
}
