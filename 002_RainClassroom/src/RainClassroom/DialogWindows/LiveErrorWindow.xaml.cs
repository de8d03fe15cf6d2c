/*
 * Shows a failed live broadcast in a dialog: the given message, or the startliveerror resource
 * text when it is null or empty, and the error's name with its numeric value in parentheses; OK
 * closes it.
 */
using System.Windows;
using RainClassroom.Live;

namespace RainClassroom.DialogWindows
{
    /// <summary>
    /// Reports a failed or broken live broadcast with its error code.
    /// </summary>
    public partial class LiveErrorWindow : Window
    {
        public LiveErrorWindow(ErrorType error, string message)
        {
            InitializeComponent();
            okBtn.Content = RainData.Properties.Resources.String_GENERAL_OK;
            msgText.Text = string.IsNullOrEmpty(message) ? RainData.Properties.Resources.startliveerror : message;
            codeText.Text = $"{error} ({(int)error})";
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
