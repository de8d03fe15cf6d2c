/*
 * Reacts to the real-time communication engine's events for a live meeting and keeps the layout of
 * the mixed (transcoded) output stream in step with who is talking and what is being shared.
 * GetTranscodingUsers is the shared entry point: it returns the user list with the local
 * broadcaster at index 0. ResetMeetingTranscoding, the volume handler and TryRemoveTranscodingUser
 * edit that list, then push it with SetUsers and SetLiveTranscodingConfig, but only when something
 * changed. StartPublishCDNStream builds the transcoding config, asks the server for a publish URL
 * and starts publishing. StopLive reverses it, ends the server live record and disposes the engine
 * on a background thread. The fields _transcoding, _publishUrl, _publishStreamLiveId and
 * _rtcEngine carry this state between calls.
 */
using Rain.Data;
using Rain.Live;
using Rain.Live.Tencent;
using RainClassroom;
using RainClassroom.Interaction;
using RainClassroom.Live;
using RainClassroom.Pot;
using RainData;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Controls;

namespace Rain
{
    public partial class DanmakuCurtain : UserControl, IWin
    {
        /// <summary>
        /// Re-lays out the mixed stream from the camera and screen flags. Slot 0 is the local
        /// camera and slot 1 the local screen share, and both carry the local identity id.
        /// </summary>
        private void ResetMeetingTranscoding()
        {
            if (Globals.ThisAddIn.ActiveLesson == null)
                return;

            // The layout arithmetic needs a canvas with a positive size, so a config without
            // dimensions is left untouched.
            if(_transcoding != null && _transcoding.VideoWidth > 0 && _transcoding.VideoHeight > 0)
            {
                bool changed = false;
                // GetTranscodingUsers may already report a change, when it had to create the list
                // or re-insert the broadcaster at index 0.
                var userList = GetTranscodingUsers(out changed);
                if (userList == null || userList.Count == 0)
                    return;

                // With the camera off, the local slot is made audio-only so the mix shows no
                // camera image.
                if(_meetingShowCamera == false)
                {
                    if(userList[0].UserId == Globals.ThisAddIn.ActiveLesson.IdentityId)
                    {
                        if(userList[0].PureAudio == false)
                        {
                            userList[0].PureAudio = true;
                            changed = true;
                        }
                    }
                }
                else
                {
                    if(userList[0].UserId == Globals.ThisAddIn.ActiveLesson.IdentityId)
                    {
                        if(userList[0].PureAudio == true)
                        {
                            userList[0].PureAudio = false;
                            changed = true;
                        }

                        var area = userList[0].Rectangle;
                        // While the screen is shared, a camera tile still on the left half is
                        // shrunk to a fifth of the canvas at the right edge. For example, a
                        // 1280x720 canvas gives a 256x144 tile at (1024, 288).
                        if(_meetingShowScreen == true && area.X < _transcoding.VideoWidth / 2f)
                        {
                            var widthRadio = _transcoding.VideoWidth / 5;
                            var heightRadio = _transcoding.VideoHeight / 5;                            
                            area = new RainRectangle(_transcoding.VideoWidth - widthRadio, heightRadio * 2, widthRadio, heightRadio);
                            userList[0].Rectangle = area;
                            changed = true;                            
                        }
                        else if(_meetingShowScreen == false && area.X > _transcoding.VideoWidth / 2f /*is transocding user info zoomed*/)
                        {
                            area = new RainRectangle(0, 0, _transcoding.VideoWidth, _transcoding.VideoHeight);
                            userList[0].Rectangle = area;
                            changed = true;
                        }
                    }
                }

                // The screen entry is told apart from the camera entry by IsMainStream being
                // false, and its ZOrder 2 draws it above the camera at ZOrder 1. It is inserted
                // only when slot 1 isn't already a local entry.
                if(_meetingShowScreen == true)
                {
                    //userList[0]:camera; userList[1]:screen
                    if (userList.Count == 1 || userList[1].UserId != Globals.ThisAddIn.ActiveLesson.IdentityId)
                    {
                        var screenSharer = GetTranscodingBroadcaster();
                        screenSharer.ZOrder = 2;
                        screenSharer.IsMainStream = false;
                        screenSharer.PureAudio = false;
                        userList.Insert(1, screenSharer);
                        changed = true;
                    }

                    var area = userList[1].Rectangle;
                    // A width within 10 of the canvas width counts as full screen. With a visible
                    // camera the screen gets the left four fifths, with a margin of a tenth of the
                    // height at the top and bottom. On 1280x720 that is (0, 72, 1024, 576), which
                    // leaves the right column for the camera tile.
                    if (userList[0].PureAudio == false && area.Width > _transcoding.VideoWidth - 10)
                    {
                        var widthRadio = _transcoding.VideoWidth / 5;
                        var heightRadio = _transcoding.VideoHeight / 10;
                        area = new RainRectangle(0, heightRadio, _transcoding.VideoWidth - widthRadio,
                            _transcoding.VideoHeight - heightRadio * 2);
                        userList[1].Rectangle = area;
                        changed = true;                       
                    }
                    else if(userList[0].PureAudio == true && area.Width < _transcoding.VideoWidth - 10)
                    {
                        area = new RainRectangle(0, 0, _transcoding.VideoWidth, _transcoding.VideoHeight);
                        userList[1].Rectangle = area;
                        changed = true;
                    }
                }
                else if(userList.Count > 1 && userList[1].UserId == Globals.ThisAddIn.ActiveLesson.IdentityId)
                {
                    userList.RemoveAt(1);
                    changed = true;
                }

                // The engine only gets a new config when a step above reported a change, so
                // unchanged layouts cause no update call.
                if(changed == true)
                {
                    _transcoding.SetUsers(userList);
                    _rtcEngine.SetLiveTranscodingConfig(_transcoding);
                }
            }
        }


