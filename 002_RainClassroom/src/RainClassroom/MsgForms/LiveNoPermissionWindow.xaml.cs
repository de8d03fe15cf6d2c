using System.Threading.Tasks;
using System.Windows;

namespace RainClassroom.MsgForms
{
    /// <summary>
    /// Tells the teacher why the server refused the live broadcast.
    /// </summary>
    public partial class LiveNoPermissionWindow : Window
    {
        public LiveNoPermissionWindow()
        {
            InitializeComponent();
            okBtn.Content = RainData.Properties.Resources.String_GENERAL_OK;
        }

        /// <summary>
        /// Shows the message; the task ends when the window is closed.
        /// </summary>
        public static Task Show(string message)
        {
            var closed = new TaskCompletionSource<bool>();
            var wnd = new LiveNoPermissionWindow();
            wnd.msgText.Text = message;
            wnd.Closed += (s, e) => closed.TrySetResult(true);
            wnd.Show();
            return closed.Task;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
