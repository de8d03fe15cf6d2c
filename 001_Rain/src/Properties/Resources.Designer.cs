using System.Drawing;
using System.Globalization;
using System.Resources;

namespace RainData.Properties
{
    /// <summary>
    /// Strongly typed access to the library's strings (Resources.resx, Resources.zh-CN.resx) and
    /// images (Images/*.png, embedded as RainData.Properties.Images.name.png).
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("RainData.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The culture the strings are looked up in; null uses the thread's UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        private static string GetString(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        private static Bitmap GetBitmap(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("RainData.Properties.Images." + name + ".png"));
        }

        public static string String_BOARD_MSG_NOBOARDCONNECTED => GetString("String_BOARD_MSG_NOBOARDCONNECTED");

        public static string String_GENERAL_ERROR => GetString("String_GENERAL_ERROR");

        public static string String_GENERAL_MSG_SERVERERROR => GetString("String_GENERAL_MSG_SERVERERROR");

        public static string String_GENERAL_OK => GetString("String_GENERAL_OK");

        public static string String_LIVE_CAMERAPERMISSION_TEXT => GetString("String_LIVE_CAMERAPERMISSION_TEXT");

        public static string String_LIVE_EXTERNALLINK_TEXT => GetString("String_LIVE_EXTERNALLINK_TEXT");

        public static string String_LIVE_STOPSPEEDTEST_TEXT => GetString("String_LIVE_STOPSPEEDTEST_TEXT");

        public static string String_GENERAL_PROMPT => GetString("String_GENERAL_PROMPT");

        public static string String_GENERAL_TOOLTIPS_FULLSCREEN => GetString("String_GENERAL_TOOLTIPS_FULLSCREEN");

        public static string String_LIVE_CHECKINGSPEED => GetString("String_LIVE_CHECKINGSPEED");

        public static string String_LIVE_CHECKSPEEDFAILED => GetString("String_LIVE_CHECKSPEEDFAILED");

        public static string String_LIVE_VIDEO_HIGHSPEEDFORMAT => GetString("String_LIVE_VIDEO_HIGHSPEEDFORMAT");

        public static string String_LIVE_VIDEO_LOWSPEEDFORMAT => GetString("String_LIVE_VIDEO_LOWSPEEDFORMAT");

        public static string String_LIVE_VIDEO_SPEEDFORMATFORSTANTARD => GetString("String_LIVE_VIDEO_SPEEDFORMATFORSTANTARD");

        public static string String_LIVE_VIDEO_SPEEDFORMATFORUSEAUDIO => GetString("String_LIVE_VIDEO_SPEEDFORMATFORUSEAUDIO");

        public static string String_Live_Initiating => GetString("String_Live_Initiating");

        public static string String_MESSAGEWINDOW_NETNOTGOODFORLIVE_TEXT => GetString("String_MESSAGEWINDOW_NETNOTGOODFORLIVE_TEXT");

        public static string String_ONLESSON_DANMAKU_TURNOFFTIP => GetString("String_ONLESSON_DANMAKU_TURNOFFTIP");

        public static string String_ONLESSON_DANMAKU_TURNONTIP => GetString("String_ONLESSON_DANMAKU_TURNONTIP");

        public static string String_ONLESSON_DANMAKU_TURNONWITHOUTANIMTIP => GetString("String_ONLESSON_DANMAKU_TURNONWITHOUTANIMTIP");

        public static string String_RAINPAD_START => GetString("String_RAINPAD_START");

        public static string String_RAINPAD_RESUME => GetString("String_RAINPAD_RESUME");

        public static string String_RAINPAD_RECONNECTED => GetString("String_RAINPAD_RECONNECTED");

        public static string String_RAINPAD_RETRYUPLOAD => GetString("String_RAINPAD_RETRYUPLOAD");

        public static string String_RAINPAD_STOPUPLOAD => GetString("String_RAINPAD_STOPUPLOAD");

