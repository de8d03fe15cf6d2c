/*
 * Holds one TipText string, assigned through the base Set helper.
 */
namespace Rain
{
    public class TooltipVM : BaseVM
    {
        private string _tipText;
        public string TipText { get { return _tipText; } set { Set(ref _tipText, value); } }
    }
}
