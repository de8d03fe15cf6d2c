/*
 * Pairs an integer ID with a Danmu string; both setters pass through the base Set helper.
 */
namespace Rain
{
    public class DanmuVM : BaseVM
    {
        private int _iD;
        public int ID { get { return _iD; } set { Set(ref _iD, value); } }
        private string _danmu;
        public string Danmu { get { return _danmu; } set { Set(ref _danmu, value); } }
    }
}
