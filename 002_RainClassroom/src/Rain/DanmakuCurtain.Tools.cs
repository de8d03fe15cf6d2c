using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Rain.Definations;
using static RainClassroom.Globals;

namespace Rain
{
    /// <summary>
    /// The magic box (the app button and its tool box) and its tools: the laser pointer, the
    /// magnifier and the spotlight (panel R3Grid), and screenshots sent to the class, either a cut
    /// of the screen or the pie chart or danmaku shown.
    /// </summary>
    public partial class DanmakuCurtain
    {
        private const string SCREENSHOTAPI = "/api/lesson/screenshot";

        private bool _magicBoxMoved;
        private bool _laserOn;

        /// <summary>
        /// A click closes the box or the popup opened from it, or opens the box when none is
        /// open; the release that ends a drag is no click.
        /// </summary>
        private void AppBox_Click(object sender, RoutedEventArgs e)
        {
            if (!_magicBoxMoved)
            {
                bool open = !MCBVM.BoxOpen && !DSVM.DanmuSetOpen && !SLVM.StartLiveOpen && !LSVM.LiveSetOpen;
                CloseBoxPopups();
                MCBVM.BoxOpen = open;
            }
        }

        private void CloseBoxPopups()
        {
            MCBVM.BoxOpen = DSVM.DanmuSetOpen = SLVM.StartLiveOpen = LSVM.LiveSetOpen = false;
        }

        private void MagicBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDPos = e.GetPosition(mCanvas);
            _magicBoxMoved = false;
            AppBVM.MouseCapture = true;
        }

        /// <summary>
        /// Past the system's drag distance the button follows the mouse, kept inside the canvas,
        /// and the popups placed beside it close.
        /// </summary>
        private void MagicBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (!AppBVM.MouseCapture || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point p = e.GetPosition(mCanvas);
            Vector d = p - mouseDPos;
            if (!_magicBoxMoved && Math.Abs(d.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(d.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            _magicBoxMoved = true;
            CloseBoxPopups();
            Canvas.SetLeft(appBtn, Math.Max(0, Math.Min(CVM.WidthScale - appBtn.ActualWidth, Canvas.GetLeft(appBtn) + d.X)));
            Canvas.SetTop(appBtn, Math.Max(0, Math.Min(CVM.HeightScale - appBtn.ActualHeight, Canvas.GetTop(appBtn) + d.Y)));
            mouseDPos = p;
        }

        private void MagicBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppBVM.MouseCapture = false;
        }

        /// <summary>
        /// The box and the tool panel close first; DelayMaskTimer_Tick starts the tool once they
        /// are gone from the screen.
        /// </summary>
        private void StartDelayMask(int type)
        {
            MCBVM.BoxOpen = false;
            R3Grid.Visibility = Visibility.Collapsed;
            delayMaskType = type;
            delayMaskTimer.Start();
        }

        private void ScreenSBtn_Click(object sender, RoutedEventArgs e)
        {
            StartDelayMask(1);
        }

        private void Magnify_Click(object sender, RoutedEventArgs e)
        {
            StartDelayMask(2);
        }

        private void Spotlight_Click(object sender, RoutedEventArgs e)
        {
            StartDelayMask(3);
        }

        private void LaserBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            R3Grid.Visibility = Visibility.Visible;
        }

        private void Laser_Click(object sender, RoutedEventArgs e)
        {
            if (_laserOn)
            {
                HideLaser();
            }
            else
            {
                ShowLaser();
            }
            _laserOn = !_laserOn;
        }

        /// <summary>
        /// Closing the panel also puts the system's pointer back.
        /// </summary>
        private void R3Close_Click(object sender, RoutedEventArgs e)
        {
            if (_laserOn)
            {
                HideLaser();
                _laserOn = false;
            }
            R3Grid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sends the panel shown (the pie chart or the danmaku) as a picture; its button stays off
        /// until the panel is shown again.
        /// </summary>
        private void SendScreenShot_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement grid = VisibleElement as FrameworkElement;
            if (grid == null)
            {
                return;
            }
            ((UIElement)sender).IsEnabled = false;
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)grid.ActualWidth, (int)grid.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(grid);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rtb));
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                SendScreenShot(ms.ToArray());
            }
        }

        /// <summary>
        /// The cut is kept in curBitmap and its size offered for the next one.
        /// </summary>
        private void OnScreenCaputred(object sender, ScreenCaputredEventArgs e)
        {
            curBitmap?.Dispose();
            curBitmap = e.Bitmap;
            lastSize = new Size(curBitmap.Width, curBitmap.Height);
            using (MemoryStream ms = new MemoryStream())
            {
                curBitmap.Save(ms, ImageFormat.Png);
                SendScreenShot(ms.ToArray());
            }
        }

        private void OnScreenCaputreCancelled(object sender, EventArgs e)
        {
            ActiveSlideShowWnd();
        }

        /// <summary>
        /// Posts the PNG to the lesson off the UI thread; the send dialog shows sending, then
        /// success or failure, and closes itself.
        /// </summary>
        private void SendScreenShot(byte[] png)
        {
            SCVM.StatusClear();
            SCVM.SendingText = LHO.GetMsgLableValue("sending", true);
            SCVM.SendingTip = LHO.GetMsgLableValue("sendsuccesstip1", true);
            SCVM.SendingVisible = true;
            ShowConfirm();
            RainClassroom.RainUser user = ThisAddIn.ActiveUser;
            long lessonID = ThisAddIn.ActiveLesson.ID;
            new Thread(() =>
            {
                bool ok = false;
                try
                {
                    Rain.Data.CallRet postRet = RainClassroom.Utils.PostJSON(SCREENSHOTAPI, new
                    {
                        user.UserID,
                        user.Auth,
                        Version = "1.6",
                        ResourcesManager.CurrentUsedCultureName,
                        LessonID = lessonID,
                        Image = Convert.ToBase64String(png)
                    });
                    if (postRet.OK)
                    {
                        Rain.Data.RainRet ret = new Rain.Data.RainRet();
                        JsonConvert.PopulateObject(postRet.Response, ret);
                        ok = ret.OK;
                    }
                }
                catch (Exception ex)
                {
                    ThisAddIn.log("SendScreenShot " + ex.Message, LogLevel.ERROR);
                }
                Dispatcher.Invoke(new Action(() =>
                {
                    SCVM.StatusClear();
                    if (ok)
                    {
                        SCVM.SuccessVisible = true;
                    }
                    else
                    {
                        SCVM.FailedVisible = true;
                    }
                    ShowConfirm();
                    popupTimer.Start();
                }));
            }) { IsBackground = true }.Start();
        }
    }
}
