/*
 * Holds one flag, DanmuSetOpen, whose setter goes through the base Set helper.
 */
namespace Rain
{
    public class DanmuSetVM : BaseVM
    {
        private bool _danmuSetOpen;
        public bool DanmuSetOpen { get { return _danmuSetOpen; } set { Set(ref _danmuSetOpen, value); } }
    }
}
