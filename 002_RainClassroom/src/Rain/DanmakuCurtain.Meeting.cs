/*
 * Runs the lesson's meeting from the overlay. BeginInteract fetches the meeting config from the
 * server, starts the engine and opens the preview settings. StartMeeting then swaps those for the
 * meeting window and joins the channel with the config's token. CloseMeeting tears the windows
 * down and calls EndMeeting only when an engine exists. StartMeeting dereferences _meetingConfig,
 * so BeginInteract must have succeeded first. Server messages go through SendMeeting, which logs
 * failures instead of throwing. Screen sharing picks a window from two mutually exclusive lists,
 * frames it with rectWindow and slides its toolbar away on a timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using Rain.Data;
using Rain.Live;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// The meeting (video conference) of the active lesson: start and end, what the classroom server is told, screen
    /// sharing and the meeting's confirmations on the overlay.
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        /// <summary>
        /// Gets the meeting settings of the lesson from the server, starts the engine and shows the preview before
        /// the meeting.
        /// </summary>
        private void BeginInteract()
        {
            // Without an active lesson nothing opens.
            if (Globals.ThisAddIn.ActiveLesson == null)
                return;
            MCBVM.BoxOpen = false;
            // Reset first so a config from an earlier attempt cannot pass the check below.
            _meetingConfig = null;
            try
            {
                var dat = new
                {
                    UserId = Globals.ThisAddIn.ActiveUser.UserID,
                    Auth = Globals.ThisAddIn.ActiveUser.Auth,
                    Version = "1.6",
                    Lang = ResourcesManager.CurrentUsedCultureName,
                    LessonId = Globals.ThisAddIn.ActiveLesson.ID
                };
                CallRet cr = RainClassroom.Utils.PostJSON("/api/lesson/live/meeting_config/", dat, 10000);
                if (cr.OK)
                {
                    JObject ret = JObject.Parse(cr.Response);
                    // The config is taken only when Status is 200 and Data is present; a missing
                    // Status casts to null and fails the comparison, leaving _meetingConfig null.
                    if ((int?)ret["Status"] == 200 && ret["Data"] != null)
                        _meetingConfig = ret["Data"].ToObject<MeetingConfig>();
                }
            }
            catch (Exception ex)
            {
                // A failed request or parse is only logged; the null config then leads to the
                // error toast below.
                Globals.ThisAddIn.log("Get meeting config failed. " + ex.ToString(), Definations.LogLevel.ERROR);
            }
            // The engine is initialised only when a config arrived, because || short-circuits.
            if (_meetingConfig == null || !InitRtcEngine(APPID))
            {
                ShowToastMessage(RainData.Properties.Resources.String_GENERAL_MSG_SERVERERROR, TimeSpan.FromSeconds(5));
                return;
            }
            AppBVM.AppBtnVisible = false;
            AppBVM.HideOptions = true;
            ShowPreviewSettingForm();
            // The preview camera starts in the user's saved video state, drawn into the preview
            // form's handle.
            PreSettingForm_OnVideoClick(Globals.ThisAddIn.ActiveUser.MM.VideoOn, preSettingForm.GetPreviewHandle());
        }

        /// <summary>
        /// Leaves the preview before the meeting for the meeting window and joins the channel. The server is told
        /// once the join succeeded (Events_OnJoinChannelSuccess) and answers with DoAfterIJoin.
        /// </summary>
        private void StartMeeting()
        {
            TryClosePreviewSetting();
            AppBVM.AppBtnVisible = true;
            AppBVM.HideOptions = false;
            ShowPreviewForm();
            uint uid;
            // The result of TryParse is ignored, so an IdentityId that is not a uint joins with
            // uid 0.
            UInt32.TryParse(Globals.ThisAddIn.ActiveLesson.IdentityId, out uid);
            StartLive(_meetingConfig.Token, _meetingConfig.ChannelId, uid, _meetingConfig.PrivateMapKey);
        }

        /// <summary>
        /// The server has taken this user into the meeting.
        /// </summary>
        public void DoAfterIJoin()
        {
            // _IJoin is set before SetMeetingState runs.
            _IJoin = true;
            SetMeetingState(true);
        }

        /// <summary>
        /// Closes every meeting window and ends the meeting if one was started.
        /// </summary>
        public void CloseMeeting(bool wait, bool requestServer, bool activeNTWin = false)
        {
            // The preview settings close even when no engine was created, for example when the
            // config request failed.
            TryClosePreviewSetting();
            // The other windows and EndMeeting are only reached once an engine exists.
            if (_rtcEngine != null)
            {
                TryCloseMeetingSetting();
                TryCloseMemForm();
                if (previewWin != null)
                {
                    // The preview is cleared before its window closes, and the field is nulled so
                    // later checks see no window.
                    ClearPreview();
                    previewWin.Close();
                    previewWin = null;
                }
                if (rectWindow != null)
                    rectWindow.Hide();
                // The arguments go to EndMeeting in a different order from this method's
                // parameters.
                EndMeeting(activeNTWin, wait, requestServer);
            }
        }

        /// <summary>
        /// Leaves the meeting's side windows (settings, all members, screen choice) for the meeting window.
        /// </summary>
        public void HideOtherMeetingWnd()
        {
            // Each side window closes through its own back or close handler, so state follows the
            // same path as the user's own click.
            if (meetingSettingForm != null)
                MeetingSettingForm_OnClose();
            if (memForm != null)
                MemForm_OnBackClick();
            // The cancel handler ignores its sender and arguments, so nulls are passed.
            if (selectwndGrid.Visibility == Visibility.Visible)
                ShareCancelBtn_Click(null, null);
        }

        private void TryClosePreviewSetting()
        {
            // Nulled after closing so a second call does nothing.
            if (preSettingForm != null)
            {
                preSettingForm.Close();
                preSettingForm = null;
            }
        }

        private void TryCloseMeetingSetting()
        {
            if (meetingSettingForm != null)
            {
                meetingSettingForm.Close();
                meetingSettingForm = null;
            }
        }

        /// <summary>
        /// After a language change: the meeting window's labels follow the meeting state.
        /// </summary>
        private void SetMeetingAudio()
        {
            // The parameterless overload only refreshes the meeting window from the saved audio
            // flag.
            if (previewWin != null)
                previewWin.SetLecturerAudio(Globals.ThisAddIn.ActiveUser.MM.AudioOn);
        }

        private void SetMeetingVideo()
        {
            if (previewWin != null)
                previewWin.SetLecturerVideo(Globals.ThisAddIn.ActiveUser.MM.VideoOn);
        }

        #region 服务器
        private void SendMeeting(object msg)
        {
            // A send failure is logged and swallowed so the meeting UI carries on.
            try
            {
                Globals.ThisAddIn.RainMessager.Send(msg);
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Send meeting message failed. " + ex.ToString(), Definations.LogLevel.ERROR);
            }
        }

        private void SendMeetingJoin()
        {
            var mm = Globals.ThisAddIn.ActiveUser.MM;
            // The join carries the user's current microphone and camera flags.
            SendMeeting(new { action = "meetingjoin", lessonid = Globals.ThisAddIn.ActiveLesson.ID, uid = Globals.ThisAddIn.ActiveLesson.IdentityId, audio = mm.AudioOn, video = mm.VideoOn });
        }

        private void SendMeetingAudio(bool state)
        {
            SendMeeting(new { action = "meetingaudio", lessonid = Globals.ThisAddIn.ActiveLesson.ID, uid = Globals.ThisAddIn.ActiveLesson.IdentityId, audio = state });
        }

        private void SendMeetingCamera(bool state)
        {
            SendMeeting(new { action = "meetingcamera", lessonid = Globals.ThisAddIn.ActiveLesson.ID, uid = Globals.ThisAddIn.ActiveLesson.IdentityId, video = state });
        }

        private void SendEndMeeting()
        {
            // The only sender here that checks for a missing lesson, since it also runs on close.
            if (Globals.ThisAddIn.ActiveLesson != null)
                SendMeeting(new { action = "closemeeting", lessonid = Globals.ThisAddIn.ActiveLesson.ID });
        }

        /// <summary>
        /// Turns off every student's microphone.
        /// </summary>
        private void InteractSilenceAll_Click(object sender, RoutedEventArgs e)
        {
            SendMeeting(new { action = "meetingsilenceall", lessonid = Globals.ThisAddIn.ActiveLesson.ID });
        }
        #endregion

        #region 会议工具
        private void InteractMute_Click(object sender, RoutedEventArgs e)
        {
            var mm = Globals.ThisAddIn.ActiveUser.MM;
            // The saved flag is toggled first, then applied through the one-argument overload,
            // then shown on the meeting window.
            mm.AudioOn = !mm.AudioOn;
            SetMeetingAudio(mm.AudioOn);
            SetMeetingAudio();
        }

        private void InteractEnableCamera_Click(object sender, RoutedEventArgs e)
        {
            var mm = Globals.ThisAddIn.ActiveUser.MM;
            mm.VideoOn = !mm.VideoOn;
            SetMeetingVideo(mm.VideoOn);
        }

        private void InteractShareScreen_Click(object sender, RoutedEventArgs e)
        {
            ShowScreenShareSelect();
        }

        private void MeetingSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            // The panel and meeting window are hidden before the settings open.
            meetingPanel.Visibility = Visibility.Collapsed;
            if (previewWin != null)
                previewWin.Hide();
            PreSettingForm_OnMeetingSettingClick();
        }

        private void EndMeetingBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            ShowToastWnd(RainData.Properties.Resources.meetingendtiptitle, RainData.Properties.Resources.meetingendtiptext, RainData.Properties.Resources.btntextend, RainData.Properties.Resources.btntextcancel);
        }

        /// <summary>
        /// Asks before the meeting ends, in the overlay's toast with its buttons shown: the OK button ends the
        /// meeting, the others only close the question.
        /// </summary>
        private void ShowToastWnd(string title, string text, string okText, string cancelText)
        {
            toastTbTop.Text = title;
            toastTb.Text = text;
            hideToastOKBtn.Content = okText;
            hideToastBottomBtn.Content = cancelText;
            // Both buttons are shown and the grid is made hit-testable so they can be clicked.
            hideToastOKBtn.Visibility = Visibility.Visible;
            hideToastBottomBtn.Visibility = Visibility.Visible;
            sendToastGrid.IsHitTestVisible = true;
            sendToastGrid.Visibility = Visibility.Visible;
            Globals.ThisAddIn.NTWinActivate(false);
        }

        private void HideToastWnd_Click(object sender, RoutedEventArgs e)
        {
            // Undoes ShowToastWnd: the buttons are collapsed and the grid stops taking clicks.
            toastTbTop.Text = "";
            hideToastOKBtn.Visibility = Visibility.Collapsed;
            hideToastBottomBtn.Visibility = Visibility.Collapsed;
            sendToastGrid.IsHitTestVisible = false;
            HideToastMessage();
        }

        private void HideToastWndOK_Click(object sender, RoutedEventArgs e)
        {
            HideToastWnd_Click(sender, e);
            // Closes without waiting, tells the server and activates the NT window.
            CloseMeeting(false, true, true);
        }
        #endregion

        #region 屏幕共享
        /// <summary>
        /// Shares the screen or window chosen in the lists, framed on the screen, and shows the sharing tools.
        /// </summary>
        private void ShareBtn_Click(object sender, RoutedEventArgs e)
        {
            // The lists are kept exclusive, so at most one has a selection.
            WinThumbInfo info = (screenList.SelectedItem ?? appList.SelectedItem) as WinThumbInfo;
            // Without a selection or an engine nothing changes.
            if (info == null || _rtcEngine == null)
                return;
            selectwndGrid.Visibility = Visibility.Collapsed;
            AppBVM.AppBtnVisible = true;
            AppBVM.HideOptions = false;
            // The sharing tools, frame and timer only appear when capture started; the slideshow
            // window is activated either way.
            if (_rtcEngine.StartScreenCapture(info.WndHandle, new RainRectangle(info.Rect.X, info.Rect.Y, info.Rect.Width, info.Rect.Height)))
            {
                Globals.ThisAddIn.ActiveUser.MM.ScreenShare = true;
                rectWindow.ShowRect(info.Rect);
                if (memForm != null)
                    memForm.SetToolPanelVisible(false);
                meetingGrid.Visibility = Visibility.Visible;
                shareToolAnimateTimer.Start();
            }
            ActiveSlideShowWnd();
        }

        // One window is shared: choosing in one list clears the other.
        private void ScreenList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a screen clears the app list, and the next handler does the reverse.
            if (screenList.SelectedItem != null) appList.SelectedItem = null;
        }

        private void APPList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (appList.SelectedItem != null) screenList.SelectedItem = null;
        }

        private void ShareCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            selectwndGrid.Visibility = Visibility.Collapsed;
            AppBVM.AppBtnVisible = true;
            AppBVM.HideOptions = false;
            ActiveSlideShowWnd();
        }

        private void ScreenShareEnd_Click(object sender, RoutedEventArgs e)
        {
            // The timer is stopped first so it cannot slide out tools that are being hidden.
            shareToolAnimateTimer.Stop();
            meetingGrid.Visibility = Visibility.Collapsed;
            Globals.ThisAddIn.ActiveUser.MM.ScreenShare = false;
            if (rectWindow != null)
                rectWindow.Hide();
            if (memForm != null)
                memForm.SetToolPanelVisible(true);
            // The engine may already be gone after CloseMeeting, so it is checked.
            if (_rtcEngine != null)
                _rtcEngine.StopScreenCapture();
        }

        /// <summary>
        /// The sharing tools slide up out of sight; pointing at their edge brings them back.
        /// </summary>
        private void AnimateShareToolOut()
        {
            // Moving up by the toolbox's own height puts it just out of sight.
            MTVM.TranslateY = -shareToolBox.ActualHeight;
        }

        private void AnimateSharetool_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Stopping the timer keeps a pending slide-out from firing while the pointer is over
            // the tools.
            shareToolAnimateTimer.Stop();
            MTVM.TranslateY = 0.0;
        }

        private void AnimateSharetool_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving restarts the countdown to slide the tools out again.
            shareToolAnimateTimer.Start();
        }
        #endregion
    }
}
