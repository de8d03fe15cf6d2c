/*
 * ClickAction is static, so it is shared by every instance, and it receives the clicked content as
 * its argument. SetContent fills the text and the button before the content is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RainClassroom
{
    /// <summary>
    /// The message box shown by MessageWin. A click on it or on its button calls ClickAction.
    /// </summary>
    public partial class MessageContent : UserControl
    {
        /// <summary>
        /// Static, so the last assignment applies to every instance; while it is null, clicks do
        /// nothing.
        /// </summary>
        public static Action<object> ClickAction;

        public MessageContent()
        {
            InitializeComponent();
        }

        internal void SetContent(string msg, string btnText, bool showOK)
        {
            msgText.Text = msg;
            // A null btnText falls back to the localized "ok" label.
            okBtn.Content = btnText ?? Globals.ThisAddIn.LanguageHelperObj.GetMsgLableValue("ok");
            okBtn.Visibility = showOK ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            ClickAction?.Invoke(this);
        }

        private void Content_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ClickAction?.Invoke(this);
        }
    }
}
