using System.Windows.Controls;

namespace Rain.Controls.LoadingControl
{
    /// <summary>
    /// A turning ring shown while data loads.
    /// </summary>
    public partial class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            InitializeComponent();
        }
    }
}
