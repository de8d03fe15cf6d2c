using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Rain;
using Rain.Data;
using Rain.Definations;

namespace RainClassroom
{
    /// <summary>
    /// What the connection hands to App. Handlers run on the receiving thread and marshal to the
    /// UI themselves, as they do for LorderaServer.
    /// </summary>
    public partial class RainMessager
    {
        /// <summary>
        /// An event that names a lesson is handled only for the active lesson. What the teacher
        /// does on another screen arrives in the shape this program sends for it, and is handled
        /// with wsSend/sendMessage false, so nothing is echoed; a msgid it carries goes back with
        /// the message the handler sends. Other events are named after their handler.
        /// </summary>
        private void Route(string action, JObject m)
        {
            App app = Globals.ThisAddIn;
            int lessonid = (int?)m["lessonid"] ?? 0;
            if (m["lessonid"] != null && (app.ActiveLesson == null || app.ActiveLesson.ID != lessonid))
            {
                return;
            }
            switch (action)
            {
                case "postproblemresult": app.ShowColumnChart((int)m["problemid"], (bool)m["showanswer"]); break;
                case "closeproblemresult": app.HideColumnChart(); break;
                case "closequizresult": app.HideQuizResult(); break;
                case "problemremarkshown": app.ShowRemark((int)m["problemid"], (int)m["msgid"]); break;
                case "closedmask":
                    switch ((string)m["mask"])
                    {
                        case "remark": app.HideRemark(false); break;
                        case "call": app.HideRollCall(false); break;
                        case "post": app.HidePost(false); break;
                        case "subjective": app.HideSubjReply(false); break;
                        case "danmu": app.HideDanmu(false); break;
                        case "wordcloud": app.HideWordle(false); break;
                        case "all": app.HideAll(false); break;
                    }
                    break;
                case "danmushown":
                    string danmu = (string)m["danmu"];
                    // The overlay sends no text: the comment is one received here or one of the list.
                    if (danmu == null && !app.ActiveLesson.DM.DanmuCollection.TryGetValue((int)m["danmuid"], out danmu))
                    {
                        danmu = app.ActiveLesson.DM.DanmuCol.FirstOrDefault(d => d.ID == (int)m["danmuid"])?.Message;
                    }
                    app.ShowDanmuStill(lessonid, (int)m["danmuid"], danmu, (int)m["msgid"]);
                    break;
                case "postshown": app.ShowPost(lessonid, (int)m["postid"], app.ActiveUser.PPT_Config_Data.show_user_profile); break;
                case "sproblemshown": app.ShowSubjQuesReply(lessonid, (int)m["spid"], (int)m["msgid"], app.ActiveUser.PPT_Config_Data.show_user_profile); break;
                case "sendpost": app.PostSend(lessonid, (int)m["postid"], (bool?)m["issend"] ?? true); break;
                case "sendsproblem": app.SubjQuesReplySend(lessonid, (int)m["spid"], (bool?)m["issend"] ?? true); break;
                case "turnondanmu":
                case "turnoffdanmu":
                    // As for LorderaServer: only a change of state is applied.
                    bool on = action == "turnondanmu";
                    if (app.ActiveLesson.DanmuOn != on)
                    {
                        app.SetDanmuMenu(on);
                        app.TurnOnDanmu(on, false);
                    }
                    if (!on && app.GetNWinPage() == NWinPage.PPTSlideShows)
                    {
                        app.ClearDanmaku();
                    }
                    break;
                case "showanswer": app.ShowAnswer((bool)m["show"]); break;
                case "showquizresult": app.ShowQuizResult((int)m["quizid"]); break;
                case "quizsended": app.QuizSended(m["data"].ToObject<QuizNew>()); break;
                case "quizfinished": app.QuizFinished((int)m["quizid"]); break;
                case "setproblemtime": app.SetProblemTime((bool)m["issend"], (DateTime?)m["endtime"], (DateTime?)m["starttime"], (bool?)m["hasgroup"]); break;
                case "showemoji": app.ShowEmoji((int)m["slideid"], (int)m["emoji"], (int)m["count"]); break;
                case "setdisplayemoji": app.SetDisplayEmoji((bool)m["hide"]); break;
                case "setremarksend": app.SetRemarkSend((int)m["pres"], (int)m["sid"], (int)m["prob"]); break;
                case "showprofile": app.ShowProfile((bool)m["show"]); break;
                case "showqrcodezoom": app.ShowQRCodeZoom((bool)m["showzoombtn"]); break;
                case "hideqrcodezoom": app.HideQRCodeZoom(); break;
                case "showrollcallready": app.ShowRollCallReady(); break;
                case "signin": app.SignIn(m["data"].ToObject<StudentInfo>()); break;
                case "showrollcallstart": app.ShowRollCallStart(lessonid, (int?)m["msgid"]); break;
                case "showrollcallpause": app.ShowRollCallPause(lessonid, (int)m["msgid"]); break;
                case "rollstop": app.RollStop(lessonid, (int?)m["msgid"], (int)m["uid"], (long)m["dt"]); break;
                case "calledlist": app.Participations.SetCalledList(m["data"].ToObject<System.Collections.Generic.List<StudentInfo>>()); break;
                // NewDanmaku reaches the overlay without marshalling.
                case "newdanmaku": app.Dispatcher.Invoke((Action)(() => app.NewDanmaku((string)m["danmu"], (int?)m["id"] ?? -1))); break;
                case "setdanmumenu": app.SetDanmuMenu((bool)m["danmuon"]); break;
                case "cleardanmaku": app.ClearDanmaku(); break;
                case "postunread": app.PostUnread((int)m["number"]); break;
                case "showwordcloud": app.ShowWordCloud(lessonid, (string)m["cat"], (int)m["msgid"]); break;
                case "meetinguserjoin": app.MeetingUserJoin(m["data"].ToObject<StudentInfo>()); break;
                case "meetinguserleave": app.MeetingUserLeave((string)m["uid"]); break;
                case "doafterijoinmeeting": app.DoAfterIJoinMeeting(); break;
                case "closemeeting": app.CloseMeeting(false, false); break;
                case "lessonresumed": app.LessonResumed(); break;
                case "reconnectconfirm": app.ReconnectConfirm(); break;
                case "showtoastmsg": app.ShowToastMsg((string)m["msg"], (int?)m["seccount"] ?? 0); break;
                case "hidetoastmsg": app.HideToastMsg(); break;
                case "livebroadcastasync": app.LiveBroadcastAsync((bool)m["onlive"]); break;
            }
        }

        /// <summary>
        /// The tray follows the connection. The banner shows when an open connection drops and
        /// hides when one opens; its button reconnects (App.MsgNetWinClick).
        /// </summary>
        private void ConnState(bool open, bool dropped)
        {
            App app = Globals.ThisAddIn;
            app.Dispatcher.BeginInvoke((Action)(() => app.SetConnState(true, open)));
            if (open)
            {
                app.HideMsgForm();
            }
            else if (dropped)
            {
                app.ShowMsgForm(RainData.Properties.Resources.String_SERVER_ERRORMSG_CONNECTFAILED_GENERAL, RainData.Properties.Resources.String_SERVER_BTN_RECONNECT, null);
            }
        }

        private void HeartBeat(string mode, string json)
        {
            Globals.ThisAddIn.LogHeartBeat(mode, json);
        }

        private void log(string text, LogLevel level)
        {
            Globals.ThisAddIn.log(text, level);
        }
    }
}
