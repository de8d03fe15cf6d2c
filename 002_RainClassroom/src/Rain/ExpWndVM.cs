using System.ComponentModel;
using System.Windows.Media;

namespace Rain
{
    /// <summary>
    /// View model of the expansion window: the slide image it shows.
    /// </summary>
    public class ExpWndVM : INotifyPropertyChanged
    {
        private ImageSource _expImageSource;

        public event PropertyChangedEventHandler PropertyChanged;

        public ImageSource ExpImageSource
        {
            get { return _expImageSource; }
            set
            {
                _expImageSource = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ExpImageSource)));
            }
        }
    }
}
