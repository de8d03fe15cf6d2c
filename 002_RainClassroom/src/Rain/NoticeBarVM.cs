/*
 * Holds an IconIndex integer and an IconShow flag, both assigned through the base Set helper.
 */
namespace Rain
{
    public class NoticeBarVM : BaseVM
    {
        private int _iconIndex;
        public int IconIndex { get { return _iconIndex; } set { Set(ref _iconIndex, value); } }
        private bool _iconShow;
        public bool IconShow { get { return _iconShow; } set { Set(ref _iconShow, value); } }
    }
}
