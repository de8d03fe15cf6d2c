/*
 * Holds one StartLiveOpen flag, assigned through the base Set helper.
 */
namespace Rain
{
    public class StartLiveVM : BaseVM
    {
        private bool _startLiveOpen;
        public bool StartLiveOpen { get { return _startLiveOpen; } set { Set(ref _startLiveOpen, value); } }
    }
}
