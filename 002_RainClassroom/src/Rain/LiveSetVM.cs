/*
 * Holds a single LiveSetOpen flag, assigned through the base Set helper.
 */
namespace Rain
{
    public class LiveSetVM : BaseVM
    {
        private bool _liveSetOpen;
        public bool LiveSetOpen { get { return _liveSetOpen; } set { Set(ref _liveSetOpen, value); } }
    }
}
