/*
 * Holds only a BackImage ImageSource, assigned through the base Set helper.
 */
using System.Windows.Media;

namespace Rain
{
    public class ToastVM : BaseVM
    {
        private ImageSource _backImage;
        public ImageSource BackImage { get { return _backImage; } set { Set(ref _backImage, value); } }
    }
}