        /// <summary>
        /// The volume is clamped to 0–100 before the cast to int. The form is only updated while it
        /// is open and visible.
        /// </summary>
        private void Events_OnAudioDevicePlayoutVolumeChanged(UInt32 volume, bool muted)
        {
            if(meetingSettingForm != null && meetingSettingForm.Visible == true)
            {
                if (volume < 0)
                    volume = 0;
                else if (volume > 100)
                    volume = 100;

                meetingSettingForm.SetOutputVolume((int)volume, true);
            }                        
        }
        private void Events_OnAudioDeviceCaptureVolumeChanged(UInt32 volume, bool muted)
        {
            if (meetingSettingForm != null && meetingSettingForm.Visible == true)
            {
                if (volume < 0)
                    volume = 0;
                else if (volume > 100)
                    volume = 100;

                meetingSettingForm.SetInputVolume((int)volume, true);
            } 
        }
        /// <summary>
        /// Test levels only drive the settings bars while not joined to a channel and while the
        /// settings form is visible.
        /// </summary>
        private void Events_OnTestMicVolume(int volume)
        {
            if (_rtcEngine.IsJoined() == false && meetingSettingForm != null && meetingSettingForm.Visible == true)
            {
                meetingSettingForm.SetInputBarVaule(volume);
            }
        }
        private void Events_OnTestSpeakerVolume(int volume)
        {
            if (_rtcEngine.IsJoined() == false && meetingSettingForm != null && meetingSettingForm.Visible == true)
            {
                meetingSettingForm.SetOutputBarVaule(volume);
            }
        }

        /// <summary>
        /// Looks up the member by numeric uid and places them in preview slot index. Remote video
        /// is bound to the returned window handle only when setvideo is true, the member has video
        /// and the handle is nonzero. Every call in this file comes from inside the volume
        /// handler's try block, so a uid that can't convert is caught there.
        /// </summary>
        void PreviewSetTalkingMem(string uid, int index, bool setvideo)
        {
            Data.StudentInfo stu = Globals.ThisAddIn.ActiveUser.MM.GetStudent(Convert.ToUInt32(uid));
            if (stu != null)
            {
                IntPtr wdt = previewWin.SetTalkingMem(stu, index);
                if (wdt != IntPtr.Zero && stu.Video && setvideo)
                {
                    _rtcEngine.SetupRemoteVideo(uid, wdt);
                }
            }
        }

