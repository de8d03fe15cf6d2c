using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Rain;
using Rain.Data;
using Rain.Definations;
using RainClassroom;

namespace RainWindows
{
    /// <summary>
    /// The pad shown when the slide show starts: the lesson's QR code and invite code for the
    /// students to join, and the button that starts the lesson or, once the presentation is known
    /// to the server, resumes it.
    /// </summary>
    public partial class RainPad : UserControl
    {
        private int _qrZoom;
        private bool _downloading;

        public ContainerVM CVM { get; private set; }
        public QRcodeVM QRCVM { get; private set; }
        public bool IsActive { get; set; }
        public int SlideShowWndHandle { get; set; }

        public RainPad()
        {
            InitializeComponent();
            CVM = new ContainerVM();
            root.DataContext = CVM;
            SetLange();
        }

        internal void SetLange()
        {
            startBtn.Content = RainData.Properties.Resources.String_RAINPAD_START;
            resumeBtn.Content = RainData.Properties.Resources.String_RAINPAD_RESUME;
            reconnectTb.Text = RainData.Properties.Resources.String_RAINPAD_RECONNECTED;
            retryBtn.Content = RainData.Properties.Resources.String_RAINPAD_RETRYUPLOAD;
            stopBtn.Content = RainData.Properties.Resources.String_RAINPAD_STOPUPLOAD;
        }

        /// <summary>
        /// Shows the QR code of the active lesson; a new url drops the image downloaded before.
        /// </summary>
        public void ChangeQRCode(string url, string inviteCode, string text)
        {
            QRCVM = Globals.ThisAddIn.ActiveLesson.QRCVM;
            qrPanel.DataContext = QRCVM;
            if (QRCVM.QRCodeURL != url)
            {
                QRCVM.QRCodeImage = null;
            }
            QRCVM.QRCodeURL = url;
            QRCVM.InviteCode = inviteCode;
            QRCVM.QRCodeText = text;
        }

        /// <summary>
        /// Downloads the QR code image on another thread, unless it is already shown or loading.
        /// </summary>
        public void DownloadAndShowQRCode()
        {
            QRcodeVM vm = QRCVM;
            if (vm == null || vm.QRCodeImage != null || string.IsNullOrEmpty(vm.QRCodeURL) || _downloading)
            {
                return;
            }

            _downloading = true;
            string url = vm.QRCodeURL;
            new Thread(() =>
            {
                try
                {
                    byte[] data = RainClassroom.Utils.DownloadData(url);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        BitmapImage img = new BitmapImage();
                        img.BeginInit();
                        img.CacheOption = BitmapCacheOption.OnLoad;
                        img.StreamSource = new MemoryStream(data);
                        img.EndInit();
                        if (vm.QRCodeURL == url)
                        {
                            vm.QRCodeImage = img;
                        }
                    }));
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Download QR code failed. " + ex.ToString(), LogLevel.ERROR);
                }
                finally
                {
                    _downloading = false;
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// qrcode 0 is the normal size, 1 and 2 enlarge the QR code.
        /// </summary>
        public void ZoomQRCode(int qrcode)
        {
            _qrZoom = qrcode;
            qrScale.ScaleX = qrScale.ScaleY = 1 + 0.5 * qrcode;
        }

        public void ZoomOut(bool zoomOut)
        {
            ZoomQRCode(zoomOut ? 0 : 1);
        }

        /// <summary>
        /// Scales the pad from its 1366x768 layout to the window size.
        /// </summary>
        public void AdjustComponent(double width, double height)
        {
            panelScale.ScaleX = panelScale.ScaleY = Math.Min(width / 1366d, height / 768d);
        }

        public void ResumeButton(bool isResuming)
        {
            resumeBtn.Visibility = isResuming ? Visibility.Visible : Visibility.Collapsed;
            startBtn.Visibility = isResuming ? Visibility.Collapsed : Visibility.Visible;
        }

        public void SelectDefaultButton()
        {
            (resumeBtn.Visibility == Visibility.Visible ? resumeBtn : startBtn).Focus();
        }

        /// <summary>
        /// true shows the QR code alone, enlarged, in the middle of a lesson; false resets the pad.
        /// </summary>
        public void SetPadState(bool qrOnly)
        {
            infoPanel.Visibility = qrOnly ? Visibility.Collapsed : Visibility.Visible;
            reconnectPanel.Visibility = Visibility.Collapsed;
            ZoomQRCode(qrOnly ? 2 : 0);
        }

        /// <summary>
        /// The connection is back: the teacher chooses to upload the slides again or to stop.
        /// </summary>
        public void ReconnectConfirm()
        {
            reconnectPanel.Visibility = Visibility.Visible;
            retryBtn.Focus();
        }

        public void SignIn(StudentInfo stu)
        {
            signInTb.Text = string.Format(RainData.Properties.Resources.String_RAINPAD_SIGNINFORMAT, stu.Name, Globals.ThisAddIn.Participations.Count);
        }

        /// <summary>
        /// Leaves the pad for the curtain over the slide show.
        /// </summary>
        public void LaunchPresentation()
        {
            IsActive = false;
            Globals.ThisAddIn.ShowDanmakuCurtain(true, false);
            Globals.ThisAddIn.SlideShowWndActivate(SlideShowWndHandle);
        }

        private void startBtn_Click(object sender, RoutedEventArgs e)
        {
            Globals.ThisAddIn.TryShowPresAsync();
        }

        private void resumeBtn_Click(object sender, RoutedEventArgs e)
        {
            LaunchPresentation();
        }

        private void retryBtn_Click(object sender, RoutedEventArgs e)
        {
            reconnectPanel.Visibility = Visibility.Collapsed;
            Globals.ThisAddIn.RetryUpload();
        }

        private void stopBtn_Click(object sender, RoutedEventArgs e)
        {
            reconnectPanel.Visibility = Visibility.Collapsed;
            Globals.ThisAddIn.StopUpload();
        }

        private void qrImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Globals.ThisAddIn.ShowQRCode(_qrZoom == 0 ? 1 : 0);
        }
    }
}
