using System;
using System.Windows;
using System.Windows.Threading;

namespace RainClassroom
{
    /// <summary>
    /// Message box over the slide area (App sets its bounds).
    /// </summary>
    public partial class MessageWin : Window
    {
        private DispatcherTimer closeTimer = new DispatcherTimer();

        public MessageWin()
        {
            InitializeComponent();
            closeTimer.Tick += (s, e) =>
            {
                closeTimer.Stop();
                Hide();
            };
        }

        /// <summary>
        /// Shows msg without taking the focus (App.MessageWinActive does that); the button only
        /// with showOK (btnText, else "OK"). With closeCountDown &gt; 0 the window hides itself
        /// after that many milliseconds.
        /// </summary>
        public void SetMessage(string msg, string btnText, bool showOK, int closeCountDown)
        {
            closeTimer.Stop();
            content.SetContent(msg, btnText, showOK);
            Show();
            if (closeCountDown > 0)
            {
                closeTimer.Interval = TimeSpan.FromMilliseconds(closeCountDown);
                closeTimer.Start();
            }
        }
    }
}
