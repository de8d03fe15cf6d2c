using System;
using System.Windows;
using System.Windows.Threading;

namespace RainClassroom
{
    /// <summary>
    /// Prompt banner at the top of the screen (App sets Top), e.g. for the live broadcast.
    /// </summary>
    public partial class MsgPromptWin : Window
    {
        private DispatcherTimer closeTimer = new DispatcherTimer();

        public MsgPromptWin()
        {
            InitializeComponent();
            closeTimer.Tick += (s, e) => CloseBtn_Click(null, null);
        }

        /// <summary>
        /// The button, which hides the prompt, reads closeText, else btnTxt; it is left out when
        /// both are empty. With secCount &gt; 0 the prompt hides itself after that many seconds.
        /// </summary>
        public void SetMessage(string msg, string btnTxt, string closeText, int secCount)
        {
            closeTimer.Stop();
            msgText.Text = msg;
            closeBtn.Content = string.IsNullOrEmpty(closeText) ? btnTxt : closeText;
            closeBtn.Visibility = string.IsNullOrEmpty(closeBtn.Content as string) ? Visibility.Collapsed : Visibility.Visible;
            Show();
            UpdateLayout();
            Left = (SystemParameters.PrimaryScreenWidth - ActualWidth) / 2;
            if (secCount > 0)
            {
                closeTimer.Interval = TimeSpan.FromSeconds(secCount);
                closeTimer.Start();
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            closeTimer.Stop();
            Hide();
        }
    }
}
