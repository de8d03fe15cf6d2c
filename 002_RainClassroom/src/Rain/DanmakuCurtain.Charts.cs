/*
 * A partial WPF control that drives the teacher-side overlays for in-class problems and
 * activities. It publishes a problem or extends and ends its time limit through JSON POSTs, then
 * updates the send button, the CDVM/SCVM view models and the confirm grid on the UI thread. It
 * shows and hides the column chart, pie chart, explanation panel, emoji strip and roll-call
 * screens; the charts are refreshed by timers that repeat every 3000 ms. Most Hide methods share
 * one pattern: collapse the grid if it is visible, call ResetPointerType only when
 * activateSlideShow is true, and send a close message through RainMessager or RainProtocol when
 * wsSend is true.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;

namespace Rain
{
    public partial class DanmakuCurtain : UserControl, IWin
    {
        /// <summary>
        /// Publishes ProblemSlide's problem with a time limit of limit. It shows the sending status
        /// in the confirm grid, disables sendBtn, and runs the lesson_unlock_problem POST on
        /// sendThread so the UI thread is not blocked. The result is then applied on the UI thread.
        /// Every handled outcome (success, server rejection, unparsable body, failed POST) ends in
        /// SwitchSendStatus, which re-enables sendBtn and syncs it with Problem.IsSend.
        /// </summary>
        private void SendProblem(int limit)
        {
            SCVM.StatusClear();
            SCVM.SendingText = LHO.GetMsgLableValue("sending", true);
            SCVM.SendingTip = LHO.GetMsgLableValue("sendsuccesstip1", true);
            SCVM.SendingVisible = true;
            ShowConfirm();
            cancelBtn.Focus();

            // GroupID is sent only for ShortAnswer problems whose current option has a positive
            // group, and is left out of the request otherwise. For example, GroupID 3 on a
            // ShortAnswer problem sends GroupID = 3, while the same option on another problem type
            // keeps groupID at -1 and takes the second branch.
            int groupID = -1;
            if (ProblemSlide.Problem.Type == "ShortAnswer" && curProbOption != null && curProbOption.GroupID > 0)
            {
                groupID = curProbOption.GroupID;
            }

            // groupID and limit are captured as locals. ProblemSlide, however, is read inside the
            // lambda, so the request uses whatever slide is current when the worker thread runs.
            sendThread = new Thread(new ThreadStart(() =>
            {
                Rain.Data.CallRet postRet = null;
                try
                {
                    RainClassroom.RainUser user = RainClassroom.Globals.ThisAddIn.ActiveUser;
                    if (groupID > 0)
                    {
                        // The two requests differ only in the GroupID property. The anonymous
                        // object is serialized as JSON, so leaving the property out leaves the
                        // field out of the body.
                        postRet = RainClassroom.Utils.PostJSON("/api/lesson_unlock_problem", new
                        {
                            user.UserID,
                            user.Auth,
                            Version = "1.6",
                            ResourcesManager.CurrentUsedCultureName,
                            LessonID = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                            RainClassroom.Globals.ThisAddIn.ActivePres.PresentationID,
                            ProblemSlide.SlideIndex,
                            ProblemSlide.SlideID,
                            ProblemSlide.Problem.ProblemID,
                            Limit = limit,
                            GroupID = groupID
                        }, 100000, 0, 0, null);
                    }
                    else
                    {
                        postRet = RainClassroom.Utils.PostJSON("/api/lesson_unlock_problem", new
                        {
                            user.UserID,
                            user.Auth,
                            Version = "1.6",
                            ResourcesManager.CurrentUsedCultureName,
                            LessonID = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                            RainClassroom.Globals.ThisAddIn.ActivePres.PresentationID,
                            ProblemSlide.SlideIndex,
                            ProblemSlide.SlideID,
                            ProblemSlide.Problem.ProblemID,
                            Limit = limit
                        }, 100000, 0, 0, null);
                    }
                }
                catch (ThreadAbortException)
                {
                    // An abort is rethrown so an aborted sendThread stops before it reaches the
                    // Dispatcher call. Any other exception is swallowed and leaves postRet null.
                    throw;
                }
                catch
                {
                }

                // The result is handled on the UI thread. If the POST threw, postRet stays null
                // and the generic POST failure below is shown.
                Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // postRet.OK reflects the HTTP exchange only. The server's own verdict is
                        // read from the JSON body, which is parsed into a RainRet.
                        if (postRet != null && postRet.OK)
                        {
                            try
                            {
                                Rain.Data.RainRet ret = new Rain.Data.RainRet();
                                JsonConvert.PopulateObject(postRet.Response, ret);
                                // Status 201 counts as success even when ret.OK is false. In that
                                // case ret.Msg, if it is not empty, is shown as a notice with a
                                // 3000 ms argument, while the problem is still marked as sent.
                                if (ret.OK || ret.Status == 201)
                                {
                                    if (sendBtn.Visibility != Visibility.Visible)
                                    {
                                        sendBtn.Visibility = Visibility.Visible;
                                    }
                                    // IsSend must be set before SwitchSendStatus, because
                                    // SwitchSendStatus copies Problem.IsSend into
                                    // sendBtn.IsChecked, CDVM.IsSend and the problem menu.
                                    ProblemSlide.Problem.IsSend = true;
                                    CDVM.IsSend = true;
                                    // A limit of 0 means the problem has no time limit, so
                                    // HasLimit becomes false. A limit of 60 gives HasLimit true.
                                    // AlmostEnd and Ended are cleared so a new countdown starts
                                    // from a clean state.
                                    CDVM.HasLimit = limit > 0;
                                    CDVM.AlmostEnd = false;
                                    CDVM.Ended = false;
                                    sendCGrid.Visibility = Visibility.Collapsed;
                                    SwitchSendStatus();
                                    if (ret.Status == 201 && !string.IsNullOrEmpty(ret.Msg))
                                    {
                                        RainClassroom.Globals.ThisAddIn.ShowMessage(ret.Msg, null, false, 3000);
                                    }
                                }
                                else
                                {
                                    // On a rejection Problem.IsSend is left unchanged, so
                                    // SwitchSendStatus puts the button back in its previous state.
                                    // The server's Msg is shown, and it is logged together with
                                    // the raw response.
                                    SwitchSendStatus();
                                    RainClassroom.Globals.ThisAddIn.ShowMessage(ret.Msg, null, false, -1);
                                    RainClassroom.Globals.ThisAddIn.log("Unlock Problem error with Msg: " + ret.Msg + Environment.NewLine + postRet.Response, Definations.LogLevel.Error, null);
                                }
                                // This return, and the one in the catch below, skip the generic
                                // POST failure handling. That handling is reached only when
                                // postRet is null or its OK flag is false.
                                return;
                            }
                            catch (ThreadAbortException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                // Reached when the response body cannot be populated into a
                                // RainRet. The raw response and the exception text are logged for
                                // diagnosis.
                                SwitchSendStatus();
                                RainClassroom.Globals.ThisAddIn.ShowMessage(LHO.GetMsgLableValue("failedtip1", true), null, false, -1);
                                RainClassroom.Globals.ThisAddIn.log("Unlock Problem failed. " + postRet.Response + Environment.NewLine + ex.ToString(), Definations.LogLevel.Error, null);
                                return;
                            }
                        }
                        // Handles a POST that threw (postRet is null) or that returned a non-OK
                        // result. With a null postRet, postRet?.StatusCode gives null, so the log
                        // line ends with an empty status code.
                        SwitchSendStatus();
                        RainClassroom.Globals.ThisAddIn.ShowMessage(LHO.GetMsgLableValue("failedtip2", true), null, false, -1);
                        RainClassroom.Globals.ThisAddIn.log("Unlock Problem failed with POST error. StatusCode = " + postRet?.StatusCode.ToString(), Definations.LogLevel.Error, null);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // ResetPointerType runs after every outcome. It has its own try so that an
                        // exception from it cannot escape Dispatcher.Invoke and surface on the
                        // worker thread.
                        try
                        {
                            ResetPointerType();
                        }
                        catch
                        {
                        }
                    }
                }));
            }));
            // A null IsChecked leaves the button neither checked nor unchecked while the request
            // is pending. Disabling it before the thread starts blocks a second click that would
            // send the problem twice.
            sendBtn.IsChecked = null;
            sendBtn.IsEnabled = false;
            sendThread.Start();
        }

        /// <summary>
        /// Routes a limit change. A problem that is already sent gets its time extended; otherwise
        /// it is published with this limit. ProblemID must have a value on the extend path, because
        /// .Value throws on null.
        /// </summary>
        private void SendLimit(int limit)
        {
            if (ProblemSlide != null && ProblemSlide.Problem != null)
            {
                if (CDVM.IsSend)
                {
                    ProblemLimitProlong(ProblemSlide.Problem.ProblemID.Value, limit);
                    return;
                }
                SendProblem(limit);
            }
        }

        /// <summary>
        /// Uses Dispatcher.Invoke so worker threads can call it. It does nothing when there is no
        /// current problem, which leaves sendBtn disabled in that case.
        /// </summary>
        private void SwitchSendStatus()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (ProblemSlide != null && ProblemSlide.Problem != null)
                {
                    sendBtn.IsEnabled = true;
                    sendBtn.IsChecked = ProblemSlide.Problem.IsSend;
                    CDVM.IsSend = ProblemSlide.Problem.IsSend;
                    SwitchProbMenu(ProblemSlide.Problem.IsSend);
                }
            }));
        }

        /// <summary>
        /// Closes the roll-call screen, sends the close message and restores the slide-show
        /// pointer.
        /// </summary>
        private void CallPanelClose(object sender, RoutedEventArgs e)
        {
            HideRollCall(true, true);
        }

        /// <summary>
        /// Rebuilds sp from siList, one card per student in list order. An empty list just leaves
        /// the panel cleared. Horizontal margins scale with the window width against a 1366
        /// baseline: a 1920-wide window gives a scale of about 1.406, so each side margin is about
        /// 42.2. Horizontal cards have a fixed width of 221 and no line; vertical cards show the
        /// line and leave their width to the layout.
        /// </summary>
        public void AddCardToPanel(List<Rain.Data.StudentInfo> siList, StackPanel sp)
        {
            sp.Children.Clear();
            double scale = parentWin.Width / 1366d;
            for (int i = 0; i < siList.Count; i++)
            {
                ImageTextBlock card = new ImageTextBlock();
                if (sp.Orientation == Orientation.Horizontal)
                {
                    card.LineVisibility = Visibility.Collapsed;
                    card.Width = 221d;
                    card.Margin = new Thickness(30d * scale, 0d, 30d * scale, 0d);
                }
                else
                {
                    card.LineVisibility = Visibility.Visible;
                }
                card.Height = 102d;
                card.Image = siList[i].AvatarImage;
                card.Text = siList[i].Name;
                card.Text2 = siList[i].SID;
                sp.Children.Add(card);
            }
        }

        private void StartRolling_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked already holds the state after the click, so a checked button means rolling
            // should start and an unchecked one means pause. Each call gets a fresh message ID.
            if (rollBtn.IsChecked == true)
            {
                ShowRollCallStart(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID());
                return;
            }
            ShowRollCallPause(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID());
        }

        /// <summary>
        /// Only records the result: the selected student's card, the message ID and dt. It sets
        /// slowDown, which ShowRollCallStart clears when a new roll begins. Nothing here stops the
        /// rolling timer directly.
        /// </summary>
        public void RollStop(int lessonid, int? msgid, int uid, long dt)
        {
            csi = RainClassroom.Globals.ThisAddIn.Participations.GetCardByUID(uid);
            slowDown = true;
            msgID = msgid;
            DT = dt;
        }

        /// <summary>
        /// In the started state the button shows the pause label, checked, and its IsEnabled is
        /// left untouched. In the stopped state it shows the rolling label, unchecked, and is
        /// re-enabled, which undoes the disabling done by ShowRollCallPause.
        /// </summary>
        public void SetRollingBtn(bool started)
        {
            if (started)
            {
                rollBtn.Content = LHO.GetMsgLableValue("pause", true);
                rollBtn.IsChecked = true;
                rollBtn.Focus();
                tip.Text = LHO.GetMsgLableValue("rollcalling", true);
                return;
            }
            rollBtn.Content = LHO.GetMsgLableValue("rolling", true);
            rollBtn.IsChecked = false;
            rollBtn.IsEnabled = true;
            rollBtn.Focus();
            tip.Text = LHO.GetMsgLableValue("theone", true);
        }

        public void ShowLaserTip()
        {
            // The timer starts only when the tip first appears, so repeated calls while the tip is
            // visible do not extend how long it stays up.
            if (tipGrid.Visibility != Visibility.Visible)
            {
                tipGrid.Visibility = Visibility.Visible;
                laserTipTimer.Start();
            }
        }

        public void ShowConfirm()
        {
            if (sendCGrid.Visibility != Visibility.Visible)
            {
                sendCGrid.Visibility = Visibility.Visible;
            }
            // The window is activated on every call, even when the confirm grid was already
            // visible.
            RainClassroom.Globals.ThisAddIn.NTWinActivate(true);
        }

        /// <summary>
        /// Shows answer statistics for the current problem, but only for problems with countable
        /// answers. The chart is rebuilt when the grid is hidden, when no result manager exists, or
        /// when showAnswer differs from the manager's setting. Otherwise only the notification is
        /// sent. For example, switching showAnswer while the chart is visible clears the data and
        /// restarts updates, but keeps the current zoom, because scale reset and zoom apply only
        /// when the grid was hidden.
        /// </summary>
        public void ShowColumnChart(bool wsSend, int problemid, bool showAnswer)
        {
            if (ProblemSlide == null || ProblemSlide.Problem == null)
            {
                return;
            }
            if (ProblemSlide.Problem.HasCountableAnswers == true)
            {
                RainClassroom.Problem.RainProblem problem = ProblemSlide.Problem;
                if (columnChartGrid.Visibility != Visibility.Visible || problem.RM == null || problem.RM.ShowAnswer != showAnswer)
                {
                    bool wasHidden = columnChartGrid.Visibility != Visibility.Visible;
                    HideUIExcept(columnChartGrid);
                    if (wasHidden)
                    {
                        ClearColumnScaleStatus();
                    }
                    colChart.ClearData();
                    colChartLoading.Visibility = Visibility.Visible;
                    sendColBtn.IsEnabled = true;
                    columnChartGrid.Visibility = Visibility.Visible;
                    VisibleElement = columnChartGrid;
                    CurList = null;
                    RainClassroom.Globals.ThisAddIn.NTWinActivate(true);
                    // The result manager lives on the problem and is reused across showings. A
                    // reused manager has ResumeErrorRecord called on it instead of being replaced.
                    if (problem.RM == null)
                    {
                        problem.RM = new ColCResManager();
                    }
                    else
                    {
                        problem.RM.ResumeErrorRecord();
                    }
                    problem.RM.ShowAnswer = showAnswer;
                    // Polling types always show the detail view, whatever showAnswer says. For
                    // other types the detail view follows showAnswer.
                    if (ProblemSlide.Problem.Type == "Polling" || ProblemSlide.Problem.Type == "AnonymousPolling")
                    {
                        SAVM.ShowDetail = true;
                    }
                    else
                    {
                        SAVM.ShowDetail = showAnswer;
                    }
                    if (wasHidden)
                    {
                        SetColumnChartZoom();
                    }
                    // A due time of 0 with a period of 3000 requests the first refresh at once and
                    // then one every three seconds. HideColumnChart passes -1, -1 to stop it.
                    colChartUpdateTimer.Change(0, 3000);
                }
                // ProblemID is nullable; a null ID compares as not greater than 0, so no message
                // is sent for a problem without an ID.
                if (wsSend && ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.ProblemID > 0)
                {
                    RainClassroom.Globals.ThisAddIn.RainMessager.Send(new
                    {
                        action = "postproblemresult",
                        lessonid = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                        problemid = ProblemSlide.Problem.ProblemID,
                        showanswer = showAnswer,
                        msgid = RainClassroom.RainProtocol.NewMsgID()
                    });
                }
            }
        }

        /// <summary>
        /// Extends a sent problem's time limit via the extendtime operation. The POST runs
        /// synchronously on the calling thread, so the caller waits for it. On success the
        /// countdown flags are reset as in SendProblem, and the confirm grid is hidden. On failure
        /// the confirm grid is shown again with only the failed status set.
        /// </summary>
        public void ProblemLimitProlong(int problemid, int limit)
        {
            SCVM.StatusClear();
            SCVM.SendingText = LHO.GetMsgLableValue("pending", true);
            SCVM.SendingTip = LHO.GetMsgLableValue("pendingsuccess", true);
            SCVM.SendingVisible = true;
            ShowConfirm();
            cancelBtn.Focus();
            RainClassroom.RainUser user = RainClassroom.Globals.ThisAddIn.ActiveUser;
            if (RainClassroom.Utils.PostJSON("/api/lesson/ppt_delay_problem", new
            {
                user.UserID,
                user.Auth,
                Version = "1.6",
                ResourcesManager.CurrentUsedCultureName,
                Op = "extendtime",
                Limit = limit,
                ProblemID = problemid
            }, 100000, 0, 0, null).OK)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    CDVM.HasLimit = limit > 0;
                    CDVM.AlmostEnd = false;
                    CDVM.Ended = false;
                    sendCGrid.Visibility = Visibility.Collapsed;
                    SwitchProbMenu(true);
                }));
                return;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                SCVM.StatusClear();
                SCVM.FailedVisible = true;
                ShowConfirm();
            }));
        }

        /// <summary>
        /// Ends a sent problem early through the same endpoint with the problemfinished operation
        /// and no limit. Unlike ProblemLimitProlong, it shows no sending status first; the confirm
        /// grid appears only when the POST fails.
        /// </summary>
        public void EndProblemNow(int problemid)
        {
            RainClassroom.RainUser user = RainClassroom.Globals.ThisAddIn.ActiveUser;
            if (RainClassroom.Utils.PostJSON("/api/lesson/ppt_delay_problem", new
            {
                user.UserID,
                user.Auth,
                Version = "1.6",
                ResourcesManager.CurrentUsedCultureName,
                Op = "problemfinished",
                ProblemID = problemid
            }, 100000, 0, 0, null).OK)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    CDVM.Ended = true;
                    SwitchProbMenu(true);
                }));
                return;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                SCVM.StatusClear();
                SCVM.FailedVisible = true;
                ShowConfirm();
            }));
        }

        /// <summary>
        /// The update timer is stopped before the grid is hidden. The close message depends only on
        /// wsSend and a positive ProblemID, so it is sent even when the chart was not visible.
        /// </summary>
        public void HideColumnChart(bool wsSend, bool activateSlideShow = true)
        {
            if (columnChartGrid.Visibility == Visibility.Visible)
            {
                colChartUpdateTimer.Change(-1, -1);
                columnChartGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
            if (wsSend && ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.ProblemID > 0)
            {
                RainClassroom.Globals.ThisAddIn.RainMessager.Send(new
                {
                    action = "closeproblemresult",
                    lessonid = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                    problemid = ProblemSlide.Problem.ProblemID,
                    msgid = RainClassroom.RainProtocol.NewMsgID()
                });
            }
        }

        /// <summary>
        /// Shows quiz results. The zoom is reset on every call. The result manager is kept on
        /// ActiveLesson and reused, with ResumeErrorRecord, across showings. QuizID is set before
        /// the timer starts, so the first immediate refresh already targets quizid.
        /// </summary>
        public void ShowPieChart(int quizid)
        {
            PCVM.Zoomed = false;
            PCVM.ZoomScale = 1d;
            HideUIExcept(pieChartGrid);
            sendPieBtn.IsEnabled = true;
            pieChartGrid.Visibility = Visibility.Visible;
            VisibleElement = pieChartGrid;
            CurList = null;
            RainClassroom.Globals.ThisAddIn.NTWinActivate(true);
            if (RainClassroom.Globals.ThisAddIn.ActiveLesson.PCRM == null)
            {
                RainClassroom.Globals.ThisAddIn.ActiveLesson.PCRM = new PieCResManager();
            }
            else
            {
                RainClassroom.Globals.ThisAddIn.ActiveLesson.PCRM.ResumeErrorRecord();
            }
            RainClassroom.Globals.ThisAddIn.ActiveLesson.PCRM.QuizID = quizid;
            dataLoadPanel.Visibility = Visibility.Visible;
            pieChartUpdateTimer.Change(0, 3000);
        }

        /// <summary>
        /// With wsSend true, ActiveLesson.PCRM must exist, because its QuizID is read for the
        /// message. ShowPieChart is what creates it.
        /// </summary>
        public void HidePieChart(bool wsSend, bool activateSlideShow = true)
        {
            if (pieChartGrid.Visibility == Visibility.Visible)
            {
                pieChartGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
            if (wsSend)
            {
                RainClassroom.Globals.ThisAddIn.RainMessager.Send(new
                {
                    action = "closequizresult",
                    lessonid = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                    quizid = RainClassroom.Globals.ThisAddIn.ActiveLesson.PCRM.QuizID,
                    msgid = RainClassroom.RainProtocol.NewMsgID()
                });
            }
        }

        /// <summary>
        /// The detail flag always follows show. The chart's manager is updated and the refresh
        /// restarted at once only while the column chart is visible and a manager exists. A visible
        /// chart is assumed to have a current ProblemSlide.
        /// </summary>
        public void ShowAnswer(bool show)
        {
            SAVM.ShowDetail = show;
            if (columnChartGrid.Visibility == Visibility.Visible)
            {
                RainClassroom.Problem.RainProblem problem = ProblemSlide.Problem;
                if (problem != null && problem.RM != null)
                {
                    problem.RM.ShowAnswer = show;
                    colChartUpdateTimer.Change(0, 3000);
                }
            }
        }

        /// <summary>
        /// Classifies point against rect, treating the edges as inside. Points outside give None.
        /// Points within gap of an edge give that edge, corners first; all others give Body. For
        /// example, with rect (0, 0, 100, 50), gap 10 and point (5, 45), X is 5 from the left and Y
        /// is 5 from the bottom, so the result is LL. With gap 0 no difference can be below 0, so
        /// every inside point gives Body.
        /// </summary>
        private DanmakuCurtain.HitType SetHitType(Rain.Data.Lesson.ShapeLocalInfo rect, Point point, double gap = 0d)
        {
            double left = rect.Left;
            double top = rect.Top;
            double right = left + rect.Width;
            double bottom = top + rect.Height;
            if (point.X < left)
            {
                return DanmakuCurtain.HitType.None;
            }
            if (point.X > right)
            {
                return DanmakuCurtain.HitType.None;
            }
            if (point.Y < top)
            {
                return DanmakuCurtain.HitType.None;
            }
            if (point.Y > bottom)
            {
                return DanmakuCurtain.HitType.None;
            }
            if (point.X - left < gap)
            {
                if (point.Y - top < gap)
                {
                    return DanmakuCurtain.HitType.UL;
                }
                if (bottom - point.Y < gap)
                {
                    return DanmakuCurtain.HitType.LL;
                }
                return DanmakuCurtain.HitType.L;
            }
            if (right - point.X < gap)
            {
                if (point.Y - top < gap)
                {
                    return DanmakuCurtain.HitType.UR;
                }
                if (bottom - point.Y < gap)
                {
                    return DanmakuCurtain.HitType.LR;
                }
                return DanmakuCurtain.HitType.R;
            }
            if (point.Y - top < gap)
            {
                return DanmakuCurtain.HitType.T;
            }
            if (bottom - point.Y < gap)
            {
                return DanmakuCurtain.HitType.B;
            }
            return DanmakuCurtain.HitType.Body;
        }

        /// <summary>
        /// Builds the explanation panel when msg's problem matches the current one and has remark
        /// data. Shapes are added in list order. Each later shape is tested, by its four corners,
        /// against earlier shapes from nearest to farthest. Overlap is detected only when a corner
        /// lies inside an earlier shape. An overlapping shape is put in a Grid with the earlier one
        /// so both share one panel slot, drawn on top of each other. Shape IDs must be distinct,
        /// because added.Add throws on a repeated key.
        /// </summary>
        public void ShowExplain(int problemID, int msgID)
        {
            if (ProblemSlide == null || ProblemSlide.Problem == null)
            {
                return;
            }
            if (ProblemSlide.Problem.ProblemID == problemID && ProblemSlide.Problem.RemarkD != null)
            {
                explainPanel.Children.Clear();
                Dictionary<int, UIElement> added = new Dictionary<int, UIElement>();
                for (int i = 0; i < ProblemSlide.Problem.RemarkD.Shapes.Count; i++)
                {
                    Rain.Data.Lesson.ShapeLocalInfo shape = ProblemSlide.Problem.RemarkD.Shapes[i];
                    Point topLeft = new Point(shape.Left, shape.Top);
                    Point topRight = new Point(shape.Left + shape.Width, shape.Top);
                    Point bottomLeft = new Point(shape.Left, shape.Top + shape.Height);
                    Point bottomRight = new Point(shape.Left + shape.Width, shape.Top + shape.Height);
                    bool overlapped = false;
                    for (int j = i - 1; j >= 0; j--)
                    {
                        Rain.Data.Lesson.ShapeLocalInfo other = ProblemSlide.Problem.RemarkD.Shapes[j];
                        DanmakuCurtain.HitType hitTL = SetHitType(other, topLeft, 0d);
                        DanmakuCurtain.HitType hitTR = SetHitType(other, topRight, 0d);
                        DanmakuCurtain.HitType hitBL = SetHitType(other, bottomLeft, 0d);
                        DanmakuCurtain.HitType hitBR = SetHitType(other, bottomRight, 0d);
                        // With gap 0, SetHitType returns only None or Body, so a corner that is
                        // not None is inside the earlier shape.
                        if (hitTL == DanmakuCurtain.HitType.None && hitTR == DanmakuCurtain.HitType.None
                            && hitBL == DanmakuCurtain.HitType.None && hitBR == DanmakuCurtain.HitType.None)
                        {
                            continue;
                        }
                        if (hitTL == DanmakuCurtain.HitType.Body || hitTR == DanmakuCurtain.HitType.Body
                            || hitBL == DanmakuCurtain.HitType.Body || hitBR == DanmakuCurtain.HitType.Body)
                        {
                            overlapped = true;
                            if (added.ContainsKey(other.ID))
                            {
                                UIElement existing = added[other.ID];
                                if (existing is Grid)
                                {
                                    Grid grid = (Grid)existing;
                                    UIElement element = ExplainAdd(shape);
                                    if (element != null)
                                    {
                                        grid.Children.Add(element);
                                        // The Grid is registered again under this shape's ID, so a
                                        // later shape that overlaps this one joins the same stack.
                                        added.Add(shape.ID, grid);
                                    }
                                }
                                else
                                {
                                    // The first overlap with a single element wraps it in a Grid
                                    // that takes its index in the panel. For example, with A at
                                    // (0, 0, 100, 100) and B at (50, 50, 100, 100), B's top-left
                                    // corner lies inside A, so A is swapped for a Grid holding A
                                    // then B. Both IDs then map to that Grid.
                                    Grid grid = new Grid();
                                    int index = explainPanel.Children.IndexOf(existing);
                                    explainPanel.Children.Remove(existing);
                                    explainPanel.Children.Insert(index, grid);
                                    added[other.ID] = grid;
                                    grid.Children.Add(existing);
                                    UIElement element = ExplainAdd(shape);
                                    if (element != null)
                                    {
                                        grid.Children.Add(element);
                                        added.Add(shape.ID, grid);
                                    }
                                }
                                // The shape joins the first earlier shape it overlaps, and only
                                // that one.
                                break;
                            }
                        }
                    }
                    if (!overlapped)
                    {
                        UIElement element = ExplainAdd(shape);
                        if (element != null)
                        {
                            explainPanel.Children.Add(element);
                            added.Add(shape.ID, element);
                        }
                    }
                }
                // The send button stays disabled once the remark has been sent, so it cannot be
                // sent twice.
                if (ProblemSlide.Problem.RemarkSend)
                {
                    sendRemarkBtn.IsEnabled = false;
                }
                else
                {
                    sendRemarkBtn.IsEnabled = true;
                }
                // The caller's msgID is echoed back in the problemremarkshown message instead of a
                // new ID.
                RainClassroom.Globals.ThisAddIn.RainMessager.Send(new
                {
                    action = "problemremarkshown",
                    lessonid = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                    problemid = ProblemSlide.Problem.ProblemID,
                    msgid = msgID
                });
                explainGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Marks the remark as sent on the first slide of the active presentation that matches both
        /// slide ID and problem ID. Calls for another presentation are ignored. The button is
        /// disabled only when that problem's explanation panel is open.
        /// </summary>
        public void SetExplainSend(int pres, int sid, int prob)
        {
            if (RainClassroom.Globals.ThisAddIn.ActivePres == null || RainClassroom.Globals.ThisAddIn.ActivePres.PresentationID != pres)
            {
                return;
            }
            for (int i = 0; i < RainClassroom.Globals.ThisAddIn.ActivePres.Slides.Count; i++)
            {
                RainClassroom.Lesson.Slide slide = RainClassroom.Globals.ThisAddIn.ActivePres.Slides[i];
                if (slide.SlideID == sid && slide.Problem != null && slide.Problem.ProblemID == prob)
                {
                    slide.Problem.RemarkSend = true;
                    break;
                }
            }
            if (ProblemSlide != null && ProblemSlide.Problem != null
                && ProblemSlide.Problem.ProblemID == prob && explainGrid.Visibility == Visibility.Visible)
            {
                sendRemarkBtn.IsEnabled = false;
            }
        }

        private UIElement ExplainAdd(Rain.Data.Lesson.ShapeLocalInfo shape)
        {
            UIElement element = null;
            // A shape with no text is treated as a picture and loaded from its LocalPath. Any
            // text, even whitespace, produces a text block.
            if (string.IsNullOrEmpty(shape.Text))
            {
                element = ExplainAddPicture(shape);
            }
            else
            {
                element = ExplainAddText(shape);
            }
            return element;
        }

        private Image ExplainAddPicture(Rain.Data.Lesson.ShapeLocalInfo shape)
        {
            return new Image
            {
                Width = shape.Width,
                Height = shape.Height,
                Source = RainClassroom.Utils.BitmapImageToImageSource(shape.LocalPath)
            };
        }

        private TextBlock ExplainAddText(Rain.Data.Lesson.ShapeLocalInfo shape)
        {
            return new TextBlock
            {
                Text = shape.Text,
                FontSize = 18d,
                Foreground = new SolidColorBrush(Colors.Black),
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = CVM.WidthScale - 200d
            };
        }

        /// <summary>
        /// Keeps at most three emoji entries, each tied by TimerN to one of three timers. For a
        /// code already shown, only a higher count is accepted and its timer restarted; an equal or
        /// lower count is ignored. A new code evicts the oldest entry when three are present and
        /// stops its timer, so GetAvailableTimer can reuse it. For example, with codes 1, 2 and 3
        /// shown, code 4 removes code 1 and takes its timer.
        /// </summary>
        public void ShowEmoji(int emoji, int count)
        {
            bool found = false;
            for (int i = 0; i < EmojiCo.Count; i++)
            {
                if (EmojiCo[i].EmojiCode == emoji)
                {
                    if (EmojiCo[i].ECount >= count)
                    {
                        return;
                    }
                    EmojiCo[i].ECount = count;
                    found = true;
                    ResetTimer(EmojiCo[i].TimerN, true);
                    break;
                }
            }
            if (!found)
            {
                EmojiVM vm = new EmojiVM();
                vm.EmojiCode = emoji;
                vm.ECount = count;
                if (EmojiCo.Count == 3)
                {
                    ResetTimer(EmojiCo[0].TimerN, false);
                    EmojiCo.RemoveAt(0);
                }
                EmojiCo.Add(vm);
                vm.TimerN = GetAvailableTimer(emoji);
            }
            if (emojiGrid.Visibility != Visibility.Visible)
            {
                emojiGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Empties the emoji list and hides the strip.
        /// </summary>
        public void HideEmoji()
        {
            EmojiCo.Clear();
            if (emojiGrid.Visibility != Visibility.Collapsed)
            {
                emojiGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stopping and then starting a timer restarts its interval from zero. Values of n other
        /// than 1 to 3, including the -1 from GetAvailableTimer, do nothing.
        /// </summary>
        private void ResetTimer(int n, bool restart = true)
        {
            switch (n)
            {
                case 1:
                    emojiTimer1.Stop();
                    if (restart)
                    {
                        emojiTimer1.Start();
                    }
                    break;
                case 2:
                    emojiTimer2.Stop();
                    if (restart)
                    {
                        emojiTimer2.Start();
                    }
                    break;
                case 3:
                    emojiTimer3.Stop();
                    if (restart)
                    {
                        emojiTimer3.Start();
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts the first idle timer of the three and tags it with the emoji code, returning its
        /// number. Returns -1 when all three are running.
        /// </summary>
        private int GetAvailableTimer(int code)
        {
            if (!emojiTimer1.IsEnabled)
            {
                emojiTimer1.Start();
                emojiTimer1.Tag = code;
                return 1;
            }
            if (!emojiTimer2.IsEnabled)
            {
                emojiTimer2.Start();
                emojiTimer2.Tag = code;
                return 2;
            }
            if (!emojiTimer3.IsEnabled)
            {
                emojiTimer3.Start();
                emojiTimer3.Tag = code;
                return 3;
            }
            return -1;
        }

        public void ShowProfile(bool show)
        {
            SDVM.ShowDetail = show;
        }

        /// <summary>
        /// Opens the roll-call screen in its ready state. A num of 0 shows the not-ready panel
        /// instead. Otherwise, when called students exist, up to four of them are listed; setting
        /// ItemsSource to null first forces the list to refresh even with an equal source. Hidden
        /// keeps the name area's space, and the ready button's top margin is 80 with names and 152
        /// without.
        /// </summary>
        public void ShowRollCallReady(int num)
        {
            RainClassroom.Globals.ThisAddIn.NTWinActivate(true);
            HideUIExcept(callGrid);
            callGrid.Visibility = Visibility.Visible;
            RollingGrid.Visibility = Visibility.Collapsed;
            RCTipGrid.Visibility = Visibility.Collapsed;
            SetRollCallUnzoom();
            if (num == 0)
            {
                NotReadyPanel.Visibility = Visibility.Visible;
                ReadyPanel.Visibility = Visibility.Collapsed;
                BackBtn.Focus();
                return;
            }
            List<Rain.Data.StudentInfo> calledList = RainClassroom.Globals.ThisAddIn.Participations.GetCalledListTop(4);
            if (calledList.Count > 0)
            {
                nameGrid.Visibility = Visibility.Visible;
                ReadyBtn.Margin = new Thickness(0d, 80d, 0d, 0d);
                nameList2.ItemsSource = null;
                nameList2.ItemsSource = calledList;
            }
            else
            {
                nameGrid.Visibility = Visibility.Hidden;
                ReadyBtn.Margin = new Thickness(0d, 152d, 0d, 0d);
            }
            ReadyPanel.Visibility = Visibility.Visible;
            NotReadyPanel.Visibility = Visibility.Collapsed;
            countLabel.Content = num.ToString();
            ReadyBtn.Focus();
        }

        /// <summary>
        /// Starts the rolling animation. The interval is reset to IVAL and used as both due time
        /// and period for the parent window's timer. The parent window must be an NTWin, because
        /// the cast throws otherwise. slowDown is cleared so a stop flag from an earlier roll does
        /// not carry over.
        /// </summary>
        public void ShowRollCallStart(int lessonid, int? msgid)
        {
            ReadyPanel.Visibility = Visibility.Collapsed;
            NotReadyPanel.Visibility = Visibility.Collapsed;
            RollingGrid.Visibility = Visibility.Visible;
            interval = IVAL;
            SetRollingBtn(true);
            nameList.ItemsSource = null;
            nameList.ItemsSource = RainClassroom.Globals.ThisAddIn.Participations.GetCalledListTop(4);
            ((NTWin)parentWin).timerRolling.Change(interval, interval);
            slowDown = false;
            SignInList.CallStarted(lessonid, msgid);
        }

        /// <summary>
        /// The button stays disabled until SetRollingBtn(false) re-enables it, which prevents a
        /// second pause request while this one is pending.
        /// </summary>
        public void ShowRollCallPause(int lessonid, int msgid)
        {
            rollBtn.IsEnabled = false;
            RollCallTimer.Start();
            SignInList.CallPause(lessonid, msgid);
        }

        /// <summary>
        /// Resets the roll interval to 360, stops the rolling timer and re-enables the button,
        /// whether or not the screen was visible, so the next start begins from a clean state.
        /// </summary>
        public void HideRollCall(bool wsSend, bool activateSlideShow = true)
        {
            interval = 360;
            ((NTWin)parentWin).timerRolling.Change(-1, -1);
            rollBtn.IsEnabled = true;
            if (callGrid.Visibility == Visibility.Visible)
            {
                callGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
            if (wsSend)
            {
                RainClassroom.RainProtocol.WSSend_ClosedMask(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID(), "call");
            }
        }

        public void HidePost(bool wsSend, bool activateSlideShow = true)
        {
            if (postGrid.Visibility == Visibility.Visible)
            {
                postGrid.Visibility = Visibility.Collapsed;
                // The media element's Source binding is replaced when the post overlay closes.
                postME.SetBinding(MediaElement.SourceProperty, "");
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
            if (wsSend)
            {
                RainClassroom.RainProtocol.WSSend_ClosedMask(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID(), "post");
            }
        }

        public void HideSubjQuesReply(bool wsSend, bool activateSlideShow = true)
        {
            if (subjQuesReplyGrid.Visibility == Visibility.Visible)
            {
                subjQuesReplyGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
            if (wsSend)
            {
                RainClassroom.RainProtocol.WSSend_ClosedMask(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID(), "subjective");
            }
        }

        public void HideDanmu(bool wsSend, bool activateSlideShow = true)
        {
            if (danmuGrid.Visibility == Visibility.Visible)
            {
                danmuGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
            if (wsSend)
            {
                RainClassroom.RainProtocol.WSSend_ClosedMask(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID(), "danmu");
            }
        }

        public void HideWordle(bool wsSend, bool activateSlideShow = true)
        {
            if (wordleGrid.Visibility == Visibility.Visible)
            {
                wordleGrid.Visibility = Visibility.Collapsed;
                if (activateSlideShow)
                {
                    ResetPointerType();
                }
            }
            if (wsSend)
            {
                RainClassroom.RainProtocol.WSSend_ClosedMask(RainClassroom.Globals.ThisAddIn.ActiveLesson.ID, RainClassroom.RainProtocol.NewMsgID(), "wordcloud");
            }
        }
    }
}
