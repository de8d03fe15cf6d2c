using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RainClassroom
{
    /// <summary>
    /// Network state banner of MsgNetWin. Its button calls ClickAction (reconnect); the close
    /// button, or the end of the countdown, hides the window.
    /// </summary>
    public partial class MessageNet : UserControl
    {
        public static Action<object> ClickAction;

        private DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private string closeText;
        private int secCount;

        public MessageNet()
        {
            InitializeComponent();
            timer.Tick += (s, e) =>
            {
                if (--secCount <= 0)
                {
                    HideWindow();
                }
                else
                {
                    ShowCloseText();
                }
            };
        }

        /// <summary>
        /// An empty text hides its button. With secCount &gt; 0 the close button counts down the
        /// seconds left.
        /// </summary>
        internal void SetMessage(string msg, string btnTxt, string closeText, int secCount)
        {
            timer.Stop();
            msgText.Text = msg;
            actionBtn.Content = btnTxt;
            actionBtn.Visibility = string.IsNullOrEmpty(btnTxt) ? Visibility.Collapsed : Visibility.Visible;
            this.closeText = closeText;
            this.secCount = secCount;
            closeBtn.Visibility = string.IsNullOrEmpty(closeText) && secCount <= 0 ? Visibility.Collapsed : Visibility.Visible;
            ShowCloseText();
            if (secCount > 0)
            {
                timer.Start();
            }
        }

        private void ShowCloseText()
        {
            closeBtn.Content = secCount > 0 ? string.Format("{0}({1})", closeText, secCount) : closeText;
        }

        private void HideWindow()
        {
            timer.Stop();
            Window.GetWindow(this)?.Hide();
        }

        private void ActionBtn_Click(object sender, RoutedEventArgs e)
        {
            timer.Stop();
            ClickAction?.Invoke(this);
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            HideWindow();
        }
    }
}
