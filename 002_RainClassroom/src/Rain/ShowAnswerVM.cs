/*
 * View model for two display flags and a caption derived from one of them. Each setter raises
 * PropertyChanged only when the value really changes. ShowText has no field or setter of its own,
 * so changing ShowDetail announces both properties.
 */
namespace Rain
{
    using RainData.Properties;
    using System.ComponentModel;

    public class ShowAnswerVM : INotifyPropertyChanged
    {
        public bool ShowDetail
        {
            get
            {
                return showDetail;
            }
            set
            {
                if (value != showDetail) 
                {
                    showDetail = value;
                    // ShowText is computed from showDetail, so bound views must be told to re-read
                    // it here; otherwise they keep the old caption.
                    OnPropertyChanged(new PropertyChangedEventArgs("ShowDetail"));
                    OnPropertyChanged(new PropertyChangedEventArgs("ShowText"));
                }
            }
        }

        /// <summary>
        /// Whether the word cloud can be offered, i.e. there is text to count.
        /// </summary>
        public bool ShowWordle
        {
            get
            {
                return showWordle;
            }
            set
            {
                if (value != showWordle)
                {
                    showWordle = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ShowWordle"));
                }
            }
        }

        public string ShowText
        {
            get
            {
                // When true it returns Resources.showanswer, otherwise Resources.showcolumn.
                return showDetail ? Resources.showanswer : Resources.showcolumn;
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers the event is null, so raising it then does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion

        #region ShowAnswerVM ctor and private field

        /// <summary>
        /// Starts true, so ShowText first yields Resources.showanswer.
        /// </summary>
        private bool showDetail = true;
        private bool showWordle;

        public ShowAnswerVM()
        {
        }

        #endregion
    }
}
