/*
 * Shows and hides the overlay panels of the curtain: the menu, the danmu, post and paper lists,
 * short-answer replies, charts and related grids. A typical show method first calls HideUIExcept,
 * then sets CurList (the list that takes navigation), makes its grid visible and activates the
 * window through NTWinActivate. The hide methods pass a flag that decides whether focus may go
 * back to the slideshow window, and ResetPointerType does that only when no tracked element is
 * still visible. Short-answer replies load on a worker thread and are applied to the controls
 * through Dispatcher.Invoke. Several show methods report back with a "...shown" message carrying
 * the lesson, the item and a message id.
 */
using Rain.Utils;
using RainClassroom;
using RainClassroom.Problem;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Forms = System.Windows.Forms;
using WF = System.Drawing;

namespace Rain
{
	public partial class DanmakuCurtain : UserControl, IWin
	{
		/// <summary>
		/// Each Hide* method here follows the same rule: it acts only if its grid is visible, and
		/// it hands focus back to the slideshow only when asked. In this one, wsSend is checked
		/// separately, so the "remark" closed-mask notice is sent even when the grid was already
		/// hidden.
		/// </summary>
		public void HideExplain(bool wsSend, bool activateSlideShow = true)
		{
			if (this.explainGrid.Visibility == Visibility.Visible)
			{
				this.explainGrid.Visibility = Visibility.Hidden;
				if (activateSlideShow)
				{
					this.ResetPointerType();
				}
			}
			if (wsSend)
			{
				RainProtocol.WSSend_ClosedMask(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), "remark");
			}
		}

		public void HideMenu(bool activateSlideShow)
		{
			if (this.menuGrid.Visibility == Visibility.Visible)
			{
				this.menuGrid.Visibility = Visibility.Hidden;
				if (activateSlideShow)
				{
					this.ResetPointerType();
				}
			}
		}

		public void HideThumbnail(bool activateSlideShow)
		{
			// Disables the doubts refresh timer before the visibility check, so the timer stops
			// even if the thumbnail grid was already hidden.
			this.doubtsUpdateTimer.Change(-1, -1);
			if (this.slidesGrid.Visibility == Visibility.Visible)
			{
				this.slidesGrid.Visibility = Visibility.Hidden;
				if (activateSlideShow)
				{
					this.ResetPointerType();
				}
			}
		}

		public void HideDanmuList(bool activateSlideShow)
		{
			if (this.danmuListGrid.Visibility == Visibility.Visible)
			{
				// The word-cloud send status is cleared before the list is hidden, so the next
				// time the list opens it does not show a stale send state.
				this.ClearWordleSendStatus();
				this.danmuListGrid.Visibility = Visibility.Hidden;
				if (activateSlideShow)
				{
					this.ResetPointerType();
				}
			}
		}

		public void HidePostList(bool activateSlideShow)
		{
			if (this.postListGrid.Visibility == Visibility.Visible)
			{
				this.ClearWordleSendStatus();
				this.postListGrid.Visibility = Visibility.Hidden;
				if (activateSlideShow)
				{
					this.ResetPointerType();
				}
			}
		}

		public void HidePaperList(bool activateSlideShow)
		{
			if (this.paperGrid.Visibility == Visibility.Visible)
			{
				this.paperGrid.Visibility = Visibility.Hidden;
				if (activateSlideShow)
				{
					this.ResetPointerType();
				}
			}
		}

		public void HideProblemGrid(bool activateSlideShow)
		{
			if (this.problemGrid.Visibility == Visibility.Visible)
			{
				this.problemGrid.Visibility = Visibility.Hidden;
				if (activateSlideShow)
				{
					this.ResetPointerType();
				}
			}
		}

		/// <summary>
		/// Shows a single danmu on its own. CurList is null, so no list takes navigation here. With
		/// reci, the danmu list binding and both word-cloud models are cleared first. The msgid
		/// received is echoed back in the "danmushown" message.
		/// </summary>
		public void ShowDanmuStill(int lessonid, int danmuid, string danmu, int msgid, bool reci = false)
		{
			this.HideUIExcept(this.danmuGrid);
			this.senddanmuBtn.IsEnabled = true;
			this.danmuGrid.Visibility = Visibility.Visible;
			this.VisibleElement = this.danmuGrid;
			this.CurList = null;
			if (reci)
			{
				this.danmuList.ItemsSource = null;
				this.WVM.ClearValue();
				this.CWVM.ClearValue();
			}
			Globals.ThisAddIn.NTWinActivate(true);
			this.DVM.Danmu = danmu;
			this.DVM.ID = danmuid;
			Globals.ThisAddIn.RainMessager.Send(new { action = "danmushown", lessonid, danmuid, msgid });
		}

