/*
 * Drives the menu and list side of the curtain overlay. ExeMenuCommand turns a chosen menu entry
 * into an action: sending a problem with a time option, showing results, danmu and posts, paper
 * and quiz folders, slide thumbnails, roll call or ending the show. Each view sets CurList, the
 * list that the shared Previous/Next buttons and the delayed focus logic act on.
 * GridVisibleChanged tracks the visible grid in VisibleElement and stops the polling timers of
 * grids that are hidden. The problem entries at the top of menuItems are rebuilt to match whether
 * the current problem has been sent. Several mouse handlers act only while their scale transform's
 * ScaleX is above 1.
 */
using RainForms;
using RainUtils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RainClassroom;
using Rain.Data;
using RainData;
using HidSharp;
using RainWindows;
using System.Windows.Shell;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {

        /// <summary>
        /// Only passes the release on to dm when it is set; with no dm this does nothing.
        /// </summary>
        public void ReleaseDanmu()
        {
            if (dm != null)
            {
                dm.ReleaseShoot();
            }
        }


        /// <summary>
        /// Opens the operation menu and makes menuList the list that Previous/Next and the focus
        /// logic work on.
        /// </summary>
        public void ShowMenu()
        {
            HideUIExcept(menuGrid);
            CurList = menuList;
            menuGrid.Visibility = Visibility.Visible;

            // Falls back to the first entry so the ScrollIntoView below gets a valid index; this
            // needs menuList to hold at least one item.
            if (menuList.SelectedIndex < 0)
            {
                menuList.SelectedIndex = 0;
            }
            menuList.ScrollIntoView(menuList.Items[menuList.SelectedIndex]);
            Globals.ThisAddIn.log("ShowMenu activate parent window", Definations.LogLevel.NORMAL);
            Globals.ThisAddIn.NTWinActivate(true);
            // Caps the unread badge at 99, so 150 unread posts show as 99.
            int n = Globals.ThisAddIn.ActiveLesson.PM.GetUnreadPostNum();
            if (n > 99)
            {
                n = 99;
            }
            // Writes the badge to the third entry from the end; this depends on the menu order,
            // which stays stable because SwitchProbMenu inserts and removes entries only at the
            // front.
            menuItems[menuItems.Count - 3].UnreadNum = n;
        }

        /// <summary>
        /// Containers are generated asynchronously, so focus can only be placed once generation has
        /// finished; the focus work is queued at Input priority rather than run here.
        /// </summary>
        private void CurItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (CurList != null && VisibleElement != null && CurList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated &&
                CurList.SelectedIndex >= 0)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(DelayedAction));
            }
        }

        /// <summary>
        /// Checks the conditions again because CurList, VisibleElement or the selection may have
        /// changed between queuing and running.
        /// </summary>
        private void DelayedAction()
        {
            if (CurList != null && VisibleElement != null && CurList.SelectedIndex >= 0)
            {
                var focusedItem = CurList.ItemContainerGenerator.ContainerFromIndex(CurList.SelectedIndex) as ListBoxItem;

                // Sets logical focus inside the focus scope of the visible grid to the selected
                // container, then gives keyboard focus to the list so arrow keys start from that
                // item.
                FocusManager.SetFocusedElement(VisibleElement, focusedItem);

                CurList.Focus();
            }
        }

        /// <summary>
        /// Opens the time option list for the problem on the current slide and returns without
        /// showing anything when that slide carries no problem.
        /// </summary>
        public void ShowTimerOptions(bool prolong = false)
        {
            if (ProblemSlide == null || ProblemSlide.Problem == null)
            {
                //如果不是作答页不显示
                return;
            }

            // Only unsent problems are prepared here: short answers go through the group check and
            // all other types go straight to SetTimerOption; sent problems skip both steps.
            if (ProblemSlide.Problem.Type == "ShortAnswer" && !ProblemSlide.Problem.IsSend)
            {
                //简答题并且未发送，可能需要发起分组
                CheckGroupInfo(prolong);
            }
            else if (!ProblemSlide.Problem.IsSend)
            {
                //不是简答题并且未发送，按直接发送处理
                SetTimerOption(false, prolong);
            }

            // A prolong request on a short answer also runs the group check, so time can be
            // extended per group as well.
            if(ProblemSlide.Problem.Type == "ShortAnswer" && prolong == true)
            {
                //发送简答题延长时间时也需要检测分组信息
                CheckGroupInfo(prolong);
            }
            // The option list is shown inside problemGrid once every other view is hidden, and the
            // parent window is activated so it receives input.
            HideUIExcept(problemGrid);
            ShowTimerList(prolong);
            problemGrid.Visibility = Visibility.Visible;
            Globals.ThisAddIn.NTWinActivate(true);
        }

        /// <summary>
        /// Makes timerList the current list and picks its starting entry: index 1 when a problem
        /// option is already set and this is not a prolong request, otherwise index 0.
        /// </summary>
        private void ShowTimerList(bool prolong = false)
        {
            CurList = timerList;
            if (curProbOption != null && !prolong)
            {
                timerList.SelectedIndex = 1;
            }
            else
            {
                timerList.SelectedIndex = 0;
            }
            timerList.ScrollIntoView(timerList.Items[timerList.SelectedIndex]);
            timerList.Visibility = Visibility.Visible;
            // Hides the group list so a new pass always starts at the time options, not at a group
            // step left over from before.
            groupList.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Refills slides from the active presentation, binds slideList to the presentation's
        /// Slides collection and opens the thumbnail view with its slide-in animation.
        /// </summary>
        public void ShowThumbnail()
        {
            slides.Clear();
            for (int i = 0; i < Globals.ThisAddIn.ActivePres.Slides.Count; i++)
            {
                slides.Add(Globals.ThisAddIn.ActivePres.Slides[i]);
            }
            slideList.ItemsSource = Globals.ThisAddIn.ActivePres.Slides;
            CurList = slideList;
            slidesGrid.Visibility = Visibility.Visible;
            AnimateSlideIn();
            Globals.ThisAddIn.NTWinActivate(true);
            // Turns the current slide number into a zero-based list position, so slide 5 selects
            // index 4; the slide-in animation scrolls this item into view when it completes.
            slideList.SelectedIndex = Globals.ThisAddIn.CurrentSlideIndex - 1;
            // Polls doubts at once and then every 3000 ms; AnimateSlideOut and GridVisibleChanged
            // stop it again when the thumbnails close.
            doubtsUpdateTimer.Change(0, 3000);
        }

        /// <summary>
        /// The parent must be an NTWin, because the cast throws for any other Window; each call
        /// adds one more device change subscription.
        /// </summary>
        public void SetParent(Window win)
        {
            parentWin = win;
            ((NTWin)(parentWin)).RainUSBDeviceChanged += DanmakuCurtain_RainUSBDeviceChanged;
        }

        /// <summary>
        /// Shows the notice bar exactly when the parent reports a device, then puts focus back on
        /// this control.
        /// </summary>
        private void DanmakuCurtain_RainUSBDeviceChanged(object sender, EventArgs e)
        {
            CVM.NoticeBarVisible = ((NTWin)parentWin).HasRainUSBDevice;
            SetFocus();
        }

        /// <summary>
        /// Executes the selected menu entry when it is clicked while the enlarged view is visible
        /// (ScaleX above 1); clicks at normal scale are ignored.
        /// </summary>
        private void menuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScaleTransform st = ((sender as Grid).Parent as Viewbox).LayoutTransform as ScaleTransform;
            if (st.ScaleX > 1)//说明透视窗口此时可见
            {
                selectedMenu = (menuList.SelectedItem as MenuItem);
                if (selectedMenu != null)
                {
                    // The menu is hidden before the command runs, so a command that opens its own
                    // grid takes over the screen.
                    menuGrid.Visibility = Visibility.Hidden;//隐藏操作列表，其他列表显示与否需要根据具体情况确定
                    ExeMenuCommand(selectedMenu);
                }
            }
        }

        /// <summary>
        /// Finds the menu entry whose command is the one just run and exchanges its text, key and
        /// command with the spare danmuSwitch entry, so the menu then offers what danmuSwitch held.
        /// </summary>
        public void DanmuSwitch(bool danmuOn)
        {
            string sk = "danmuoff";

            if (danmuOn)
            {
                sk = "danmuon";
            }

            // Only the first matching entry is swapped; when none matches, nothing is swapped, but
            // the panel images below still change.
            for (int i = 0; i < menuItems.Count; i++)
            {
                if (menuItems[i].Command == sk)
                {
                    DanmuSwitch(menuItems[i]);
                    break;
                }
            }

            // Keeps the panel's danmu button and the switch background in line with the new state.
            if (danmuOn)
            {
                DanmuBtn.Image = ImageUtils.BitmapToImageSource(RainData.Properties.Resources.turndanmuon);//面板中的弹幕按钮也切换
                danmuSwitchBtn.Background = ImageUtils.BitmapToImageBrush(RainData.Properties.Resources.ondmu);
            }
            else
            {
                DanmuBtn.Image = ImageUtils.BitmapToImageSource(RainData.Properties.Resources.turndanmuoff);//面板中的弹幕按钮也切换
                danmuSwitchBtn.Background = ImageUtils.BitmapToImageBrush(RainData.Properties.Resources.offdmu);
            }
        }

        /// <summary>
        /// Swaps the three values between the menu entry and danmuSwitch; the entry's values are
        /// saved first because SetSwitch overwrites them.
        /// </summary>
        private void DanmuSwitch(MenuItem item)
        {
            string tKeyT = item.TKey; string pKeyT = item.PKey; string commandT = item.Command;
            item.SetSwitch(danmuSwitch.TKey, danmuSwitch.PKey, danmuSwitch.Command);
            danmuSwitch.SetSwitch(tKeyT, pKeyT, commandT);
        }

        /// <summary>
        /// 互换两个菜单按钮的文案和快捷键
        /// </summary>
        /// <param name="itemA">被切换的按钮</param>
        /// <param name="itemB">用于切换的按钮</param>
        private void ToolItemSwitch(ToolItem itemA, ToolItem itemB)
        {
            // The temporaries keep A's values before they are overwritten; unlike DanmuSwitch, the
            // command itself is not exchanged.
            string tKeyT = itemA.TKey; string pKeyT = itemA.PKey;
            itemA.TKey = itemB.TKey;
            itemA.PKey = itemB.PKey;
            itemB.TKey = tKeyT;
            itemB.PKey = pKeyT;
        }

        /// <summary>
        /// 执行操作面板发出的各种命令
        /// </summary>
        /// <param name="item"></param>
        private void ExeMenuCommand(MenuItem item)
        {
            // Commands that match no case fall to default and do nothing.
            switch (item.Command)
            {
                case "sendproblem"://展开问题列表，选择发送问题方式
                    ShowTimerOptions();
                    break;
                case "showprobresult":
                    // Without a problem on the current slide there is no result to show, so the
                    // command ends here.
                    if (ProblemSlide == null || ProblemSlide.Problem == null)
                    {
                        return;
                    }
                    // Problems with countable answers show a column chart; otherwise the reply
                    // list opens with its first reply selected and in view when there is one.
                    if (ProblemSlide.Problem.HasCountableAnswers == true)
                    {
                        //柱状图
                        ShowColumnChart(true, ProblemSlide.Problem.ProblemID.Value, Globals.ThisAddIn.ActiveUser.PPT_Config_Data.problem_show_answer);
                    }
                    else
                    {
                        //简答题通过潜入页表示作答结果
                        ShowReplyList(-1);
                        if (subjReList.Items.Count > 0)
                        {
                            subjReList.SelectedIndex = 0;
                            subjReList.ScrollIntoView(subjReList.Items[0]);
                        }
                        
                    }
                    break;
                case "limitprolong"://展开时间延长选择列表
                    ShowTimerOptions(true);
                    break;
                case "endproblem"://提前结束问题
                    // Ending early needs a problem; its ID is passed on, and ProblemID must have a
                    // value.
                    if (ProblemSlide == null || ProblemSlide.Problem == null)
                    {
                        return;
                    }
                    EndProblemNow(ProblemSlide.Problem.ProblemID.Value);
                    break;
                case "showqrcode":
                    Globals.ThisAddIn.ShowQRCode(99);
                    break;
                case "showpaper":
                    ShowPaperList();
                    break;
                case "danmuon":
                    // Turns danmu on for the lesson, then updates the menu entry and the buttons
                    // to the new state.
                    Globals.ThisAddIn.TurnOnDanmu(true, true);
                    DanmuSwitch(true);
                    break;
                case "danmuoff":
                    Globals.ThisAddIn.TurnOnDanmu(false, true);
                    DanmuSwitch(false);
                    break;
                case "showdanmu":
                    // Opens the danmu list and selects the first entry so the navigation buttons
                    // have a starting point.
                    ShowDanmuList(-1, true, true);
                    if (danmuList.Items.Count > 0)
                    {
                        danmuList.SelectedIndex = 0;
                        danmuList.ScrollIntoView(danmuList.Items[0]);
                    }
                    break;
                case "showpost":
                    // Opens the post list and, as with danmu, selects and shows the first post
                    // when any exist.
                    ShowPostList(true, true);
                    if (postList.Items.Count > 0)
                    {
                        postList.SelectedIndex = 0;
                        postList.ScrollIntoView(postList.Items[0]);
                    }
                    break;
                case "showthumb":
                    // The menu is closed without the default behaviour before the thumbnail view
                    // opens.
                    HideMenu(false);
                    ShowThumbnail();
                    break;
                case "rollingcall":
                    // Roll call starts with the number of current participants.
                    ShowRollCallReady(Globals.ThisAddIn.Participations.Count);
                    break;
                case "endshow":
                    // Any exception from ending the slideshow is caught and dropped, so it does
                    // not escape the menu handler.
                    try
                    {
                        Globals.ThisAddIn.SlideShowWnd_EndShow(false);
                    }
                    catch { }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 点击隐藏父窗口按钮后，先调用父窗口的USBDevice事件处理函数，恢复父窗口电量显示状态，再隐藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HideParent(object sender, RoutedEventArgs e)
        {
            ((NTWin)parentWin).DoRainUSBDeviceChanged(false);
            ((((sender as Button).Parent as StackPanel).Parent as Viewbox).Parent as UIElement).Visibility = Visibility.Hidden;
            // The container hidden above is found by walking Button, StackPanel, Viewbox and then
            // its parent, so it depends on that XAML nesting; afterwards the slideshow window gets
            // focus back.
            Globals.ThisAddIn.log("HideParent activate slide window", Definations.LogLevel.NORMAL);
            ActiveSlideShowWnd();
        }

        /// <summary>
        /// The Tag set to true on the item grid marks it as clickable; a selected danmu is also
        /// required.
        /// </summary>
        private void DanmuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bool? tag = ((Grid)sender).Tag as bool?;
            if (tag != null && tag == true && danmuList.SelectedItem != null)
            {
                DanmuItemClick();
            }
        }

        /// <summary>
        /// Hides the danmu list and shows the selected message as a still, with a new message ID
        /// for the request.
        /// </summary>
        private void DanmuItemClick()
        {
            DanmuInfo di = (DanmuInfo)danmuList.SelectedItem;
            danmuListGrid.Visibility = Visibility.Hidden;
            ShowDanmuStill(Globals.ThisAddIn.ActiveLesson.ID, di.ID, di.Message, RainClassroom.RainProtocol.NewMsgID());
        }

        /// <summary>
        /// Only starts the slide-out; the actual hiding happens when that animation completes.
        /// </summary>
        private void HideParentWithAnimation(object sender, RoutedEventArgs e)
        {
            AnimateSlideOut();
        }
        
        /// <summary>
        /// Grows the thumbnail panel horizontally from 0 to 1 over 0.2 s with a cubic ease-out.
        /// </summary>
        public void AnimateSlideIn()
        {
            CubicEase easeFunc = new CubicEase
            {
                EasingMode = EasingMode.EaseOut
            };
            DoubleAnimation animeDouble = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(0.2),
                FillBehavior = FillBehavior.Stop,
                EasingFunction = easeFunc
            };
            // After the animation the selected thumbnail is scrolled into view; this needs
            // slideList to have a valid selection by then.
            animeDouble.Completed += delegate
            {
                slideList.ScrollIntoView(slideList.Items[slideList.SelectedIndex]);//四分之一屏缩略图动画完成时让课中选中状态的缩略图可见
            };
            slideScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animeDouble);
        }

        /// <summary>
        /// Shrinks the thumbnail panel from 1 to 0 over 0.2 s; FillBehavior.Stop returns ScaleX to
        /// its base value when the animation ends.
        /// </summary>
        public void AnimateSlideOut()
        {
            CubicEase easeFunc = new CubicEase
            {
                EasingMode = EasingMode.EaseOut
            };
            DoubleAnimation animeDouble = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.2),
                FillBehavior = FillBehavior.Stop,
                EasingFunction = easeFunc
            };
            animeDouble.Completed += delegate
            {
                // The clean-up runs through the add-in's dispatcher: it restores the parent's
                // device display, hides the thumbnails, stops doubt polling and activates the
                // slideshow window.
                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                {
                    ((NTWin)parentWin).DoRainUSBDeviceChanged(false);
                    HideThumbnail(false);
                    doubtsUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    ActiveSlideShowWnd();
                }));
            };
            slideScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animeDouble);
        }

        /// <summary>
        /// 根据控件可见性计算VisibleElement控件，并适当的关闭相应的计时器。可见为true不可见为false
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visible grids become VisibleElement, the focus scope used by DelayedAction.
            if ((bool)e.NewValue)
            {
                VisibleElement = sender as UIElement;
            }
            else
            {

                // When a grid is hidden, each timer whose grid is not visible any more is
                // disabled; Change(Timeout.Infinite, Timeout.Infinite) stops a timer without
                // disposing it.
                VisibleElement = null;
                if (columnChartGrid.Visibility != Visibility.Visible)
                {
                    colChartUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                if (slidesGrid.Visibility != Visibility.Visible)
                {
                    doubtsUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                // Hiding the pie chart stops both the pie chart polling and the paper quiz
                // polling.
                if (pieChartGrid.Visibility != Visibility.Visible)
                {
                    pieChartUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    paperQuizTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                if (paperGrid.Visibility != Visibility.Visible)
                {
                    quizListTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                // The countdown sync stops only when the current slide has no problem, so it keeps
                // running while any problem is current.
                if (ProblemSlide == null || ProblemSlide.Problem == null)
                {
                    countTimerStarted = false;
                    synCountDownTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                // Tells the lesson's danmu and post managers that their data is no longer shown
                // while their lists are hidden.
                if (danmuListGrid.Visibility != Visibility.Visible && Globals.ThisAddIn.ActiveLesson != null && Globals.ThisAddIn.ActiveLesson.DM != null)
                {
                    Globals.ThisAddIn.ActiveLesson.DM.DataShow = false;
                }
                if (postListGrid.Visibility != Visibility.Visible && Globals.ThisAddIn.ActiveLesson != null && Globals.ThisAddIn.ActiveLesson.PM != null)
                {
                    Globals.ThisAddIn.ActiveLesson.PM.DataShow = false;
                }
            }

            // Runs for show and hide events alike, so any visibility change while paperGrid is
            // shown restarts quiz polling, once at once and then every 500 ms.
            if (paperGrid.Visibility == Visibility.Visible)
            {
                quizListTimer.Change(0, 500);
            }
        }

        /// <summary>
        /// When the problem canvas appears with a problem, the problem entries are rebuilt for its
        /// sent state and the first entry is selected; when it hides, every problem entry is
        /// removed.
        /// </summary>
        private void ProblemCanvas_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if(ProblemSlide != null && ProblemSlide.Problem != null)
                {
                    SwitchProbMenu(ProblemSlide.Problem.IsSend);
                    menuList.SelectedIndex = 0;
                }
            }
            else
            {
                for (int i = 0; i < problemMenus.Count; i++)
                {
                    if (menuItems.Contains(problemMenus[i]))
                    {
                        menuItems.Remove(problemMenus[i]);
                    }
                }
            }
            // Setting ItemsSource again makes menuList pick up the changed menuItems.
            menuList.ItemsSource = menuItems;
        }

        /// <summary>
        /// Checking the send box shows the entries for a sent problem; unchecking brings back the
        /// send entry.
        /// </summary>
        private void SendProblem_Checked(object sender, RoutedEventArgs e)
        {
            SwitchProbMenu(true);
            menuList.ItemsSource = menuItems;
        }

        private void SendProblem_Unchecked(object sender, RoutedEventArgs e)
        {
            SwitchProbMenu(false);
            menuList.ItemsSource = menuItems;
        }

        /// <summary>
        /// Removes each problemMenus entry found in menuItems; entries that are not present are
        /// skipped.
        /// </summary>
        private void ClearProbMenu()
        {
            for (int i = 0; i < problemMenus.Count; i++)
            {
                if (menuItems.Contains(problemMenus[i]))
                {
                    menuItems.Remove(problemMenus[i]);
                }
            }
        }

        /// <summary>
        /// Decides which problem entries lead the menu: index 0 (send) when unsent; when sent,
        /// index 1 always, index 2 only with a time limit and index 3 only while answering is still
        /// open.
        /// </summary>
        private void SwitchProbMenu(bool probSended)
        {
            ClearProbMenu();
            sendProblemMenu.Clear();
            if (probSended)
            {
                // Starts at 1 because index 0 is used only for unsent problems; indices above 3
                // fall to default and are never added.
                for (int i = 1; i < problemMenus.Count; i++)
                {
                    switch (i)
                    {
                        case 1:
                            sendProblemMenu.Add(problemMenus[i]);
                            break;
                        case 2:
                            //如果有问题时限则显示延长时限按钮
                            if (CDVM.HasLimit == true)
                            {
                                sendProblemMenu.Add(problemMenus[i]);
                            }
                            break;
                        case 3:
                            //如果作答未结束则显示结束问题选项
                            if (CDVM.Ended == false)
                            {
                                sendProblemMenu.Add(problemMenus[i]);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                sendProblemMenu.Add(problemMenus[0]);
            }
            // Inserts at position i, so the chosen entries keep their order at the top; for
            // example a sent, timed, ended problem puts entries 1 and 2 at positions 0 and 1.
            for (int i = 0; i < sendProblemMenu.Count; i++)
            {
                if (!menuItems.Contains(sendProblemMenu[i]))
                {
                    menuItems.Insert(i, sendProblemMenu[i]);
                }
            }
        }

        /// <summary>
        /// Closes the current view; the handled flag that comes back is not used here.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            bool handled = false;
            HideCurUIElement(ref handled);
        }

        /// <summary>
        /// Opens a folder only when the item's Tag is true and a paper list entry is selected.
        /// </summary>
        private void PaperFolder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bool? tag = ((Grid)sender).Tag as bool?;
            if (tag != null && tag == true && paperList.SelectedItem != null)
            {
                PaperFolderClick();
            }
        }

        /// <summary>
        /// Goes one folder down: it loads that directory, keeps its id in UpperID for the way back
        /// and raises FolderLevel.
        /// </summary>
        private void PaperFolderClick()
        {
            PaperQuizInfo pq = paperList.SelectedItem as PaperQuizInfo;
            Globals.ThisAddIn.ActiveUser.PM.UpdatePaperQuizDirectory(pq.Direct_id);
            QVM.UpperID = pq.Direct_id;
            QVM.FolderLevel++;
            paperList.ItemsSource = Globals.ThisAddIn.ActiveUser.PM.PaperQuizList;
            sendCGrid.Visibility = Visibility.Hidden;
            paperGrid.Visibility = Visibility.Visible;
            Globals.ThisAddIn.NTWinActivate(true);
            // A non-empty folder selects its first entry and starts quiz polling; an empty one
            // shows the empty-folder hint and focuses the back button so the keyboard can leave.
            if (paperList.Items.Count > 0)
            {
                paperList.SelectedIndex = 0;
                paperList.ScrollIntoView(paperList.Items[paperList.SelectedIndex]);
                quizListTimer.Change(0, 500);
            }
            else
            {
                rootEmpty.Visibility = Visibility.Hidden;
                folderEmpty.Visibility = Visibility.Visible;
                pqBackListBtn.Focus();
            }
        }

        private void PaperItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bool? tag = ((Grid)sender).Tag as bool?;
            if (tag != null && tag == true && paperList.SelectedItem != null)
            {
                PaperItemClick();
            }
        }

        /// <summary>
        /// Papers need a confirmation before sending; SendMethod is set to SendPaper so
        /// SendConfirm_Click runs it.
        /// </summary>
        private void PaperItemClick()
        {
            PaperQuizInfo pq = paperList.SelectedItem as PaperQuizInfo;
            if (pq.IsPaper)
            {
                SCVM.StatusClear();
                SCVM.ConfirmText = LHO.GetMsgLableValue("sendconfirm") + "「" + pq.Title + "」?";
                SCVM.ConfirmVisible = true;
                SendMethod = SendPaper;
                ShowConfirm();
                delayFocusTimer.Start();
            }
            else
            {
                PieChartInfo = pq;
                ShowPieChart(pq.Quiz_id);
            }
        }

        /// <summary>
        /// Goes one folder up, shows PathList and selects the entry matching id: a folder by
        /// Direct_id, a paper by Paper_id, any non-paper by Quiz_id.
        /// </summary>
        private void BackPaperDirectory(int id)
        {
            QVM.FolderLevel--;
            paperList.ItemsSource = Globals.ThisAddIn.ActiveUser.PM.PathList;
            int selectIndex = 0;
            // The first match wins and index 0 is used when none matches; after entering folder
            // 12, going back selects the entry whose folder id is 12.
            for (int i = 0; i < Globals.ThisAddIn.ActiveUser.PM.PathList.Count; i++)
            {
                if ((Globals.ThisAddIn.ActiveUser.PM.PathList[i].IsFolder && Globals.ThisAddIn.ActiveUser.PM.PathList[i].Direct_id == id) ||
                    (Globals.ThisAddIn.ActiveUser.PM.PathList[i].IsPaper && Globals.ThisAddIn.ActiveUser.PM.PathList[i].Paper_id == id) ||
                    (!Globals.ThisAddIn.ActiveUser.PM.PathList[i].IsPaper && Globals.ThisAddIn.ActiveUser.PM.PathList[i].Quiz_id == id))
                {
                    selectIndex = i;
                    break;
                }
            }
            paperList.SelectedIndex = selectIndex;
            Globals.ThisAddIn.NTWinActivate(true);
            quizListTimer.Change(0, 500);
        }

        private void BackPaperList_Click(object sender, RoutedEventArgs e)
        {
            BackPaperDirectory(QVM.UpperID);
        }

        /// <summary>
        /// Runs whichever action was last placed in SendMethod (SendPaper or CollectPaper), so one
        /// of them must have been assigned before the confirm is shown.
        /// </summary>
        private void SendConfirm_Click(object sender, RoutedEventArgs e)
        {
            SendMethod();
        }

        private void SendCancel_Click(object sender, RoutedEventArgs e)
        {
            sendCGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// On success shows the sending state and polls the quiz list until QuizSended reports
        /// success; on failure shows the failed state and starts popupTimer.
        /// </summary>
        private void SendPaper()
        {
            PaperQuizInfo pq = paperList.SelectedItem as PaperQuizInfo;
            if (pq.IsPaper)
            {
                if (Globals.ThisAddIn.ActiveUser.PM.SendQuiz(ref pq))
                {
                    SCVM.StatusClear();
                    SCVM.SendingVisible = true;
                    ShowConfirm();
                    quizListTimer.Change(0, 500);
                }
                else
                {
                    SCVM.StatusClear();
                    SCVM.FailedVisible = true;
                    ShowConfirm();
                    popupTimer.Start();
                }
            }
        }

        /// <summary>
        /// Switches to the success state only if the confirm grid is still open; otherwise the
        /// notice is dropped.
        /// </summary>
        public void QuizSended()
        {
            if (sendCGrid.Visibility == Visibility.Visible)
            {
                SCVM.StatusClear();
                SCVM.SuccessVisible = true;
                ShowConfirm();
                popupTimer.Start();
            }
        }

        private void TimerOption_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScaleTransform st = ((sender as Grid).Parent as Viewbox).LayoutTransform as ScaleTransform;
            if (st.ScaleX > 1)//说明透视窗口此时可见
            {
                TimerOptionClick();
            }
        }

        /// <summary>
        /// Turns the selected time option into a limit: seconds are sent as they are, minutes are
        /// multiplied by IVAL, so 3 minutes sends 3 * IVAL.
        /// </summary>
        private void TimerOptionClick()
        {
            var option = timerList.SelectedItem as ProblemOptions;
            switch (option.NumScale)
            {
                case TimeScale.SECOND:
                    CDVM.HasLimit = true;
                    SendLimit(Convert.ToInt32(option.Num));
                    break;
                case TimeScale.MINUTE:
                    CDVM.HasLimit = true;
                    SendLimit(Convert.ToInt32(option.Num) * IVAL);
                    break;
                default:
                    // Other scales send -1 with HasLimit false, but only for sendable options.
                    if (option.Sendable)
                    {
                        CDVM.HasLimit = false;
                        SendLimit(-1);

                    }
                    break;
            }

            // Options that cannot be sent but have a group move on to the group list, which
            // becomes the current list; sendable options close the problem grid.
            if (!option.Sendable && option.GroupID >= 0)
            {
                timerList.Visibility = Visibility.Hidden;
                groupList.Visibility = Visibility.Visible;
                groupList.SelectedIndex = 0;
                CurList = groupList;
            }
            else
            {
                if (option.Sendable)
                {
                    problemGrid.Visibility = Visibility.Hidden;
                }
            }
        }

        private void Thumbnail_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScaleTransform st = ((sender as Grid).LayoutTransform as ScaleTransform);
            if (st.ScaleX > 1)//说明透视窗口此时可见
            {
                ThumbnailClick();
            }
        }

        /// <summary>
        /// Works only while the slideshow window handle is set; it jumps only when a different
        /// slide is chosen, and the return value tells whether the click was handled.
        /// </summary>
        private bool ThumbnailClick()
        {
            if ((parentWin as NTWin).SlideShowWndHandle > 0)
            {
                RainClassroom.Lesson.Slide cSlide = slideList.SelectedItem as RainClassroom.Lesson.Slide;
                //切换PPT页面
                if (cSlide.SlideIndex != Globals.ThisAddIn.CurrentSlideIndex)
                {
                    Globals.ThisAddIn.SlideShowWnd_GotoSlide(cSlide.SlideIndex);
                }
                HideThumbnail(true);
                return true;
            }
            return false;
        }

        private void PostItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScaleTransform st = ((sender as Viewbox).LayoutTransform as ScaleTransform);
            if (st.ScaleX > 1)//说明透视窗口此时可见
            {
                PostItemClick();
            }
        }

        /// <summary>
        /// Hides the post list and opens the post at the selected position.
        /// </summary>
        private void PostItemClick()
        {
            postListGrid.Visibility = Visibility.Hidden;
            ShowPost(postList.SelectedIndex);
        }

        private void RepoItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScaleTransform st = ((sender as Viewbox).LayoutTransform as ScaleTransform);
            if (st.ScaleX > 1)//说明透视窗口此时可见
            {
                ShowSubjQuesReply();
            }
        }

        /// <summary>
        /// Sets up the collect confirmation and routes the confirm button to CollectPaper.
        /// </summary>
        private void CollectPaper_Click(object sender, RoutedEventArgs e)
        {
            SCVM.StatusClear();
            SCVM.ConfirmText = LHO.GetMsgLableValue("confirmcollect");
            SCVM.ConfirmTip = LHO.GetMsgLableValue("confirmcollecttip");
            SCVM.ConfirmVisible = true;
            SendMethod = CollectPaper;
            ShowConfirm();
            delayFocusTimer.Start();
        }

        /// <summary>
        /// Acts only when the lesson has a quiz ID above 0; on a positive answer it closes the
        /// confirm and disables the collect button, otherwise the confirm stays as it is.
        /// </summary>
        private void CollectPaper()
        {
            if (Globals.ThisAddIn.ActiveLesson.PCRM.QuizID > 0)
            {
                RainUser ru = Globals.ThisAddIn.ActiveUser;
                CallRet result = RainClassroom.Utils.PostJSON("/api/quiz/quiz_finish_pc",
                            new
                            {
                                user_id = ru.UserID,
                                auth = ru.Auth,
                                version = "1.6",
                                language = ResourcesManager.CurrentUsedCultureName,
                                quiz_id = Globals.ThisAddIn.ActiveLesson.PCRM.QuizID
                            });
                if (result.OK == true)
                {
                    SCVM.StatusClear();
                    sendCGrid.Visibility = Visibility.Hidden;
                    collectBtn.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Shows the navigation buttons only when there are replies.
        /// </summary>
        private void SubjReplyList_OnMouseMove(object sender, MouseEventArgs e)
        {
            CVM.NavigateBtnVisible = subjReList.Items.Count > 0;
        }

        /// <summary>
        /// At the first entry this does nothing; above it, it moves up one and scrolls; with no
        /// selection (-1) it scrolls to the top without selecting anything.
        /// </summary>
        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            if (CurList != null && CurList.SelectedIndex == 0)
            {
                return;
            }
            if (CurList != null && CurList.SelectedIndex > 0)
            {
                CurList.SelectedIndex--;
                ListBox listBox = CurList as ListBox;
                listBox.ScrollIntoView(listBox.Items[listBox.SelectedIndex]);
            }
            else
            {
                if (CurList != null && CurList.Items.Count > 0)
                {
                    ListBox listBox = CurList as ListBox;
                    listBox.ScrollIntoView(listBox.Items[0]);
                }
            }
        }

        /// <summary>
        /// An empty list gives Count - 1 = -1, which equals the unset selection, so this returns;
        /// with items but no selection it scrolls to the last entry without selecting.
        /// </summary>
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            if (CurList != null && CurList.SelectedIndex == CurList.Items.Count - 1)
            {
                return;
            }
            if (CurList != null && CurList.SelectedIndex < CurList.Items.Count - 1 && CurList.SelectedIndex >= 0)
            {
                CurList.SelectedIndex++;
                ListBox listBox = CurList as ListBox;
                listBox.ScrollIntoView(listBox.Items[listBox.SelectedIndex]);
            }
            else
            {
                if (CurList != null)
                {
                    ListBox listBox = CurList as ListBox;
                    listBox.ScrollIntoView(listBox.Items[listBox.Items.Count - 1]);
                }
            }
        }

        /// <summary>
        /// Only disables buttons at either end, and a single post disables both; PreviousPost_Click
        /// and NextPost_Click enable them again.
        /// </summary>
        private void SetPostPNStatus()
        {
            if (postList.SelectedIndex == 0)
            {
                postToolDics["toolprevious"].IsEnabled = false;
            }
            if (postList.SelectedIndex == postList.Items.Count - 1)
            {
                postToolDics["toolnext"].IsEnabled = false;
            }
        }

        /// <summary>
        /// Same end checks for the reply list, again only disabling.
        /// </summary>
        private void SetSubjPNStatus()
        {
            if (subjReList.SelectedIndex == 0)
            {
                subjToolDics["toolprevious"].IsEnabled = false;
            }
            if (subjReList.SelectedIndex == subjReList.Items.Count - 1)
            {
                subjToolDics["toolnext"].IsEnabled = false;
            }
        }

        /// <summary>
        /// Stepping back always makes "next" available again; the post is then rendered, the tools
        /// refreshed and the shown post reported to the messenger.
        /// </summary>
        private void PreviousPost_Click(object sender, RoutedEventArgs e)
        {
            if (postList.Items.Count > 0 && postList.SelectedIndex > 0)
            {
                postList.SelectedIndex--;
            }
            postToolDics["toolnext"].IsEnabled = true;
            SetPostItem(postList.SelectedItem as PostInfo, null);
            SetPostTools();
            postToolList.Focus();
            // The shown post is the selected item: the list may be the word cloud's WordleList.
            Globals.ThisAddIn.RainMessager.Send(new { action = "postshown", lessonid = Globals.ThisAddIn.ActiveLesson.ID, postid = (postList.SelectedItem as PostInfo).ID, msgid = RainProtocol.NewMsgID() });
        }

        /// <summary>
        /// Mirrors PreviousPost_Click: it moves forward when possible, enables "previous", renders
        /// the post and reports it as shown.
        /// </summary>
        private void NextPost_Click(object sender, RoutedEventArgs e)
        {
            if (postList.Items.Count > 0 && postList.SelectedIndex < postList.Items.Count - 1)
            {
                postList.SelectedIndex++;
            }
            postToolDics["toolprevious"].IsEnabled = true;
            SetPostItem(postList.SelectedItem as PostInfo, null);
            SetPostTools();
            postToolList.Focus();
            Globals.ThisAddIn.RainMessager.Send(new { action = "postshown", lessonid = Globals.ThisAddIn.ActiveLesson.ID, postid = (postList.SelectedItem as PostInfo).ID, msgid = RainProtocol.NewMsgID() });
        }
    }
}
