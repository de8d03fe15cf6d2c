/*
 * Code-behind for the tray popup. It reads shared application state from Globals.ThisAddIn (the
 * user, the lesson and the language helper) and sends its button actions back there. The owner
 * pushes the connection and potCheck states in through SetConnState and SetPotState, and the
 * avatar through RefreshUserInfo. Sign-in state and labels are read again on construction and on
 * every SetLang call, and the lesson item is also read again each time the popup becomes visible.
 * Buttons that act close the popup through the tray icon before acting.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Rain;

namespace RainClassroom
{
    /// <summary>
    /// The tray popup: user, lesson, server connection, pen board state, language and quit.
    /// </summary>
    public partial class MenuPopup : UserControl
    {
        public MenuPopup()
        {
            InitializeComponent();
            // Labels come from the application's language helper, so Globals.ThisAddIn must be
            // ready before the popup is built.
            SetLang();
            updateLoginBtn(Globals.ThisAddIn.ActiveUser);
            SwitchLessonBtn();
        }

        /// <summary>
        /// A null isChecked changes only whether the box can be used and leaves its check mark as
        /// it is. SetPotState follows the same rule for potCheck.
        /// </summary>
        public void SetConnState(bool isEnabled, bool? isChecked)
        {
            connCheck.IsEnabled = isEnabled;
            if (isChecked.HasValue)
            {
                connCheck.IsChecked = isChecked.Value;
            }
        }

        public void SetPotState(bool isEnabled, bool? isChecked)
        {
            potCheck.IsEnabled = isEnabled;
            if (isChecked.HasValue)
            {
                potCheck.IsChecked = isChecked.Value;
            }
        }

        public void SetLang()
        {
            LanguageHelper lang = Globals.ThisAddIn.LanguageHelperObj;
            loginBtn.Content = lang.GetMsgLableValue("menu_logout");
            lessonBtn.Content = lang.GetMsgLableValue("menu_endlesson");
            connCheck.Content = lang.GetMsgLableValue("menu_connect");
            potCheck.Content = lang.GetMsgLableValue("menu_pot");
            exitBtn.Content = lang.GetMsgLableValue("menu_exit");
            // Only two choices: any culture other than ResourcesManager.LANGUAGE_CONFIGVALUE_ZH_CN
            // checks the English radio.
            zhRadio.IsChecked = lang.SelectedLanguage.CultureName == ResourcesManager.LANGUAGE_CONFIGVALUE_ZH_CN;
            enRadio.IsChecked = !zhRadio.IsChecked;
            // Called again here so the not-signed-in text is also redrawn in the new language.
            updateLoginBtn(Globals.ThisAddIn.ActiveUser);
        }

        /// <summary>
        /// Shows the user's name and the sign-out button while signed in.
        /// </summary>
        public void updateLoginBtn(RainUser user)
        {
            // A null user counts as signed out, and so does a user whose IsLogined is false.
            bool logined = user != null && user.IsLogined;
            nameText.Text = logined ? user.Name : Globals.ThisAddIn.LanguageHelperObj.GetMsgLableValue("menu_notlogin");
            loginBtn.Visibility = logined ? Visibility.Visible : Visibility.Collapsed;
            if (!logined)
            {
                // The avatar is cleared only on sign-out. A signed-in user's avatar is set
                // separately through RefreshUserInfo.
                avatarImg.Source = null;
            }
        }

        public void RefreshUserInfo(System.Drawing.Image avatar)
        {
            if (avatar == null)
            {
                avatarImg.Source = null;
                return;
            }
            // Converts the GDI+ image to a WPF image through PNG bytes in memory. The position is
            // rewound so decoding starts at the first byte. OnLoad makes EndInit read the whole
            // stream, so the stream can be disposed afterwards.
            using (MemoryStream ms = new MemoryStream())
            {
                avatar.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                avatarImg.Source = image;
            }
        }

        /// <summary>
        /// The end-lesson item is enabled only while a lesson is active.
        /// </summary>
        public void SwitchLessonBtn()
        {
            lessonBtn.IsEnabled = Globals.ThisAddIn.ActiveLesson != null;
        }

        /// <summary>
        /// Reads the lesson state again each time the popup is shown, because a lesson can start or
        /// end while it is hidden.
        /// </summary>
        private void MenuPopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                SwitchLessonBtn();
            }
        }

        private void ClosePopup()
        {
            // When notifyIcon is null, nothing is closed and the caller goes on.
            Globals.ThisAddIn.notifyIcon?.CloseTrayPopup();
        }

        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
            Globals.ThisAddIn.LogoutOps();
        }

        private void LessonBtn_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
            App app = Globals.ThisAddIn;
            // Does nothing without an active lesson or while signed out. The server host comes
            // from Rain.Conf.Config.
            if (app.ActiveLesson != null && app.IsLogin)
            {
                app.EndLesson(false, app.ActiveUser.UserID, app.ActiveUser.Auth, app.ActiveLesson.ID, Rain.Conf.Config.SERVER_HOST);
            }
        }

        /// <summary>
        /// Checking reconnects as a click on the network banner does; unchecking closes the
        /// connection.
        /// </summary>
        private void ConnCheck_Click(object sender, RoutedEventArgs e)
        {
            if (connCheck.IsChecked == true)
            {
                Globals.ThisAddIn.MsgNetWinClickAction?.Invoke(this);
            }
            else
            {
                Globals.ThisAddIn.CloseRemoteConnection();
            }
        }

        private void Lang_Click(object sender, RoutedEventArgs e)
        {
            // Each language radio's Tag holds its culture name; a Tag that is not a string throws
            // InvalidCastException.
            ResourcesManager.ChangeCulture((string)((FrameworkElement)sender).Tag);
        }

        private void ExitBtn_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
            App.DoShutdown();
        }
    }
}