		public void ShowPaperList()
		{
			HideUIExcept(this.paperGrid);
			this.CurList = this.paperList;
			// Level 0 is the root of the paper directory. HideCurUIElement reads this value to
			// decide whether "back" leaves the list or climbs one folder.
			this.QVM.FolderLevel = 0;
			Globals.ThisAddIn.ActiveUser.PM.GetPaperQuizDirectory();
			this.paperList.ItemsSource = Globals.ThisAddIn.ActiveUser.PM.PathList;
			this.sendCGrid.Visibility = Visibility.Hidden;
			this.paperGrid.Visibility = Visibility.Visible;
			Globals.ThisAddIn.NTWinActivate(true);
			// With items present, the first item is selected and quizListTimer starts at once with
			// a 500 ms period. With no items, the root-empty label shows and focus goes to the
			// back button so key input still has a target.
			if (this.paperList.Items.Count > 0)
			{
				this.paperList.SelectedIndex = 0;
				this.paperList.ScrollIntoView(this.paperList.Items[this.paperList.SelectedIndex]);
				this.quizListTimer.Change(0, 500);
				return;
			}
			this.rootEmpty.Visibility = Visibility.Visible;
			this.folderEmpty.Visibility = Visibility.Hidden;
			this.pqBackBtn.Focus();
		}

		/// <summary>
		/// Opens the danmu list. If id is given, the item with that ID is selected; otherwise the
		/// first item is. When id is given but not found, the index taken from the previous
		/// selection is kept. For example, with the old selection at 3 and id 42 missing, item 3 is
		/// selected.
		/// </summary>
		public void ShowDanmuList(int id = -1, bool refresh = true, bool showBack = true)
		{
			if (refresh)
			{
				this.WVM.ClearValue();
				this.CWVM.ClearValue();
				this.ClearWordleSendStatus();
			}
			if (showBack)
			{
				this.dBackBtn.Visibility = Visibility.Visible;
			}
			else
			{
				this.dBackBtn.Visibility = Visibility.Hidden;
			}
			this.HideUIExcept(this.danmuListGrid);
			Globals.ThisAddIn.log("Hide Others", Definations.LogLevel.Debug, null);
			int selectedIndex = 0;
			int count = this.danmuList.Items.Count;
			Globals.ThisAddIn.log("Before: Danmu Count = " + count, Definations.LogLevel.Debug, null);
			if (this.danmuList.Items.Count > 0)
			{
				// A selection of -1 (nothing selected) is turned into 0 here.
				selectedIndex = ((this.danmuList.SelectedIndex > 0) ? this.danmuList.SelectedIndex : 0);
			}
			// A reload happens when refresh is requested or when the list is empty, so a plain
			// "back" to an empty list still fetches. The loading indicator is given 5 seconds, and
			// DataShow is set before GetDanmuList2 is called.
			if (refresh || this.danmuList.Items.Count == 0)
			{
				this.ShowCenterLoading(TimeSpan.FromSeconds(5.0), false);
				Globals.ThisAddIn.ActiveLesson.DM.DataShow = true;
				Globals.ThisAddIn.ActiveLesson.DM.GetDanmuList2();
				Globals.ThisAddIn.log("GetDanmuList2 Called", Definations.LogLevel.Debug, null);
			}
			this.danmuList.ItemsSource = Globals.ThisAddIn.ActiveLesson.DM.DanmuCol;
			this.CurList = this.danmuList;
			this.danmuListGrid.Visibility = Visibility.Visible;
			Globals.ThisAddIn.NTWinActivate(true);
			if (this.danmuList.Items.Count > 0)
			{
				if (id != -1)
				{
					for (int i = 0; i < this.danmuList.Items.Count; i++)
					{
						if ((this.danmuList.Items[i] as DanmuInfo).ID == id)
						{
							selectedIndex = i;
							break;
						}
					}
				}
				else
				{
					selectedIndex = 0;
				}
				this.danmuList.SelectedIndex = selectedIndex;
				this.danmuList.ScrollIntoView(this.danmuList.Items[this.danmuList.SelectedIndex]);
				return;
			}
			// The empty-list message depends on whether danmu is switched on for the lesson.
			if (Globals.ThisAddIn.ActiveLesson.DanmuOn)
			{
				this.noDanmuLabel.Content = LHO.GetMsgLableValue("danmutip1", true);
			}
			else
			{
				this.noDanmuLabel.Content = LHO.GetMsgLableValue("danmutip2", true);
			}
			this.dBackBtn.Focus();
		}

