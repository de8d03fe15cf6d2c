/*
 * Code-behind for a window that shows one image through the ExpWndVM view model declared in its
 * XAML resources under the key "EWVM". Passing a null image keeps the previous one, and the window
 * maximizes once loaded.
 */
using Rain;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RainClassroom.Lordera
{
    /// <summary>
    /// ExpansionWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ExpansionWnd : Window
    {
        public ExpWndVM EWVM;
        public ExpansionWnd()
        {
            InitializeComponent();
            this.EWVM = this.Resources["EWVM"] as ExpWndVM;
        }
        public void SetExpImage(ImageSource imgSrc)
        {
            try
            {
                if(imgSrc != null)
                {
                    this.EWVM.ExpImageSource = imgSrc;
                }
            }
            catch
            { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
        }
    }
}