        public static string String_RAINPAD_SIGNINFORMAT => GetString("String_RAINPAD_SIGNINFORMAT");

        public static string String_RAINPROBLEM_BODY_GENERAL_TEXT => GetString("String_RAINPROBLEM_BODY_GENERAL_TEXT");

        public static string String_RAINPROBLEM_BODY_REMARK_TEXT => GetString("String_RAINPROBLEM_BODY_REMARK_TEXT");

        public static string String_RAINPROBLEM_SUBMIT_GENERAL_TEXT => GetString("String_RAINPROBLEM_SUBMIT_GENERAL_TEXT");

        public static string String_RAINPROBLEM_TIPSHAPE_GENERAL_TEXTFORMAT => GetString("String_RAINPROBLEM_TIPSHAPE_GENERAL_TEXTFORMAT");

        public static string String_RESULTS_QUIZ_SCORERANGE => GetString("String_RESULTS_QUIZ_SCORERANGE");

        public static string String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY => GetString("String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY");

        public static string String_SERVER_ERRORMSG_CONNECTFAILED_GENERAL => GetString("String_SERVER_ERRORMSG_CONNECTFAILED_GENERAL");

        public static string String_SERVER_BTN_RECONNECT => GetString("String_SERVER_BTN_RECONNECT");

        public static string String_SERVER_ERRORMSG_JSONCONVERTFAILED_GENERAL => GetString("String_SERVER_ERRORMSG_JSONCONVERTFAILED_GENERAL");

        public static string String_VIDEO_MOOC_PREVIEW_GENERALTEXT_LOADING => GetString("String_VIDEO_MOOC_PREVIEW_GENERALTEXT_LOADING");

        public static string String_VIDEO_MOOC_PREVIEW_TITLETEXT_LOADING => GetString("String_VIDEO_MOOC_PREVIEW_TITLETEXT_LOADING");

        public static string Switch => GetString("Switch");

        public static string appbtntip => GetString("appbtntip");

        public static string boardswitchtip1 => GetString("boardswitchtip1");

        public static string boardswitchtip2 => GetString("boardswitchtip2");

        public static string boxdanmu => GetString("boxdanmu");

        public static string boxpost => GetString("boxpost");

        public static string btntextcancel => GetString("btntextcancel");

        public static string btntextend => GetString("btntextend");

        public static string closelive => GetString("closelive");

        public static string colbartip => GetString("colbartip");

        public static string colcompletes => GetString("colcompletes");

        public static string collegend => GetString("collegend");

        public static string collegend2 => GetString("collegend2");

        public static string collegend3 => GetString("collegend3");

        public static string colprecision => GetString("colprecision");

        public static string columnlablename => GetString("columnlablename");

        public static string columnrightlabel => GetString("columnrightlabel");

        public static string counting => GetString("counting");

        public static string individual => GetString("individual");

        public static string inform => GetString("inform");

        public static string interactstart => GetString("interactstart");

        public static string laser => GetString("laser");

        public static string live_mute => GetString("live_mute");

        public static string liveset => GetString("liveset");

        public static string livesetting => GetString("livesetting");

        public static string livestart => GetString("livestart");

        public static string livestreaming => GetString("livestreaming");

        public static string livetipmuteoff => GetString("livetipmuteoff");

        public static string livetipmuteon => GetString("livetipmuteon");

        public static string livetipsettingon => GetString("livetipsettingon");

        public static string meetingendtiptext => GetString("meetingendtiptext");

        public static string meetingendtiptitle => GetString("meetingendtiptitle");

        public static string meetingtip => GetString("meetingtip");

        public static string off_mute => GetString("off_mute");

        public static string offwhiteboards => GetString("offwhiteboards");

        public static string on_live => GetString("on_live");

        public static string on_meeting => GetString("on_meeting");

        public static string onmute => GetString("onmute");