		/// <summary>
		/// Opens the post list. When refreshing, it reloads the posts and clears the unread flag.
		/// When not refreshing, it only restores the profile setting from the user's configuration.
		/// </summary>
		public void ShowPostList(bool refresh = true, bool showBack = true)
		{
			if (refresh)
			{
				this.WVM.ClearValue();
				this.CWVM.ClearValue();
				this.ClearWordleSendStatus();
			}
			if (showBack)
			{
				this.pBackBtn.Visibility = Visibility.Visible;
			}
			else
			{
				this.pBackBtn.Visibility = Visibility.Hidden;
			}
			this.HideUIExcept(this.postListGrid);
			this.CurList = this.postList;
			int selectedIndex = 0;
			// The item count is taken before the reload so that the growth in items can be added
			// to the old selection below.
			int count = this.postList.Items.Count;
			if (this.postList.Items.Count > 0)
			{
				selectedIndex = ((this.postList.SelectedIndex > 0) ? this.postList.SelectedIndex : 0);
			}
			this.postListGrid.Visibility = Visibility.Visible;
			Globals.ThisAddIn.NTWinActivate(true);
			if (refresh)
			{
				this.ShowCenterLoading(TimeSpan.FromSeconds(5.0), false);
				Globals.ThisAddIn.ActiveLesson.PM.DataShow = true;
				Globals.ThisAddIn.ActiveLesson.PM.GetPostList(-1);
				this.SetPostUnreads(false);
			}
			else
			{
				this.SDVM.ShowDetail = Globals.ThisAddIn.ActiveUser.PPT_Config_Data.show_user_profile;
			}
			this.postList.ItemsSource = Globals.ThisAddIn.ActiveLesson.PM.PostList;
			if (this.postList.Items.Count > 0)
			{
				if (count == 0)
				{
					this.postList.SelectedIndex = 0;
				}
				else
				{
					// The old selection is shifted by the number of items added. For example,
					// selection 2 with the count going from 5 to 8 gives 2 + 8 - 5 = 5. The next
					// line raises any negative result to 0.
					this.postList.SelectedIndex = selectedIndex + this.postList.Items.Count - count;
				}
				this.postList.SelectedIndex = ((this.postList.SelectedIndex > 0) ? this.postList.SelectedIndex : 0);
				this.postList.ScrollIntoView(this.postList.Items[this.postList.SelectedIndex]);
				return;
			}
			this.pBackBtn.Focus();
		}

		/// <summary>
		/// Any positive count sets the unread marker. Zero or a negative count clears it.
		/// </summary>
		public void PostUnread(int number)
		{
			if (number > 0)
			{
				this.SetPostUnreads(true);
				return;
			}
			this.SetPostUnreads(false);
		}

		/// <summary>
		/// Updates the send tool only when the post on screen is the one reported. The send tool is
		/// taken to be the last entry of postToolItems, and it is disabled once the post has been
		/// sent. The send state is always passed on to the post manager.
		/// </summary>
		public void PostSend(int lessonid, int postid, bool issend)
		{
			if (this.PVM.ID == postid)
			{
				this.PVM.SendEnable = !issend;
				this.postToolItems[this.postToolItems.Count - 1].IsEnabled = this.PVM.SendEnable;
			}
			Globals.ThisAddIn.ActiveLesson.PM.PostSend(postid, issend);
		}

		/// <summary>
		/// Acts only when the current problem slide holds a ShortAnswer problem. The reply manager
		/// is created on first use. The send tool, the last entry of subjToolItems, changes only
		/// when the reply shown has the reported ID.
		/// </summary>
		public void SubjQuesReplySend(int lessonid, int spid, bool issend)
		{
			RainProblem problem = this.ProblemSlide?.Problem;
			if (problem?.Type == "ShortAnswer")
			{
				if (problem.SQM == null)
				{
					problem.SQM = new SubjQuesManager(Globals.ThisAddIn.ActiveLesson.ID, problem.ProblemID.Value);
				}
				problem.SQM.SubjReplySend(spid, issend);
				if (this.SRVM.ID == spid)
				{
					this.SRVM.SendEnable = !issend;
					this.subjToolItems[this.subjToolItems.Count - 1].IsEnabled = this.SRVM.SendEnable;
				}
			}
		}

		/// <summary>
		/// Opens the post view for a post requested by ID. The tool list is reset to its first
		/// entry, and the post list is fetched starting from postid.
		/// </summary>
		public void ShowPost(int lessonid, int postid, bool showProfile)
		{
			this.HideUIExcept(this.postGrid);
			this.CurList = this.postToolList;
			this.WVM.ClearValue();
			this.CWVM.ClearValue();
			this.postToolList.SelectedIndex = 0;
			this.postToolList.ScrollIntoView(this.postToolList.Items[0]);
			this.SDVM.ShowDetail = showProfile;
			this.postGrid.Visibility = Visibility.Visible;
			Globals.ThisAddIn.NTWinActivate(true);
			Globals.ThisAddIn.ActiveLesson.PM.DataShow = true;
			Globals.ThisAddIn.ActiveLesson.PM.GetPostList(postid);
			this.postList.ItemsSource = Globals.ThisAddIn.ActiveLesson.PM.PostList;
		}

