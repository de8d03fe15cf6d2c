/*
 * Handlers for the lesson's post events and the control's timers, keyboard navigation, and the
 * re-application of localized texts after a language change. Work from outside the UI thread goes
 * through Dispatcher.Invoke. Invoke is synchronous, so each caller waits until the UI update is
 * done. The DispatcherTimer ticks mostly stop their own timer and then hide, focus or open one
 * element, so each start acts once. The callbacks driven through Change are different: each one
 * first disables its own timer with Change(-1, -1), polls the server or computes an elapsed time,
 * then re-arms itself only while work remains. WPF arrow and Return keys are mapped onto the
 * Windows Forms keys. The Windows Forms overload then moves the selection in CurList, or moves
 * focus among the confirm and chart buttons.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Threading;
using WPFWin = System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Rain;
using Rain.Data;
using Rain.Conf;
using Rain.Lesson;
using RainClassroom.Lesson;
using RainClassroom.Problem;
using RainClassroom.Conf;
using static RainClassroom.Globals;
using RainWindows;
using RainUtils;
using RainForms;
using Microsoft.Win32;
using WPFListBox = System.Windows.Controls.ListBox;
using WPFDataGrid = System.Windows.Controls.DataGrid;
using WPFMenuItem = System.Windows.Controls.MenuItem;
using WPFForm = System.Windows.Controls.Control;
using WInput = System.Windows.Input;
using System.Windows.Forms;
using WindowsFormsKey = System.Windows.Forms.Keys;
using System.Dynamic;
using RainClassroom.Properties;
namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : System.Windows.Controls.UserControl, IWin
    {
        private void PM_HasAnyTextChanged(bool value)
        {
            // The bool argument is not used. The flag is read again from the active lesson's posts
            // inside the UI-thread call, so the view model gets the value current at that moment.
            Dispatcher.Invoke(new System.Action(() =>
            {
                SDVM.ShowWordle = ThisAddIn.ActiveLesson.PM.Posts.HasText;
            }));
        }

        private void PM_ShowProfileChanged(bool value)
        {
            // As with the text flag, the argument is ignored and ShowProfile is re-read on the UI
            // thread before it is copied into the view model.
            Dispatcher.Invoke(new System.Action(() =>
            {
                SDVM.ShowDetail = ThisAddIn.ActiveLesson.PM.Posts.ShowProfile;
            }));
        }

        private void PM_DataLoading()
        {
            // A toast still on screen is removed as soon as new data starts loading.
            Dispatcher.Invoke(new System.Action(() =>
            {
                HideToastMessage();
            }));
        }

        private void PM_VideoDownloadCompleted()
        {
            Dispatcher.Invoke(new System.Action(() =>
            {
                // A finished download stops the loading indicator, puts the play image over the
                // video and pauses playback, so the user has to press play to start it.
                PVM.ShowLoading = false;
                MCimage.Source = ImageUtils.BitmapToImageSource(RainClassroom.Properties.Resources.play);
                MCGrid.Visibility = Visibility.Visible;
                postME.Pause();
                mediaPlaying = false;
            }));
        }

        public void SetMagicBoxPos(bool always = true)
        {
            // With always set to false, the reset runs only while _magicBoxPosNeedInit is still
            // set. The flag is cleared at the end, so later calls with false do nothing.
            if (always || _magicBoxPosNeedInit)
            {
                // Every panel of the box is closed before the app button is placed, so it always
                // reappears in its collapsed state.
                AppBVM.AppBtnVisible = true;
                MCBVM.BoxOpen = false;
                DSVM.DanmuSetOpen = false;
                SLVM.StartLiveOpen = false;
                LSVM.LiveSetOpen = false;
                // The button is placed 68 units in from the right edge and centred vertically by
                // the same offset. With WidthScale 1920 and HeightScale 1080 it lands at left
                // 1852, top 506.
                Canvas.SetLeft(appBtn, CVM.WidthScale - 68);
                Canvas.SetTop(appBtn, (CVM.HeightScale - 68) / 2);
                mCanvas.Visibility = Visibility.Visible;
                _magicBoxPosNeedInit = false;
            }
        }
        public void PotShowStatus(bool ready)
        {
            // The view model and the add-in's pot state are both updated before any tip is shown,
            // so they agree even when no tip appears.
            BSVM.BoardChecked = ready;
            ThisAddIn.SetPotState(true, ready);
            if (ready)//显示dot信号正常
            {
                TipVM.TipText = RainData.Properties.Resources.boardswitchtip2;
            }
            else//显示dot无信号
            {
                TipVM.TipText = RainData.Properties.Resources.boardswitchtip1;
            }
            // When zoomed, the tip is shown as a toast. Otherwise the popup opens only while the
            // board grid is visible, has finished loading and shows its logo.
            if (BTVM.Zoomed)
            {
                ShowToast(TipVM.TipText, 2);
            }
            else if (boardGrid.Visibility == Visibility.Visible && !BSVM.BoardLoading && BSVM.BoardLogoShow)
            {
                statusPopup.IsOpen = true;
                // BoardTipTimer_Tick stops this timer and closes the popup again.
                boardStatusTimer.Start();
            }
        }

        public void ShowLaser()
        {
            // The cursor is shown first and then swapped to the image at ThisAddIn.CursorPath.
            // HideLaser undoes both steps in the same order.
            MouseCursor.Show(true);
            MouseCursor.ChageCursor(ThisAddIn.CursorPath);
        }

        public void HideLaser()
        {
            MouseCursor.Show(false);
            MouseCursor.DefaultCursor();
        }

        public void ShowSpotlight()
        {
            // These four methods only pass the call on to the spotlight and magnifier controls.
            // The same calls are also reached after a delay through DelayMaskTimer_Tick.
            spotlight.ShowSpotlight();
        }

        public void HideSpotlight()
        {
            spotlight.HideSpotlight();
        }

        public void ShowMagnifier()
        {
            magnifier.ShowMagnifier();
        }

        public void HideMagnifier()
        {
            magnifier.HideMagnifier();
        }

        public void SetLange()
        {
            // All of the refresh runs on the UI thread, because it writes to controls and view
            // models.
            Dispatcher.Invoke(new System.Action(() =>
            {
                // The language helper is switched first, so every text lookup below reads
                // resources in the new culture.
                LHO.SetLanguage(ThisAddIn.LanguageHelperObj.SelectedLanguage.CultureName);
                // Each TKey and PKey is assigned back to itself. This runs their setters again, so
                // whatever the setters derive from the key is rebuilt after the switch.
                for (int i = 0; i < menuItems.Count; i++)
                {
                    menuItems[i].TKey = menuItems[i].TKey;
                    menuItems[i].PKey = menuItems[i].PKey;
                }
                danmuSwitch.TKey = danmuSwitch.TKey;
                danmuSwitch.PKey = danmuSwitch.PKey;
                for (int i = 0; i < postToolItems.Count; i++)
                {
                    postToolItems[i].TKey = postToolItems[i].TKey;
                    postToolItems[i].PKey = postToolItems[i].PKey;
                }
                // The dictionary's values are reached by position through ElementAt, and each of
                // them gets the same self-assignment.
                for (int i = 0; i < pictextDic.Count; i++)
                {
                    pictextDic.ElementAt(i).Value.TKey = pictextDic.ElementAt(i).Value.TKey;
                    pictextDic.ElementAt(i).Value.PKey = pictextDic.ElementAt(i).Value.PKey;
                }
                for (int i = 0; i < subjToolItems.Count; i++)
                {
                    subjToolItems[i].TKey = subjToolItems[i].TKey;
                    subjToolItems[i].PKey = subjToolItems[i].PKey;
                }
                for (int i = 0; i < problemMenus.Count; i++)
                {
                    problemMenus[i].TKey = problemMenus[i].TKey;
                    problemMenus[i].PKey = problemMenus[i].PKey;
                }
                // Each timer's displayed Unit is set again from its UnitKey, for both timer
                // collections.
                for (int i = 0; i < probTimers.Count; i++)
                {
                    probTimers[i].Unit = probTimers[i].UnitKey;
                }
                for (int i = 0; i < sProbTimers.Count; i++)
                {
                    sProbTimers[i].Unit = sProbTimers[i].UnitKey;
                }
                // The live buttons depend on the live state. When live is on, VideoLiveBtn also
                // depends on FuncStatus.HDLive, which picks between the close-live and
                // turn-off-live texts.
                if (liveON)
                {
                    LiveBtn.Text = RainData.Properties.Resources.turnofflive;
                    VideoLiveBtn.Text = FuncStatus.HDLive ? RainData.Properties.Resources.closelive : RainData.Properties.Resources.turnofflive;
                    MinLiveBtn.Text = RainData.Properties.Resources.smallwindow;
                    MCBVM.Content = RainData.Properties.Resources.on_live;
                }
                else
                {
                    LiveBtn.Text = RainData.Properties.Resources.startonlive;
                    VideoLiveBtn.Text = RainData.Properties.Resources.livestreaming;
                }
                // This runs after the live block, so mute wins for MCBVM.Content. With live on and
                // mute on, the content ends as live_mute.
                if (liveMute)
                {
                    MuteBtn.Text = RainData.Properties.Resources.off_mute;
                    MCBVM.Content = RainData.Properties.Resources.live_mute;
                }
                else
                {
                    MuteBtn.Text = RainData.Properties.Resources.onmute;
                }
                if (whiteBoardOpen)
                {
                    WhiteBoardBtn.Text = RainData.Properties.Resources.offwhiteboards;
                }
                else
                {
                    WhiteBoardBtn.Text = RainData.Properties.Resources.whiteboards;
                }
                ScreenSBtn.Text = RainData.Properties.Resources.screensnap;
                LaserBtn.Text = RainData.Properties.Resources.laser;
                QRCodeBtn.Text = RainData.Properties.Resources.qrcode;
                RandomCallBtn.Text = RainData.Properties.Resources.rollcall;
                BeginLiveBtn.Text = RainData.Properties.Resources.livestart;
                BeginInteractBtn.Text = RainData.Properties.Resources.interactstart;
                InteractSettingBtn.Text = RainData.Properties.Resources.on_meeting;
                LiveSetBtn.Text = RainData.Properties.Resources.liveset;
                DanmuBtn.Text = RainData.Properties.Resources.boxdanmu;
                PostBtn.Text = RainData.Properties.Resources.boxpost;
                // Meeting audio and video texts are set only while a user is signed in.
                if (ThisAddIn.ActiveUser != null)
                {
                    SetMeetingAudio();
                    SetMeetingVideo();
                }
                // The live-notice tip replaces the normal app button tip only while live is on and
                // the notice has not yet been sent.
                if (liveON && !ThisAddIn.Notified)
                {
                    appTipLabel.Content = RainData.Properties.Resources.sendlivenotice;
                }
                else
                {
                    appTipLabel.Content = RainData.Properties.Resources.appbtntip;
                }
                // The order of the Chinese and English labels follows the selected culture.
                LangeReOrder(ThisAddIn.LanguageHelperObj.SelectedLanguage.CultureName);
                SettingBtn.Text = RainData.Properties.Resources.livesetting;
                NotifyBtn.Text = RainData.Properties.Resources.inform;
                SwitchBtn.Text = RainData.Properties.Resources.Switch;
                // The texts that the XAML reads once follow the new language too.
                foreach (string key in new[] { "SendText", "PrevText", "NextText" })
                {
                    ((System.Windows.Data.ObjectDataProvider)Resources[key]).Refresh();
                }
                endmeetingBtn.Content = RainData.Properties.Resources.meetingendtiptitle;
                meetingSettingBtn.Content = RainData.Properties.Resources.livesetting;
                shareEndBtn.Content = collectBtn.Content = RainData.Properties.Resources.btntextend;
                shareOkBtn.Content = BackBtn.Content = RainData.Properties.Resources.String_GENERAL_OK;
                shareCancelBtn.Content = RainData.Properties.Resources.btntextcancel;
                ReadyBtn.Content = RainData.Properties.Resources.rollcall;
                TaVM.BackImage = ImageUtils.BitmapToImageSource(RainData.Properties.Resources.live_loading_ks);
                // A GroupID of zero or less is given the localized individual name instead of a
                // group name.
                if (single.GroupID <= 0)
                {
                    single.GroupName = RainData.Properties.Resources.individual;
                }
            }));
        }

        private void LangeReOrder(string culname)
        {
            // Only these four culture names change the labels. Any other culture leaves their
            // visibility as it was.
            if (culname == "zh-Hans" || culname == "zh-CN")
            {
                enLabel.Visibility = Visibility.Collapsed;
                chLabel.Visibility = Visibility.Visible;
            }
            else if (culname == "en-US" || culname == "en")
            {
                chLabel.Visibility = Visibility.Collapsed;
                enLabel.Visibility = Visibility.Visible;
            }
        }

        private void PopupTimer_Tick(object sender, EventArgs e)
        {
            // secCount counts down once per tick, and the confirm grid closes on the tick that
            // finds it at 1. Starting from 3, the ticks show 2, then 1, then close. After closing,
            // secCount is stored back as 2.
            if (secCount == 1)
            {
                popupTimer.Stop();
                sendCGrid.Visibility = Visibility.Collapsed;
                secCount = 2;
            }
            else
            {
                secCount--;
                SCVM.SecondCount = secCount;
            }
        }

        private void ToastTimer_Tick(object sender, EventArgs e)
        {
            // A one-shot timer: the first tick stops it and hides the toast.
            toastTimer.Stop();
            sendToastGrid.Visibility = Visibility.Collapsed;
        }

        private void DelayScrollTimer_Tick(object sender, EventArgs e)
        {
            // A delayed scroll brings the current selection into view. It acts only when CurList
            // is a WPF ListBox with an index inside its items.
            delayScrollTimer.Stop();
            if (CurList != null)
            {
                var cur = CurList as WPFListBox;
                if (cur != null && cur.SelectedIndex >= 0 && cur.SelectedIndex < cur.Items.Count)
                {
                    cur.ScrollIntoView(cur.Items[cur.SelectedIndex]);
                }
            }
        }

        private void LaserTipTimer_Tick(object sender, EventArgs e)
        {
            // The laser tip is hidden once, on the first tick.
            laserTipTimer.Stop();
            tipGrid.Visibility = Visibility.Collapsed;
        }

        private void BtnEnableTimer_Tick(object sender, EventArgs e)
        {
            // The send controls are enabled again after the delay. Both dictionaries must hold the
            // "toolsendtoall" key, or the indexer throws.
            BtnEnableTimer.Stop();
            ptVM.SendEnable = true;
            postToolDics["toolsendtoall"].IsEnabled = true;
            subjToolDics["toolsendtoall"].IsEnabled = true;
        }

        private void RollCallTimer_Tick(object sender, EventArgs e)
        {
            RollCallTimer.Stop();
            // The roll call button is enabled only if it is still disabled. The tip is shown then,
            // and RollCallTipTimer_Tick hides it later.
            if (!rollBtn.IsEnabled)
            {
                rollBtn.IsEnabled = true;
                RCTipGrid.Visibility = Visibility.Visible;
                RollCallTipTimer.Start();
            }
        }

        private void RollCallTipTimer_Tick(object sender, EventArgs e)
        {
            RollCallTipTimer.Stop();
            RCTipGrid.Visibility = Visibility.Collapsed;
        }

        private void DelayMaskTimer_Tick(object sender, EventArgs e)
        {
            delayMaskTimer.Stop();
            // delayMaskType selects the delayed action: 1 starts a screen capture with IVAL and
            // lastSize, 2 shows the magnifier and 3 the spotlight. Any other value does nothing.
            switch (delayMaskType)
            {
                case 1:
                    screenCaputre.StartCaputre(IVAL, lastSize);
                    break;
                case 2:
                    magnifier.ShowMagnifier();
                    break;
                case 3:
                    spotlight.ShowSpotlight();
                    break;
                default:
                    break;
            }
        }

        private void DelayFocusTimer_Tick(object sender, EventArgs e)
        {
            delayFocusTimer.Stop();
            // Moving focus on a later tick lets the cancel button take focus after its panel has
            // been shown.
            sendCancelBtn.Focus();
        }

        private void InkSyncTimer_Tick(object sender, EventArgs e)
        {
            inkSyncTimer.Stop();
            // The page id is read from the current page's Tag. A null Tag converts to 0, and a
            // non-numeric Tag makes Convert.ToInt32 throw.
            int pid = Convert.ToInt32(curPage.Tag);
            SendBoardNav(pid);
        }

        private void BoardTipTimer_Tick(object sender, EventArgs e)
        {
            boardStatusTimer.Stop();
            statusPopup.IsOpen = false;
        }

        private void PostVideoTimer_Tick(object sender, EventArgs e)
        {
            // The slider is not moved while its thumb is being dragged, so the user's drag is not
            // overwritten by the playback position.
            if (!videoThumbDragging)
            {
                try
                {
                    timelineSlider.Value = postME.Position.TotalSeconds;
                    TimeSpan pos = TimeSpan.FromSeconds(timelineSlider.Value);
                    // Only the minutes and seconds parts are shown. At 3725 seconds the label
                    // reads "02:05" and the hour is dropped.
                    curPosLabel.Content = String.Format("{0:D2}:{1:D2}",
                                    pos.Minutes,
                                    pos.Seconds);
                }
                catch (Exception ex)
                {
                    // A failure reading the media position is logged and the tick carries on. The
                    // timer keeps running.
                    ThisAddIn.log(ex.Message, Definations.LogLevel.ERROR);
                }
            }
        }

        private void ColPieDelayTimer_Tick(object sender, EventArgs e)
        {
            colPieDelayTimer.Stop();
            // The chart is filled from the paper quiz result manager's collection and summary
            // after the delay.
            colpieChart.ShowData(ThisAddIn.ActiveLesson.PCRM.ColCollection, ThisAddIn.ActiveLesson.PCRM.Sumary);
        }

        private void EmojiTimer_Tick(object sender, EventArgs e)
        {
            // Each emoji has its own timer whose Tag holds that emoji's code as a boxed int. The
            // first entry with that code is removed and only then is the timer stopped.
            var timer = sender as DispatcherTimer;
            int code = (int)timer.Tag;
            for (int i = 0; i < EmojiCo.Count; i++)
            {
                if (EmojiCo[i].EmojiCode == code)
                {
                    EmojiCo.RemoveAt(i);
                    timer.Stop();
                    // The emoji grid is hidden once the last emoji has been removed.
                    if (EmojiCo.Count == 0)
                    {
                        emojiGrid.Visibility = Visibility.Collapsed;
                    }
                    break;
                }
            }
        }

        private void ShareScreenDelayTimer_Tick(object sender, EventArgs e)
        {
            // After the delay the screen-share selector is shown. The preview window shows itself
            // only if it is not already visible.
            shareScreenDelayTimer.Stop();
            ShowScreenShareSelect();
            previewWin.SetSelfVisible();
            if (!previewWin.Visible)
            {
                previewWin.Show();
            }
        }

        private void ShareToolAnimateTimer_Tick(object sender, EventArgs e)
        {
            shareToolAnimateTimer.Stop();
            // The delay runs once and then starts the share tool's exit animation.
            AnimateShareToolOut();
        }

        private void TooltipTimer_Tick(object sender, EventArgs e)
        {
            toolTipTimer.Stop();
            // popUpLeft decides which of the two app popups the delay closes.
            if (popUpLeft)
            {
                appLeftPopup.IsOpen = false;
            }
            else
            {
                appRightPopup.IsOpen = false;
            }
        }

        private void DoubtsUpdate_Tick(object sender)
        {
            try
            {
                // The timer is disabled before the blocking request, so a slow server reply cannot
                // overlap with the next tick.
                doubtsUpdateTimer.Change(-1, -1);
                if (ThisAddIn.ActivePres != null)
                {
                    RainClassroom.RainUser user = ThisAddIn.ActiveUser;
                    // The request carries the user's id and auth, the current culture and the
                    // presentation id. The version is a fixed literal.
                    CallRet postRet = RainClassroom.Utils.PostJSON("/api/show_teacher_ppt", new
                    {
                        userid = user.UserID,
                        auth = user.Auth,
                        version = "1.6",
                        lang = ResourcesManager.CurrentUsedCultureName,
                        preid = ThisAddIn.ActivePres.PresentationID
                    });
                    if (postRet.OK)
                    {
                        // The response is parsed on the UI thread. A parse failure is swallowed
                        // there, and the timer is still re-armed below.
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            try
                            {
                                Rain.Lesson.PresentationInfoRet pirRet = new Rain.Lesson.PresentationInfoRet();
                                JsonConvert.PopulateObject(postRet.Response, pirRet);
                                if (pirRet.OK)
                                {
                                    if (pirRet.LessonSlides != null)
                                    {
                                        // This inner Invoke is already on the UI thread, so it
                                        // runs at once rather than queuing.
                                        this.Dispatcher.Invoke(new System.Action(() =>
                                        {
                                            for (int i = 0; i < pirRet.LessonSlides.Count; i++)
                                            {
                                                // Each returned slide updates the doubt count of the
                                                // first local slide with the same id. Returned ids
                                                // with no matching slide are skipped.
                                                for (int j = 0; j < slides.Count; j++)
                                                {
                                                    if (slides[j].SlideID == pirRet.LessonSlides[i].ID)
                                                    {
                                                        slides[j].Doubt_Count = pirRet.LessonSlides[i].Doubt_Count;
                                                        break;
                                                    }
                                                }
                                            }
                                        }));
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }));
                    }
                    // Polling resumes every 3 seconds whether or not the request succeeded. It
                    // stays stopped if there is no presentation or if anything above throws.
                    doubtsUpdateTimer.Change(3000, 3000);
                }
            }
            catch
            {
            }
        }

        private void QuizListTimer_Tick(object state)
        {
            try
            {
                // Runs on a timer thread and writes CDTime straight into the user's lists. Paper
                // items and collected items keep their last value.
                for (int i = 0; i < ThisAddIn.ActiveUser.PM.PathList.Count; i++)
                {
                    if (ThisAddIn.ActiveUser.PM.PathList[i].IsPaper ||
                        ThisAddIn.ActiveUser.PM.PathList[i].IsCollected)
                    {
                        continue;
                    }
                    TimeSpan delta = DateTime.Now - ThisAddIn.ActiveUser.PM.PathList[i].LocalPublishTime;
                    // An item whose local publish time is still in the future keeps its old
                    // CDTime.
                    if (delta.TotalMilliseconds > 0)
                    {
                        ThisAddIn.ActiveUser.PM.PathList[i].CDTime = GetFormatTimeString(delta);
                    }
                }
                // The paper quiz list follows the same rule. Any exception, such as a missing
                // user, ends the tick silently.
                for (int i = 0; i < ThisAddIn.ActiveUser.PM.PaperQuizList.Count; i++)
                {
                    if (ThisAddIn.ActiveUser.PM.PaperQuizList[i].IsPaper ||
                        ThisAddIn.ActiveUser.PM.PaperQuizList[i].IsCollected)
                    {
                        continue;
                    }
                    TimeSpan delta = DateTime.Now - ThisAddIn.ActiveUser.PM.PaperQuizList[i].LocalPublishTime;
                    if (delta.TotalMilliseconds > 0)
                    {
                        ThisAddIn.ActiveUser.PM.PaperQuizList[i].CDTime = GetFormatTimeString(delta);
                    }
                }
            }
            catch
            {
            }
        }

        private void PaperQuizTimer_Tick(object state)
        {
            try
            {
                // Until the quiz is collected, each tick writes the elapsed time since the local
                // publish time. The timer is started by PieChartUpdate_Tick.
                if (!PRVM.IsCollected)
                {
                    TimeSpan delta = DateTime.Now - PRVM.LocalPublishTime;
                    if (delta.TotalMilliseconds > 0)
                    {
                        PRVM.CDTime = GetFormatTimeString(delta);
                    }
                }
                else
                {
                    // Once the quiz is collected, the final duration is written and the timer
                    // disables itself.
                    TimeSpan delta = DateTime.Now - PRVM.LocalPublishTime;
                    PRVM.Duration = GetFormatDuration(delta);
                    paperQuizTimer.Change(-1, -1);
                }
            }
            catch
            {

            }
        }

        private void SynCountDown_Tick(object state)
        {
            try
            {
                // countTimerStarted tells ColChartUpdate_Tick that this countdown is already
                // running, so it does not start it again.
                if (!countTimerStarted)
                {
                    countTimerStarted = true;
                }
                // When SetTimeLimitContent returns true, the countdown disables itself and clears
                // the flag, so a later chart tick can start it again.
                if (SetTimeLimitContent())
                {
                    synCountDownTimer.Change(-1, -1);
                    countTimerStarted = false;
                }
            }
            catch
            {

            }
        }

        private void ColChartUpdate_Tick(object state)
        {
            try
            {
                // The timer is disabled first, and is re-armed only at the end if polling should
                // go on.
                colChartUpdateTimer.Change(-1, -1);
                // The tick runs on a pool thread, so the chart's visibility is read on the UI thread.
                Func<bool> chartShown = () => Dispatcher.Invoke(() => columnChartGrid.Visibility == Visibility.Visible);
                if (ThisAddIn.ActivePres != null && chartShown() && ProblemSlide != null && ProblemSlide.Problem != null)
                {
                    // If the problem is not a RainProblem, the cast yields null. The calls below
                    // then throw, and the outer catch ends the tick with the timer stopped.
                    var problem = ProblemSlide.Problem as RainProblem;

                    bool started = false;
                    started = SetTimeLimitContent();
                    // The countdown is started at most once. It is started only when the time
                    // limit content did not return true and no countdown is running.
                    if (!started && !countTimerStarted)
                    {
                        synCountDownTimer.Change(0, 500);
                    }
                    // The result request blocks this pool thread, not the UI thread.
                    problem.RM.GetProblemResult(problem.ProblemID.Value, ProblemSlide.Problem.Type);

                    // The checks are repeated after the request. Results are drawn only if the
                    // chart is still shown and the shown problem is still the one the results
                    // belong to.
                    if (chartShown() && ProblemSlide != null && ProblemSlide.Problem != null &&
                        ProblemSlide.Problem.ProblemID == problem.RM.ProblemID)
                    {
                        Dispatcher.Invoke(new System.Action(() =>
                        {
                            if (problem.RM.RetOK)
                            {
                                colChartLoading.Visibility = Visibility.Collapsed;
                            }
                            if (problem.RM.ShowAnswer)
                            {
                                colChart.DescriptVisible = Visibility.Visible;
                            }
                            else
                            {
                                colChart.DescriptVisible = Visibility.Collapsed;
                            }
                            colChart.CompareColumn = problem.RM.CompareCol;
                            colChart.BtnPanelVisible = ColVM.Zoomed;
                            colChart.ShowData(problem.RM.Collection, problem.RM.Sumary);
                        }));
                        // Polling continues every 3 seconds only while SetTimeLimitContent
                        // returned false and the last request did not get status 401.
                        if (!started && problem.RM.RequestStatus != 401)
                        {
                            colChartUpdateTimer.Change(3000, 3000);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void PieChartUpdate_Tick(object state)
        {
            try
            {
                // The timer is disabled first. An exception anywhere, including inside the
                // UI-thread block that Invoke passes back, leaves it stopped.
                pieChartUpdateTimer.Change(-1, -1);
                if (ThisAddIn.ActiveLesson != null)
                {
                    ThisAddIn.ActiveLesson.PCRM.GetQuizResult();
                    Dispatcher.Invoke(new System.Action(() =>
                    {
                        PRVM.HasResult = ThisAddIn.ActiveLesson.PCRM.HasScore;
                        PRVM.NoTurnin = ThisAddIn.ActiveLesson.PCRM.NoTurnin;
                        PRVM.IsCollected = ThisAddIn.ActiveLesson.PCRM.IsQuizFinished;
                        PRVM.Deadline = ThisAddIn.ActiveLesson.PCRM.Deadline; //添加截止时间 "yyyy-MM-dd HH:mm:ss"
                        PRVM.PublishTime = ThisAddIn.ActiveLesson.PCRM.PublishTime;
                        PRVM.LocalPublishTime = ThisAddIn.ActiveLesson.PCRM.LocalPublishTime;
                        PRVM.Failed = ThisAddIn.ActiveLesson.PCRM.Failed;
                        dataLoadPanel.Visibility = Visibility.Collapsed;
                        // An open quiz starts paperQuizTimer at once with a 500 ms period to tick
                        // its elapsed time.
                        if (!PRVM.IsCollected)
                        {
                            paperQuizTimer.Change(0, 500);
                        }
                        else
                        {
                            PRVM.CDTime = "";
                            // A collected quiz shows the span from publish time to deadline. Both
                            // strings must match this exact format, or ParseExact throws.
                            DateTime dl = DateTime.ParseExact(PRVM.Deadline, "yyyy-MM-dd HH:mm:ss", null);
                            DateTime pt = DateTime.ParseExact(PRVM.PublishTime, "yyyy-MM-dd HH:mm:ss", null);
                            TimeSpan delta = dl - pt;
                            PRVM.Duration = GetFormatDuration(delta);
                        }
                        pieChart.Data = ThisAddIn.ActiveLesson.PCRM.Collection;
                        collectBtn.IsEnabled = !ThisAddIn.ActiveLesson.PCRM.IsQuizFinished;
                        // The collect button takes focus only when it is enabled and no confirm
                        // grid is open. An open confirm grid is refreshed through ShowConfirm.
                        if (collectBtn.IsEnabled && sendCGrid.Visibility != Visibility.Visible)
                        {
                            collectBtn.Focus();
                        }
                        if (sendCGrid.Visibility == Visibility.Visible)
                        {
                            ShowConfirm();
                        }
                    }));
                    // Any request status other than -1 reactivates the add-in's message window on
                    // the add-in's dispatcher.
                    if (ThisAddIn.ActiveLesson.PCRM.RequestStatus != -1)
                    {
                        ThisAddIn.Dispatcher.Invoke(new System.Action(() => ThisAddIn.MessageWinActive()));
                    }
                    // Polling continues every 3 seconds while the quiz is unfinished and the
                    // request was not answered with status 401.
                    if (!ThisAddIn.ActiveLesson.PCRM.IsQuizFinished && ThisAddIn.ActiveLesson.PCRM.RequestStatus != 401)
                    {
                        pieChartUpdateTimer.Change(3000, 3000);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// With one hour or more, seconds are rounded into minutes. For example, 1:20:45 gives 1
        /// hour 21 minutes, and 1:59:30 gives 2 hours 0 minutes. Under one hour it shows minutes
        /// and seconds. Days are dropped.
        /// </summary>
        private string GetFormatDuration(TimeSpan delta)
        {
            string text = "";
            if (delta.Hours > 0)
            {
                int hours = delta.Hours;
                int min = delta.Minutes;
                if (delta.Seconds >= 30)
                {
                    min++;
                }
                // Rounding can push the minutes to 60, and they are then carried into the hour.
                if (min == 60)
                {
                    hours++;
                    min = 0;
                }
                text = string.Format("{0}{1}{2}{3}", hours, LHO.GetMsgLableValue("unit_hh", true), min, LHO.GetMsgLableValue("unit_mm", true));
            }
            else
            {
                // Under one hour, the seconds are kept as they are. A span of 0:05:07 gives 5
                // minutes and 7 seconds with the localized units.
                text = string.Format("{0}{1}{2}{3}", delta.Minutes, LHO.GetMsgLableValue("unit_mm", true), delta.Seconds, LHO.GetMsgLableValue("unit_ss", true));
            }
            return text;
        }

        private string GetFormatTimeString(TimeSpan delta)
        {
            // Each field is padded to two digits, and the hour appears only when the hours part is
            // nonzero. For example, 1:02:03 gives "01:02:03" and 0:04:09 gives "04:09". A span of
            // one day and 0:04:09 also gives "04:09", because the day does not count toward Hours.
            string text = "";

            if (delta.Hours > 0)
            {
                text = string.Format("{0:D2}:{1:D2}:{2:D2}", delta.Hours, delta.Minutes, delta.Seconds);
            }
            else
            {
                text = string.Format("{0:D2}:{1:D2}", delta.Minutes, delta.Seconds);
            }
            return text;
        }

        public bool ThumbnaiShown
        {
            get
            {
                // True exactly while the slide thumbnail grid is visible.
                return slidesGrid.Visibility == Visibility.Visible;
            }
        }

        public bool CanThumbnailAct()
        {
            // Thumbnail actions are allowed when no panel is visible, or when the visible panel is
            // the thumbnail grid itself.
            if (VisibleElement == null || VisibleElement == slidesGrid)
            {
                return true;
            }
            return false;
        }

        public bool CanActiveSlideWnd()
        {
            // Called from another thread, the method calls itself again on the UI thread. It
            // returns false if that call throws.
            if (Dispatcher.CheckAccess())
            {
                // The slide window may take focus when no panel is visible, or when the column
                // chart is shown zoomed.
                if (VisibleElement == null || (columnChartGrid.Visibility == Visibility.Visible && ColVM.Zoomed))
                {
                    return true;
                }
                return false;
            }
            else
            {
                bool ret = false;
                Dispatcher.Invoke(new System.Action(() =>
                {
                    try
                    {
                        ret = CanActiveSlideWnd();
                    }
                    catch
                    {
                    }
                }));
                return ret;
            }
        }

        private void HideUIExcept(UIElement grid)
        {
            // The QR code panel is closed first, whatever grid is kept.
            HideQRCodePanel();
            int idx = container.Children.IndexOf(grid);
            // Only children from index 1 up to three before the end are touched, so the first
            // child and the last two stay as they are. With 10 children, indices 1 to 7 are
            // checked. If grid is not a child, idx is -1 and every child in that range is hidden.
            for (int i = 1; i > 0 && i < container.Children.Count - 2; i++)
            {
                if (container.Children[i].Visibility != Visibility.Collapsed && i != idx)
                {
                    container.Children[i].Visibility = Visibility.Collapsed;
                    Grid ele = container.Children[i] as Grid;
                    // Each Grid that gets collapsed and carries a Tag sends a closed-mask message
                    // with that Tag, so the active lesson must exist at that point.
                    if (ele != null && ele.Tag != null)
                    {
                        RainClassroom.RainProtocol.WSSend_ClosedMask(ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID(), ele.Tag.ToString());
                    }
                }
            }
        }

        internal void ParentDoKeyDown(NTWin.PresenterDeviceType deviceType, System.Windows.Forms.Keys key)
        {
            // Hotkeys go to the parent only when it is an NTWin. The handled flag it sets is not
            // passed back.
            var parent = parentWin as NTWin;
            if (parent != null)
            {
                bool handled = false;
                parent.DoHotKeyCallBack(deviceType, key, ref handled);
            }
        }

        internal void ParentDoKeyDown(WInput.Key key)
        {
            var parent = parentWin as NTWin;
            if (parent != null)
            {
                bool handled = false;
                // DoKeyDown on the parent runs on the add-in's dispatcher thread. When the call
                // has to be sent there, an exception from it is swallowed.
                if (ThisAddIn.Dispatcher.CheckAccess())
                {
                    parent.DoKeyDown(key, WInput.Key.None, ref handled);
                }
                else
                {
                    ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                    {
                        try
                        {
                            parent.DoKeyDown(key, WInput.Key.None, ref handled);
                        }
                        catch
                        {
                        }
                    }));
                }
            }
        }

        internal void DoKeyDown(WindowsFormsKey key, ref bool handled)
        {
            // List mode applies when a panel is shown and a current list exists. Otherwise the
            // else branch moves focus among the confirm and chart buttons.
            if (!handled && VisibleElement != null && VisibleElement.Visibility != Visibility.Collapsed && CurList != null)
            {
                // The key must carry no modifier bits. A key combined with Shift, Ctrl or Alt is
                // ignored.
                if ((key & WindowsFormsKey.KeyCode) == key)
                {
                    if (key == WindowsFormsKey.Return)
                    {
                        DoEnter(ref handled);
                    }
                    else
                    {
                        switch (key)
                        {
                            case WindowsFormsKey.Down:
                            case WindowsFormsKey.Right:
                                // With the send confirmation open, Down and Right move focus to
                                // the cancel button instead of the list.
                                if (sendCGrid.Visibility == Visibility.Visible && confirmPanel.Visibility == Visibility.Visible)
                                {
                                    sendCancelBtn.Focus();
                                    handled = true;
                                    return;
                                }
                                else
                                {
                                    // On the last item, a list other than the menu stops there.
                                    // The menu wraps to index 0. With nothing selected (-1), the
                                    // first press selects index 0.
                                    if (CurList.SelectedIndex == CurList.Items.Count - 1 && CurList != menuList)
                                    {
                                        handled = true;
                                        return;
                                    }
                                    else
                                    {
                                        CurList.SelectedIndex = CurList.SelectedIndex < CurList.Items.Count - 1 ? CurList.SelectedIndex + 1 : 0;
                                        handled = true;
                                    }
                                }
                                break;
                            case WindowsFormsKey.Up:
                            case WindowsFormsKey.Left:
                                if (sendCGrid.Visibility == Visibility.Visible && confirmPanel.Visibility == Visibility.Visible)
                                {
                                    sendConfirmBtn.Focus();
                                    handled = true;
                                    return;
                                }
                                else
                                {
                                    // Up or Left on the first item of the danmu or post list moves
                                    // focus up to that list's wordle button.
                                    if (CurList.SelectedIndex == 0 && CurList == danmuList)
                                    {
                                        danmuWordleBtn.Focus();
                                        handled = true;
                                        return;
                                    }
                                    else if (CurList.SelectedIndex == 0 && CurList == postList)
                                    {
                                        postWordleBtn.Focus();
                                        handled = true;
                                        return;
                                    }
                                    else if (CurList.SelectedIndex == 0 && CurList != menuList)
                                    {
                                        handled = true;
                                        return;
                                    }
                                    else
                                    {
                                        if (CurList.SelectedIndex == 0 && (CurList == menuList || CurList == timerList))
                                        {
                                            CurList.SelectedIndex = CurList.Items.Count - 1;
                                        }
                                        else
                                        {
                                            // A step up from index 1, or from -1 when nothing is
                                            // selected, lands on 0. Index 5 becomes 4.
                                            CurList.SelectedIndex = (CurList.SelectedIndex > 1) ? (CurList.SelectedIndex - 1) : 0;
                                        }
                                        handled = true;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    WPFListBox list = CurList as WPFListBox;
                    // A selection change that was handled is scrolled into view, but only for WPF
                    // ListBox lists with a valid index.
                    if (handled && VisibleElement != null && VisibleElement.Visibility != Visibility.Collapsed && list != null && list.SelectedIndex >= 0 && list.SelectedIndex < list.Items.Count)
                    {
                        list.ScrollIntoView(list.Items[list.SelectedIndex]);
                    }
                }
            }
            else if (!handled && (key & WindowsFormsKey.KeyCode) == key)//投票
            {
                if (key == WindowsFormsKey.Return)
                {
                    DoEnter(ref handled);
                }
                else
                {
                    switch (key)
                    {
                        case WindowsFormsKey.Down:
                        case WindowsFormsKey.Right:
                            // Without a list, Down and Right go to the cancel button while
                            // confirming, or to the chart's scale button when the chart is shown
                            // unzoomed.
                            if (sendCGrid.Visibility == Visibility.Visible && confirmPanel.Visibility == Visibility.Visible)
                            {
                                sendCancelBtn.Focus();
                                handled = true;
                            }
                            else if (columnChartGrid.Visibility == Visibility.Visible && !ColVM.Zoomed)
                            {
                                colScaleBtn.Focus();
                                handled = true;
                            }
                            break;
                        case WindowsFormsKey.Up:
                        case WindowsFormsKey.Left:
                            // Up and Left go to the confirm button while confirming, or to the
                            // show-answer button on the unzoomed chart.
                            if (sendCGrid.Visibility == Visibility.Visible && confirmPanel.Visibility == Visibility.Visible)
                            {
                                sendConfirmBtn.Focus();
                                handled = true;
                            }
                            else if (columnChartGrid.Visibility == Visibility.Visible && !ColVM.Zoomed)
                            {
                                showAnsBtn.Focus();
                                handled = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        internal void DoKeyDown(WInput.Key inputKey, ref bool handled)
        {
            // Return and the arrow keys are mapped onto the Windows Forms overload, with Left
            // treated as Up and Right as Down. Other keys, or a key already handled, do nothing.
            if (!handled)
            {
                if (inputKey == WInput.Key.Return)
                {
                    DoKeyDown(WindowsFormsKey.Return, ref handled);
                }
                else
                {
                    switch (inputKey)
                    {
                        case WInput.Key.Up:
                        case WInput.Key.Left:
                            DoKeyDown(WindowsFormsKey.Up, ref handled);
                            break;
                        case WInput.Key.Down:
                        case WInput.Key.Right:
                            DoKeyDown(WindowsFormsKey.Down, ref handled);
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
