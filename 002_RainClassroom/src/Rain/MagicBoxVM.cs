/*
 * Holds four bindable values, the BoxOpen and ShowContent flags, a Content string and an
 * IconImage, each kept in a backing field and assigned through the base Set helper.
 */
using System.Windows.Media;

namespace Rain
{
    public class MagicBoxVM : BaseVM
    {
        private bool _boxOpen;
        public bool BoxOpen { get { return _boxOpen; } set { Set(ref _boxOpen, value); } }
        private string _content;
        public string Content { get { return _content; } set { Set(ref _content, value); } }
        private ImageSource _iconImage;
        public ImageSource IconImage { get { return _iconImage; } set { Set(ref _iconImage, value); } }
        private bool _showContent;
        public bool ShowContent { get { return _showContent; } set { Set(ref _showContent, value); } }
    }
}