		/// <summary>
		/// Opens the post at the given index. The index points into the word-cloud list when
		/// WordleType is "post" and into the full post list otherwise, so the caller's index must
		/// match that same source.
		/// </summary>
		public void ShowPost(int index)
		{
			this.HideUIExcept(this.postGrid);
			this.CurList = this.postToolList;
			this.postToolList.SelectedIndex = 0;
			this.postToolList.ScrollIntoView(this.postToolList.Items[0]);
			this.SDVM.ShowDetail = Globals.ThisAddIn.ActiveUser.PPT_Config_Data.show_user_profile;
			this.postGrid.Visibility = Visibility.Visible;
			Globals.ThisAddIn.NTWinActivate(true);
			if (this.WVM.WordleType == "post")
			{
				this.postList.ItemsSource = Globals.ThisAddIn.ActiveLesson.PM.WordleList;
				this.postList.SelectedIndex = index;
				this.SetPostItem(this.postList.SelectedItem as PostInfo, "wordle");
			}
			else
			{
				this.postList.ItemsSource = Globals.ThisAddIn.ActiveLesson.PM.PostList;
				this.postList.SelectedIndex = index;
				this.SetPostItem(this.postList.SelectedItem as PostInfo, null);
			}
			this.SetPostTools();
			this.postToolList.Focus();
			// The ID of the post reported here is read from the selection just made. A new message
			// id is generated because this request did not come with one.
			Globals.ThisAddIn.RainMessager.Send(new { action = "postshown", lessonid = Globals.ThisAddIn.ActiveLesson.ID, postid = (this.postList.SelectedItem as PostInfo).ID, msgid = RainProtocol.NewMsgID() });
		}

		/// <summary>
		/// Rebuilds the post tool strip from the post's content flags. First, every
		/// picture/text/video toggle from pictextDic is removed. Then every entry is enabled except
		/// rotate, which is disabled when neither a picture nor a video is showing. Finally the
		/// toggles that fit the content are inserted at index 2.
		/// </summary>
		private void SetPostTools()
		{
			for (int i = 0; i < this.pictextDic.Count; i++)
			{
				if (this.postToolItems.Contains(this.pictextDic.ElementAt(i).Value))
				{
					this.postToolItems.Remove(this.pictextDic.ElementAt(i).Value);
				}
			}
			for (int i = 0; i < this.postToolItems.Count; i++)
			{
				if (!this.PVM.ShowPic && !this.PVM.ShowVideo && this.postToolItems[i].TKey == "toolrotate")
				{
					this.postToolItems[i].IsEnabled = false;
				}
				else
				{
					this.postToolItems[i].IsEnabled = true;
				}
			}
			// A post with a picture and text but no video gets one toggle. For example, when the
			// picture is showing, "toolshowtext" goes in at index 2. A post with video takes one
			// of the next branches even if it also has a picture.
			if (this.PVM.HasPic && this.PVM.HasText && !this.PVM.HasVideo)
			{
				if (this.PVM.ShowPic)
				{
					this.postToolItems.Insert(2, this.pictextDic["toolshowtext"]);
				}
				else
				{
					this.postToolItems.Insert(2, this.pictextDic["toolshowpic"]);
				}
			}
			else if (this.PVM.HasVideo && this.PVM.HasText)
			{
				if (this.PVM.ShowVideo)
				{
					this.postToolItems.Insert(2, this.pictextDic["toolshowvtext"]);
				}
				else
				{
					this.postToolItems.Insert(2, this.pictextDic["toolshowvideo"]);
				}
				// Inserting play at index 2 after the view toggle pushes the toggle to index 3, so
				// play comes before it. Play is enabled only while the video is showing.
				this.postToolItems.Insert(2, this.pictextDic["toolvideoplay"]);
				if (this.PVM.ShowVideo)
				{
					this.postToolItems[2].IsEnabled = true;
				}
				else
				{
					this.postToolItems[2].IsEnabled = false;
				}
			}
			else if (this.PVM.HasVideo)
			{
				this.postToolItems.Insert(2, this.pictextDic["toolvideoplay"]);
				if (this.PVM.ShowVideo)
				{
					this.postToolItems[2].IsEnabled = true;
				}
				else
				{
					this.postToolItems[2].IsEnabled = false;
				}
			}
			// The last entry is treated as the send tool. Its state is reset after the loop above
			// enabled everything.
			this.postToolItems[this.postToolItems.Count - 1].IsEnabled = this.PVM.SendEnable;
			this.SetPostPNStatus();
		}

		/// <summary>
		/// Does the same rebuild as SetPostTools for a short-answer reply, but only a picture/text
		/// toggle applies. Rotate is enabled only while the picture is showing.
		/// </summary>
		private void SetSubjTools()
		{
			for (int i = 0; i < this.pictextDic.Count; i++)
			{
				if (this.subjToolItems.Contains(this.pictextDic.ElementAt(i).Value))
				{
					this.subjToolItems.Remove(this.pictextDic.ElementAt(i).Value);
				}
			}
			for (int i = 0; i < this.subjToolItems.Count; i++)
			{
				if (!this.SRVM.ShowPic && this.subjToolItems[i].TKey == "toolrotate")
				{
					this.subjToolItems[i].IsEnabled = false;
				}
				else
				{
					this.subjToolItems[i].IsEnabled = true;
				}
			}
			if (this.SRVM.HasPic && this.SRVM.HasText)
			{
				if (this.SRVM.ShowPic)
				{
					this.subjToolItems.Insert(2, this.pictextDic["toolshowtext"]);
				}
				else
				{
					this.subjToolItems.Insert(2, this.pictextDic["toolshowpic"]);
				}
			}
			this.subjToolItems[this.subjToolItems.Count - 1].IsEnabled = this.SRVM.SendEnable;
			this.SetSubjPNStatus();
		}