        /// <summary>
        /// Handles each volume report. The local entry updates the lecturer's talking state. Remote
        /// speakers are then sorted and mapped onto preview slots, the member form and extra
        /// audio-only slots in the mixed stream.
        /// </summary>
        private void Events_OnAudioVolumeIndication(RainRtcVolumeInfo[] speakers, UInt32 speakerNumber, int totalVolume)
        {
            if (Globals.ThisAddIn.ActiveLesson == null || !_rtcEngine.IsJoined())
                return;

            Globals.ThisAddIn.log("Events_OnAudioVolumeIndication:" + Newtonsoft.Json.JsonConvert.SerializeObject(speakers), Definations.LogLevel.Debug);

            // A zero count returns before speakers[0] is read, so the local-entry check below
            // always has an element to look at.
            if (speakerNumber == 0)
                return;

            var infoList = speakers.ToList();
            //speakers[0].UserId-本地有说话声音为空（0），非本地声音大小为0
            if (string.IsNullOrEmpty(speakers[0].UserId) || speakers[0].UserId == "0")
            {
                // The local entry is taken out of infoList and speakerNumber is decremented, so
                // every later loop sees remote speakers only. The label shows the lecturer's name
                // only while local audio is on.
                var info = speakers[0];
                infoList.RemoveAt(0);
                --speakerNumber;
                if(Globals.ThisAddIn.ActiveUser.MM.AudioOn)
                    Globals.ThisAddIn.ActiveUser.MM.TalkingNames = Globals.ThisAddIn.ActiveLesson.IdentityName;
                else
                    Globals.ThisAddIn.ActiveUser.MM.TalkingNames = "";
                
                previewWin.SetTalkingLabel(RainData.Properties.Resources.talkingmems + Globals.ThisAddIn.ActiveUser.MM.TalkingNames);

                if (info.Volume > 0 && Globals.ThisAddIn.ActiveUser.MM.AudioOn)
                    previewWin.SetTalking(Globals.ThisAddIn.ActiveLesson.IdentityId);

                //成员面板说话设置
                if (memForm != null && memForm.Visible == true && info.Volume > 0 && Globals.ThisAddIn.ActiveUser.MM.AudioOn)
                    memForm.SetTalking(Globals.ThisAddIn.ActiveLesson.IdentityId);

                // For local speech, the transcoding list is only repaired: the broadcaster is
                // re-added at index 0 if it is missing.
                if (_transcoding != null)
                {
                    bool isChange = false;
                    var userList = GetTranscodingUsers(out isChange);
                    if (isChange == true)
                    {                        
                        _transcoding.SetUsers(userList);
                        _rtcEngine.SetLiveTranscodingConfig(_transcoding);
                    }
                }
            }

            //说话组排序
            if(speakerNumber > 0)
            {
                // Loudest first, so the limited preview slots and mix slots go to the loudest
                // speakers. For example, volumes [10, 80, 40] become [80, 40, 10].
                infoList = infoList.OrderByDescending(s => s.Volume).ToList();
                Globals.ThisAddIn.log("Talking Member List :" + Newtonsoft.Json.JsonConvert.SerializeObject(infoList), Definations.LogLevel.Debug);
                //获得大于0的说话组
                try
                {
                    // The talking set is rebuilt from scratch on every report through
                    // AddTalkingMember below.
                    Globals.ThisAddIn.ActiveUser.MM.TalkingDict.Clear();
                    //预览面板说话设置
                    if (previewWin != null && previewWin.Visible == true)
                    {
                        // At most one fewer than previewWin.count speakers are handled; for
                        // example, a count of 5 allows 4. Because speakerNumber itself is lowered,
                        // the cap also applies to the member-form loop and the transcoding loop
                        // below.
                        if (speakerNumber > (previewWin.count - 1))
                            speakerNumber = (UInt32)(previewWin.count - 1);

                        if (previewWin.MultiVisible)
                        {
                            //content识别是否还有成员说话
                            Dictionary<IntPtr, ViewInfo> dict = new Dictionary<IntPtr, ViewInfo>();
                            // GetViewInfo returns a uid-to-view map and fills dict, keyed by
                            // window handle. A speaker already shown marks their container
                            // unavailable, and a speaker not yet shown is queued in alivetalking.
                            Dictionary<string, ViewInfo> viewinfo = previewWin.GetViewInfo(ref dict);
                            List<string> alivetalking = new List<string>();

                            long i = 0;
                            for (; i < speakerNumber; i++)
                            {
                                if (viewinfo.ContainsKey(infoList[(int)i].UserId))
                                {
                                    var info = viewinfo[infoList[(int)i].UserId];
                                    //判断该说话组是否都已显示，否则也处理
                                    var handle = info.handle;
                                    if (dict.ContainsKey(handle))
                                        dict[handle].available = false;
                                }
                                else//存储未分配的说话成员
                                    alivetalking.Add(infoList[(int)i].UserId);
                            }

                            //匹配容器控件与新的 未分配控件的成员
                            int j = 0;
                            // Containers are walked in dictionary order. Each one still marked
                            // available takes the next queued speaker and gets video bound. A
                            // container that keeps a tag is re-set with its current member without
                            // rebinding video. Once the queue is used up, only tagged containers
                            // are refreshed.
                            for (long k = 0; k < dict.Count; k++)
                            {
                                if (j < (alivetalking.Count))
                                {
                                    if (dict.ElementAt((int)k).Value.available)
                                    {
                                        dict.ElementAt((int)k).Value.available = false;
                                        PreviewSetTalkingMem(alivetalking[j], dict.ElementAt((int)k).Value.index, true);
                                        j++;
                                    }
                                    else if (!string.IsNullOrEmpty(dict.ElementAt((int)k).Value.tag))
                                        PreviewSetTalkingMem(dict.ElementAt((int)k).Value.tag, dict.ElementAt((int)k).Value.index, false);
                                }
                                else if(!string.IsNullOrEmpty(dict.ElementAt((int)k).Value.tag))
                                    PreviewSetTalkingMem(dict.ElementAt((int)k).Value.tag,
                                        dict.ElementAt((int)k).Value.index, false);
                            }
                        }

                        //记录排序后的最新的说话组成员
                        StringBuilder sb = new StringBuilder();
                        // Builds the comma-separated names for the talking label. Ids that aren't
                        // numeric and uids with no matching student are skipped.
                        UInt32 userid = 0;

                        for (long i = 0; i < speakerNumber; i++)
                        {
                            if (UInt32.TryParse(infoList[(int)i].UserId, out userid))
                            {
                                var s = Globals.ThisAddIn.ActiveUser.MM.GetStudent(userid);
                                if (s != null)
                                {
                                    Globals.ThisAddIn.ActiveUser.MM.AddTalkingMember(s);
                                    sb.Append(s.Name);
                                    if (i + 1 != speakerNumber)
                                        sb.Append(",");

                                    if (previewWin.MultiVisible && infoList[(int)i].Volume > 0)
                                        previewWin.SetTalking(infoList[(int)i].UserId);
                                }
                            }
                        }

                        // This replaces the lecturer name that may have been set above with the
                        // remote speakers' names.
                        Globals.ThisAddIn.ActiveUser.MM.TalkingNames = sb.ToString();
                        previewWin.SetTalkingLabel(RainData.Properties.Resources.talkingmems + sb);

                        // The height is recalculated only in multi-view mode, after the slots have
                        // been filled.
                        if (previewWin.MultiVisible)
                            previewWin.SetHeight();
                    }

                    //成员面板说话设置
                    if (memForm != null && memForm.Visible == true)
                    {
                        // Only speakers with a positive volume, within the capped count, are
                        // highlighted in the member form.
                        for (long i = 0; i < speakerNumber; i++)
                        {
                            if (infoList[(int)i].Volume>0)
                                memForm.SetTalking(infoList[(int)i].UserId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception here is only logged, and the transcoding update below still
                    // runs.
                    Globals.ThisAddIn.log("Talking List Exception:" + Newtonsoft.Json.JsonConvert.SerializeObject(ex), Definations.LogLevel.Error);
                }

                if(_transcoding != null)
                {
                    bool changed = false;
                    var userList = GetTranscodingUsers(out changed);
                    RainRtcTranscodingUser speakerUser = null;
                    int i = 0;
                    // i counts the leading local entries (camera, and screen if shared), so remote
                    // speakers start right after them. If every entry is local, i equals Count.
                    for(; i < userList.Count; i++)
                    {
                        if (userList[i].UserId != Globals.ThisAddIn.ActiveLesson.IdentityId)
                            break;
                    }                    
                    // Speaker j maps to slot j+i. Entries with an empty id or zero volume are
                    // skipped, but j still advances, so their slot is left unchanged. No entries
                    // are removed here; removal happens in TryRemoveTranscodingUser.
                    for(int j = 0; j < speakerNumber; j++)
                    {
                        if(!string.IsNullOrEmpty(infoList[j].UserId) && infoList[j].Volume > 0)
                        {
                            // A slot past the end of the list is created and appended. It is then
                            // filled below when its id differs from the speaker's.
                            if(userList.Count <= j + i)
                            {
                                speakerUser = RainRtcTranscodingUser.CreateRtcTranscoding(RainLiveUtils.CurEngineType);
                                userList.Add(speakerUser);
                                changed = true;
                            }
                            else
                            {
                                speakerUser = userList[j + i];
                            }

                            // A slot reassigned to another speaker is reset to an empty audio-only
                            // rectangle with ZOrder j+i+1. For example, with [camera, screen, X],
                            // loudest speaker Y replaces X at slot 2 with ZOrder 3.
                            if (speakerUser.UserId != infoList[j].UserId)
                            {
                                speakerUser.UserId = infoList[j].UserId;
                                speakerUser.Rectangle = new RainRectangle();
                                speakerUser.PureAudio = true;
                                speakerUser.ZOrder = j + i + 1;
                                changed = true;
                            }
                        }
                    }

                    if (changed == true)
                    {
                        _transcoding.SetUsers(userList);
                        _rtcEngine.SetLiveTranscodingConfig(_transcoding);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the rule that index 0 is the local broadcaster, inserting one when the list is
        /// empty or starts with another id. Callers must still call SetUsers and
        /// SetLiveTranscodingConfig to apply their edits to the engine.
        /// </summary>
        List<RainRtcTranscodingUser> GetTranscodingUsers(out bool changed)
        {
            changed = false;
            List<RainRtcTranscodingUser> userList = _transcoding.GetUsers();
            if (userList == null)
            {
                userList = new List<RainRtcTranscodingUser>();
                changed = true;
            }               

            if (userList.Count == 0 || userList[0].UserId != (Globals.ThisAddIn.ActiveLesson != null ? Globals.ThisAddIn.ActiveLesson.IdentityId : ""))
            {
                userList.Insert(0, GetTranscodingBroadcaster());
                changed = true;
            }

            return userList;
        }

        /// <summary>
        /// Removes every entry with this uid except index 0, so the broadcaster slot survives.
        /// Iterating backwards keeps RemoveAt from shifting indices that are still to be visited.
        /// Failures are logged, not thrown.
        /// </summary>
        void TryRemoveTranscodingUser(string uid)
        {
            if (_transcoding != null)
            {
                try
                {
                    bool changed = false;
                    var userList = GetTranscodingUsers(out changed);
                    if (userList != null && userList.Count > 1)
                    {
                        for (int i = userList.Count - 1; i > 0; i--)
                        {
                            if (userList[i].UserId == uid)
                            {
                                userList.RemoveAt(i);
                                changed = true;
                            }
                        }
                    }
                    if (changed == true)
                    {
                        _transcoding.SetUsers(userList);
                        _rtcEngine.SetLiveTranscodingConfig(_transcoding);
                    }
                }
                catch(Exception ex)
                {
                    Globals.ThisAddIn.log("TryRemoveTranscodingUser Failed. " + ex.ToString(), Definations.LogLevel.Error);
                }
            }
        }

        /// <summary>
        /// A user who leaves the channel is dropped from the mixed-stream layout.
        /// </summary>
        private void Events_OnUserOffline(string uid, int reason)
        {
            if (_transcoding != null)
            {
                TryRemoveTranscodingUser(uid);
            }
        }

        /// <summary>
        /// 远端成员是否打开麦克风，麦克风关闭为true
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="available"></param>
        private void Events_OnRemoteAudioStateChanged(string uid, bool available)
        {           
            // A uid that isn't numeric is ignored entirely. The member model and the member form
            // get the state even when the form is hidden, but the preview gets it only while
            // visible. A false value removes the user's mix slot.
            UInt32 userid = 0;
            if (UInt32.TryParse(uid, out userid))
            {
                //设置成员列表
                Globals.ThisAddIn.ActiveUser.MM.SetMemberAudioState(userid, available);
                if (memForm != null)
                    memForm.SetMemAudio(uid, available);

                //预览面板排位
                if (previewWin != null && previewWin.Visible == true)
                    previewWin.SetMemAudio(uid, available);

                if (!available)
                {
                    TryRemoveTranscodingUser(uid);
                }
            }
        }

        /// <summary>
        /// 远端成员关闭是否摄像头，摄像头关闭为true
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="available"></param>
        private void Events_OnRemoteVideoStateChanged(string uid, bool available)
        {
            // When video is available, it is bound to the handle from each visible view that
            // returns a nonzero one. When it is not, the engine binding is cleared with
            // IntPtr.Zero and both visible views are told to release their slot. A uid that isn't
            // numeric is ignored.
            UInt32 userid = 0;
            if (UInt32.TryParse(uid, out userid))
            {
                //设置成员列表
                Globals.ThisAddIn.ActiveUser.MM.SetMemberVideoState(userid, available);

                //开启设置视频接收
                if (available)//预览面板视频
                {
                    if (memForm != null && memForm.Visible == true)
                    {
                        var handle = memForm.GetMemVideoHandle(userid.ToString(), true);
                        if (handle != IntPtr.Zero)
                        {
                            _rtcEngine.SetupRemoteVideo(userid.ToString(), handle);
                        }

                    }
                    if (previewWin != null && previewWin.Visible == true)
                    {
                        var handle = previewWin.GetMemVideoHandle(userid.ToString(), true);
                        if (handle != IntPtr.Zero)
                        {
                            _rtcEngine.SetupRemoteVideo(userid.ToString(), handle);
                        }
                    }
                }
                else
                {
                    _rtcEngine.SetupRemoteVideo(userid.ToString(), IntPtr.Zero);
                    if (memForm != null && memForm.Visible == true)
                        memForm.GetMemVideoHandle(userid.ToString(), false);
                    if (previewWin != null && previewWin.Visible == true)
                        previewWin.GetMemVideoHandle(userid.ToString(), false);
                }

            }
        }

        private void Events_OnUserJoined(string uid)
        {
            
        }

        private void Events_OnRejoinChannelSuccess()
        {
            
        }

        private void Events_OnJoinChannelSuccess()
        {
            // After joining, the join is announced and then the member list is fetched.
            SendMeetingJoin();

            Globals.ThisAddIn.ActiveUser.MM.GetMeetingMembers();
        }
        
        /// <summary>
        /// Runs at most once per transcoding session: a non-null _transcoding returns at once, and
        /// StopLive resets it. With debug fixed at 0, the publish type sent is always 2. Tencent
        /// needs a positive AppId and BizId parsed from the meeting config, otherwise the config is
        /// dropped and nothing is published.
        /// </summary>
        private void StartPublishCDNStream()
        {
            int debug = 0;
            if (_transcoding != null)
                return;

            _transcoding = RainRtcTranscoding.CreateRtcTranscoding(RainLiveUtils.CurEngineType);
            if (RainLiveUtils.CurEngineType == RainLiveUtils.EngineType.Tencent)
            {
                var tencentRTCtranscoding = _transcoding as RainTencentRTCTranscodingConfig;
                UInt32 appid = 0;
                if (UInt32.TryParse(_meetingConfig.LiveAPPID, out appid))
                    tencentRTCtranscoding.AppId = appid;

                UInt32 bizid = 0;
                if (UInt32.TryParse(_meetingConfig.BIZID, out bizid))
                    tencentRTCtranscoding.BizId = bizid;

                if (tencentRTCtranscoding.AppId <= 0 || tencentRTCtranscoding.BizId <= 0)
                {
                    _transcoding = null;
                }
            }                   

            if(_transcoding != null)
            {
                // Fixed encoding settings for the mixed output: 800 video bitrate, 15 frame rate,
                // gop 1, black background, and 48000 Hz mono audio at bitrate 64.
                _transcoding.VideoWidth = TRANSCODING_WIDTH;
                _transcoding.VideoHeight = TRANSCODING_HEIGHT;
                _transcoding.VideoBitrate = 800;
                _transcoding.VideoFrameRate = 15;
                _transcoding.VideoGop = 1;
                _transcoding.BackgroundColor = 0x000000;

                _transcoding.AudioSampleRate = AudioSampleRateType.AudioSampleRate_48000;
                _transcoding.AudioChannels = AudioChannels.Mono;
                _transcoding.AudioBitrate = 64;

                // The first layout holds only the broadcaster, full canvas and audio-only; later
                // handlers add the screen and speakers.
                List<RainRtcTranscodingUser> rtcUsers = new List<RainRtcTranscodingUser>();
                rtcUsers.Add(GetTranscodingBroadcaster());
                _transcoding.SetUsers(rtcUsers);
            }
            else
            {
                return;
            }

            _publishUrl = null;
            string url = null;

            int streamType = (debug == 1) ? 1/*CDN*/: 2/*LVB*/;
            CallRet cr = null;
            try
            {
                bool potError = false;
                var devices = PotServer.GetConnectedPotDevices(out potError);

                var dat = new
                {
                    UserId = Globals.ThisAddIn.ActiveUser.UserID,
                    Auth = Globals.ThisAddIn.ActiveUser.Auth,
                    Version = "1.6",
                    Lang = ResourcesManager.CurrentUsedCultureName,

                    LessonId = Globals.ThisAddIn.ActiveLesson.ID,
                    Devices = devices, //hardware info for HID 数组，可空
                    PublishType = streamType, //1.CDN 2.LVB 必须
                    PublishHttpHls = false, //是否需要直接播放地址
                };


                // Every failure path (HTTP failure, server reply not OK, exception) leaves url
                // null. A live id is stored only on success, from live_id.
                cr = RainClassroom.Utils.PostJSON("/api/lesson/live/start_live/", dat);

                if (cr.OK)
                {
                    StartLiveRet ret = Newtonsoft.Json.JsonConvert.DeserializeObject<StartLiveRet>(cr.Response);
                    if (ret.OK && ret.Data != null)
                    {
                        _publishStreamLiveId = ret.Data.live_id;
                        url = ret.Data.live_urls;
                    }
                    else if (!string.IsNullOrEmpty(ret.Msg))
                        url = null;
                }
                else
                {
                    url = null;
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log(string.Format(RainData.Properties.Resources.startliveerror + ":{0}", ex.Message), Definations.LogLevel.Info);
                url = null;
            }

            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    // The config is applied before StartPublishing. _publishUrl is set only when
                    // StartPublishing returns true, and exceptions here are swallowed.
                    if (_transcoding != null)
                    {
                        _rtcEngine.SetLiveTranscodingConfig(_transcoding);
                        if (_rtcEngine.StartPublishing(url))
                        {
                            _publishUrl = url;
                        }
                    }
                }
                catch
                {
                }
            }

            // If the server created a live record but publishing never started, the record is
            // ended, so the id does not outlive a failed start.
            if(string.IsNullOrEmpty(_publishUrl) && _publishStreamLiveId > 0)
            {
                StopMeetingPublishStreamLive();
            }
        }

        /// <summary>
        /// Builds the default broadcaster slot: the local identity, full canvas, audio-only, main
        /// stream, ZOrder 1. It reads ActiveLesson, so a lesson must be active.
        /// </summary>
        static RainRtcTranscodingUser GetTranscodingBroadcaster()
        {
            var broadcaster = RainRtcTranscodingUser.CreateRtcTranscoding(RainLiveUtils.CurEngineType);
            broadcaster.UserId = Globals.ThisAddIn.ActiveLesson.IdentityId;
            broadcaster.Rectangle = new RainRectangle(0, 0, TRANSCODING_WIDTH, TRANSCODING_HEIGHT);
            broadcaster.ZOrder = 1;
            broadcaster.PureAudio = true;
            broadcaster.IsMainStream = true;
            return broadcaster;
        }

        private void StartLive(string token, string channelId, UInt32 userId,string privateMapKey)
        {
            // The first-local-frame flag is cleared before each join, so the new session starts
            // with it false.
            _meetingFirstLocalVideoFramePublished = false;
            _rtcEngine.JoinChannel(token, channelId, userId.ToString(), privateMapKey);
        }

        //断开视频连接，参数表示是否请求服务器
        private void StopLive(bool requestServer = true)
        {
            try
            {
                // Teardown order: reset the meeting flags, end the server live record, drop the
                // transcoding config so StartPublishCDNStream can run again, stop publishing, stop
                // local capture, leave the channel, then dispose the engine. Any exception in the
                // outer block is swallowed.
                ClearMeetingState();
                
                StopMeetingPublishStreamLive(requestServer);

                _transcoding = null;
                if (string.IsNullOrEmpty(_publishUrl) == false)
                {
                    if (_rtcEngine.StopPublishing())
                        _publishUrl = null;
                }

                //关闭本地的预览
                _rtcEngine.StopPreview();
                _rtcEngine.StopScreenCapture();

                _rtcEngine.LeaveChannel();

                // Dispose runs on a background thread so the caller is not blocked. Afterwards
                // _rtcEngine is null, unless a new engine was created meanwhile, and must be
                // created again before reuse.
                RainRtcEngine engine = _rtcEngine;
                new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        engine.Dispose();
                        // The field is cleared only if it still holds this engine, so a newer
                        // engine stored meanwhile is kept.
                        Interlocked.CompareExchange(ref _rtcEngine, null, engine);
                    }
                    catch(Exception ex)
                    {
                        Globals.ThisAddIn.log("rtcEngine Dispose Failed. " + ex.ToString(), Definations.LogLevel.Fatal);
                    }
                })) { IsBackground = true }.Start();

            }
            catch { }
        }

        /// <summary>
        /// 清除会议状态
        /// </summary>
        void ClearMeetingState()
        {
            //屏幕共享关闭
            Globals.ThisAddIn.ActiveUser.MM.ScreenShare = false;
            //把会议状态设置为默认打开
            Globals.ThisAddIn.ActiveUser.MM.AudioOn = true;
            Globals.ThisAddIn.ActiveUser.MM.VideoOn = true;
        }

        /// <summary>
        /// 停止会议推流直播
        /// </summary>
        void StopMeetingPublishStreamLive(bool requestServer = true)
        {
            // Only a positive live id is ended. With requestServer false the end_live call is
            // skipped, but the id is still reset to -1 so the record is not ended twice.
            if(_publishStreamLiveId > 0)
            {
                if(requestServer && Globals.ThisAddIn.ActiveLesson != null)
                {
                    try
                    {
                        var dat = new
                        {
                            UserId = Globals.ThisAddIn.ActiveUser.UserID,
                            Auth = Globals.ThisAddIn.ActiveUser.Auth,
                            Version = "1.6",
                            Lang = ResourcesManager.CurrentUsedCultureName,
                            LessonId = Globals.ThisAddIn.ActiveLesson.ID,
                            LiveId = _publishStreamLiveId,
                            IsInterActive = false
                        };

                        CallRet cr = RainClassroom.Utils.PostJSON("/api/lesson/live/end_live/", dat);

                        int status = -1;
                        if (cr.OK)
                        {
                            //{"Status": 200, "Data": false, "Msg": null}
                            status = Convert.ToInt32(Newtonsoft.Json.Linq.JObject.Parse(cr.Response)["Status"]);
                        }
                        // Only a 2xx status is logged. For example, 200/100 gives 2, while the
                        // default -1 gives 0 and is skipped. Request errors are swallowed.
                        if (status / 100 == 2)
                            Globals.ThisAddIn.log("Video Close:" + cr.Response, Definations.LogLevel.Info);
                    }
                    catch { }
                }
                _publishStreamLiveId = -1;
            }
        }

        #region 互动

        private void BeginInteractBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // While the button is disabled or a live start is in progress, a toast is shown
            // instead. If the button is enabled but livePreparing is still set, the flag is
            // cleared, so the next click reaches BeginInteract.
            if(BeginInteractBtn.Disable || livePreparing)
            {
                if (BeginInteractBtn.Disable == false && livePreparing)
                    livePreparing = false;

                ShowToastMessage(RainData.Properties.Resources.meetingtip, TimeSpan.FromSeconds(5));
                return;
            }            
            BeginInteract();            
        }

        /// <summary>
        /// Switches the toolbar between meeting and non-meeting mode. The live button is disabled,
        /// the red indicators are set, the interact and settings buttons swap places at the same
        /// index, and the end button is shown or hidden.
        /// </summary>
        private void SetMeetingState(bool state)
        {
            //会议
            if (state)
            {
                //开启会议，灰度直播按钮
                BeginLiveBtn.Disable = true;

                //显示进行中红点
                this.MCBVM.IconImage = ImageUtils.BitmapToImageSource(RainData.Properties.Resources.meetingon);
                this.MCBVM.Content = RainData.Properties.Resources.on_meeting;
                this.MCBVM.ShowContent = true;
                this.AppBVM.RedOn = true;

                //切换互动按钮为成员设置按钮
                int index = btList.IndexOf(BeginInteractBtn);
                // IndexOf returns -1 when the button isn't in the list, for example on a repeated
                // call with the same state, so the swap is skipped.
                if (index >= 0 && index < btList.Count)
                {
                    btList.Remove(BeginInteractBtn);
                    btList.Insert(index, InteractSettingBtn);
                }
                endmeetingBtn.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                //关闭会议，解除禁用
                BeginLiveBtn.Disable = false;

                //关闭会议，移除红点
                this.MCBVM.ShowContent = false;
                this.AppBVM.RedOn = false;

                //关闭会议，切换成员按钮为互动开始按钮
                int index = btList.IndexOf(InteractSettingBtn);
                if (index >= 0 && index < btList.Count)
                {
                    btList.Remove(InteractSettingBtn);
                    btList.Insert(index, BeginInteractBtn);
                }

                endmeetingBtn.Visibility = System.Windows.Visibility.Collapsed;


            }

            // Set in both modes, so the whiteboard page is resent after any change of meeting
            // state.
            _needToResendWBPage = true;
        }

        //类会议预览面板
        private void ShowPreviewSettingForm()
        {
            //关闭会议设置
            TryClosePreviewSetting();

            //新建预览设置面板
            preSettingForm = new PreviewSettingForm();

            //设置头像
            var avatar = default(Bitmap);
            // The user's avatar is copied into a new Bitmap; without one, the bundled default icon
            // is used.
            if (Globals.ThisAddIn.ActiveUser.avatarImage != null) avatar = new Bitmap(Globals.ThisAddIn.ActiveUser.avatarImage);
            else avatar = RainData.Properties.Resources.default_64x;
            preSettingForm.SetLecturerIcon(avatar);

            //初始化音视频图片状态
            preSettingForm.SetAudioVideoState(Globals.ThisAddIn.ActiveUser.MM.AudioOn, Globals.ThisAddIn.ActiveUser.MM.VideoOn);

            //绑定事件
            preSettingForm.OnClose += new PreviewSettingForm.CloseEventHander(PreSettingForm_OnClose);
            preSettingForm.OnStartMeeting += new PreviewSettingForm.StartMeetingEventHander(PreSettingForm_OnStartMeeting);
            preSettingForm.OnAudioClick += new PreviewSettingForm.AudioClickEventHander(PreSettingForm_OnAudioClick);
            preSettingForm.OnVideoClick += new PreviewSettingForm.VideoClickEventHander(PreSettingForm_OnVideoClick);
            //预览设置面板中管理打开会议设置面板
            preSettingForm.OnMeetingSettingClick += new PreviewSettingForm.MeetingSettingEventHander(PreSettingForm_OnMeetingSettingClick);

            // The form is shown only after its state and every event handler are set.
            preSettingForm.Show();
        }

        #endregion
    }
}
