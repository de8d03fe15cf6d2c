/*
 * Connects the meeting windows (the device-setting form, the preview window and the members form)
 * to the RTC engine `_rtcEngine`. Each form is created on demand, its events are routed to
 * handlers that call the engine, and it is closed and nulled through a TryClose helper. Video is
 * shown by binding a stream to a window handle: the lecturer's own stream always uses view slot 0,
 * and every binding is reset to IntPtr.Zero before a view is rebuilt or its form goes away. The
 * shared state lives in `ThisAddIn.ActiveUser.MM` (AudioOn, VideoOn, ScreenShare, PageIndex and
 * the member dictionaries) and in the AppBVM flags, which are hidden while a form covers the
 * screen and restored when it closes. Server notifications, screen-source listing and meeting
 * teardown run on background tasks, and any UI updates from those tasks go back through
 * Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using RainClassroom;
using static RainClassroom.Globals;
using RainClassroom.Lesson;
using Rain.Controls;
using Rain.Data;
using Rain.Live;
using Screen = System.Windows.Forms.Screen;
using Resources = RainData.Properties.Resources;

namespace Rain;

public partial class DanmakuCurtain : UserControl, IWin, IComponentConnector, IStyleConnector
{
	/// <summary>
	/// Swaps the pre-setting form for a fresh device-setting form. Any old form is closed first,
	/// and the preview is stopped so that the device tests can use the camera. The three device
	/// lists are filled only when the engine returns a non-empty list, and the current volume is
	/// read only for a category that has devices; a missing category simply leaves that list empty.
	/// SetDevices runs after all three lists are filled.
	/// </summary>
	private void PreSettingForm_OnMeetingSettingClick()
	{
		AppBVM.AppBtnVisible = false;
		AppBVM.HideOptions = true;
		TryCloseMeetingSetting();
		_rtcEngine.StopPreview();
		meetingSettingForm = new MeetingSettingForm();
		meetingSettingForm.OnStartInputTest += MeetingSettingForm_OnStartInputTest;
		meetingSettingForm.OnStopInputTest += MeetingSettingForm_OnStopInputTest;
		meetingSettingForm.OnStartOutputTest += MeetingSettingForm_OnStartOutputTest;
		meetingSettingForm.OnStopOutputTest += MeetingSettingForm_OnStopOutputTest;
		meetingSettingForm.OnStartVideoTest += MeetingSettingForm_OnStartVideoTest;
		meetingSettingForm.OnStopVideoTest += MeetingSettingForm_OnStopVideoTest;
		meetingSettingForm.OnInputVolumeChange += MeetingSettingForm_OnInputVolumeChange;
		meetingSettingForm.OnOutputVolumeChange += MeetingSettingForm_OnOutputVolumeChange;
		meetingSettingForm.OnClose += MeetingSettingForm_OnClose;
		List<DeviceInfo> speakerDevices = _rtcEngine.AudioDeviceManager.GetSpeakerDevices();
		if (speakerDevices != null && speakerDevices.Count > 0)
		{
			for (int i = 0; i < speakerDevices.Count; i++)
			{
				meetingSettingForm.OutputDevices.Add(speakerDevices[i].Id, speakerDevices[i].Name);
			}
			int speakerDeviceVolume = _rtcEngine.AudioDeviceManager.GetSpeakerDeviceVolume();
			meetingSettingForm.SetOutputVolume(speakerDeviceVolume, true);
		}
		List<DeviceInfo> micDevices = _rtcEngine.AudioDeviceManager.GetMicDevices();
		if (micDevices != null && micDevices.Count > 0)
		{
			for (int j = 0; j < micDevices.Count; j++)
			{
				meetingSettingForm.InputDevices.Add(micDevices[j].Id, micDevices[j].Name);
			}
			int micDeviceVolume = _rtcEngine.AudioDeviceManager.GetMicDeviceVolume();
			meetingSettingForm.SetInputVolume(micDeviceVolume, true);
		}
		List<DeviceInfo> videoDevices = _rtcEngine.VideoDeviceManager.GetVideoDevices();
		if (videoDevices != null && videoDevices.Count > 0)
		{
			for (int k = 0; k < videoDevices.Count; k++)
			{
				meetingSettingForm.VideoDevices.Add(videoDevices[k].Id, videoDevices[k].Name);
			}
		}
		meetingSettingForm.SetDevices();
		meetingSettingForm.Show();
	}

	private void MeetingSettingForm_OnStopVideoTest()
	{
		_rtcEngine.VideoDeviceManager.StopVideoDeviceTest();
	}

	private void MeetingSettingForm_OnStopOutputTest()
	{
		_rtcEngine.AudioDeviceManager.StopSpeakerDeviceTest();
	}

	private void MeetingSettingForm_OnStopInputTest()
	{
		_rtcEngine.AudioDeviceManager.StopMicDeviceTest();
	}

	/// <summary>
	/// Stops all three device tests, whether or not each was started, and re-enables local video
	/// from MM.VideoOn, since starting a video test turned it off. If a pre-setting form still
	/// exists, control returns to it and the AppBVM flags stay hidden. Otherwise the camera is
	/// rebound to preview slot 0 and the app button comes back.
	/// </summary>
	private void MeetingSettingForm_OnClose()
	{
		TryCloseMeetingSetting();
		_rtcEngine.AudioDeviceManager.StopSpeakerDeviceTest();
		_rtcEngine.AudioDeviceManager.StopMicDeviceTest();
		_rtcEngine.VideoDeviceManager.StopVideoDeviceTest();
		_rtcEngine.EnableLocalVideo(ThisAddIn.ActiveUser.MM.VideoOn);
		if (preSettingForm != null)
		{
			PreSettingForm_OnVideoClick(ThisAddIn.ActiveUser.MM.VideoOn, preSettingForm.GetPreviewHandle());
			preSettingForm.Show();
			return;
		}
		if (ThisAddIn.ActiveUser.MM.VideoOn)
		{
			_rtcEngine.SetupLocalVideo(previewWin.GetViewHandle(0));
		}
		previewWin.Show();
		AppBVM.AppBtnVisible = true;
		AppBVM.HideOptions = false;
	}

	private void MeetingSettingForm_OnOutputVolumeChange(int volume)
	{
		_rtcEngine.AudioDeviceManager.SetSpeakerDeviceVolume(volume);
	}

	private void MeetingSettingForm_OnInputVolumeChange(int volume)
	{
		_rtcEngine.AudioDeviceManager.SetMicDeviceVolume(volume);
	}

	/// <summary>
	/// Local video is turned off before the device switch and the test rendering into the given
	/// handle. It comes back on only when the setting form closes.
	/// </summary>
	private void MeetingSettingForm_OnStartVideoTest(string id, IntPtr handle)
	{
		_rtcEngine.EnableLocalVideo(state: false);
		_rtcEngine.VideoDeviceManager.SetVideoDevice(id);
		_rtcEngine.VideoDeviceManager.StartVideoDeviceTest(handle);
	}

	private void MeetingSettingForm_OnStartOutputTest(string id)
	{
		_rtcEngine.AudioDeviceManager.SetSpeakerDevice(id);
		_rtcEngine.AudioDeviceManager.StartSpeakerDeviceTest();
	}

	/// <summary>
	/// The mic is selected before its test starts, so the test runs on the device the user chose.
	/// </summary>
	private void MeetingSettingForm_OnStartInputTest(string id)
	{
		_rtcEngine.AudioDeviceManager.SetMicDevice(id);
		_rtcEngine.AudioDeviceManager.StartMicDeviceTest(1000);
	}

	/// <summary>
	/// Reads MM.VideoOn instead of the state argument, so MM.VideoOn must already hold the new
	/// value when this handler runs. The close handler of the setting form relies on this when it
	/// passes MM.VideoOn itself.
	/// </summary>
	private void PreSettingForm_OnVideoClick(bool state, IntPtr handle)
	{
		_rtcEngine.EnableLocalVideo(ThisAddIn.ActiveUser.MM.VideoOn);
		if (ThisAddIn.ActiveUser.MM.VideoOn)
		{
			_rtcEngine.SetupLocalVideo(handle);
			_rtcEngine.StartPreview();
		}
		else
		{
			_rtcEngine.StopPreview();
		}
	}

	private void PreSettingForm_OnAudioClick(bool state)
	{
		_rtcEngine.EnableLocalAudio(ThisAddIn.ActiveUser.MM.AudioOn);
	}

	/// <summary>
	/// Gives the screen back to the presentation. The app button is restored, local video is muted
	/// only if it was on and is then always disabled, and the main window and slide show are
	/// reactivated.
	/// </summary>
	private void PreSettingForm_OnClose()
	{
		TryClosePreviewSetting();
		AppBVM.AppBtnVisible = true;
		AppBVM.HideOptions = false;
		if (ThisAddIn.ActiveUser.MM.VideoOn)
		{
			_rtcEngine.MuteLocalVideo(state: true);
		}
		_rtcEngine.EnableLocalVideo(state: false);
		ThisAddIn.NTWinActivate(send: false);
		ActiveSlideShowWnd();
	}

	private void PreSettingForm_OnStartMeeting()
	{
		StartMeeting();
	}

	/// <summary>
	/// The preview window is built once and then reused, so its events are subscribed only on
	/// creation and repeat calls do not add duplicate handlers. The avatar falls back to the
	/// bundled default unless the user has an image, which is copied into a new Bitmap. With video
	/// on, the camera is enabled, bound to slot 0 and unmuted. With video off, it is only muted.
	/// The window is sized from the screen that contains the point (wLeft, wTop).
	/// </summary>
	private void ShowPreviewForm()
	{
		if (previewWin == null)
		{
			previewWin = new PreviewForm();
			previewWin.OnAudioClick += PreviewWin_OnAudioClick;
			previewWin.OnClose += PreviewWin_OnClose;
			previewWin.OnAllMembersClick += PreviewWin_OnAllMembersClick;
			previewWin.OnTalkingMembersClick += PreviewWin_OnTalkingMembersClick;
			previewWin.OnMinisizeClick += PreviewWin_OnMinisizeClick;
			previewWin.OnSelfClick += PreviewWin_OnSelfClick;
			previewWin.OnShareScreenClick += PreviewWin_OnShareScreenClick;
			previewWin.OnVideoClick += PreviewWin_OnVideoClick;
		}
		var avatar = RainData.Properties.Resources.default_64x;
		if (ThisAddIn.ActiveUser.avatarImage != null)
		{
			avatar = new Bitmap(ThisAddIn.ActiveUser.avatarImage);
		}
		previewWin.SetLecturerIcon(ThisAddIn.ActiveLesson.IdentityName, avatar, ThisAddIn.ActiveUser.MM.AudioOn, ThisAddIn.ActiveUser.MM.VideoOn);
		if (ThisAddIn.ActiveUser.MM.VideoOn)
		{
			_rtcEngine.EnableLocalVideo(state: true);
			_rtcEngine.SetupLocalVideo(previewWin.GetViewHandle(0));
			_rtcEngine.MuteLocalVideo(state: false);
		}
		else
		{
			_rtcEngine.MuteLocalVideo(state: true);
		}
		previewWin.SetSelfVisible();
		Screen screen = Screen.FromPoint(new System.Drawing.Point((int)ThisAddIn.wLeft, (int)ThisAddIn.wTop));
		previewWin.SetWinPos(screen.Bounds.Width, screen.Bounds.Height);
		previewWin.Show();
	}

	/// <summary>
	/// Replaces the preview with a new members form showing page 1. On that page the lecturer tile
	/// comes from SetMemFormLecture, followed by up to five students from GetArange(0, 5), and
	/// SetStudentMem is passed 1 on this layout. The preview's handles are unbound before it is
	/// hidden so that no stream keeps drawing into it. Any exception is only logged, which can
	/// leave the form partly built.
	/// </summary>
	private void PreviewWin_OnAllMembersClick()
	{
		try
		{
			if (ThisAddIn.ActiveUser != null)
			{
				AppBVM.AppBtnVisible = false;
				AppBVM.HideOptions = true;
				TryCloseMemForm();
				memForm = new MembersForm();
				memForm.OnAudioClick += MemForm_OnAudioClick;
				memForm.OnEndMeetingClick += MemForm_OnEndMeetingClick;
				memForm.OnNaviLeftClick += MemForm_OnNaviLeftClick;
				memForm.OnNaviRightClick += MemForm_OnNaviRightClick;
				memForm.OnShareScreenClick += MemForm_OnShareScreenClick;
				memForm.OnBackClick += MemForm_OnBackClick;
				memForm.OnVideoClick += MemForm_OnVideoClick;
				memForm.OnSilenceOnClick += MemForm_OnSilenceOnClick;
				ClearPreview();
				previewWin.Hide();
				SetMemFormLecture();
				ThisAddIn.ActiveUser.MM.GetMeetingMembers();
				List<StudentInfo> arange = ThisAddIn.ActiveUser.MM.GetArange(0, 5);
				if (arange != null)
				{
					Dictionary<StudentInfo, IntPtr> pairs = memForm.SetStudentMem(arange, 1);
					if (pairs != null)
					{
						SetRemoteVideo(pairs);
					}
				}
				if (ProblemSlide != null)
				{
					SetBtnVisible(state: false);
				}
				ThisAddIn.ActiveUser.MM.PageIndex = 1;
				memForm.SetToolPanelVisible(!ThisAddIn.ActiveUser.MM.ScreenShare);
				// The total is the member dictionary count plus one, matching the extra lecturer
				// tile set up by SetMemFormLecture.
				memForm.SetTotal(ThisAddIn.ActiveUser.MM.MeetingMemberDict.Count + 1);
				memForm.Show();
			}
		}
		catch (Exception ex)
		{
			ThisAddIn.log(ex.ToString());
		}
	}

	private void MemForm_OnSilenceOnClick()
	{
		InteractSilenceAll_Click(null, null);
	}

	/// <summary>
	/// Brings the preview back after the members form has closed. The lecturer's audio and video
	/// icons are refreshed from MM, and local video is rebound to slot 0 because closing the
	/// members form unbound it.
	/// </summary>
	private void Back2Preview()
	{
		previewWin.SetLecturerAudio(ThisAddIn.ActiveUser.MM.AudioOn);
		previewWin.SetLecturerVideo(ThisAddIn.ActiveUser.MM.VideoOn);
		previewWin.SetBaseHeight();
		if (!previewWin.Visible)
		{
			previewWin.Show();
		}
		if (ThisAddIn.ActiveUser.MM.VideoOn)
		{
			_rtcEngine.SetupLocalVideo(previewWin.GetViewHandle(0));
		}
		AppBVM.AppBtnVisible = true;
		AppBVM.HideOptions = false;
	}

	private void MemForm_OnBackClick()
	{
		TryCloseMemForm();
		Back2Preview();
	}

	/// <summary>
	/// Acts only while the members form is visible. In FullView only the total changes and no tile
	/// is added; otherwise a tile is added and bound to video only if the member has video on.
	/// </summary>
	public void TryUpdateMemForm(StudentInfo mem)
	{
		if (memForm != null && memForm.Visible)
		{
			memForm.SetTotal(ThisAddIn.ActiveUser.MM.MeetingMemberDict.Count + 1);
			if (!memForm.FullView)
			{
				IntPtr handle = memForm.AddMember2Panel(mem);
				if (mem.Video)
				{
					_rtcEngine.SetupRemoteVideo(mem.MeetingUID.ToString(), handle);
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the talking-member strip when a member in it leaves. A UID of 0 or a member not in
	/// view makes the call do nothing. Remaining talkers are placed at slots i + 1, because slot 0
	/// is the lecturer. Each one is re-added to the talking list, and a remote stream is bound only
	/// when the slot handle is non-zero and that member's video is on.
	/// </summary>
	public void TryRemoveTalkingMember(string userID)
	{
		if (previewWin.Visible && previewWin.MultiVisible)
		{
			uint meetingUID = ThisAddIn.ActiveUser.MM.GetMeetingUID(userID);
			if (meetingUID > 0 && previewWin.RemoveInView(meetingUID))
			{
				previewWin.ClearView();
				ThisAddIn.ActiveUser.MM.RemoveTalkingMember(userID);
				for (int i = 0; i < ThisAddIn.ActiveUser.MM.TalkingDict.Count; i++)
				{
					StudentInfo student = ThisAddIn.ActiveUser.MM.TalkingDict.ElementAt(i).Value;
					if (student != null)
					{
						ThisAddIn.ActiveUser.MM.AddTalkingMember(student);
						IntPtr handle = previewWin.SetTalkingMem(student, i + 1);
						if (handle != IntPtr.Zero && student.Video)
						{
							_rtcEngine.SetupRemoteVideo(student.MeetingUID.ToString(), handle);
						}
					}
				}
				previewWin.SetHeight();
			}
		}
	}

	/// <summary>
	/// Redraws the current page after a member leaves. Page 1 uses the lecturer layout plus five
	/// students. Page p &gt; 1 shows six students starting at (p-1)*PageCount-1. For example, with
	/// a PageCount of 6, page 2 starts at index 5, right after page 1's five students (indices 0 to
	/// 4).
	/// </summary>
	public void TryRemoveMember(string userID)
	{
		if (memForm != null && memForm.Visible)
		{
			memForm.SetTotal(ThisAddIn.ActiveUser.MM.MeetingMemberDict.Count + 1);
			uint meetingUID = ThisAddIn.ActiveUser.MM.GetMeetingUID(userID);
			if (meetingUID > 0 && memForm.RemoveInView(meetingUID))
			{
				memForm.ClearView();
				ThisAddIn.log("ClearView called");
				if (ThisAddIn.ActiveUser.MM.PageIndex == 1)
				{
					SetMemFormLecture();
					ThisAddIn.log("SetMemFormLecture called");
					List<StudentInfo> arange = ThisAddIn.ActiveUser.MM.GetArange(0, 5);
					if (arange != null)
					{
						Dictionary<StudentInfo, IntPtr> pairs = memForm.SetStudentMem(arange, 1);
						if (pairs != null)
						{
							SetRemoteVideo(pairs);
						}
					}
				}
				else
				{
					List<StudentInfo> arange = ThisAddIn.ActiveUser.MM.GetArange((ThisAddIn.ActiveUser.MM.PageIndex - 1) * ThisAddIn.ActiveUser.MM.PageCount - 1, 6);
					if (arange != null)
					{
						Dictionary<StudentInfo, IntPtr> pairs = memForm.SetStudentMem(arange, 0);
						if (pairs != null)
						{
							SetRemoteVideo(pairs);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Binds a remote stream only for members whose video is on. Other tiles keep no binding.
	/// </summary>
	private void SetRemoteVideo(Dictionary<StudentInfo, IntPtr> pairs)
	{
		for (int i = 0; i < pairs.Count; i++)
		{
			StudentInfo key = pairs.ElementAt(i).Key;
			IntPtr value = pairs.ElementAt(i).Value;
			if (key.Video)
			{
				_rtcEngine.SetupRemoteVideo(key.MeetingUID.ToString(), value);
			}
		}
	}

	/// <summary>
	/// Binds local video to the members form's lecturer tile (slot 0) when video is on. When it is
	/// off, the local video is unbound with IntPtr.Zero.
	/// </summary>
	private void SetMemFormLecture()
	{
		var avatar = RainData.Properties.Resources.default_64x;
		if (ThisAddIn.ActiveUser.avatarImage != null)
		{
			avatar = new Bitmap(ThisAddIn.ActiveUser.avatarImage);
		}
		memForm.SetLecturerIcon(ThisAddIn.ActiveLesson.IdentityName, ThisAddIn.ActiveLesson.IdentityId, avatar, ThisAddIn.ActiveUser.MM.AudioOn, ThisAddIn.ActiveUser.MM.VideoOn);
		if (ThisAddIn.ActiveUser.MM.VideoOn)
		{
			_rtcEngine.SetupLocalVideo(memForm.GetViewHandle(0));
		}
		else
		{
			_rtcEngine.SetupLocalVideo(IntPtr.Zero);
		}
	}

	/// <summary>
	/// SetMeetingVideo binds the camera to preview slot 0, so this rebind to the members form's
	/// lecturer tile has to come after that call to take effect.
	/// </summary>
	private void MemForm_OnVideoClick(bool state)
	{
		SetMeetingVideo(state);
		if (state && memForm.IsLectureVisible())
		{
			_rtcEngine.SetupLocalVideo(memForm.GetViewHandle(0));
		}
	}

	/// <summary>
	/// Every tile is unbound before Close so that no stream is left pointing at a destroyed window.
	/// Setting the field to null makes TryUpdateMemForm and TryRemoveMember skip their work, and
	/// the problem-slide buttons hidden at open are shown again.
	/// </summary>
	private void TryCloseMemForm()
	{
		if (memForm != null)
		{
			ClearMemberView();
			memForm.Close();
			memForm = null;
			if (ProblemSlide != null)
			{
				SetBtnVisible(state: true);
			}
		}
	}

	/// <summary>
	/// The members form is closed and the preview restored before shareScreenDelayTimer is started.
	/// </summary>
	private void MemForm_OnShareScreenClick(bool state)
	{
		TryCloseMemForm();
		Back2Preview();
		shareScreenDelayTimer.Start();
	}

	/// <summary>
	/// The next page starts at PageIndex*PageCount-1. For example, with PageIndex 1 and PageCount
	/// 6, it starts at 5. The view is cleared and PageIndex advances only when GetArange returns a
	/// list, so a null result leaves both unchanged.
	/// </summary>
	private void MemForm_OnNaviRightClick()
	{
		List<StudentInfo> arange = ThisAddIn.ActiveUser.MM.GetArange(ThisAddIn.ActiveUser.MM.PageIndex * ThisAddIn.ActiveUser.MM.PageCount - 1, 6);
		if (arange != null)
		{
			ClearMemberView();
			Dictionary<StudentInfo, IntPtr> pairs = memForm.SetStudentMem(arange, 0);
			if (pairs != null)
			{
				SetRemoteVideo(pairs);
			}
			ThisAddIn.ActiveUser.MM.PageIndex++;
		}
	}

	/// <summary>
	/// View keys are stream ids. The key equal to the lecturer's IdentityId is unbound as local
	/// video, and every other key is unbound as a remote stream.
	/// </summary>
	private void ClearMemberView()
	{
		Dictionary<string, IntPtr> allinView = memForm.GetAllinView(true);
		for (int i = 0; i < allinView.Count; i++)
		{
			if (allinView.ElementAt(i).Key != ThisAddIn.ActiveLesson.IdentityId)
			{
				_rtcEngine.SetupRemoteVideo(allinView.ElementAt(i).Key, IntPtr.Zero);
			}
			else
			{
				_rtcEngine.SetupLocalVideo(IntPtr.Zero);
			}
		}
	}

	private void ClearPreview()
	{
		Dictionary<string, IntPtr> allinView = previewWin.GetAllinView(true);
		for (int i = 0; i < allinView.Count; i++)
		{
			if (allinView.ElementAt(i).Key != ThisAddIn.ActiveLesson.IdentityId)
			{
				_rtcEngine.SetupRemoteVideo(allinView.ElementAt(i).Key, IntPtr.Zero);
			}
			else
			{
				_rtcEngine.SetupLocalVideo(IntPtr.Zero);
			}
		}
	}

	/// <summary>
	/// Page 1 is a no-op. Going back to page 1 restores the lecturer layout with five students.
	/// Deeper pages start at (PageIndex-2)*PageCount-1; for example, from page 3 with PageCount 6
	/// this gives 5, which is page 2's start. PageIndex is decremented only when GetArange returns
	/// a list.
	/// </summary>
	private void MemForm_OnNaviLeftClick()
	{
		if (ThisAddIn.ActiveUser.MM.PageIndex == 1)
		{
			return;
		}
		if (ThisAddIn.ActiveUser.MM.PageIndex == 2)
		{
			ClearMemberView();
			SetMemFormLecture();
			List<StudentInfo> arange = ThisAddIn.ActiveUser.MM.GetArange(0, 5);
			if (arange != null)
			{
				Dictionary<StudentInfo, IntPtr> pairs = memForm.SetStudentMem(arange, 1);
				if (pairs != null)
				{
					SetRemoteVideo(pairs);
				}
				ThisAddIn.ActiveUser.MM.PageIndex--;
			}
		}
		else
		{
			List<StudentInfo> arange = ThisAddIn.ActiveUser.MM.GetArange((ThisAddIn.ActiveUser.MM.PageIndex - 2) * ThisAddIn.ActiveUser.MM.PageCount - 1, 6);
			if (arange != null)
			{
				ClearMemberView();
				Dictionary<StudentInfo, IntPtr> pairs = memForm.SetStudentMem(arange, 0);
				if (pairs != null)
				{
					SetRemoteVideo(pairs);
				}
				ThisAddIn.ActiveUser.MM.PageIndex--;
			}
		}
	}

	/// <summary>
	/// Shows the end-meeting confirmation toast instead of ending the meeting directly. The preview
	/// window's close button does the same.
	/// </summary>
	private void MemForm_OnEndMeetingClick()
	{
		ShowToastWnd(RainData.Properties.Resources.meetingendtiptitle, RainData.Properties.Resources.meetingendtiptext, RainData.Properties.Resources.btntextend, RainData.Properties.Resources.btntextcancel);
	}

	private void MemForm_OnAudioClick(bool state)
	{
		SetMeetingAudio(state);
	}

	private void PreviewWin_OnVideoClick(bool state)
	{
		SetMeetingVideo(state);
	}

	private void PreviewWin_OnShareScreenClick(bool state)
	{
		ShowScreenShareSelect();
	}

	private void PreviewWin_OnSelfClick()
	{
	}

	private void PreviewWin_OnMinisizeClick()
	{
	}

	private void PreviewWin_OnTalkingMembersClick()
	{
	}

	private void PreviewWin_OnClose()
	{
		ShowToastWnd(RainData.Properties.Resources.meetingendtiptitle, RainData.Properties.Resources.meetingendtiptext, RainData.Properties.Resources.btntextend, RainData.Properties.Resources.btntextcancel);
	}

	private void PreviewWin_OnAudioClick(bool state)
	{
		SetMeetingAudio(state);
	}

	/// <summary>
	/// The engine change happens at once on the calling thread. The server notice is sent on a
	/// background task that nothing waits for.
	/// </summary>
	private void SetMeetingAudio(bool state)
	{
		_rtcEngine.EnableLocalAudio(state);
		Task.Factory.StartNew((Action)delegate
		{
			SendMeetingAudio(state);
		});
	}

	/// <summary>
	/// Any active screen share is ended before the camera changes. Mute is always the inverse of
	/// state. When video turns on, it is bound to preview slot 0 even if the preview is hidden. The
	/// server is told on a background task.
	/// </summary>
	private void SetMeetingVideo(bool state)
	{
		if (ThisAddIn.ActiveUser.MM.ScreenShare)
		{
			ScreenShareEnd_Click(null, null);
		}
		_rtcEngine.EnableLocalVideo(state);
		_rtcEngine.MuteLocalVideo(!state);
		if (previewWin.Visible)
		{
			previewWin.SetLecturerVideo(state);
		}
		if (state)
		{
			_rtcEngine.SetupLocalVideo(previewWin.GetViewHandle(0));
		}
		Task.Factory.StartNew((Action)delegate
		{
			SendMeetingCamera(state);
		});
	}

	/// <summary>
	/// Collects the handles of this app's own windows (the parent, the preview, and the members and
	/// setting forms with their skins, where present) and passes them to GetScreenCaptureSources.
	/// The empty collections are bound to the two lists before the background fill starts. Each
	/// item is added through Dispatcher.Invoke because the bound collections must change on the UI
	/// thread.
	/// </summary>
	private void ShowScreenShareSelect()
	{
		selectwndloading.Visibility = Visibility.Visible;
		List<IntPtr> wnds = new List<IntPtr>();
		WindowInteropHelper windowInteropHelper = new WindowInteropHelper(parentWin);
		wnds.Add(windowInteropHelper.Handle);
		wnds.Add(previewWin.Handle);
		if (previewWin.skin != null)
		{
			wnds.Add(previewWin.skin.Handle);
		}
		if (memForm != null)
		{
			wnds.Add(memForm.Handle);
			if (memForm.skin != null)
			{
				wnds.Add(memForm.skin.Handle);
			}
		}
		if (meetingSettingForm != null)
		{
			wnds.Add(meetingSettingForm.Handle);
			if (meetingSettingForm.skin != null)
			{
				wnds.Add(meetingSettingForm.skin.Handle);
			}
		}
		ObservableCollection<WinThumbInfo> screenInfos = new ObservableCollection<WinThumbInfo>();
		ObservableCollection<WinThumbInfo> wndInfos = new ObservableCollection<WinThumbInfo>();
		screenList.ItemsSource = screenInfos;
		appList.ItemsSource = wndInfos;
		MTVM.TranslateX = 0.0;
		MTVM.TranslateY = 0.0;
		shareToolAnimateTimer.Stop();
		AppBVM.HideOptions = true;
		AppBVM.AppBtnVisible = false;
		sharelistScrollViewer.ScrollToVerticalOffset(0.0);
		meetingGrid.Visibility = Visibility.Collapsed;
		selectwndGrid.Visibility = Visibility.Visible;
		ThisAddIn.NTWinActivate(send: false);
		Task.Factory.StartNew((Action)delegate
		{
			RainSize thumbSize = new RainSize(112, 78);
			RainSize iconSize = new RainSize(20, 20);
			List<RainRtcScreenCaptureSourceInfo> screenCaptureSources = _rtcEngine.GetScreenCaptureSources(wnds, ref thumbSize, ref iconSize);
			for (int i = 0; i < screenCaptureSources.Count; i++)
			{
				WinThumbInfo item = new WinThumbInfo
				{
					Title = screenCaptureSources[i].Title,
					ThumbPic = screenCaptureSources[i].ThumbPic,
					WndHandle = screenCaptureSources[i].SourceId,
					Rect = new System.Drawing.Rectangle(screenCaptureSources[i].Bounds.X, screenCaptureSources[i].Bounds.Y, screenCaptureSources[i].Bounds.Width, screenCaptureSources[i].Bounds.Height)
				};
				// Type 0 goes to the application list and type 1 to the screen list. Sources of
				// any other type are dropped.
				switch (screenCaptureSources[i].Type)
				{
				case 0:
					Dispatcher.Invoke((Action)delegate
					{
						wndInfos.Add(item);
					});
					break;
				case 1:
					Dispatcher.Invoke((Action)delegate
					{
						screenInfos.Add(item);
					});
					break;
				}
			}
			// After the fill, the first screen is preselected if there is one, and the loading
			// indicator is hidden.
			Dispatcher.Invoke((Action)delegate
			{
				if (screenList.Items.Count > 0)
				{
					screenList.SelectedIndex = 0;
				}
				selectwndloading.Visibility = Visibility.Collapsed;
			});
		});
	}

	/// <summary>
	/// Clears the meeting state and hides the meeting panels right away, then runs the server end
	/// request (only when requestServer is true) and StopLive on a background task. _IJoin is reset
	/// before that task finishes. When wait is true, the caller blocks until the task completes.
	/// </summary>
	private void EndMeeting(bool activeNTWin = true, bool wait = false, bool requestServer = true)
	{
		ThisAddIn.ActiveUser.MM.Clear();
		SetMeetingState(state: false);
		if (activeNTWin)
		{
			ThisAddIn.NTWinActivate(send: false);
			ActiveSlideShowWnd();
		}
		if (meetingPanel.Visibility == Visibility.Visible)
		{
			meetingPanel.Visibility = Visibility.Collapsed;
		}
		if (meetingGrid.Visibility == Visibility.Visible)
		{
			meetingGrid.Visibility = Visibility.Collapsed;
		}
		if (selectwndGrid.Visibility == Visibility.Visible)
		{
			selectwndGrid.Visibility = Visibility.Collapsed;
		}
		AppBVM.AppBtnVisible = true;
		AppBVM.HideOptions = false;
		Task task = Task.Factory.StartNew((Action)delegate
		{
			if (requestServer)
			{
				SendEndMeeting();
			}
			StopLive(requestServer);
		});
		_IJoin = false;
		if (wait)
		{
			Task.WaitAll(task);
		}
	}
}
