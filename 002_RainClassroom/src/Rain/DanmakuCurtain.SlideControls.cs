/*
 * Handles keyboard and on-screen controls for the classroom overlay that sits above a presentation
 * slide. DoEnter maps the Enter key to an action in whichever overlay panel is visible; when no
 * panel matches, it falls back to the media on the current slide, and SetFocus picks the control
 * that receives focus. Slide-relative shapes such as a problem's submit button and media play
 * buttons are scaled into window coordinates using the CVM presentation bounds and parentWin's
 * position. ProblemSlide is shared state: SetCtrlPosition and SetProblemTime write it, and
 * SetTimeLimitContent, Send and the countdown timers read it. The file also covers roll-call card
 * display and the lazily created danmaku manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Newtonsoft.Json;
using Rain.Data;
using Rain.Data.Lesson;
using Rain.PPTalk;
using Rain.Video;
using RainClassroom.Lesson;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : System.Windows.Controls.UserControl, IWin
    {
        /// <summary>
        /// Checks panels in a fixed order and acts on the first visible one, so its position in
        /// this chain decides precedence. The send-confirm dialog comes first, so Enter confirms or
        /// dismisses it before any panel under it can react. handled is set to true only when a
        /// branch actually consumed the key, and stays unchanged otherwise.
        /// </summary>
        internal void DoEnter(ref bool handled)
        {
            // When the confirm button has focus, Enter sends; with focus anywhere else, Enter only
            // hides the dialog.
            if (sendCGrid.Visibility == Visibility.Visible)
            {
                if(sendConfirmBtn.IsFocused)
                    SendConfirm_Click(null, null);
                else
                    sendCGrid.Visibility = Visibility.Hidden;
                return;
            }
            if (slidesGrid.Visibility == Visibility.Visible)
            {
                // ThumbnailClick's return value decides whether the key counts as handled.
                handled = ThumbnailClick();
                return;
            }
            if (menuGrid.Visibility == Visibility.Visible)
            {
                // The selection is stored in selectedMenu before the menu is hidden and the
                // command runs.
                selectedMenu = menuList.SelectedItem as MenuItem;
                if(selectedMenu != null)
                {
                    menuGrid.Visibility = Visibility.Hidden;
                    ExeMenuCommand(selectedMenu);
                    handled = true;
                    return;
                }
            }
            else if (postGrid.Visibility == Visibility.Visible)
            {
                ToolItem ti = postToolList.SelectedItem as ToolItem;
                PostToolItemCmd(ti.TKey);
                handled = true;
                return;
            }
            else if (subjQuesReplyGrid.Visibility == Visibility.Visible)
            {
                ToolItem ti = subjToolList.SelectedItem as ToolItem;
                SubjToolItemCmd(ti.TKey);
                handled = true;
                return;
            }
            else if (danmuListGrid.Visibility == Visibility.Visible)
            {
                // An empty list hides the panel, but control still falls through to the focus and
                // selection checks below.
                if (danmuList.Items.Count == 0)
                    HideCurUIElement(ref handled, true);
                if (danmuWordleBtn.IsFocused)
                {
                    ShowWordCloud("danmu", -1);
                    handled = true;
                    return;
                }
                if (danmuList.SelectedItem != null)
                {
                    DanmuItemClick();
                    handled = true;
                    return;
                }
            }            
            else if (callGrid.Visibility == Visibility.Visible)
            {
                // The roll-call panel has three states, and each one maps Enter to a different
                // step: start a roll call with a new message ID, toggle rolling, or close.
                if (ReadyPanel.Visibility == Visibility.Visible)
                {
                    ShowRollCallStart(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID());
                    handled = true;
                    return;
                }
                else if (RollingGrid.Visibility == Visibility.Visible)
                {
                    // Flips the toggle by hand, then calls the click handler directly, so Enter
                    // acts the same as a mouse click on the roll button.
                    rollBtn.IsChecked = !rollBtn.IsChecked;
                    StartRolling_Click(rollBtn, null);
                    handled = true;
                    return;
                }
                else if (NotReadyPanel.Visibility == Visibility.Visible)
                {
                    HideRollCall(true, true);
                    handled = true;
                    return;
                }
            }            
            else if (paperGrid.Visibility == Visibility.Visible)
            {
                if (sendCGrid.Visibility == Visibility.Visible)
                {
                    if (sendConfirmBtn.IsFocused)
                        SendPaper();
                    sendCGrid.Visibility = Visibility.Hidden;
                    return;
                }
                // An empty paper list either means an empty subfolder, which goes back to
                // QVM.UpperID, or an empty root, which closes the panel.
                if (paperList.Items.Count == 0)
                {
                    if (folderEmpty.Visibility == Visibility.Visible)
                    {
                        BackPaperDirectory(QVM.UpperID);
                        handled = true;
                        return;
                    }
                    else
                    {
                        HideCurUIElement(ref handled, true);
                        return;
                    }
                }
                if (paperList.SelectedItem != null)
                {
                    // Folders are opened for navigation; other items are opened as a paper or
                    // quiz.
                    if ((paperList.SelectedItem as PaperQuizInfo).IsFolder)
                        PaperFolderClick();
                    else
                        PaperItemClick();
                    handled = true;
                    return;
                }
            }
            else if (postListGrid.Visibility == Visibility.Visible)
            {
                if (postList.Items.Count == 0)
                    HideCurUIElement(ref handled, true);
                if (postWordleBtn.IsFocused)
                {
                    ShowWordCloud("post", -1);
                    handled = true;
                    return;
                }
                if (postList.SelectedItem != null)
                {
                    PostItemClick();
                    handled = true;
                    return;
                }
            }
            else if (problemGrid.Visibility == Visibility.Visible)
            {
                if (timerList.Visibility == Visibility.Visible)
                {
                    if (timerList.SelectedItem != null)
                    {
                        TimerOptionClick();
                        handled = true;
                        return;
                    }
                }
                else if (groupList.Visibility == Visibility.Visible)
                {
                    if (groupList.SelectedItem != null)
                    {
                        GroupOptionClick();
                        handled = true;
                        return;
                    }
                }
            }
            else if (pieChartGrid.Visibility == Visibility.Visible)
            {
                // When the pie chart is not zoomed, Enter collects papers, but only if collectBtn
                // is enabled. When it is zoomed, Enter only clears the zoom.
                if (!PCVM.Zoomed)
                {
                    if (collectBtn.IsEnabled)
                    {
                        CollectPaper_Click(collectBtn, null);
                        handled = true;
                        return;
                    }
                }
                else
                {
                    ClearPieZoomData();
                    handled = true;
                    return;
                }
            }
            else if (subjReListGrid.Visibility == Visibility.Visible)
            {
                if (subjReList.Items.Count == 0)
                    HideCurUIElement(ref handled, true);
                if (subjReList.SelectedItem != null)
                {
                    ShowSubjQuesReply();
                    handled = true;
                    return;
                }
            }
            else if (columnChartGrid.Visibility == Visibility.Visible)
            {
                if (!ColVM.Zoomed)
                {
                    // Showing the answer moves focus to the scale button, so the next Enter zooms
                    // the chart. Enter on any other focused control zooms straight away.
                    if (showAnsBtn.Visibility == Visibility.Visible && showAnsBtn.IsFocused)
                    {
                        ShowAnswer_Click(null, null);
                        colScaleBtn.Focus();
                        handled = true;
                        return;
                    }
                    else
                    {
                        ScaleColumnChart_Click(null, null);
                        handled = true;
                        return;
                    }
                }
                else
                {
                    // Leaving zoom also sends focus back to the scale button, which keeps the
                    // cycle between zoom and unzoom on the keyboard.
                    ClearColumnScaleStatus();
                    colScaleBtn.Focus();
                    handled = true;
                    return;
                }
            }
            else if(wordleGrid.Visibility == Visibility.Visible)
            {
                if (wordleSendBtn.IsEnabled)
                {
                    SendWordCloud_Click(null, null);
                    handled = true;
                    return;
                }
            }
            else
            {
                // With no overlay panel visible, Enter acts on media on the current slide.
                if (OperateVideo())
                    handled = true;
            }
        }

        /// <summary>
        /// Finds the first media-like shape on the current slide and triggers it, returning true
        /// only if such a shape was found and triggering did not throw. CurrentSlideIndex is
        /// 1-based: with index 3 and 5 slides, the check passes and Slides[2] is used, while index
        /// 0 or anything above the count returns false.
        /// </summary>
        bool OperateVideo()
        {
            if (Globals.ThisAddIn.ActivePres == null)
                return false;
            int index = Globals.ThisAddIn.CurrentSlideIndex;
            List<Slide> slides = Globals.ThisAddIn.ActivePres.Slides;
            if (index > 0 && index <= slides.Count)
            {
                Slide curS = Globals.ThisAddIn.ActivePres.Slides[index - 1];
                ShapeBase findshp = null;
                foreach(ShapeBase shape in curS.Shapes)
                {
                    // Only the first matching shape in the slide's Shapes order is used, even if
                    // the slide holds several.
                    if (shape.IsMOOC || shape.IsXTAudio || shape.IsVideo || shape.PPTShapeType == 16)
                    {
                        findshp = shape;
                        break;
                    }
                }
                if(findshp != null)
                {
                    try
                    {
                        // Flagged media shapes are handled locally on the add-in's dispatcher; any
                        // error in DoTouchItem is swallowed there and true is still returned.
                        if (findshp.IsMOOC || findshp.IsXTAudio || findshp.IsVideo)
                        {
                            Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                            {
                                try
                                {
                                    Globals.ThisAddIn.DoTouchItem(findshp);
                                }
                                catch { }
                            }));
                        }
                        else
                        {
                            // Every other matched shape is passed to the connected client as a
                            // JSON "penopmedia" command, which identifies the presentation,
                            // lesson, slide and shape.
                            string cmd = JsonConvert.SerializeObject(new { act = "penopmedia", pid = Globals.ThisAddIn.ActivePres.PresentationID, id = Globals.ThisAddIn.ActiveLesson.ID, sid = curS.SlideID, opt = findshp.PPTShapeId });
                            Globals.ThisAddIn.SendToActiveClient(cmd);
                        }
                        return true;
                    }
                    catch { }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives keyboard focus to the control that DoEnter expects in the visible panel. When a
        /// list is empty, the matching back button gets focus, so Enter can still leave the panel.
        /// </summary>
        internal void SetFocus()
        {
            if (danmuListGrid.Visibility == Visibility.Visible)
            {
                if (danmuList.Items.Count == 0)
                    dBackBtn.Focus();
            }
            else if (callGrid.Visibility == Visibility.Visible)
            {
                if (ReadyPanel.Visibility == Visibility.Visible)
                    ReadyBtn.Focus();
                else if (RollingGrid.Visibility == Visibility.Visible)
                    rollBtn.Focus();
                else if (NotReadyPanel.Visibility == Visibility.Visible)
                    BackBtn.Focus();
            }
            else if (paperGrid.Visibility == Visibility.Visible)
            {
                if (paperList.Items.Count == 0)
                {
                    // FolderLevel above 0 means the view is inside a subfolder, so focus goes to
                    // the button that returns to the parent list instead of the one that closes
                    // the panel.
                    if (QVM.FolderLevel > 0)
                        pqBackListBtn.Focus();
                    else
                        pqBackBtn.Focus();
                }
            }
            else if (postListGrid.Visibility == Visibility.Visible)
            {
                if (postList.Items.Count == 0)
                    pBackBtn.Focus();
            }
            else if (pieChartGrid.Visibility == Visibility.Visible)
            {
                if (collectBtn.IsEnabled)
                    collectBtn.Focus();                
            }
            else if (columnChartGrid.Visibility == Visibility.Visible)
            {
                // When the chart is zoomed, focus goes into the chart itself, so the keys act on
                // the zoomed view.
                if (!ColVM.Zoomed)
                    colScaleBtn.Focus();
                else
                    colChart.SetScaleFocus();
            }
        }

        #region ROLL_CALL

        /// <summary>
        /// Shows the next participant card as one rolling step. While slowDown is set, each step
        /// adds IVAL to interval, so repeated calls lengthen it by IVAL every time.
        /// </summary>
        public void RollOne()
        {
            SetCallCard(Globals.ThisAddIn.Participations.GetNextCard());
            if (slowDown)
                interval += IVAL;
        }

        #endregion

        /// <summary>
        /// Ends rolling on the chosen student csi: shows the "theone" tip and that student's card,
        /// enables the roll button again, and records the pick with Participations and SignInList.
        /// </summary>
        public void SetCallStop()
        {
            tip.Text = LHO.GetMsgLableValue("theone", true);
            SetCallCard(csi);

            rollBtn.IsEnabled = true;
            Globals.ThisAddIn.Participations.RollCall(csi.UID);
            // Both branches pass msgID along, whether it holds an ID or is null.
            if (msgID != null)
                SignInList.CallPaused(Globals.ThisAddIn.ActiveLesson.ID, msgID, csi.UID, DT);
            else
                SignInList.CallPaused(Globals.ThisAddIn.ActiveLesson.ID, null, csi.UID, DT);
        }
        /// <summary>
        /// Sets avatar, name and student ID from si. The ID text is always written, so an empty SID
        /// clears the previous student's number rather than leaving it on screen.
        /// </summary>
        public void SetCallCard(StudentInfo si)
        {
            iconImg.Source = si.AvatarImage;
            nameBlk.Text = si.Name;
            if(!string.IsNullOrEmpty(si.SID))
            {
                idBlk.Text = si.SID;
            }
            else
            {
                idBlk.Text = "";
            }
        }

        #region 课堂弹幕
        /// <summary>
        /// Creates the DanmakuManager on first use, with the control's width at that moment. Height
        /// scale and speed are passed as delegates, so the manager calls them rather than taking
        /// fixed numbers.
        /// </summary>
        public void Shoot(string text, bool showAlways)
        {
            if(dm == null)
            {
                dm = new DanmakuManager(curtain, this.RenderSize.Width, true, GetHScale, GetSpeedRatio, Globals.ThisAddIn.log);
            }
            dm.Shoot(text, showAlways);
        }
        /// <summary>
        /// Applies the animation flag to an existing manager. With no manager, one is created only
        /// when disabling animation, so the false setting is kept; enabling with no manager does
        /// nothing here.
        /// </summary>
        public void SetDMShowAnim(bool showAnim)
        {
            if (dm != null)
                dm.ShowAnim = showAnim;
            else
            {
                if(showAnim == false)
                {
                    dm = new DanmakuManager(curtain, this.RenderSize.Width, true, GetHScale, GetSpeedRatio, Globals.ThisAddIn.log);
                    dm.ShowAnim = false;
                }
            }
        }

        private double GetSpeedRatio()
        {
            // Reads the speed ratio from the active user's danmaku configuration each time the
            // manager calls it.
            return Globals.ThisAddIn.ActiveUser.PPT_Config_Data.DanmakuConfig.SpeedRatio;
        }

        /// <summary>
        /// Current display height relative to WndUtils.normalHeight. For example, a HeightScale of
        /// 540 against a normalHeight of 1080 gives 0.5. Any exception during the read or division
        /// returns 1.0, which is no scaling.
        /// </summary>
        private double GetHScale()
        {
            try
            {
                return CVM.HeightScale / WndUtils.normalHeight;
            }catch { return 1.0; }
        }

        #endregion

        /// <summary>
        /// Places the problem's submit control and the countdown display over the projected slide.
        /// Slide points are scaled by display size over slide size, then shifted by the slide's
        /// screen offset minus the window's. Example: slideWidth 960 and PPTWidth 1920 give ratio
        /// 2, so Submit.Left 100 with PPTLeft 50 and parentWin.Left 0 gives left 250.
        /// </summary>
        public void SetCtrlPosition(Slide slide, double slideWidth, double slideHeight)
        {
            double presWidth = CVM.PPTWidth, presHeight = CVM.PPTHeight;
            double realWidth = presWidth, realHeight = presHeight;
            double ratio_Width = realWidth / slideWidth;
            double ratio_Height = realHeight / slideHeight;

            double left = 0.0, top = 0.0, width = 0.0, height = 0.0;
            // With no Submit shape, the send viewbox gets size zero at position 0,0.
            if (slide.Problem.Submit != null)
            {
                left = slide.Problem.Submit.Left * ratio_Width + CVM.PPTLeft - parentWin.Left;
                top = slide.Problem.Submit.Top * ratio_Height + CVM.PPTTop - parentWin.Top;
                width = slide.Problem.Submit.Width * ratio_Width;
                height = slide.Problem.Submit.Height * ratio_Height;
            }
            // Records this slide as the problem that SwitchSendStatus, SetProblemTime and the
            // countdown work on.
            if (ProblemSlide == null || ProblemSlide != slide)
            {
                ProblemSlide = slide;
            }

            SwitchSendStatus();

            Canvas.SetLeft(sendViewbox, left);
            Canvas.SetTop(sendViewbox, top);
            sendViewbox.Width = width;
            sendViewbox.Height = height;

            // An unsent short-answer problem loads group options first; any other unsent problem
            // gets plain timer options. An already sent problem keeps its options as they are.
            if (slide.Problem.Type == "ShortAnswer" && !slide.Problem.IsSend)
                CheckGroupInfo(false);
            else
            {
                if (!slide.Problem.IsSend)
                    SetTimerOption(false);
            }
            SetBtnVisible(true);
            // The countdown box is 40 units high in slide space and sits 5 units below the slide's
            // top edge. It is kept 10 pixels in from PPTRight.
            countingViewbox.Height = 40 * ratio_Height;
            double countingTop = CVM.PPTTop - parentWin.Top + 5 * ratio_Height;
            Canvas.SetRight(countingViewbox, 10 + CVM.PPTRight);
            Canvas.SetTop(countingViewbox, countingTop);

            // A problem that is still running, whether counting down or counting up, starts the
            // countdown refresh immediately at a 500 ms period, unless the timer is already
            // running.
            if(!SetTimeLimitContent())
            {
                if (!countTimerStarted)
                    synCountDownTimer.Change(0, 500);
            }
        }

        /// <summary>
        /// Refreshes the lesson's group list. If a previously chosen group option names a group
        /// that no longer exists, it is dropped and the single option is used instead. With no
        /// groups at all, the timer options are rebuilt without a group entry.
        /// </summary>
        public void CheckGroupInfo(bool prolong = false)
        {
            Globals.ThisAddIn.ActiveLesson.GM.GetGroupList();
            if (Globals.ThisAddIn.ActiveLesson.GM.GroupList.Count > 0)
            {
                groupList.ItemsSource = Globals.ThisAddIn.ActiveLesson.GM.GroupList;
                if(curProbOption != null)
                {
                    // Collects the current group IDs so a stale selection can be detected.
                    var ids = Globals.ThisAddIn.ActiveLesson.GM.GroupList.Select(delegate(GroupInfo t) { return t.ID; }).ToList();
                    if (!ids.Contains(curProbOption.GroupID))
                        curProbOption = null;
                }
                if (curProbOption == null)
                    curProbOption = single;
                SetTimerOption(true, prolong);
            }
            else
                SetTimerOption(false, prolong);
        }

        /// <summary>
        /// Slot 0 of probOptions holds the group entry when its GroupID is 0 or more. That slot is
        /// removed first, so at most one group entry is ever present, and curProbOption is added
        /// back unless this is a prolong call. probOptions must not be empty, because index 0 is
        /// read without a check.
        /// </summary>
        public void SetTimerOption(bool hasGroup, bool prolong = false)
        {
            if (probOptions[0].GroupID >= 0)
                probOptions.RemoveAt(0);
            if (hasGroup && curProbOption != null && !prolong)
                probOptions.Insert(0, curProbOption);
            // Without groups, the chosen group option is cleared so a later Send does not pick up
            // a stale group.
            if (!hasGroup)
                curProbOption = null;
            timerList.ItemsSource = probOptions;
        }

        /// <summary>
        /// Shows or hides the media canvas, the send area, the send button and the countdown
        /// together. On show, focus moves to moocCanvas.
        /// </summary>
        public void SetBtnVisible(bool state)
        {
            if (state)
            {
                moocCanvas.Visibility = Visibility.Visible;
                sendViewbox.Visibility = Visibility.Visible;
                sendBtn.Visibility = Visibility.Visible;
                countingViewbox.Visibility = Visibility.Visible;
                moocCanvas.Focus();
            }
            else
            {
                moocCanvas.Visibility = Visibility.Hidden;
                sendViewbox.Visibility = Visibility.Hidden;
                sendBtn.Visibility = Visibility.Hidden;
                countingViewbox.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Applies a send-state change to the current problem slide: updates the flags, clears any
        /// pending confirmation, and stores the time window. A null endTime removes the time limit.
        /// A null startTime keeps the previous start, and a null hasGroup keeps the previous group
        /// flag.
        /// </summary>
        public void SetProblemTime(bool isSend, DateTime? endTime, DateTime? startTime, bool? hasGroup)
        {
            if (ProblemSlide != null && ProblemSlide.Problem != null)
            {
                ProblemSlide.Problem.IsSend = isSend;
                CDVM.IsSend = isSend;
                SwitchSendStatus();
                SCVM.StatusClear();
                if (sendCGrid.Visibility == Visibility.Visible)
                    sendCGrid.Visibility = Visibility.Hidden;

                ProblemSlide.Problem.EndTime = endTime;
                if (startTime != null)
                    ProblemSlide.Problem.StartTime = startTime;
                // If the problem has not ended, the countdown restarts after a 500 ms delay. The
                // column chart refreshes every 3 s, but only while it is visible and the countdown
                // has not ended.
                if (!SetTimeLimitContent())
                {
                    if (!countTimerStarted)
                        synCountDownTimer.Change(500, 500);
                    if (!CDVM.Ended && columnChartGrid.Visibility == Visibility.Visible)
                        colChartUpdateTimer.Change(0, 3000);
                }

                if (hasGroup != null)
                    ProblemSlide.Problem.HasGroup = hasGroup.Value;
            }
        }

        /// <summary>
        /// Places a play button over a media shape, using the same slide-to-window scaling as
        /// SetCtrlPosition. Buttons are pooled by btnIndex: an existing one is reused, and a new
        /// one is created only when the pool is too short. A new button is added to both moocCanvas
        /// and MOOCPlayBtns, so MOOCPlayBtns_HideAll and DoControlAction can reach it.
        /// </summary>
        internal void MOOCPlayBtns_Show(int btnIndex, ShapeBase shape, double slideWidth, double slideHeight)
        {
            double ratio_Width = CVM.PPTWidth / slideWidth;
            double ratio_Height = CVM.PPTHeight / slideHeight;

            double left = 0.0, top = 0.0, width = 0.0, height = 0.0;
            left = shape.Left * ratio_Width + CVM.PPTLeft - parentWin.Left;
            top = shape.Top * ratio_Height + CVM.PPTTop - parentWin.Top;
            width = shape.Width * ratio_Width;
            height = shape.Height * ratio_Height;

            Button btn = null;
            if(MOOCPlayBtns.Count > btnIndex)
                btn = MOOCPlayBtns[btnIndex];
            else
            {
                btn = new Button();
                btn.Style = Resources["PlainBtnStyle"] as Style;
                btn.Click += MOOCPlayBtn_Click;
                btn.Cursor = Cursors.Hand;
                moocCanvas.Children.Add(btn);
                MOOCPlayBtns.Add(btn);
            }
            
            // The shape URL stored in Tag is what MOOCPlayBtn_Click opens and what DoControlAction
            // matches against.
            btn.Tag = shape.URL;
            btn.Width = width;
            btn.Height = height;
            Canvas.SetLeft(btn, left);
            Canvas.SetTop(btn, top);
            
            if (shape.IsXTAudio)
            {
                btn.Clip = null;
                btn.Background = Rain.Data.ImageUtils.BitmapToImageBrush(RainData.Properties.Resources.AudioBack_Btn);
            }
            else
            {
                // A video button is clipped to a centred circle with a radius of width/8.8, so
                // only a round play mark is drawn. For example, a width of 176 gives a radius of
                // 20. Audio buttons reset Clip to null, because a reused button may still carry a
                // video clip.
                double rad = width / 8.8;
                btn.Clip = new System.Windows.Media.EllipseGeometry(new Point(width / 2, height / 2), rad, rad);
                btn.Background = Rain.Data.ImageUtils.BitmapToImageBrush(RainData.Properties.Resources.VideoBack_Shape);
            }
            moocCanvas.Visibility = Visibility.Visible;
            btn.Visibility = Visibility.Visible;
        }

        private void MOOCPlayBtn_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = sender as FrameworkElement;
            string url = btn.Tag as string;
            if (url.StartsWith("rain://xtvideo/id/") || url.StartsWith("rain://xtaudio/id/"))
            {
                // Both prefixes are 18 characters long, so what remains is the media id.
                url = url.Substring(18);
                string id = null;
                if (!string.IsNullOrEmpty(url))
                {
                    id = url;
                    // Asks the server for the video record. Each failure case (connection, empty
                    // response, missing URL, parse error) stores its own message in errorMsg, and
                    // that message is shown once at the end.
                    CallRet r = RainClassroom.Utils.GetJSON(string.Format("/api/XTVideoInfo?id={0}", id), 10000);
                    string errorMsg = null;
                    if (r.OK)
                    {
                        var rs = r.Response;
                        if (!string.IsNullOrEmpty(rs))
                        {
                            Globals.ThisAddIn.log("Play Video: " + rs);
                            try
                            {
                                MOOCVideo xtVideo = JsonConvert.DeserializeObject<MOOCVideo>(rs);
                                if (!string.IsNullOrEmpty(xtVideo.URL))
                                {
                                    Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        try
                                        {
                                            // Converts the button's canvas corners to screen
                                            // coordinates, so the player window sits exactly over
                                            // the button.
                                            Point p1 = parentWin.PointToScreen(new Point(Canvas.GetLeft(btn), Canvas.GetTop(btn)));
                                            Point p2 = parentWin.PointToScreen(new Point(Canvas.GetLeft(btn) + btn.Width, Canvas.GetTop(btn) + btn.Height));
                                            Globals.ThisAddIn.ShowMediaPlayer(xtVideo, new System.Drawing.Rectangle((int)p1.X, (int)p1.Y, (int)(p2.X - p1.X), (int)(p2.Y - p1.Y)));
                                        }
                                        catch (Exception eme)
                                        {
                                            Globals.ThisAddIn.log("Show media player with owner shape failed. " + eme.ToString(), Definations.LogLevel.ERROR);
                                        }
                                    }));
                                }
                                else
                                {
                                    errorMsg = "未找到视频";
                                }
                            }
                            catch (Exception exp)
                            {
                                errorMsg = exp.ToString();
                            }
                        }
                        else
                        {
                            errorMsg = "未得到结果";
                        }
                    }
                    else
                    {
                        errorMsg = "连接失败";
                    }
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                        {
                            System.Windows.Forms.MessageBoxManager.Show_InvokeRequired(errorMsg, RainData.Properties.Resources.String_GENERAL_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        }));
                    }
                }
            }
            else
            {
                try
                {
                    // rect stays Empty if the coordinate conversion fails on the dispatcher, and
                    // the size check below then stops the browser from opening.
                    System.Drawing.Rectangle rect = System.Drawing.Rectangle.Empty;
                    Globals.ThisAddIn.Dispatcher.Invoke(new System.Action(() =>
                    {
                        try
                        {
                            Point p1 = parentWin.PointToScreen(new Point(Canvas.GetLeft(btn), Canvas.GetTop(btn)));
                            Point p2 = parentWin.PointToScreen(new Point(Canvas.GetLeft(btn) + btn.Width, Canvas.GetTop(btn) + btn.Height));
                            rect = new System.Drawing.Rectangle((int)p1.X, (int)p1.Y, (int)(p2.X - p1.X), (int)(p2.Y - p1.Y));
                        }
                        catch(Exception exp)
                        {
                            Globals.ThisAddIn.log("Get area of Web media browser with owner shape failed. " + exp.ToString(), Definations.LogLevel.ERROR);
                        }
                    }));
                    if (!rect.IsEmpty && rect.Width > 0 && rect.Height > 0)
                        Globals.ThisAddIn.ShowWebBrowser(url, rect);
                }
                catch (Exception exp)
                {
                    Globals.ThisAddIn.log("Show Web media browser with owner shape failed. " + exp.ToString(), Definations.LogLevel.ERROR);
                }
            }
        }

        /// <summary>
        /// Triggers the first media button whose Tag equals tag, just as if it had been clicked.
        /// string.Equals also matches when both values are null.
        /// </summary>
        internal void DoControlAction(string tag)
        {
            foreach (var item in moocCanvas.Children)
            {
                var elem = item as FrameworkElement;
                string atag = elem.Tag as string;
                if (string.Equals(atag, tag))
                {
                    MOOCPlayBtn_Click(elem, new RoutedEventArgs());
                    break;
                }
            }
        }

        /// <summary>
        /// Hides the play buttons but keeps them in MOOCPlayBtns, so MOOCPlayBtns_Show can reuse
        /// them on the next slide. Errors on a single button are ignored, so the remaining buttons
        /// are still processed.
        /// </summary>
        internal void MOOCPlayBtns_HideAll()
        {
            try
            {
                if (MOOCPlayBtns != null && MOOCPlayBtns.Count > 0)
                {                    
                    for (int i = 0; i < MOOCPlayBtns.Count; i++)
                    {
                        try
                        {
                            if (MOOCPlayBtns[i].Visibility == Visibility.Visible)
                                MOOCPlayBtns[i].Visibility = Visibility.Hidden;
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The menu is available only when no overlay element is marked as visible.
        /// </summary>
        internal bool CanMenuActive
        {
            get { return VisibleElement == null; }
        }

        /// <summary>
        /// Updates the countdown view model from the current problem and returns true only when a
        /// time limit has run out. With EndTime set, it counts down to that time. With only
        /// StartTime set, it counts the elapsed time up and shows no limit. With neither set,
        /// nothing changes and it returns false.
        /// </summary>
        internal bool SetTimeLimitContent()
        {
            bool ended = false;
            if (ProblemSlide != null && ProblemSlide.Problem != null)
            {
                if (ProblemSlide.Problem.EndTime != null)
                {
                    CDVM.HasLimit = true;
                    // Times are compared in UTC. For example, an EndTime 30 s ahead shows the
                    // remaining time without a warning, while 8 s ahead also sets AlmostEnd,
                    // because the threshold is 10 s.
                    var span = ProblemSlide.Problem.EndTime.Value - DateTime.UtcNow;
                    if (span.TotalMilliseconds > 0)
                    {
                        CDVM.Ended = ended = false;
                        CDVM.CDTime = GetFormatTimeString(span);
                        if (span.TotalSeconds <= 10.0)
                            CDVM.AlmostEnd = true;
                        else
                            CDVM.AlmostEnd = false;
                    }
                    else
                    {
                        // Expiry is handled synchronously on the UI thread. The problem is marked
                        // unsent and its EndTime cleared, so later calls see no limit. The
                        // countdown stops, and a visible column chart stops refreshing and syncs
                        // one last time. Because Invoke blocks, ended is already true when the
                        // method returns.
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            ended = true;
                            CDVM.Ended = true;
                            CDVM.AlmostEnd = false;
                            CDVM.CDTime = "00 : 00";// 计时结束
                            ProblemSlide.Problem.IsSend = false;
                            ProblemSlide.Problem.EndTime = null;
                            if (synCountDownTimer != null)
                                synCountDownTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            if (columnChartGrid.Visibility == Visibility.Visible)
                            {
                                colChartUpdateTimer.Change(Timeout.Infinite, 3000);
                                SyncColumnDatas();
                            }
                        }));
                    }
                }
                else if (ProblemSlide.Problem.StartTime != null)
                {
                    CDVM.HasLimit = false;
                    CDVM.AlmostEnd = false;
                    CDVM.Ended = false;
                    // The elapsed time is shown only once it is positive, so a StartTime in the
                    // future leaves the previous text in place.
                    var span = DateTime.UtcNow - ProblemSlide.Problem.StartTime.Value;
                    if (span.TotalMilliseconds > 0)
                    {
                        CDVM.CDTime = GetFormatTimeString(span);
                    }
                }
            }
            return ended;
        }

        /// <summary>
        /// For an unsent problem, Send opens the timer options so a limit can be picked before
        /// sending. For a sent problem, it shows the results: a column chart for choice, poll and
        /// fill-blank types, or the reply list for short answer, with the first reply selected.
        /// </summary>
        internal void Send()
        {
            if (ProblemSlide == null || ProblemSlide.Problem == null)
                return;
            if (!ProblemSlide.Problem.IsSend)
            {
                ShowTimerOptions(false);
            }
            else
            {
                if (ProblemSlide.Problem.Type == "MultipleChoice" || ProblemSlide.Problem.Type == "MultipleChoiceMA"
                    || ProblemSlide.Problem.Type == "Polling" || ProblemSlide.Problem.Type == "AnonymousPolling" || ProblemSlide.Problem.Type == "FillBlank")
                    ShowColumnChart(true, ProblemSlide.Problem.ProblemID.Value, Globals.ThisAddIn.ActiveUser.PPT_Config_Data.problem_show_answer);
                else if (ProblemSlide.Problem.Type == "ShortAnswer")
                {
                    ShowReplyList(-1);
                    if (subjReList.Items.Count > 0)
                    {
                        subjReList.SelectedIndex = 0; subjReList.ScrollIntoView(subjReList.Items[0]);
                    }
                }
            }
        }

        #region xaml事件

        /// <summary>
        /// Moves the send toggle on to its next state (checked becomes false, null becomes true)
        /// and notifies the parent window before sending. parentWin must be an NTWin here, or the
        /// cast throws.
        /// </summary>
        private void sendBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sendBtn.IsChecked == true)
                sendBtn.IsChecked = false;
            else if (sendBtn.IsChecked == null)
                sendBtn.IsChecked = true;
            ((NTWin)parentWin).DoRainUSBDeviceChanged(false);
            Send();
        }
        private void closeDanmuStillBtn_Click(object sender, RoutedEventArgs e)
        {
            // Each close button calls the Hide method of its own panel and passes the flags
            // through unchanged.
            HideDanmu(true, true);
        }
        private void closePostBtn_Click(object sender, RoutedEventArgs e)
        {
            HidePost(true, true);
        }
        private void closePaperlistBtn_Click(object sender, RoutedEventArgs e)
        {
            HidePaperList(true);
        }

        private void closeReplyBtn_Click(object sender, RoutedEventArgs e)
        {
            HideSubjQuesReply(true, true);
        }


        private void closePieChart_Click(object sender, RoutedEventArgs e)
        {
            HidePieChart(true, true);
        }
        private void closeColumnChart_Click(object sender, RoutedEventArgs e)
        {
            HideColumnChart(true, true);
        }
        private void closeWordle_Click(object sender, RoutedEventArgs e)
        {
            HideWordle(true, true);
        }
        private void closeExplain_Click(object sender, RoutedEventArgs e)
        {
            HideExplain(true, true);
        }

        #endregion
    }
}
