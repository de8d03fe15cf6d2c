/*
 * Lets the presenter view student posts and subjective-question replies inside the curtain
 * control. The presenter can step through replies, switch a post between text, picture and video
 * views, zoom, rotate and drag picture or text content, and send a post or reply to everyone after
 * confirming. Tool-strip clicks arrive as string tags and are routed to the same click handlers
 * the buttons use, with null sender and arguments. Post view state lives in PVM and reply view
 * state in SRVM. The drag handlers and the send methods write whichever of these is in use into
 * the shared ptVM field. The send buttons store SendPost or SendSubjReply in SendMethod and open
 * the confirm panel; the message itself is sent only inside those two methods.
 */
using RainClassroom;
using RainClassroom.Lesson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Resources;
using Rain.Definations;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        /// <summary>
        /// Parameterless delegate shape, the same as SendPost and SendSubjReply.
        /// </summary>
        private delegate void SendDelegate();

        #region PostTools

        /// <summary>
        /// Moves the reply selection back by one, staying put at the first item or on an empty
        /// list, then shows whatever is selected. If nothing is selected, ShowReplyItem gets null
        /// and does nothing.
        /// </summary>
        private void PreviousReply_Click(object sender, RoutedEventArgs e)
        {
            if(subjReList.Items.Count > 0)
            {
                if (subjReList.SelectedIndex > 0)
                {
                    subjReList.SelectedIndex = subjReList.SelectedIndex - 1;
                }
            }

            // Runs even when the selection did not move. subjToolDics must hold a "toolnext" entry
            // or the indexer throws.
            subjToolDics["toolnext"].IsEnabled = true;

            ShowReplyItem(subjReList.SelectedItem as SubjQuesReplyInfo);
        }

        /// <summary>
        /// Mirror of PreviousReply_Click: it moves forward by one unless the last item is already
        /// selected, then re-enables the previous tool.
        /// </summary>
        private void NextReply_Click(object sender, RoutedEventArgs e)
        {
            if (subjReList.Items.Count > 0)
            {
                if(subjReList.SelectedIndex < subjReList.Items.Count - 1)
                {
                    subjReList.SelectedIndex = subjReList.SelectedIndex + 1;
                }                   
            }

            subjToolDics["toolprevious"].IsEnabled = true;

            ShowReplyItem(subjReList.SelectedItem as SubjQuesReplyInfo);
        }

        /// <summary>
        /// Order matters: the reply model and tool list are rebuilt before the first tool is
        /// highlighted and the grid is rebound. Then the server is told with an "sproblemshown"
        /// message, which carries a fresh message id from RainProtocol. Finally, keyboard focus
        /// moves to the tool list.
        /// </summary>
        private void ShowReplyItem(SubjQuesReplyInfo item)
        {
            if (item != null)
            {
                SetReplyItem(item);
                SetSubjTools();
                subjToolList.SelectedIndex = 0;
                replyGrid.DataContext = item;
                Globals.ThisAddIn.RainMessager.Send(new { action = "sproblemshown", lessonid = Globals.ThisAddIn.ActiveLesson.ID, spid = item.ID, msgid = RainProtocol.NewMsgID() });
                subjToolList.Focus();
            }
        }

        #region 主观题回复
        /// <summary>
        /// When the viewbox renders shorter than its text block, this lowers the bottom margin by
        /// the missing height, scaled by the width ratio. Example: postTb 400 wide, postTxtVb 200
        /// wide and 100 high gives scale 2 and fix 200, so Bottom drops by 100. Changing the margin
        /// changes the layout, so the handler can run again while the condition still holds.
        /// </summary>
        private void PostVb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(postTxtVb.ActualHeight < postTb.ActualHeight)
            {
                var pm = postTxtVb.Margin;
                var scale = postTb.ActualWidth / postTxtVb.ActualWidth;
                var fix = postTxtVb.ActualHeight * scale;
                pm.Bottom -= (fix - postTxtVb.ActualHeight);
                postTxtVb.Margin = pm;
            }
        }

        /// <summary>
        /// Same margin adjustment as PostVb_SizeChanged, applied to the subjective reply text.
        /// </summary>
        private void SubjVb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (subjTxtVb.ActualHeight < subjTb.ActualHeight)
            {
                var pm = subjTxtVb.Margin;
                var scale = subjTb.ActualWidth / subjTxtVb.ActualWidth;
                var fix = subjTxtVb.ActualHeight * scale;
                pm.Bottom -= (fix - subjTxtVb.ActualHeight);
                subjTxtVb.Margin = pm;
            }
        }
        #endregion

        /// <summary>
        /// 展示帖子消息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="type">下载视频的方式</param>
        private void SetPostItem(PostInfo item, string type = null)
        {
            // Margins are given for a 1366 by 768 layout and scaled by CVM.WidthScale and
            // CVM.HeightScale, which are used here as the current width and height. Example: at a
            // width of 1920 the left margin becomes 60*1920/1366 ≈ 84.3.
            PVM.SetModel(item);

            postTxtVb.Margin = new Thickness(60 * CVM.WidthScale / 1366, 120 * CVM.HeightScale / 768, 146 * CVM.WidthScale / 1366, 88 * CVM.HeightScale / 768);

            // Text and picture posts need nothing past the model and margins; only video posts get
            // a player setup.
            if (item.HasVideo)
            {

                try
                {
                    PVM.ShowPic = false;
                    PVM.ShowLoading = true;
                    Globals.ThisAddIn.ActiveLesson.PM.DownloadVideo(item.ID, type);
                    videoRAngle = 0;

                    Globals.ThisAddIn.log("CVM.WidthScale = " + CVM.WidthScale);
                    Globals.ThisAddIn.log("CVM.HeightScale = " + CVM.HeightScale);

                    var maxHeight = 640 * CVM.HeightScale / 768;
                    var maxWidth = 1080 * CVM.WidthScale / 1366;

                    // VideoScale is the larger of the height and width ratios against the maximum
                    // area, so the video fits both bounds and keeps its aspect. Example at
                    // 1366x768: the area is 1080x640. A 1920x1080 video gives ratios 1.6875 and
                    // about 1.778, so the scale is 1.778 and it plays at 1080x607.5. Smaller
                    // videos are enlarged the same way: 640x360 also comes out at 1080x607.5.
                    PVM.VideoScale = item.Video.height / maxHeight;

                    if (item.Video.width / maxWidth > PVM.VideoScale)
                    {
                        PVM.VideoScale = item.Video.width / maxWidth;
                    }

                    Globals.ThisAddIn.log("PVM.VideoScale = " + PVM.VideoScale);

                    var playHeight = item.Video.height / PVM.VideoScale;
                    var playWidth = item.Video.width / PVM.VideoScale;
                    videoThumb.Height = playHeight;
                    videoThumb.Width = playWidth;
                    postME.Height = playHeight;
                    postME.Width = playWidth;

                    Globals.ThisAddIn.log("Video Height = " + postME.Height);
                    Globals.ThisAddIn.log("Video Width = " + postME.Width);

                    // The thumbnail is shown and the player controls hidden, rotation is cleared
                    // to videoRAngle, and the timeline is rewound for the new video.
                    videoThumb.Visibility = Visibility.Visible;
                    PVM.RotateAngle = videoRAngle;
                    timelineSlider.Value = 0;
                    MCGrid.Visibility = Visibility.Collapsed;

                    // The player's Source is bound to the item's VideoLocalPath instead of being
                    // assigned once.
                    Binding bind = new Binding("VideoLocalPath");
                    bind.Source = item;
                    postME.SetBinding(MediaElement.SourceProperty, bind);
                }
                catch (Exception e)
                {
                    // Any failure during the setup is logged as an error, and the steps that
                    // already ran stay applied.
                    Globals.ThisAddIn.log(e.Message, LogLevel.Error);
                }
            }
        }

        private void ShowPostVideo_Click(object sender, RoutedEventArgs e)
        {
            ShowPostVideo();
        }

        private void ShowPostPic_Click(object sender, RoutedEventArgs e)
        {
            ShowPostPic();
        }

        private void ShowPostText_Click(object sender, RoutedEventArgs e)
        {
            ShowPostText();
        }

        /// <summary>
        /// Detaches the player through ClearPostStatus and stops a video post so no audio keeps
        /// running behind the text view. The tool index to highlight differs for posts with and
        /// without video.
        /// </summary>
        private void ShowPostText()
        {
            ClearPostStatus();
            PVM.ShowText = true;
            PVM.ShowPic = false;
            PVM.ShowVideo = false;

            if (PVM.HasVideo)
            {
                postME.Pause();
                mediaPlaying = false;
                postVideoTimer.Stop();
            }

            SetPostTools();
            if(!PVM.HasVideo)
            {
                postToolList.SelectedIndex = 2;
            }
            else
            {
                postToolList.SelectedIndex = 3;
            }
        }

        /// <summary>
        /// Switches to the picture view and highlights tool index 2.
        /// </summary>
        private void ShowPostPic()
        {
            ClearPostStatus();
            PVM.ShowText = false;
            PVM.ShowVideo = false;
            PVM.ShowPic = true;

            SetPostTools();
            postToolList.SelectedIndex = 2;
        }

        /// <summary>
        /// ClearPostStatus detaches postME, so it is put back here. Index 0 places it first in
        /// videoGrid, which draws it beneath later children. The video then opens paused, with
        /// mediaPlaying kept in step.
        /// </summary>
        private void ShowPostVideo()
        {
            ClearPostStatus();
            PVM.ShowText = false;
            PVM.ShowPic = false;
            PVM.ShowVideo = true;
            if(!videoGrid.Children.Contains(postME))
            {
                videoGrid.Children.Insert(0, postME);
            }

            SetMediaReady();

            postME.Pause();
            mediaPlaying = false;

            SetPostTools();
            postToolList.SelectedIndex = 3;
        }

        /// <summary>
        /// Every view switch starts here, so only the video view ever has the MediaElement in the
        /// visual tree.
        /// </summary>
        private void ClearPostStatus()
        {
            if (videoGrid.Children.Contains(postME))
            {
                videoGrid.Children.Remove(postME);
            }
            PVM.ClearStatus();
        }

        /// <summary>
        /// DoubleScale.Compare sets ReachMax and ReachMin for the current zoom, and those flags
        /// enable or disable the enlarge and narrow tools. The pan offset is then reset. If the
        /// text viewbox is shorter than its block, it is shifted by half of (top margin + viewbox
        /// height − HeightScale). Example: Top 120, height 400, HeightScale 768 gives TranslateY =
        /// 124.
        /// </summary>
        private void SetPostZoomStatus()
        {
            DoubleScale.Compare(PVM.ZoomScale);

            PVM.MaxScaleEnable = !DoubleScale.ReachMax;
            PVM.MinScaleEnable = !DoubleScale.ReachMin;

            postToolDics["toolenlarge"].IsEnabled = PVM.MaxScaleEnable;
            postToolDics["toolnarrow"].IsEnabled = PVM.MinScaleEnable;

            PVM.TranslateX = 0;
            PVM.TranslateY = 0;

            if (postTxtVb.ActualHeight < postTb.ActualHeight)
            {
                var margin = postTxtVb.Margin;
                var fixed_height = margin.Top + postTxtVb.ActualHeight;
                PVM.TranslateY = -(fixed_height - CVM.HeightScale) / 2;
            }
        }

        /// <summary>
        /// If GetNext throws, ZoomScale keeps its old value. If only SetPostZoomStatus throws, the
        /// new zoom stays and the tool states may be stale. Either way the error is only logged.
        /// </summary>
        private void PostEnlarge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PVM.ZoomScale = DoubleScale.GetNext(PVM.ZoomScale);
                SetPostZoomStatus();
            }
            catch(Exception ex)
            {
                Globals.ThisAddIn.log(ex.Message);
            }
        }

        private void PostNarrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PVM.ZoomScale = DoubleScale.GetPrevious(PVM.ZoomScale);
                SetPostZoomStatus();
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log(ex.Message);
            }
        }

        /// <summary>
        /// The pan offset is cleared because Image_MouseMove reads TranslateX and TranslateY along
        /// different screen axes for each quarter turn.
        /// </summary>
        private void RotatePostPic_Click(object sender, RoutedEventArgs e)
        {
            PVM.RotateAngle = DoubleAngle.GetNext(PVM.RotateAngle);
            PVM.TranslateX = 0;
            PVM.TranslateY = 0;
        }

        /// <summary>
        /// Nothing is sent here. It prepares the confirm panel with the "sendpostconfirm" label,
        /// stores SendPost as the action, and starts delayFocusTimer.
        /// </summary>
        private void SendPost_Click(object sender, RoutedEventArgs e)
        {
            if (PVM.SendEnable)
            {
                SCVM.StatusClear();
                SCVM.ConfirmText = LHO.GetMsgLableValue("sendpostconfirm", true);
                SCVM.ConfirmVisible = true;
                SendMethod = SendPost;

                ShowConfirm();

                delayFocusTimer.Start();
            }
        }

        /// <summary>
        /// Disables the send tool and SendEnable before sending, so the post cannot be sent twice.
        /// The post comes from postList's selection, not from PVM. With no selection, nothing is
        /// sent but the tool stays disabled.
        /// </summary>
        private void SendPost()
        {
            postToolDics["toolsendtoall"].IsEnabled = false;
            sendCGrid.Visibility = Visibility.Collapsed;
            ptVM = PVM;
            PVM.SendEnable = false;

            var pi = postList.SelectedItem as PostInfo;
            
            if(pi != null)
            {
                // A "sendpost" message with the lesson and post ids; the post is then marked
                // IsSend.
                Globals.ThisAddIn.RainMessager.Send(new { action = "sendpost", lessonid = Globals.ThisAddIn.ActiveLesson.ID, postid = pi.ID });
                pi.IsSend = true;
            }
        }

        private void ShowTimerOptions_Click(object sender, RoutedEventArgs e)
        {
            ShowTimerOptions(true);
        }

        /// <summary>
        /// Ends the current problem only if a problem slide with a problem is loaded. ProblemID is
        /// nullable and .Value requires it to be set.
        /// </summary>
        private void EndProblem_Click(object sender, RoutedEventArgs e)
        {
            if (ProblemSlide != null)
            {
                if(ProblemSlide.Problem != null)
                {
                    EndProblemNow(ProblemSlide.Problem.ProblemID.Value);
                }
            }
        }

        private void ShowReplyPic_Click(object sender, RoutedEventArgs e)
        {
            ShowReplyPic(true);
        }

        private void ShowReplyText_Click(object sender, RoutedEventArgs e)
        {
            ShowReplyPic(false);
        }

        private void ClearReplyStatus()
        {
            SRVM.ClearStatus();
        }

        /// <summary>
        /// showpic false gives the text view. Either way the reply state is cleared first and tool
        /// index 2 is highlighted.
        /// </summary>
        private void ShowReplyPic(Boolean showpic)
        {
            ClearReplyStatus();
            SRVM.ShowPic = showpic;

            SetSubjTools();
            subjToolList.SelectedIndex = 2;
        }

        /// <summary>
        /// Same logic as SetPostZoomStatus, working on SRVM and the subjective tool entries.
        /// </summary>
        private void SetReplyZoomStatus()
        {
            DoubleScale.Compare(SRVM.ZoomScale);

            SRVM.MaxScaleEnable = !DoubleScale.ReachMax;
            SRVM.MinScaleEnable = !DoubleScale.ReachMin;

            subjToolDics["toolenlarge"].IsEnabled = SRVM.MaxScaleEnable;
            subjToolDics["toolnarrow"].IsEnabled = SRVM.MinScaleEnable;

            SRVM.TranslateX = 0;
            SRVM.TranslateY = 0;

            if (subjTxtVb.ActualHeight < subjTb.ActualHeight)
            {
                var margin = subjTxtVb.Margin;
                var fixed_height = margin.Top + subjTxtVb.ActualHeight;
                SRVM.TranslateY = -(fixed_height - CVM.HeightScale) / 2;
            }
        }

        /// <summary>
        /// Same error handling as PostEnlarge_Click: an exception is only logged, and ZoomScale
        /// keeps whatever was assigned before it.
        /// </summary>
        private void ReplyEnlarge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SRVM.ZoomScale = DoubleScale.GetNext(SRVM.ZoomScale);
                SetReplyZoomStatus();
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log(ex.Message);
            }
        }

        private void ReplyNarrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SRVM.ZoomScale = DoubleScale.GetPrevious(SRVM.ZoomScale);
                SetReplyZoomStatus();
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log(ex.Message);
            }
        }

        /// <summary>
        /// Clears the pan offset for the same reason as RotatePostPic_Click.
        /// </summary>
        private void RotateReplyPic_Click(object sender, RoutedEventArgs e)
        {
            SRVM.RotateAngle = DoubleAngle.GetNext(SRVM.RotateAngle);
            SRVM.TranslateX = 0;
            SRVM.TranslateY = 0;
        }

        /// <summary>
        /// Prepares the confirm panel for a reply, as SendPost_Click does for a post, storing
        /// SendSubjReply as the action.
        /// </summary>
        private void SendSubjReply_Click(object sender, RoutedEventArgs e)
        {
            if (SRVM.SendEnable)
            {
                SCVM.StatusClear();
                SCVM.ConfirmText = LHO.GetMsgLableValue("sendsubjreplyconfirm", true);
                SCVM.ConfirmVisible = true;
                SendMethod = SendSubjReply;

                ShowConfirm();

                delayFocusTimer.Start();
            }
        }

        /// <summary>
        /// The reply is read from replyGrid.DataContext, which ShowReplyItem sets. When a reply is
        /// present, the message also carries the problem id, so ProblemSlide and its Problem must
        /// be loaded then.
        /// </summary>
        private void SendSubjReply()
        {
            subjToolDics["toolsendtoall"].IsEnabled = false;
            sendCGrid.Visibility = Visibility.Collapsed;
            ptVM = SRVM;
            SRVM.SendEnable = false;

            var sp = replyGrid.DataContext as SubjQuesReplyInfo;
            if(sp != null)
            {
                Globals.ThisAddIn.RainMessager.Send(new { action = "sendsproblem", lessonid = Globals.ThisAddIn.ActiveLesson.ID, spid = sp.ID, problemid = ProblemSlide.Problem.ProblemID });
                sp.IsSend = true;
            }
        }

        /// <summary>
        /// Records the drag start in the coordinates of the Image's parent Grid; the sender must be
        /// an Image placed directly in a Grid.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var parent = ((sender as Image).Parent as Grid);
                startPoint = e.GetPosition(parent);
            }
        }

        /// <summary>
        /// Pans a picture while the left button is held. The view model comes from the parent
        /// Grid's Tag, so the same handler serves posts and replies.
        /// </summary>
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && startPoint.HasValue)
            {
                var img = sender as Image;
                var parent = (img.Parent as Grid);
                curPoint = e.GetPosition(parent);
                ptVM = parent.Tag as PicTextVM;

                // spacing lets the image edge move up to 100 pixels past the centre-based limits
                // computed below.
                double new_x, new_y, mix, miy, max, may;
                double spacing = 100;
                // dx and dy are the mouse movement divided by zoom, so TranslateX and TranslateY
                // are kept in unzoomed units.
                double dx = (curPoint.Value.X - startPoint.Value.X) / ptVM.ZoomScale;
                double dy = (curPoint.Value.Y - startPoint.Value.Y) / ptVM.ZoomScale;

                // Picks the quarter turn from the angle: 270 gives 3, 450 gives 5 % 4 = 1.
                switch ((Int32)ptVM.RotateAngle / 90 % 4)
                {
                    // Upright: new_x and new_y are the on-screen offsets after this move. Example
                    // with parent width 1000, image width 600 and zoom 1: the range is −100 to
                    // 100. At zoom 2 it becomes −200 to 200. An axis whose candidate offset falls
                    // outside its range keeps its old offset for this event.
                    case 0:
                        new_x = ptVM.TranslateX * ptVM.ZoomScale + (curPoint.Value.X - startPoint.Value.X);
                        new_y = ptVM.TranslateY * ptVM.ZoomScale + (curPoint.Value.Y - startPoint.Value.Y);
                        mix = -Math.Abs(0 - parent.ActualWidth / 2 + img.ActualWidth / 2 * ptVM.ZoomScale + spacing);
                        miy = -Math.Abs(0 - parent.ActualHeight / 2 + img.ActualHeight / 2 * ptVM.ZoomScale + spacing);
                        max = Math.Abs(parent.ActualWidth / 2 - img.ActualWidth / 2 * ptVM.ZoomScale - spacing);
                        may = Math.Abs(parent.ActualHeight / 2 - img.ActualHeight / 2 * ptVM.ZoomScale - spacing);
                        if (new_x >= mix && new_x <= max)
                        {
                            ptVM.TranslateX += dx;
                        }
                        if (new_y >= miy && new_y <= may)
                        {
                            ptVM.TranslateY += dy;
                        }
                        break;
                    // Quarter turn: the stored offsets map to screen axes as x = −TranslateY and y
                    // = TranslateX, and the image's width and height swap in the bounds. A
                    // horizontal drag therefore changes TranslateY with the sign flipped, and a
                    // vertical drag changes TranslateX.
                    case 1:
                        new_x = -ptVM.TranslateY * ptVM.ZoomScale + (curPoint.Value.X - startPoint.Value.X);
                        new_y = ptVM.TranslateX * ptVM.ZoomScale  + (curPoint.Value.Y - startPoint.Value.Y);
                        mix = -Math.Abs(0 - parent.ActualWidth / 2 + img.ActualHeight / 2 * ptVM.ZoomScale + spacing);
                        miy = -Math.Abs(0 - parent.ActualHeight / 2 + img.ActualWidth / 2 * ptVM.ZoomScale + spacing);
                        max = Math.Abs(parent.ActualWidth / 2 - img.ActualHeight / 2 * ptVM.ZoomScale - spacing);
                        may = Math.Abs(parent.ActualHeight / 2 - img.ActualWidth / 2 * ptVM.ZoomScale - spacing);
                        if (new_x >= mix && new_x <= max)
                        {
                            ptVM.TranslateY += -dx;
                        }
                        if (new_y >= miy && new_y <= may)
                        {
                            ptVM.TranslateX += dy;
                        }
                        break;
                    // Half turn: both stored offsets are inverted on screen, so both deltas are
                    // applied negated, and width and height keep their places.
                    case 2:
                        new_x = -ptVM.TranslateX * ptVM.ZoomScale + (curPoint.Value.X - startPoint.Value.X);
                        new_y = -ptVM.TranslateY * ptVM.ZoomScale + (curPoint.Value.Y - startPoint.Value.Y);
                        mix = -Math.Abs(0 - parent.ActualWidth / 2 + img.ActualWidth / 2 * ptVM.ZoomScale + spacing);
                        miy = -Math.Abs(0 - parent.ActualHeight / 2 + img.ActualHeight / 2 * ptVM.ZoomScale + spacing);
                        max = Math.Abs(parent.ActualWidth / 2 - img.ActualWidth / 2 * ptVM.ZoomScale - spacing);
                        may = Math.Abs(parent.ActualHeight / 2 - img.ActualHeight / 2 * ptVM.ZoomScale - spacing);
                        if (new_x >= mix && new_x <= max)
                        {
                            ptVM.TranslateX += -dx;
                        }
                        if (new_y >= miy && new_y <= may)
                        {
                            ptVM.TranslateY += -dy;
                        }
                        break;
                    // Three quarter turn: x = TranslateY and y = −TranslateX. dx goes to
                    // TranslateY and −dy to TranslateX, with width and height swapped as in case
                    // 1.
                    case 3:
                        new_x = ptVM.TranslateY * ptVM.ZoomScale + (curPoint.Value.X - startPoint.Value.X);
                        new_y = -ptVM.TranslateX * ptVM.ZoomScale + (curPoint.Value.Y - startPoint.Value.Y);
                        mix = -Math.Abs(0 - parent.ActualWidth / 2 + img.ActualHeight / 2 * ptVM.ZoomScale + spacing);
                        miy = -Math.Abs(0 - parent.ActualHeight / 2 + img.ActualWidth / 2 * ptVM.ZoomScale + spacing);
                        max = Math.Abs(parent.ActualWidth / 2 - img.ActualHeight / 2 * ptVM.ZoomScale - spacing);
                        may = Math.Abs(parent.ActualHeight / 2 - img.ActualWidth / 2 * ptVM.ZoomScale - spacing);
                        if (new_x >= mix && new_x <= max)
                        {
                            ptVM.TranslateY += dx;
                        }
                        if (new_y >= miy && new_y <= may)
                        {
                            ptVM.TranslateX += -dy;
                        }
                        break;
                }

                // The start point moves on each event, so every move applies only the movement
                // since the previous event.
                startPoint = curPoint;
            }
        }

        /// <summary>
        /// Clearing the start point makes later moves ignored until a new left press.
        /// </summary>
        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                startPoint = null;
            }
        }

        /// <summary>
        /// Extends a horizontal scroll by one more step when the scroll jumped by more than a step,
        /// and only for a left-to-right CurList. Vertical-only changes return early.
        /// </summary>
        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if(e.HorizontalChange == 0)
            {
                return;
            }

            if(CurList != null)
            {
                if(CurList.FlowDirection== FlowDirection.LeftToRight)
                {
                    var sv = sender as ScrollViewer;
                    var Target = sv.HorizontalOffset;
                    // The step is the ScrollViewer's Tag scaled from a width of 1366. Example: Tag
                    // 200 at a width of 1366 gives 200; a change of 250 moves the offset a further
                    // 200.
                    var Step = Convert.ToInt32(sv.Tag) * CVM.WidthScale / 1366;
                    // The extra ScrollToHorizontalOffset raises ScrollChanged again with a change
                    // of exactly one step. The 0.5 margin keeps that second event from adding yet
                    // another step.
                    if (e.HorizontalChange > Step + 0.5)
                    {
                        Target += Step;
                        sv.ScrollToHorizontalOffset(Target);
                    }
                    else if (e.HorizontalChange < -Step - 0.5)
                    {
                        Target -= Step;
                        sv.ScrollToHorizontalOffset(Target);
                    }
                }
            }
        }

        #region PostTools

        /// <summary>
        /// Acts only on a tool Border whose ScaleTransform has ScaleX above 1. The enabled check
        /// reads the list's selected ToolItem, and the command is taken from the clicked Border's
        /// Tag.
        /// </summary>
        private void PostToolItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = sender as Border;
            if((item.RenderTransform as ScaleTransform).ScaleX>1)
            {
                var mi = postToolList.SelectedItem as ToolItem;
                if (mi != null && mi.IsEnabled)
                {
                    var cmd = item.Tag.ToString();
                    PostToolItemCmd(cmd);
                }
            }
        }

        /// <summary>
        /// Maps a tool tag to the matching click handler; unknown tags do nothing. "toolshowvtext"
        /// and "toolshowtext" both lead to the text view, pausing playback first. Play and pause
        /// share one toggle.
        /// </summary>
        private void PostToolItemCmd(String tag)
        {
            switch (tag)
            {
                case "toolprevious":
                    PreviousPost_Click(null, null);
                    break;
                case "toolnext":
                    NextPost_Click(null, null);
                    break;
                case "toolshowvtext":
                case "toolshowtext":
                    if(mediaPlaying)
                    {
                        MediaPause();
                    }
                    ShowPostText_Click(null, null);
                    break;
                // Opens the video view, pauses, and calls Media_MouseMove with null arguments.
                case "toolshowvideo":
                    ShowPostVideo_Click(null, null);
                    MediaPause();
                    Media_MouseMove(null, null);
                    break;
                case "toolshowpic":
                    ShowPostPic_Click(null, null);
                    break;
                case "toolenlarge":
                    PostEnlarge_Click(null, null);
                    break;
                case "toolnarrow":
                    PostNarrow_Click(null, null);
                    break;
                case "toolrotate":
                    RotatePostPic_Click(null, null);
                    break;
                case "toolsendtoall":
                    SendPost_Click(null, null);
                    break;
                case "toolvideoplay":
                case "toolvideopause":
                    PlayPauseSwitch();
                    break;
            }
        }

        #endregion

        #region SubjTools
        /// <summary>
        /// Same gate as PostToolItem_MouseDown, using the subjective tool list.
        /// </summary>
        private void SubjToolItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = sender as Border;
            if ((item.RenderTransform as ScaleTransform).ScaleX > 1)
            {
                var mi = subjToolList.SelectedItem as ToolItem;
                if (mi != null && mi.IsEnabled)
                {
                    var cmd = item.Tag.ToString();
                    SubjToolItemCmd(cmd);
                }
            }
        }

        /// <summary>
        /// Reply tool tags map to the reply handlers; there are no video tags here, and unknown
        /// tags do nothing.
        /// </summary>
        private void SubjToolItemCmd(String tag)
        {
            switch (tag)
            {
                case "toolprevious":
                    PreviousReply_Click(null, null);
                    break;
                case "toolnext":
                    NextReply_Click(null, null);
                    break;
                case "toolshowtext":
                    ShowReplyText_Click(null, null);
                    break;
                case "toolshowpic":
                    ShowReplyPic_Click(null, null);
                    break;
                case "toolenlarge":
                    ReplyEnlarge_Click(null, null);
                    break;
                case "toolnarrow":
                    ReplyNarrow_Click(null, null);
                    break;
                case "toolrotate":
                    RotateReplyPic_Click(null, null);
                    break;
                case "toolsendtoall":
                    SendSubjReply_Click(null, null);
                    break;
            }
        }

        #endregion

        #region TextDrag

        /// <summary>
        /// Expects TextBlock → StackPanel → Viewbox → Grid nesting. Any other nesting throws when
        /// the casts give null, and the catch only logs it.
        /// </summary>
        private void Text_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Globals.ThisAddIn.log("Text Drag MouseDown");
                if (e.ChangedButton == MouseButton.Left)
                {
                    var parent = (((sender as TextBlock).Parent as StackPanel).Parent as Viewbox).Parent as Grid;
                    txtStartPoint = e.GetPosition(parent);
                }
            }
            catch(Exception ex)
            {
                Globals.ThisAddIn.log(ex.Message);
            }
        }

        /// <summary>
        /// Pans post or reply text inside the parent Grid. Unlike the image drag, the delta is not
        /// divided by zoom and there is no extra spacing.
        /// </summary>
        private void Text_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed && txtStartPoint.HasValue)
                {
                    Globals.ThisAddIn.log("Text Drag MouseMove");
                    var tx = sender as TextBlock;
                    var vb = (tx.Parent as StackPanel).Parent as Viewbox;
                    var parent = vb.Parent as Grid;
                    txtCurPoint = e.GetPosition(parent);
                    ptVM = parent.Tag as PicTextVM;

                    // hs and ws scale from the 1366 by 768 layout. rh and rw are the viewbox size
                    // in layout units.
                    var hs = CVM.HeightScale / 768;
                    var ws = CVM.WidthScale / 1366;
                    var rh = vb.ActualHeight / hs;
                    var rw = vb.ActualWidth / ws;

                    // A text block smaller than the viewbox in layout units uses its own size
                    // scaled to the screen; otherwise the viewbox's rendered size is used.
                    var h = tx.ActualHeight < rh ? tx.ActualHeight * hs : vb.ActualHeight;
                    var w = tx.ActualWidth < rw ? tx.ActualWidth * ws : vb.ActualWidth;

                    var spacing = 0d;

                    var new_x = ptVM.TranslateX + (txtCurPoint.Value.X - txtStartPoint.Value.X);
                    var new_y = ptVM.TranslateY + (txtCurPoint.Value.Y - txtStartPoint.Value.Y);
                    var ph = parent.ActualHeight;
                    var pw = parent.ActualWidth;

                    double varea = 0, harea = 0, mby = 0, mtx = 0;
                    // A negative bottom margin, set by PostVb_SizeChanged, means the viewbox
                    // reaches past the Grid. The vertical area then grows by both margins, and
                    // varea holds how far the bottom overhang exceeds the top. Otherwise harea is
                    // the margin difference that moves the vertical centre.
                    if(vb.Margin.Bottom < 0)
                    {
                        ph = Math.Abs(vb.Margin.Bottom) + Math.Abs(vb.Margin.Top) + parent.ActualHeight;
                        varea = Math.Abs(vb.Margin.Bottom) - Math.Abs(vb.Margin.Top);
                    }                       
                    else
                        harea = Math.Abs(vb.Margin.Bottom - vb.Margin.Top);

                    // When the zoomed text is wider than the Grid, mtx widens the right limit by
                    // the side-margin difference; otherwise mby moves the horizontal centre by it.
                    if(vb.ActualWidth * ptVM.ZoomScale>parent.ActualWidth)
                        mtx = Math.Abs(vb.Margin.Right - vb.Margin.Left);
                    else
                        mby = Math.Abs(vb.Margin.Right - vb.Margin.Left);

                    // Example with Grid width 1366, w 800, zoom 1, margins 60 and 146, and the
                    // viewbox narrower than the Grid: mby is 86, the left limit is −240 and the
                    // right limit is 326.
                    var mix = -Math.Abs(-(parent.ActualWidth - mby) / 2 + w / 2 * ptVM.ZoomScale + spacing);
                    var max = Math.Abs((parent.ActualWidth + mby) / 2 - w / 2 * ptVM.ZoomScale - spacing)+ mtx;
                    var miy = -Math.Abs(-(ph - harea) / 2 + h / 2 * ptVM.ZoomScale + spacing) 
                        - varea * ptVM.ZoomScale - harea;
                    var may = Math.Abs((ph + harea) / 2 - h / 2 * ptVM.ZoomScale - spacing) - harea;

                    if (new_x >= mix && new_x <= max)
                    {
                        ptVM.TranslateX += (txtCurPoint.Value.X - txtStartPoint.Value.X);
                    }
                    if (new_y >= miy && new_y <= may)
                    {
                        ptVM.TranslateY += (txtCurPoint.Value.Y - txtStartPoint.Value.Y);
                    }

                    txtStartPoint = txtCurPoint;
                }
            }
            catch(Exception ex)
            {
                Globals.ThisAddIn.log(ex.Message);
            }
        }

        /// <summary>
        /// Clearing the start point stops the text drag until the next left press.
        /// </summary>
        private void Text_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                txtStartPoint = null;
            }
        }
        #endregion

        /// <summary>
        /// Sets rollcall to 590x340. If the screen width is under twice 590, the viewbox takes half
        /// the screen in each dimension; otherwise it stays 590x340. Example: a width of 1024 gives
        /// 512 by half the height, while 1366 keeps 590x340.
        /// </summary>
        private void SetRollCallZoom()
        {
            this.rollcall.Width = 590;
            this.rollcall.Height = 340;
            if (CVM.WidthScale / this.rollcall.Width < 2)
            {
                this.rollcallVb.Width = CVM.WidthScale / 2;
                this.rollcallVb.Height = CVM.HeightScale / 2;
            }
            else
            {
                this.rollcallVb.Width = 590;
                this.rollcallVb.Height = 340;
            }

            RCTVM.Zoomed = true;
            // Centres the roll-call viewbox. At 1366x768 with 590x340 this gives 388 and 214.
            RCTVM.TranslateX = (CVM.WidthScale - this.rollcallVb.Width)/2;
            RCTVM.TranslateY = (CVM.HeightScale- this.rollcallVb.Height)/2;

            // Spans are widened so these panels cover the two rows or columns in the zoomed
            // layout.
            Grid.SetColumnSpan(theVb, 2);
            Grid.SetRowSpan(ReadyPanel, 2);
            Grid.SetRowSpan(NotReadyPanel, 2);
            Grid.SetRowSpan(RollingGrid, 2);
            Grid.SetRowSpan(RCTipGrid, 2);

            cardVb.Height = cardB.Height * 0.7;

            ReadyBtn.Margin = new Thickness(0, 50, 0, 0);
            BackBtn.Margin = new Thickness(0, 50, 0, 0);
            
        }
        #endregion
    }

}
