/*
 * Holds the state of the DanmakuCurtain overlay control and a few of its methods. The state
 * includes view models, thread and dispatcher timers, toolbar buttons, and the meeting, live and
 * pen objects. ShowToastMessage and ShowCenterLoading both arm a single one-shot thread timer
 * through HideToastAfter, which marshals HideToastMessage onto the UI dispatcher. ShowToast uses
 * the dispatcher toastTimer instead, and HideToastMessage stops both hide paths. AutoBroadcast
 * creates the Lordera server on the calling thread and initializes it on a background thread. The
 * QR code methods show the panel alone and switch it between full and corner size by whether the
 * inner width is NaN.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Rain.Controls;
using Rain.Controls.LoadingControl;
using Rain.Live;
using RainClassroom;
using RainClassroom.DialogWindows;
using RainClassroom.Lordera;
using RainClassroom.Live;
using RainClassroom.MsgForms;
using RainClassroom.Pot;
using RainData;
using RainForms;
using RainUtils;
using RainWindows;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        /// <summary>
        /// Together with MinuteMax this gives the range 1 to 10.
        /// </summary>
        private const int MinuteMin = 1; //投屏分钟数最小为1分钟，第一位是0表示随机取
        private const int MinuteMax = 10;

        /// <summary>
        /// ObservableCollection raises change notifications, so any list bound to these collections
        /// updates when items are added or removed.
        /// </summary>
        private ObservableCollection<MenuItem> menuItems;
        private ObservableCollection<ToolItem> postToolItems;
        private ObservableCollection<ToolItem> subjToolItems;

        private Dictionary<string, ToolItem> postToolDics;
        private Dictionary<string, ToolItem> subjToolDics;

        private List<MenuItem> problemMenus = null; //题目型菜单项(题目/讨论/投稿/多屏题目)
        private MenuItem selectedMenu; //当前打开的菜单菜单项
        private MenuItem danmuSwitch = null; //弹幕显示开关菜单项
        private Dictionary<string, ToolItem> pictextDic;
        private List<ProblemOptions> probTimers;
        private List<ProblemOptions> sProbTimers;
        private ObservableCollection<ProblemOptions> probOptions;
        private ProblemOptions curProbOption;
        private ProblemOptions single;

        public UIElement VisibleElement;
        public Selector CurList;  //当前题目列表
        public ContainerVM CVM; //共用的容器
        public CountDownVM CDVM; //共用的倒计时
        public PaperResVM PRVM; //答题结果
        public PostVM PVM; //讨论
        public SubjReplyVM SRVM; //投稿的回答汇总页
        public SendConfirmVM SCVM; //发送确认菜单
        public QuizVM QVM; //答题
        public ShowAnswerVM SAVM; //共用的答案展示页
        public ShowAnswerVM SDVM; //共用的弹幕展示页
        public TooltipVM TipVM; //节课tip
        public MagicBoxVM MCBVM;
        public DanmuSetVM DSVM;
        public StartLiveVM SLVM;
        public LiveSetVM LSVM;
        public DanmuVM DVM;
        public ColumnVM ColVM;
        public PieVM PCVM;
        public PenVM Pen_VM;
        public AppBtnVM AppBVM;
        public BoardStatusVM BSVM;
        public ToastVM TaVM;
        public TransformVM RCTVM;
        public TransformVM BTVM;
        public TransformVM MTVM;
        public LanguageHelper LHO;
        public NoticeBarVM NBarVM;

        public WordleVM WVM;  //词云摘要
        public ClassVM CSVM; //课堂目标
        public MeetingIconVM LMVM; //会议窗头像图标
        public MeetingIconVM S1MVM; //会议小窗口大图标
        public MeetingIconVM S2MVM; //会议切屏小图标
        public ObservableCollection<EmojiVM> EmojiCo; //会议表情Collection

        bool popUpLeft = false; //应用栏弹窗朝左
        int delayMaskType = 0; //0 无，1 显示， 2 隐藏
        SendDelegate SendMethod; //发送菜单
        private PaperQuizInfo PieChartInfo = null; //饼图，当前打开的题目数据 
        SpotlightShot spotlight;
        MagnifyShot magnifier;
        /// <summary>
        /// System.Threading.Timer callbacks run on thread-pool threads, so any UI they touch must
        /// go through Dispatcher, as HideToastAfter does.
        /// </summary>
        private System.Threading.Timer doubtsUpdateTimer;  //不明白是疑问更新时更新相应图表
        private System.Threading.Timer colChartUpdateTimer; //柱状图更新定时器
        private System.Threading.Timer synCountDownTimer; //多人倒计时同步定时器
        private System.Threading.Timer pieChartUpdateTimer; //饼状图更新定时器
        private System.Threading.Timer paperQuizTimer; //个人账号的问卷
        private System.Threading.Timer quizListTimer; //个人账号的测验
        private bool countTimerStarted = false;
        /// <summary>
        /// Ticks on the UI thread. ShowToast sets its Interval to the requested seconds and starts
        /// it, and HideToastMessage stops it.
        /// </summary>
        DispatcherTimer toastTimer; //投屏的轮询定时器
        DispatcherTimer popupTimer; //弹窗轮询定时器
        DispatcherTimer delayScrollTimer; //延时滑动停止定时器
        DispatcherTimer laserTipTimer; //激光笔的trip定时器
        DispatcherTimer BtnEnableTimer; //Interact界面菜单开关的延时定时器
        DispatcherTimer RollCallTimer; //函数叫人的前往和去往控制定时器
        DispatcherTimer RollCallTipTimer; //函数叫人的提示文本定时器
        DispatcherTimer delayMaskTimer; //遮罩延时定时器
        DispatcherTimer delayFocusTimer; //延迟聚焦
        DispatcherTimer inkSyncTimer; //墨迹同步定时器
        DispatcherTimer boardStatusTimer; //白板状态检查
        DispatcherTimer postVideoTimer; //视频提示文本显示
        DispatcherTimer colPieDelayTimer; //饼图和柱状图投屏按钮延迟复原
        DispatcherTimer shareScreenDelayTimer; //分享屏幕延时提示
        DispatcherTimer shareToolAnimateTimer; //分享类选项折叠展开动画
        DispatcherTimer emojiTimer1; //上升1
        DispatcherTimer emojiTimer2; //上升2
        DispatcherTimer emojiTimer3; //消失
        DispatcherTimer toolTipTimer; //切屏的自动隐藏定时器
        bool shareToolFolded = false;//分享组件是否折叠过
        bool videoThumbDragging = false;
        bool mediaPlaying = false;
        private PicTextVM ptVM; //可选组件定义
        private WordleVM CWVM; //云图崩溃监听
        private int boardTipDelay = 0; //白板检查的延时时间

        /// <summary>
        /// 屏幕画笔操作管理器
        /// </summary>
        private DanmakuManager dm;

        /// <summary>
        ///  控制绘制频率，单次绘制的时间大于这个数值时启动慢速绘制
        /// </summary>
        private const int IVAL = 60;

        /// <summary>
        /// 是否落后
        /// </summary>
        bool slowDown = false;

        private Rain.Data.StudentInfo csi = null; //追踪到的应用所在学生
        int? msgID = null; //消息编码定义
        long DT; //时间戳



        Window parentWin;
        public RainClassroom.Lesson.Slide ProblemSlide;

        Thread sendThread = null;
        #region 视屏录制类

        double videoRAngle = 0.0;
        #endregion

        Point? startPoint;
        Point? curPoint;

        private Point? txtStartPoint;
        private Point? txtCurPoint;

        Point? colStartPoint;
        Point? colCurPoint;
        Point? rcStartPoint;
        Point? rcCurPoint;
        private ImageVButton InteractSettingBtn;
        private ImageVButton BeginInteractBtn;
        private ImageVButton BeginLiveBtn;
        private ImageVButton EndLiveBtn;
        private ImageVButton LiveSetBtn;
        private ImageVButton LiveBtn;
        private ImageVButton VideoLiveBtn;
        private ImageVButton MinLiveBtn;
        private ImageVButton DanmuBtn;
        private ImageVButton PostBtn;
        private ImageVButton ScreenSBtn;
        private ImageVButton QRCodeBtn;
        private ImageVButton WhiteBoardBtn;
        private ImageVButton MuteBtn;
        private ImageVButton RandomCallBtn;
        private ImageVButton SettingBtn;
        private ImageVButton NotifyBtn;

        private ImageVButton SwitchBtn;
        private ImageVButton LaserBtn;
        private ObservableCollection<ImageVButton> btList;

        private bool liveON = false; //是否开始直播
        private bool livePreparing = false; //是否开始推流准备
        private bool liveMute = false; //是否静音
        private bool whiteBoardOpen = false; //是否开启电子白板

        #region applist
        private Size? lastSize;

        private Label appTipLabel;
        private ToolTip appBtnTTip;
        #endregion
        #region 会议区
        //会议区相关
        private const string APPID = "YOUR_APP_ID"; //网易的appid，每一个企业/组织在网易云信平台都要申请
        #region 会议参数
        private RainRtcEngine _rtcEngine;
        private PreviewForm previewWin = null;
        private MeetingSettingForm meetingSettingForm = null;
        ShareRectWindow rectWindow = null; //绘制共享窗口的矩形区域框

        bool _meetingFirstLocalVideoFramePublished = false;
        bool _meetingShowCamera = true;
        bool _meetingShowScreen = true;

        /// <summary>
        /// Transcoded output is 1280 by 720, a 16:9 frame.
        /// </summary>
        const int TRANSCODING_WIDTH = 1280;
        const int TRANSCODING_HEIGHT = 720;

        private string _publishUrl;
        private RainRtcTranscoding _transcoding;
        private MeetingConfig _meetingConfig;
        #endregion
        #endregion
        private PreviewSettingForm preSettingForm = null;
        private MembersForm memForm = null; //人员管理窗体
        private bool _IJoin = false;
        private PotServer _potServer = null;
        private bool _stopInitPot;
        private Thread _initPotEngionThread;
        internal bool PotTrialEnd { get; set; }
        #region 动态共享白板按钮显示
        private bool? _isWhiteBoardAuthorized; //投屏权限状态
        /// <summary>
        /// Read from the add-in's language helper with key WBPermission on every access, so the
        /// text follows whichever language is in force at that moment.
        /// </summary>
        private string NoWhiteBoardPermissionMsg
        {
            get { return RainClassroom.Globals.ThisAddIn.LanguageHelperObj.GetMsgLableValue("WBPermission"); }
        }
        private Thread _checkWhiteBoardPermissionThread;
        private bool _checkingWhiteBoardPermission;
        private bool _showBoardPermissionMsg = false;
        private System.Threading.Timer _hideToastMessageTimer;
        #endregion
        private LiveStatus livePreviousStatus;
        private LiveErrorWindow _lastLiveErrorWin;
        private NotifyForm _lastLiveNotifyForm;

        /// <summary>
        /// Lazy, so the manager is built only when its Value is first read.
        /// </summary>
        private Lazy<KwaiLiveManager> _liveManager;
        private ExternalLinkForm _ExternalLinkForm = null;
        private ExternalLinkForm _ExternalLinkSettingForm = null;
        private Thread externalLinkLiveThread;

        private Thread endLiveThread;
        #region 拖动功能
        //-----------拖动功能-----------
        private bool DragInProgress = false;
        private Point LastPoint;
        private HitType MouseHitType = HitType.Body;
        #endregion
        private Process _VideoProcess;
        private bool mouseHitPanel;
        private bool captured;
        private double x_shape;
        private double x_canvas;
        private double y_shape;
        private double y_canvas;
        private Point mouseDPos;
        private UIElement source;
        private int _potUploadImageSeek;
        private Thread _potUploadImageThread;
        private PostJsonList _potPostJsonList;
        private System.Threading.Timer _cacheWBTimer;
        private const int CACHEWBINTERVAL = 5000; //白板cache延时5秒
        private const int PENCOLOR_RED = 0;
        private const int PENCOLOR_BLUE = 4;
        private const int PENCOLOR_BLACK = 6;
        /// <summary>
        /// cursorDict中加入了Thinker的光标，形如Dictionary([Eraser_Thinker, (System.Windows.Input.Cursor)], [Freeme_Thinker, (System.Windows.Input.Cursor)])
        /// 在interact界面查找EditingMode为Eraser或者InkCanvasEditingMode为Ink时使用Thinker的光标
        /// </summary>
        private Dictionary<string, System.Windows.Input.Cursor> cursorDict = null;
        private System.Drawing.Bitmap curBitmap = null; //获取的屏幕bitmap
        
        long startDT; //用于激光笔的计时
        bool drawingPot = false;

        #region Stylus/Touch
        /// <summary>
        /// Stylus(手写笔)是否在墨迹画布上
        /// 当前Note/Envision支持的压感笔似乎还只有一个像素笔/细小型笔，在两种笔同时存在时没法处理好冲突问题
        /// 在Huion/Envison手写笔和Magic Leap手势并存时没有影响，只能保留这两个连接断开事件。
        /// </summary>
        bool _stylusIn = false;
        /// <summary>
        /// _stylusIn变成true时的ms+Stylus工作状态检测计时器计数器值，在检测到Stylus状态超过一定毫秒时间后可以认为其与鼠标事件使用产生了冲突，此时需要将Stylus置于非活动状态
        /// 可以大幅度降低两种触屏状态的冲突概率
        /// 对Envision板则可以有效避免进入主页面时使用鼠标操控和使用手写笔操控互不干扰
        /// </summary>
        long startDT_Stylus = 0;
        /// <summary>
        /// Touch(触屏)是否在墨迹画布上
        /// Magic Leap交互手势或Envision的触屏
        /// </summary>
        bool _touchIn = false;
        /// <summary>
        /// _touchIn变成true时的ms+Touch工作状态检测计时器计数器值，在检测到Touch状态超过一定毫秒时间后可以认为其与鼠标事件使用产生了冲突，此时需要将Touch置于非活动状态
        /// 可以大幅度降低两种触屏状态的冲突概率
        /// 对Envision板则可以有效避免进入主页面时使用鼠标操控和使用手写笔操控互不干扰
        /// </summary>
        long startDT_Touch = 0;
        bool _touchIgnored = false;
        #endregion

        //绘制阈值，划入白板区域超过此比例才触发画笔
        private const double DrawThresholdPer = 0.5;

        #region 同步绘图
        long _lastStrokeDT = 0;
        #endregion
        #region 词云显示控制
        bool _hasNewWBCache = false;
        bool _cacheRunning = false;
        #endregion
        private bool wordleSent = false;
        private int wordCount;
        bool _needToResendWBPage = false;

        private LorderaServer _lorderaServer;
        private Thread _AutoBroadcastThread;


        /// <summary>
        /// A static constructor runs once, before the type is first used, so each metadata override
        /// below is applied exactly once for the whole process.
        /// </summary>
        static DanmakuCurtain()
        {
            // With int.MaxValue milliseconds (about 24.8 days), a tooltip shown on any
            // DependencyObject stays up until the pointer leaves instead of closing after the
            // default duration.
            ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(int.MaxValue));
            // Keeps the default initial delay value but adds Inherits, so a delay set on a
            // FrameworkElement flows down to its descendants.
            ToolTipService.InitialShowDelayProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(ToolTipService.InitialShowDelayProperty.DefaultMetadata.DefaultValue, FrameworkPropertyMetadataOptions.Inherits));
        }

        internal bool NeedToResendWBPage
        {
            get { return _needToResendWBPage; }
            set { _needToResendWBPage = value; }
        }

        /// <summary>
        /// Starts the Lordera server, through which the device can start a live broadcast, or stops it.
        /// </summary>
        public void AutoBroadcast(bool start)
        {
            // Stopping only disposes and clears the server. The early return keeps a stop call
            // from reaching the start path.
            if (!start)
            {
                if (_lorderaServer != null)
                {
                    _lorderaServer.Dispose();
                    _lorderaServer = null;
                }
                return;
            }
            // Starting is skipped when the feature flag is off, when a server already exists, or
            // while a previous initialization thread is still alive, so repeated start calls never
            // create a second server.
            if (!Rain.Conf.FuncStatus.IsLorderaSupported || _lorderaServer != null || (_AutoBroadcastThread != null && _AutoBroadcastThread.IsAlive))
            {
                return;
            }
            // The thread captures this local rather than the field, so it initializes the instance
            // made by this call even if a stop clears _lorderaServer in the meantime.
            LorderaServer server = new LorderaServer(this);
            _lorderaServer = server;
            _AutoBroadcastThread = new Thread(() =>
            {
                // A failed Initialize is only logged and _lorderaServer stays set. Later start
                // calls therefore return early at the guard until AutoBroadcast(false) clears it.
                if (!server.Initialize())
                {
                    RainClassroom.Globals.ThisAddIn.log("Lordera server is not started.", Rain.Definations.LogLevel.ERROR);
                }
            });
            // As a background thread it does not keep the process alive at exit.
            _AutoBroadcastThread.IsBackground = true;
            _AutoBroadcastThread.Start();
        }

        /// <summary>
        /// Shows a message in the middle of the overlay; with a duration it hides itself after it.
        /// </summary>
        public void ShowToastMessage(string msg, TimeSpan? duration)
        {
            // With a null duration the message stays until HideToastMessage runs, either called
            // directly or from a later timer.
            toastTb.Text = msg;
            sendToastGrid.Visibility = Visibility.Visible;
            HideToastAfter(duration);
        }

        /// <summary>
        /// Shows the loading picture in the middle while a list loads; HideToastMessage hides it.
        /// </summary>
        private void ShowCenterLoading(TimeSpan? duration, bool hitTest = false)
        {
            // With hitTest false the grid ignores mouse input, so clicks pass to whatever lies
            // beneath while the loading picture shows.
            msgGrid.IsHitTestVisible = hitTest;
            ksloading.Visibility = Visibility.Visible;
            HideToastAfter(duration);
        }

        /// <summary>
        /// Any pending timer is disposed first, so an older, shorter duration cannot hide a newer
        /// message. For example, a message shown for 3 s and then replaced 1 s later with a 10 s
        /// one hides at 11 s, not at 3 s. A null duration only cancels.
        /// </summary>
        private void HideToastAfter(TimeSpan? duration)
        {
            if (_hideToastMessageTimer != null)
            {
                _hideToastMessageTimer.Dispose();
                _hideToastMessageTimer = null;
            }
            if (duration.HasValue)
            {
                // The due time is the duration and the period is infinite, so the callback fires
                // once. Dispatcher.Invoke blocks that pool thread until HideToastMessage has run
                // on the UI thread.
                _hideToastMessageTimer = new System.Threading.Timer(state => Dispatcher.Invoke(new Action(HideToastMessage)), null, duration.Value, Timeout.InfiniteTimeSpan);
            }
        }

        public void HideToastMessage()
        {
            // Drops any pending one-shot timer so it cannot fire later against a message shown
            // after this one.
            HideToastAfter(null);
            // Also stops the dispatcher path used by ShowToast, so whichever way the message was
            // shown, no hide is left queued.
            toastTimer.Stop();
            sendToastGrid.Visibility = Visibility.Collapsed;
            // Both the text and the loading picture are collapsed, whichever one was shown.
            ksloading.Visibility = Visibility.Collapsed;
            // Restores the pass-through state that ShowCenterLoading may have turned off with
            // hitTest true.
            msgGrid.IsHitTestVisible = false;
        }

        /// <summary>
        /// Shows a message for some seconds.
        /// </summary>
        private void ShowToast(string msg, int seconds)
        {
            // A null duration clears the thread timer, so only toastTimer governs this message.
            // For example, seconds = 3 gives an Interval of 3 s.
            ShowToastMessage(msg, null);
            toastTimer.Interval = TimeSpan.FromSeconds(seconds);
            toastTimer.Start();
        }

        /// <summary>
        /// Shows the lesson's QR code and invitation code over the slide.
        /// </summary>
        public void SetQRCodePanel(bool showZoomBtn)
        {
            // Other overlay panels are hidden first so the QR code shows alone. The DataContext is
            // read from ActiveLesson each time, so the panel shows the lesson that is active now.
            HideUIExcept(QRCodePanel);
            QRCodePanel.DataContext = RainClassroom.Globals.ThisAddIn.ActiveLesson.QRCVM;
            showqrcodeBtn.Visibility = showZoomBtn ? Visibility.Visible : Visibility.Collapsed;
            QRCodePanel.Visibility = Visibility.Visible;
        }

        public void HideQRCodePanel()
        {
            QRCodePanel.Visibility = Visibility.Collapsed;
        }

        public void HideCodePanelZoomBtn()
        {
            showqrcodeBtn.Visibility = Visibility.Collapsed;
        }

        private void QRCodeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the toolbar button always opens the panel with the zoom button visible,
            // unlike callers that pass false.
            MCBVM.BoxOpen = false;
            SetQRCodePanel(true);
        }

        /// <summary>
        /// Switches the QR code between filling the overlay and its small size in the corner.
        /// </summary>
        private void QRCodePanelScale_Click(object sender, RoutedEventArgs e)
        {
            // A NaN width means the inner panel is currently stretched, so small is true when it
            // is about to shrink. From full size, the first click sets qrMinWidth and qrMinHeight
            // at the bottom right. The next click sees a real width, gets small false, and
            // stretches it again.
            bool small = double.IsNaN(inner.Width);
            inner.Width = small ? qrMinWidth : double.NaN;
            inner.Height = small ? qrMinHeight : double.NaN;
            inner.HorizontalAlignment = small ? HorizontalAlignment.Right : HorizontalAlignment.Stretch;
            inner.VerticalAlignment = small ? VerticalAlignment.Bottom : VerticalAlignment.Stretch;
            if (small)
            {
                // A null background leaves the rest of the panel transparent and not hit-testable,
                // so the slide behind stays clickable while the code sits in the corner.
                QRCodePanel.Background = null;
            }
            else
            {
                // ClearValue, rather than setting a brush, brings back whatever background the
                // XAML or style gives the panel.
                QRCodePanel.ClearValue(Panel.BackgroundProperty);
            }
        }

        private void QRCodePanelClose_Click(object sender, RoutedEventArgs e)
        {
            HideQRCodePanel();
            ActiveSlideShowWnd();
        }
    }
}