		/// <summary>
		/// Marks the quiz as collected, clears the send status and hides the send confirmation
		/// grid.
		/// </summary>
		public void QuizCollected()
		{
			this.PRVM.IsCollected = true;
			this.SCVM.StatusClear();
			this.sendCGrid.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Opens one short-answer reply by ID. Detaching and then attaching SQM_DataLoading makes
		/// sure the handler is attached once per new manager.
		/// </summary>
		public void ShowSubjQuesReply(int lessonid, int spid, int msgid, bool showProfile)
		{
			this.HideUIExcept(this.postGrid);
			this.CurList = this.subjToolList;
			this.subjToolList.ItemsSource = this.subjToolItems;
			this.subjToolList.SelectedIndex = 0;
			this.subjToolList.ScrollIntoView(this.subjToolList.Items[0]);
			this.SDVM.ShowDetail = showProfile;
			this.subjQuesReplyGrid.Visibility = Visibility.Visible;
			Globals.ThisAddIn.NTWinActivate(true);
			RainProblem problem = this.ProblemSlide?.Problem;
			if (problem?.Type == "ShortAnswer")
			{
				if (problem.SQM == null)
				{
					problem.SQM = new SubjQuesManager(Globals.ThisAddIn.ActiveLesson.ID, problem.ProblemID.Value);
					problem.SQM.DataLoading -= this.SQM_DataLoading;
					problem.SQM.DataLoading += this.SQM_DataLoading;
				}
				// Data is refreshed when grouping is in play. That is the case when the current
				// option has groups, or when no group option is set but the problem itself has
				// groups. With no option and no groups, cached data is used and no loading
				// indicator is shown.
				bool refresh = false;
				if (this.curProbOption == null || this.curProbOption.GroupCount == 0)
				{
					if (this.ProblemSlide.Problem.HasGroup)
					{
						refresh = true;
					}
				}
				else
				{
					refresh = true;
				}
				if (refresh)
				{
					this.ShowCenterLoading(TimeSpan.FromSeconds(5.0), false);
				}
				// Both fetches run off the UI thread. The bindings and tool strip are then set
				// inside Dispatcher.Invoke, because WPF controls may only be touched on their own
				// thread. The worker waits there until the UI has applied the results.
				Thread thread = new Thread(delegate()
				{
					problem.SQM.GetReplyInfo(spid, refresh);
					problem.SQM.GetReplyList(refresh);
					base.Dispatcher.Invoke(new Action(delegate()
					{
						this.replyGrid.DataContext = problem.SQM.ReplyItem;
						this.subjReList.ItemsSource = problem.SQM.ReplyList;
						this.SetReplyItem(problem.SQM.ReplyItem);
						this.SetSubjTools();
						this.subjToolList.SelectedIndex = 0;
						this.subjToolList.ScrollIntoView(this.subjToolList.Items[0]);
					}), new object[0]);
				});
				thread.Start();
				// This message goes out right after the worker starts, so it can arrive before the
				// reply data has been loaded.
				Globals.ThisAddIn.RainMessager.Send(new { action = "sproblemshown", lessonid, spid, msgid });
			}
			this.subjToolList.Focus();
		}

		/// <summary>
		/// May be raised from the worker thread, so the toast is hidden through the dispatcher.
		/// </summary>
		private void SQM_DataLoading()
		{
			base.Dispatcher.Invoke(new Action(delegate
			{
				this.HideToastMessage();
			}), new object[0]);
		}

		/// <summary>
		/// Reopens the reply currently selected in subjReList without fetching anything. If nothing
		/// is selected, only the tool list is shown and no message is sent.
		/// </summary>
		public void ShowSubjQuesReply()
		{
			this.HideUIExcept(this.postGrid);
			this.CurList = this.subjToolList;
			this.subjToolList.ItemsSource = this.subjToolItems;
			this.subjToolList.SelectedIndex = 0;
			this.SDVM.ShowDetail = Globals.ThisAddIn.ActiveUser.PPT_Config_Data.show_user_profile;
			this.subjQuesReplyGrid.Visibility = Visibility.Visible;
			Globals.ThisAddIn.NTWinActivate(true);
			RainProblem problem = this.ProblemSlide?.Problem;
			if (problem?.Type == "ShortAnswer")
			{
				if (problem.SQM == null)
				{
					problem.SQM = new SubjQuesManager(Globals.ThisAddIn.ActiveLesson.ID, problem.ProblemID.Value);
					problem.SQM.DataLoading -= this.SQM_DataLoading;
					problem.SQM.DataLoading += this.SQM_DataLoading;
				}
				SubjQuesReplyInfo subjQuesReplyInfo = this.subjReList.SelectedItem as SubjQuesReplyInfo;
				if (subjQuesReplyInfo != null)
				{
					this.SetReplyItem(subjQuesReplyInfo);
					this.SetSubjTools();
					this.subjToolList.SelectedIndex = 0;
					this.replyGrid.DataContext = subjQuesReplyInfo;
					Globals.ThisAddIn.RainMessager.Send(new { action = "sproblemshown", lessonid = Globals.ThisAddIn.ActiveLesson.ID, spid = subjQuesReplyInfo.ID, msgid = RainProtocol.NewMsgID() });
				}
			}
			this.subjToolList.Focus();
		}

		public void ShowReplyList(int spid = -1)
		{
			// The navigation buttons stay hidden until the loaded list turns out to be non-empty.
			this.CVM.NavigateBtnVisible = false;
			this.HideUIExcept(this.postGrid);
			int selectedIndex = 0;
			if (this.subjReList.Items.Count > 0)
			{
				selectedIndex = ((this.subjReList.SelectedIndex > 0) ? this.subjReList.SelectedIndex : 0);
			}
			this.CurList = this.subjReList;
			this.subjReListGrid.Visibility = Visibility.Visible;
			Globals.ThisAddIn.NTWinActivate(true);
			RainProblem problem = this.ProblemSlide?.Problem;
			if (problem?.Type == "ShortAnswer")
			{
				if (problem.SQM == null)
				{
					problem.SQM = new SubjQuesManager(Globals.ThisAddIn.ActiveLesson.ID, problem.ProblemID.Value);
					problem.SQM.DataLoading -= this.SQM_DataLoading;
					problem.SQM.DataLoading += this.SQM_DataLoading;
				}
				this.SDVM.ShowDetail = false;
				// The existing reply list is bound before the reload, so earlier entries stay
				// visible while loading.
				this.subjReList.ItemsSource = problem.SQM.ReplyList;
				bool refresh = false;
				if (this.curProbOption == null || this.curProbOption.GroupCount == 0)
				{
					if (this.ProblemSlide.Problem.HasGroup)
					{
						refresh = true;
					}
				}
				else
				{
					refresh = true;
				}
				if (refresh)
				{
					this.ShowCenterLoading(TimeSpan.FromSeconds(5.0), false);
				}
				Thread thread = new Thread(delegate()
				{
					problem.SQM.GetReplyList(refresh);
					base.Dispatcher.Invoke(new Action(delegate()
					{
						this.SDVM.ShowDetail = problem.SQM.ShowProfile;
						if (this.subjReList.Items.Count > 0)
						{
							// The reply with the matching spid is selected. If none matches, the
							// index taken from the previous selection is kept. Without spid, the
							// first reply is selected.
							if (spid != -1)
							{
								for (int i = 0; i < this.subjReList.Items.Count; i++)
								{
									if ((this.subjReList.Items[i] as SubjQuesReplyInfo).ID == spid)
									{
										selectedIndex = i;
										break;
									}
								}
							}
							else
							{
								selectedIndex = 0;
							}
							this.subjReList.SelectedIndex = selectedIndex;
							this.subjReList.ScrollIntoView(this.subjReList.Items[this.subjReList.SelectedIndex]);
							// The on-screen navigation buttons show only when the parent window
							// reports no Rain USB device.
							if (!((NTWin)this.parentWin).HasRainUSBDevice)
							{
								this.CVM.NavigateBtnVisible = true;
							}
						}
					}), new object[0]);
				});
				thread.Start();
			}
		}

		public void HideReplyList(bool activateSlideShow)
		{
			if (this.subjReListGrid.Visibility == Visibility.Visible)
			{
				this.subjReListGrid.Visibility = Visibility.Hidden;
				if (activateSlideShow)
				{
					this.ResetPointerType();
				}
			}
		}

		private void SetReplyItem(SubjQuesReplyInfo item)
		{
			this.SRVM.SetModel(item);
			// The margins are scaled from a 1366x768 layout. At the base size they are 60, 120,
			// 146 and 88. At 1920x1080 they become about 84.3, 168.75, 205.2 and 123.75.
			this.subjTxtVb.Margin = new Thickness(60.0 * this.CVM.WidthScale / 1366.0, 120.0 * this.CVM.HeightScale / 768.0, 146.0 * this.CVM.WidthScale / 1366.0, 88.0 * this.CVM.HeightScale / 768.0);
		}

		/// <summary>
		/// Closes whatever panel VisibleElement names. With back set, it opens the parent view
		/// (menu, list or upper folder). Without it, it hides the panel and lets focus return to
		/// the slideshow. If the send confirmation is open, only that grid is closed and handled is
		/// left unchanged. Unknown names also leave handled unchanged.
		/// </summary>
		public void HideCurUIElement(ref bool handled, bool back = false)
		{
			if (this.sendCGrid.Visibility == Visibility.Visible)
			{
				this.sendCGrid.Visibility = Visibility.Hidden;
				return;
			}
			if (this.VisibleElement != null)
			{
				switch ((this.VisibleElement as FrameworkElement).Name)
				{
				case "menuGrid":
					this.HideMenu(true);
					handled = true;
					break;
				case "callGrid":
					if (back)
					{
						this.HideRollCall(true, false);
						this.ShowMenu();
					}
					else
					{
						this.HideRollCall(true, true);
					}
					handled = true;
					break;
				// Going back from a post opened through a word cloud returns to the posts for that
				// word. Otherwise it returns to the post list without reloading it.
				case "postGrid":
					if (back)
					{
						this.HidePost(true, false);
						if (string.IsNullOrEmpty(this.WVM.WordleType))
						{
							Globals.ThisAddIn.log("Post Back to Postlist", Definations.LogLevel.Debug, null);
							this.ShowPostList(false, true);
						}
						else
						{
							Globals.ThisAddIn.log("Post Wordle Back to Postlist: " + this.WVM.DWord, Definations.LogLevel.Debug, null);
							this.PostWordleLeftBtnClick(this.WVM.DWord, false);
						}
					}
					else
					{
						this.HidePost(true, true);
					}
					handled = true;
					break;
				case "danmuGrid":
					if (back)
					{
						this.HideDanmu(true, false);
						if (string.IsNullOrEmpty(this.WVM.WordleType))
						{
							Globals.ThisAddIn.log("Danmu Back to Danmulist", Definations.LogLevel.Debug, null);
							// The current danmu ID is passed so the list reselects the same danmu,
							// and no reload is requested.
							this.ShowDanmuList(this.DVM.ID, false, true);
						}
						else
						{
							Globals.ThisAddIn.log("Danmu Wordle Back to Danmulist: " + this.WVM.DWord, Definations.LogLevel.Debug, null);
							this.DanmuWordleLeftBtnClick(this.WVM.DWord, false);
						}
					}
					else
					{
						this.HideDanmu(true, true);
					}
					handled = true;
					break;
				case "slidesGrid":
					this.HideThumbnail(true);
					handled = true;
					break;
				case "danmuListGrid":
					if (back)
					{
						this.HideDanmuList(false);
						this.ShowMenu();
					}
					else
					{
						this.HideDanmuList(true);
					}
					handled = true;
					break;
				case "postListGrid":
					if (back)
					{
						this.HidePostList(false);
						this.ShowMenu();
					}
					else
					{
						this.HidePostList(true);
					}
					handled = true;
					break;
				case "wordleGrid":
					if (back)
					{
						this.HideWordle(true, false);
						this.WordleBack_Click(null, null);
					}
					else
					{
						this.HideWordle(true, true);
					}
					handled = true;
					break;
				case "paperGrid":
					// At the root, "back" leaves for the menu. Inside a folder, "back" climbs to
					// UpperID instead.
					if (this.QVM.FolderLevel == 0)
					{
						if (back)
						{
							this.HidePaperList(false);
							this.ShowMenu();
						}
						else
						{
							this.HidePaperList(true);
						}
						handled = true;
						break;
					}
					if (back)
					{
						this.BackPaperDirectory(this.QVM.UpperID);
					}
					else
					{
						this.HidePaperList(true);
					}
					handled = true;
					break;
				case "problemGrid":
					if (back)
					{
						this.HideProblemGrid(false);
						this.ShowMenu();
					}
					else
					{
						this.HideProblemGrid(true);
					}
					handled = true;
					break;
				case "columnChartGrid":
					if (back)
					{
						this.HideColumnChart(true, false);
						this.ShowMenu();
					}
					else
					{
						this.HideColumnChart(true, true);
					}
					handled = true;
					break;
				// Going back from the pie chart shows the paper grid again as it was, without
				// fetching the directory again.
				case "pieChartGrid":
					if (back)
					{
						this.HidePieChart(true, false);
						this.HideUIExcept(this.paperGrid);
						this.CurList = this.paperList;
						this.paperGrid.Visibility = Visibility.Visible;
						Globals.ThisAddIn.NTWinActivate(true);
					}
					else
					{
						this.HidePieChart(true, true);
					}
					handled = true;
					break;
				case "subjReListGrid":
					if (back)
					{
						this.HideReplyList(false);
						this.ShowMenu();
					}
					else
					{
						this.HideReplyList(true);
					}
					handled = true;
					break;
				case "subjQuesReplyGrid":
					if (back)
					{
						this.HideSubjQuesReply(true, false);
						SubjQuesReplyInfo subjQuesReplyInfo = this.replyGrid.DataContext as SubjQuesReplyInfo;
						// The reply being viewed is passed so the list reselects it. If the data
						// context is not a reply, -1 is passed, which selects the first item.
						this.ShowReplyList(subjQuesReplyInfo?.ID ?? -1);
					}
					else
					{
						this.HideSubjQuesReply(true, true);
					}
					handled = true;
					break;
				}
				// Only a close that did not go back notifies the parent window about the USB
				// device state. handled is read as it stands, including a value the caller already
				// set to true.
				if (handled && !back)
				{
					((NTWin)this.parentWin).DoRainUSBDeviceChanged(false);
				}
			}
		}

		/// <summary>
		/// Hides every panel, but leaves a zoomed roll-call result in place. Each hide passes
		/// false, so focus goes back to the slideshow only once, at the end.
		/// </summary>
		public void HideAllExSWnd()
		{
			if (this.calledGrid.Visibility == Visibility.Visible && !this.RCTVM.Zoomed)
			{
				this.HideRollCall(false, false);
			}
			this.HidePost(false, false);
			this.HideDanmu(false, false);
			this.HideWordle(false, false);
			this.HideExplain(false, false);
			this.HideSubjQuesReply(false, false);
			this.HideThumbnail(false);
			this.HideColumnChart(false, false);
			this.HidePieChart(false, false);
			this.HidePostList(false);
			this.HideDanmuList(false);
			this.HidePaperList(false);
			this.HideReplyList(false);
			this.HideProblemGrid(false);
			this.HideMenu(false);
			Globals.ThisAddIn.log("HideAll activate slide window", Definations.LogLevel.High, null);
			this.ActiveSlideShowWnd();
		}

		public void HideAllSmallWnd()
		{
			// Only a zoomed board is closed. A board that is not zoomed stays open.
			if (this.boardGrid.Visibility == Visibility.Visible && this.BTVM.Zoomed)
			{
				this.CloseBoardGrid_Click(null, null);
			}
		}

		/// <summary>
		/// Hides everything, including roll call, with no exception for zoom. When wsSend is set,
		/// it sends an "all" closed-mask notice after focus has gone back to the slideshow.
		/// </summary>
		public void HideAll(bool wsSend = false)
		{
			this.HideRollCall(false, false);
			this.HidePost(false, false);
			this.HideDanmu(false, false);
			this.HideWordle(false, false);
			this.HideExplain(false, false);
			this.HideSubjQuesReply(false, false);
			this.HideThumbnail(false);
			this.HideColumnChart(false, false);
			this.HidePieChart(false, false);
			this.HidePostList(false);
			this.HideDanmuList(false);
			this.HidePaperList(false);
			this.HideReplyList(false);
			this.HideProblemGrid(false);
			this.HideMenu(false);
			Globals.ThisAddIn.log("HideAll activate slide window", Definations.LogLevel.High, null);
			this.ActiveSlideShowWnd();
			if (wsSend)
			{
				RainProtocol.WSSend_ClosedMask(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), "all");
			}
		}		