        public static string qrcode => GetString("qrcode");

        public static string rollcall => GetString("rollcall");

        public static string screensnap => GetString("screensnap");

        public static string sendlivenotice => GetString("sendlivenotice");

        public static string showanswer => GetString("showanswer");

        public static string showcolumn => GetString("showcolumn");

        public static string single => GetString("single");

        public static string smallwindow => GetString("smallwindow");

        public static string startliveerror => GetString("startliveerror");

        public static string startonlive => GetString("startonlive");

        public static string switch2 => GetString("switch2");

        public static string switch3 => GetString("switch3");

        public static string talkingmems => GetString("talkingmems");

        public static string timeselect => GetString("timeselect");

        public static string turnofflive => GetString("turnofflive");

        public static string whiteboards => GetString("whiteboards");

        public static string wordsmappend => GetString("wordsmappend");

        public static string wordsmentioned => GetString("wordsmentioned");

        public static Bitmap AudioBack_Btn => GetBitmap("AudioBack_Btn");

        public static Bitmap RainClassroom_logo => GetBitmap("RainClassroom_logo");

        public static Bitmap VideoBack_Shape => GetBitmap("VideoBack_Shape");

        public static Bitmap beginlive => GetBitmap("beginlive");

        public static Bitmap bonlive => GetBitmap("bonlive");

        public static Bitmap close_dialog => GetBitmap("close_dialog");

        public static Bitmap close_dialog2 => GetBitmap("close_dialog2");

        public static Bitmap close_dialog2_hover => GetBitmap("close_dialog2_hover");

        public static Bitmap close_dialog_hover => GetBitmap("close_dialog_hover");

        public static Bitmap close_live => GetBitmap("close_live");

        public static Bitmap danmus => GetBitmap("danmus");

        public static Bitmap default_64x => GetBitmap("default_64x");

        public static Bitmap fullscreen_WMP => GetBitmap("fullscreen_WMP");

        public static Bitmap fullscreen_WMP_hover => GetBitmap("fullscreen_WMP_hover");

        public static Bitmap laserentry => GetBitmap("laserentry");

        public static Bitmap live_loading_ks => GetBitmap("live_loading_ks");

        public static Bitmap live_video => GetBitmap("live_video");

        public static Bitmap meetingon => GetBitmap("meetingon");

        public static Bitmap min_live => GetBitmap("min_live");

        public static Bitmap move => GetBitmap("move");

        public static Bitmap move_hover => GetBitmap("move_hover");

        public static Bitmap mute => GetBitmap("mute");

        public static Bitmap notification => GetBitmap("notification");

        public static Bitmap offdmu => GetBitmap("offdmu");

        public static Bitmap ondmu => GetBitmap("ondmu");

        public static Bitmap posts => GetBitmap("posts");

        public static Bitmap qr_code => GetBitmap("qr_code");

        public static Bitmap r_rollcall => GetBitmap("r_rollcall");

        public static Bitmap screenshot => GetBitmap("screenshot");

        public static Bitmap settings => GetBitmap("settings");

        public static Bitmap sound1 => GetBitmap("sound1");

        public static Bitmap sound2 => GetBitmap("sound2");

        public static Bitmap sound3 => GetBitmap("sound3");

        public static Bitmap start_lesson_back => GetBitmap("start_lesson_back");

        public static Bitmap switch1 => GetBitmap("switch1");

        public static Bitmap turndanmuoff => GetBitmap("turndanmuoff");

        public static Bitmap turndanmuon => GetBitmap("turndanmuon");

        public static Bitmap volume1 => GetBitmap("volume1");

        public static Bitmap volume2 => GetBitmap("volume2");

        public static Bitmap whiteboard => GetBitmap("whiteboard");

        public static Bitmap ykt_title => GetBitmap("ykt_title");

        public static Bitmap ykt_white => GetBitmap("ykt_white");
    }
}
