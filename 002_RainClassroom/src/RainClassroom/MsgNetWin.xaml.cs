using System.Windows;

namespace RainClassroom
{
    /// <summary>
    /// Network state banner at the top of the screen (App sets Top).
    /// </summary>
    public partial class MsgNetWin : Window
    {
        public MsgNetWin()
        {
            InitializeComponent();
        }

        public void SetMessage(string msg, string btnTxt, string closeText, int secCount)
        {
            msgNet.SetMessage(msg, btnTxt, closeText, secCount);
            Show();
            UpdateLayout();
            Left = (SystemParameters.PrimaryScreenWidth - ActualWidth) / 2;
        }
    }
}