		public void HideProblemCanvas()
		{
			this.moocCanvas.Visibility = Visibility.Hidden;
			this.sendViewbox.Visibility = Visibility.Hidden;
			this.countingViewbox.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Hands focus to the slideshow window only when no tracked element remains visible. This
		/// keeps a panel that is still open from losing focus.
		/// </summary>
		private void ResetPointerType()
		{
			if (this.VisibleElement == null || this.VisibleElement.Visibility != Visibility.Visible)
			{
				Globals.ThisAddIn.SlideShowWndActivate((this.parentWin as NTWin).SlideShowWndHandle);
			}
		}

		internal void ActiveSlideShowWnd()
		{
			if (this.VisibleElement == null || this.VisibleElement.Visibility != Visibility.Visible)
			{
				Globals.ThisAddIn.SlideShowWndActivate((this.parentWin as NTWin).SlideShowWndHandle);
			}
		}

		private void ShowStartRolling_Click(object sender, RoutedEventArgs e)
		{
			this.ShowRollCallStart(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID());
		}

		/// <summary>
		/// Reports the roll-call state for type "call": 0 means ready, 1 means rolling with the
		/// roll button checked, and 2 means rolling with it unchecked. It returns -1 for any other
		/// type, when callGrid is collapsed, or when neither panel is visible.
		/// </summary>
		public int GetStatusCode(string type)
		{
			int result = -1;
			try
			{
				if (base.Dispatcher.CheckAccess())
				{
					if (type == "call")
					{
						if (this.callGrid.Visibility == Visibility.Collapsed)
						{
							result = -1;
						}
						else if (this.ReadyPanel.Visibility == Visibility.Visible)
						{
							result = 0;
						}
						else if (this.RollingGrid.Visibility == Visibility.Visible)
						{
							if (this.rollBtn.IsChecked == true)
							{
								result = 1;
							}
							else
							{
								result = 2;
							}
						}
					}
				}
				else
				{
					// A call from another thread runs again on the UI thread and blocks until it
					// finishes. Any exception leaves the result at -1.
					base.Dispatcher.Invoke(new Action(delegate()
					{
						try
						{
							result = this.GetStatusCode(type);
						}
						catch
						{
						}
					}), new object[0]);
				}
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Removes every element from the curtain and, if the danmu helper exists, clears its
		/// in-line items too.
		/// </summary>
		public void ClearDanmu()
		{
			this.curtain.Children.Clear();
            if (this.dm != null)
            {
				this.dm.ClearInLine();
            }
		}
	}
}
