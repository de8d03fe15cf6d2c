/*
 * Code-behind for a UserControl that builds its menus, tool lists, question-timer choices and view
 * models in the constructor, binds them to the XAML lists and panels, and creates its timers
 * stopped. Ink collected on curPage is mirrored into sPage. A word-cloud canvas reports hovered
 * and clicked words, which WVM.WordleType routes to danmu or post handlers; a click loads that
 * word's item list, swaps the cloud grid for the list grid and selects the first item.
 * AddManagerEHandler must run once a lesson is active so the lesson's data events reach handlers
 * that update word tips, list selection and the shown post. On resize the control refreshes its
 * DPI scale and redraws cached bitmaps at the new size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Rain.Data;
using System.Windows.Interop;
using RainData;
using System.Collections.ObjectModel;
using RainClassroom.Lesson;
using RainClassroom.Pot;
using static RainClassroom.Globals;
using Rain.Definations;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Markup;
using RainClassroom.Live;

namespace Rain
{
    public partial class DanmakuCurtain : UserControl,
       IWin, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        private List<MenuItem> sendProblemMenu = new List<MenuItem>();
        private int secCount = 2;
        private ObservableCollection<MeetingIconVM> meetingList = new ObservableCollection<MeetingIconVM>(); //会议数据列表
        private ObservableCollection<Slide> slides = new ObservableCollection<Slide>();

        private List<Button> MOOCPlayBtns = new List<Button>();
        private bool _magicBoxPosNeedInit = true;
        public int interval = 60;
        private double _curScreenHScale = -1d;
        internal bool CurScreenScaleDirty = true;
        private DrawingAttributes dattribute = new DrawingAttributes();
        private bool SWndActive = true;
        private readonly ScreenCaputre screenCaputre = new ScreenCaputre();
        private int _publishStreamLiveId = -1;
        private double qrMinWidth = 285d;
        private double qrMinHeight = 355d;
        private int minVideoWidth = 450;
        private int minVideoHeight = 257;
        private IntPtr _MainWindowHandle = IntPtr.Zero;
        private List<UploadCacheImagePramas> _potUploadImageList = new List<UploadCacheImagePramas>();
        /// <summary>
        /// Cached bitmaps by integer key; DanmakuCurtain_SizeChanged replaces any entry whose pixel
        /// size differs from the control's actual size by more than one unit on either axis.
        /// </summary>
        private Dictionary<int, System.Drawing.Bitmap> bitmapDict = new Dictionary<int, System.Drawing.Bitmap>();
        private bool canNewWhitePage = true;
        private System.Windows.Media.Color eraseColor = System.Windows.Media.Color.FromArgb(255, 255, 254, 253);
        private System.Windows.Media.Color penColor = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
        /// <summary>
        /// Device pixels per WPF unit on the X axis, refreshed by ResetDPIScale on every resize; it
        /// stays 1 until the control has a presentation source.
        /// </summary>
        private double dpiScale = 1d;
        private long endDT = -1L;
        private long endDT_Stylus = -1L;
        private long endDT_Touch = -1L;
        private StringBuilder _lines_pot = new StringBuilder();
        /// <summary>
        /// InitializeComponent must run first so the named XAML elements and the Resources entries
        /// exist; each list is given its ItemsSource only after its collection is filled.
        /// </summary>
        public DanmakuCurtain()
        {
            InitializeComponent();

            // The as-cast yields null if the LanguageHelper resource is missing or of another
            // type, and the next line would then throw; the language is set before LangeReOrder is
            // called with the same culture name.
            LHO = Resources["LanguageHelper"] as LanguageHelper;
            LHO.SetLanguage(ThisAddIn.LanguageHelperObj.SelectedLanguage.CultureName);
            LangeReOrder(ThisAddIn.LanguageHelperObj.SelectedLanguage.CultureName);

            // The MOOC, send, counting and roll call areas start hidden and the send button starts
            // unchecked.
            moocCanvas.Visibility = Visibility.Hidden;
            sendViewbox.Visibility = Visibility.Hidden;
            sendBtn.Visibility = Visibility.Hidden;
            countingViewbox.Visibility = Visibility.Hidden;
            callGrid.Visibility = Visibility.Hidden;
            sendBtn.IsChecked = false; //新增默认收起选中状态

            // All eight lists share one handler, which WPF raises as the item containers for each
            // list's bound items are generated.
            menuList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            slideList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            danmuList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            postList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            paperList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            timerList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            subjReList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;
            groupList.ItemContainerGenerator.StatusChanged += CurItemContainerGenerator_StatusChanged;

            // Eight menu entries; the third argument is a grid only for the danmu, post and roll
            // call entries and null for the other five.
            menuItems = new ObservableCollection<MenuItem>
            {
                new MenuItem("qrcode","menuitem_qrcode",null,"showqrcode"),
                new MenuItem("thumbnail","menuitem_thumb",null,"showthumb"),
                new MenuItem("sendpaper","menuitem_paper",null,"showpaper"),
                new MenuItem("ondanmu","menuitem_danmuoff",null,"danmuon"),
                new MenuItem("showdanmu","menuitem_danmu",danmuGrid,"showdanmu"),
                new MenuItem("showpost","menuitem_post",postGrid,"showpost"),
                new MenuItem("rollcall","menuitem_call",callGrid,"rollingcall"),
                new MenuItem("endshow","menuitem_esc",null,"endshow")
            };

            // The post and subjective tool lists hold the same six keys but are separate
            // instances, so each list has its own ToolItem objects.
            postToolItems = new ObservableCollection<ToolItem>
            {
                new ToolItem("toolnext","next"),
                new ToolItem("toolprevious","prev"),
                new ToolItem("toolenlarge","enlarge"),
                new ToolItem("toolnarrow","narrow"),
                new ToolItem("toolrotate","rotate"),
                new ToolItem("toolsendtoall","send")
            };

            subjToolItems = new ObservableCollection<ToolItem>
            {
                new ToolItem("toolnext","next"),
                new ToolItem("toolprevious","prev"),
                new ToolItem("toolenlarge","enlarge"),
                new ToolItem("toolnarrow","narrow"),
                new ToolItem("toolrotate","rotate"),
                new ToolItem("toolsendtoall","send")
            };

            // Indexes each list's tools by TKey; Dictionary.Add throws ArgumentException on a
            // duplicate key, so every TKey in a list must be distinct, as the six keys here are.
            postToolDics = new Dictionary<string, ToolItem>();
            for (int i = 0; i < postToolItems.Count; i++)
            {
                postToolDics.Add(postToolItems[i].TKey, postToolItems[i]);
            }

            subjToolDics = new Dictionary<string, ToolItem>();
            for (int i = 0; i < subjToolItems.Count; i++)
            {
                subjToolDics.Add(subjToolItems[i].TKey, subjToolItems[i]);
            }

            danmuSwitch = new MenuItem("offdanmu", "menuitem_danmuon", null, "danmuoff");
            // Danmaku starts off, as the menu's "ondanmu" item shows; DanmuSwitch changes both.
            danmuSwitchBtn.Background = ImageUtils.BitmapToImageBrush(RainData.Properties.Resources.offdmu);

            // These six picture, text and video tools live only in this dictionary, each keyed by
            // the same string passed as its first constructor argument.
            pictextDic = new Dictionary<string, ToolItem>();
            pictextDic.Add("toolshowtext", new ToolItem("toolshowtext", "text"));
            pictextDic.Add("toolshowpic", new ToolItem("toolshowpic", "pic"));
            pictextDic.Add("toolshowvideo", new ToolItem("toolshowvideo", "video"));
            pictextDic.Add("toolshowvtext", new ToolItem("toolshowvtext", "vtext"));
            pictextDic.Add("toolvideoplay", new ToolItem("toolvideoplay", "pvplay"));
            pictextDic.Add("toolvideopause", new ToolItem("toolvideopause", "pvpause"));

            //普通问答菜单列表
            problemMenus = new List<MenuItem>
            {
                new MenuItem("sendproblem","fason",null,"sendproblem",false),
                new MenuItem("answerdetail","menu_n_detail",null,"showprobresult",false),
                new MenuItem("prolongtime","menu_n_prolong",null,"limitprolong",false),
                new MenuItem("endproblem","menu_n_end",null,"endproblem",false)
            };

            //普通问助时间选择列表
            probTimers = new List<ProblemOptions>();
            // Individual-question timer choices, eight in all: a select-time placeholder, an
            // unlimited entry, 30 seconds, then 1 through 5 minutes from the loop; the first two
            // have an empty value, TimeScale.UNDEFINE and an image.
            probTimers.Add(new ProblemOptions("", "selecttime", TimeScale.UNDEFINE, RainData.Properties.Resources.timeselect, false));
            probTimers.Add(new ProblemOptions("", "unlimit", TimeScale.UNDEFINE, RainData.Properties.Resources.counting,true));
            probTimers.Add(new ProblemOptions("30", "unit_s", TimeScale.SECOND,showlist:true)); //单位秒
            for (int i = 1; i <= 5; i++)
            {
                probTimers.Add(new ProblemOptions(i.ToString(), "unit_m", TimeScale.MINUTE, showlist: true)); //单位分
            }
            //小组问助时间选择列表
            sProbTimers = new List<ProblemOptions>();
            // Group-question timer choices, also eight: the same placeholder and unlimited
            // entries, then fixed minute values 1, 3, 5, 10, 15 and 20.
            sProbTimers.Add(new ProblemOptions("", "selecttime", TimeScale.UNDEFINE, RainData.Properties.Resources.timeselect, false));
            sProbTimers.Add(new ProblemOptions("", "unlimit", TimeScale.UNDEFINE, RainData.Properties.Resources.counting, true));
            sProbTimers.Add(new ProblemOptions("1", "unit_m", TimeScale.MINUTE, showlist: true));
            sProbTimers.Add(new ProblemOptions("3", "unit_m", TimeScale.MINUTE, showlist: true));
            sProbTimers.Add(new ProblemOptions("5", "unit_m", TimeScale.MINUTE, showlist: true));
            sProbTimers.Add(new ProblemOptions("10", "unit_m", TimeScale.MINUTE, showlist: true));
            sProbTimers.Add(new ProblemOptions("15", "unit_m", TimeScale.MINUTE, showlist: true));
            sProbTimers.Add(new ProblemOptions("20", "unit_m", TimeScale.MINUTE, showlist: true));

            // probOptions is the collection bound to timerList and starts with the
            // individual-question choices in the same order.
            probOptions = new ObservableCollection<ProblemOptions>();
            //初始化窗口问助
            for (int i = 0; i < probTimers.Count; i++)
            {
                probOptions.Add(probTimers[i]);
            }
            // single belongs to neither timer list; it is set up as group 0 with ShowGroup on.
            single = new ProblemOptions("", "individual", TimeScale.UNDEFINE, RainData.Properties.Resources.single, false);
            single.GroupName = RainData.Properties.Resources.individual;
            single.ShowGroup = true;
            single.GroupID = 0;

            timerList.ItemsSource = probOptions;

            // SelectedIndex is set after ItemsSource so that index 0 refers to the first menu
            // entry.
            menuList.ItemsSource = menuItems;
            menuList.SelectedIndex = 0;

            InitMagicBox();
            InitWhiteBoardTool();
            // Mouse, erase and stroke handlers are attached to curPage only after
            // InitWhiteBoardTool has run.
            curPage.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CanvasStrokes_MouseLeftButtonUp);
            curPage.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CanvasStrokes_MouseLeftButtonDown);
            curPage.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CanvasStrokes_PreviewMouseLeftButtonDown);
            curPage.StrokeErasing += new System.Windows.Controls.InkCanvasStrokeErasingEventHandler(this.CanvasStrokes_StrokeErasing);
            curPage.StrokeCollected += CurPage_StrokeCollected;

            // One ContainerVM is the control's DataContext and is also set directly on paperGrid;
            // the CountDownVM and PaperResVM below are each shared by several panels, so a
            // property change on either shows in all of them.
            CVM = new ContainerVM
            {
            };
            this.DataContext = CVM;
            paperGrid.DataContext = CVM;

            CDVM = new CountDownVM
            {
            };
            countDownPanel.DataContext = CDVM;
            countingPanel.DataContext = CDVM;

            PRVM = new PaperResVM
            {
            };
            collectPanel.DataContext = PRVM;
            statusPanel.DataContext = PRVM;
            zCountPanel.DataContext = PRVM;
            noResPanel.DataContext = PRVM;
            pieChart.DataContext = PRVM;
            collectBtn.DataContext = PRVM;
            quizResSucGrid.DataContext = PRVM;
            quizResFailedGrid.DataContext = PRVM;
            // These view models are the instances declared in the XAML resources, so setting their
            // properties here affects whatever binds to those resources; the ones used at once
            // (SAVM, SDVM, AppBVM, TipVM, BSVM, TaVM) must exist with the expected type or
            // construction throws.
            NBarVM = Resources["NBarVM"] as NoticeBarVM;
            NoticeBarHelper.SetNBarIcon(NBarVM, 0, true);

            PVM = Resources["PVM"] as PostVM;
            postGrid.DataContext = PVM;

            SRVM = Resources["SRVM"] as SubjReplyVM;
            subjQuesReplyGrid.DataContext = SRVM;
            replyGrid.DataContext = null;
            collectBtn.DataContext = null;

            // SAVM and SDVM share a type but come from different resources, and their ShowDetail
            // flags come from two separate config values.
            SAVM = Resources["SAVM"] as ShowAnswerVM;
            SAVM.ShowDetail = ThisAddIn.ActiveUser.PPT_Config_Data.problem_show_answer;
            SDVM = Resources["SDVM"] as ShowAnswerVM;
            SDVM.ShowDetail = ThisAddIn.ActiveUser.PPT_Config_Data.show_user_profile;
            MCBVM = Resources["MCBVM"] as MagicBoxVM;
            DSVM = Resources["DSVM"] as DanmuSetVM;
            SLVM = Resources["SLVM"] as StartLiveVM;
            LSVM = Resources["LSVM"] as LiveSetVM;

            DVM = new DanmuVM();
            danmuCGrid.DataContext = DVM;

            SCVM = new SendConfirmVM();
            sendCGrid.DataContext = SCVM;
            QVM = new QuizVM();
            paperpanel.DataContext = QVM;

            EmojiCo = new ObservableCollection<EmojiVM>();
            emojiList.ItemsSource = EmojiCo;

            ColVM = Resources["ColVM"] as ColumnVM;
            PCVM = Resources["PCVM"] as PieVM;
            Pen_VM = Resources["Pen_VM"] as PenVM;
            AppBVM = Resources["AppBVM"] as AppBtnVM;
            AppBVM.MouseCapture = false;
            TipVM = Resources["TipVM"] as TooltipVM;
            BSVM = Resources["BSVM"] as BoardStatusVM;
            BSVM.BoardChecked = false;
            // The board logo shows only when PotHelper.IsPotSupported is true; InitPotServer runs
            // right after the board status model is set.
            BSVM.BoardLogoShow = PotHelper.IsPotSupported;
            InitPotServer();
            TaVM = Resources["TaVM"] as ToastVM;
            TaVM.BackImage = ImageUtils.BitmapToImageSource(RainData.Properties.Resources.live_loading_ks);
            RCTVM = Resources["RCTVM"] as TransformVM;
            BTVM = Resources["BTVM"] as TransformVM;
            MTVM = Resources["MTVM"] as TransformVM;
            WVM = Resources["WVM"] as WordleVM;
            CWVM = Resources["CWVM"] as WordleVM;
            CSVM = Resources["CSVM"] as ClassVM;
            LMVM = Resources["LMVM"] as MeetingIconVM;
            S1MVM = Resources["S1MVM"] as MeetingIconVM;
            S2MVM = Resources["S2MVM"] as MeetingIconVM;

            // Hover, click and leave on the word cloud go to the handlers below, which act by
            // WVM.WordleType; completion of the canvas data hides the toast.
            wordlecanvas.OnMouseOver += Wordlecanvas_OnMouseOver;
            wordlecanvas.OnLeftBtnClick += Wordlecanvas_OnLeftBtnClick;
            wordlecanvas.OnMouseLeaveItem += Wordlecanvas_OnMouseLeave;
            
            wordlecanvas.OnDataComplete += Wordlecanvas_OnDataComplete;

            TipVM.TipText = RainData.Properties.Resources.boardswitchtip1;

            // Each System.Threading timer gets Timeout.Infinite as both due time and period, so
            // none fires until a later Change starts it; their callbacks run on thread pool
            // threads, not the UI thread.
            doubtsUpdateTimer = new System.Threading.Timer(DoubtsUpdate_Tick, null, Timeout.Infinite, Timeout.Infinite);
            colChartUpdateTimer = new System.Threading.Timer(ColChartUpdate_Tick, null, Timeout.Infinite, Timeout.Infinite);
            synCountDownTimer = new System.Threading.Timer(SynCountDown_Tick, null, Timeout.Infinite, Timeout.Infinite);
            paperQuizTimer = new System.Threading.Timer(PaperQuizTimer_Tick, null, Timeout.Infinite, Timeout.Infinite);
            quizListTimer = new System.Threading.Timer(QuizListTimer_Tick, null, Timeout.Infinite, Timeout.Infinite);
            pieChartUpdateTimer = new System.Threading.Timer(PieChartUpdate_Tick, null, Timeout.Infinite, Timeout.Infinite);

            // DispatcherTimers tick on the UI thread and are all created stopped, since Start is
            // never called here; each has its own interval and handler.
            popupTimer = new DispatcherTimer();
            popupTimer.Interval = new TimeSpan(0, 0, 1);
            popupTimer.Tick += new EventHandler(PopupTimer_Tick);

            toastTimer = new DispatcherTimer();
            toastTimer.Interval = new TimeSpan(0, 0, 2);
            toastTimer.Tick += new EventHandler(ToastTimer_Tick);

            delayScrollTimer = new DispatcherTimer();
            delayScrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            delayScrollTimer.Tick += new EventHandler(DelayScrollTimer_Tick);
            
            laserTipTimer = new DispatcherTimer();
            laserTipTimer.Interval = new TimeSpan(0, 0, 0, 3);
            laserTipTimer.Tick += new EventHandler(LaserTipTimer_Tick);

            BtnEnableTimer = new DispatcherTimer();
            BtnEnableTimer.Interval = new TimeSpan(0, 0, 0, 3);
            BtnEnableTimer.Tick += new EventHandler(BtnEnableTimer_Tick);

            RollCallTimer = new DispatcherTimer();
            RollCallTimer.Interval = new TimeSpan(0, 0, 0, 5);
            RollCallTimer.Tick += new EventHandler(RollCallTimer_Tick);

            RollCallTipTimer = new DispatcherTimer();
            RollCallTipTimer.Interval = new TimeSpan(0, 0, 0, 3);
            RollCallTipTimer.Tick += new EventHandler(RollCallTipTimer_Tick);

            delayMaskTimer = new DispatcherTimer();
            delayMaskTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            delayMaskTimer.Tick += new EventHandler(DelayMaskTimer_Tick);

            delayFocusTimer = new DispatcherTimer();
            delayFocusTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            delayFocusTimer.Tick += new EventHandler(DelayFocusTimer_Tick);

            inkSyncTimer = new DispatcherTimer();
            inkSyncTimer.Interval = new TimeSpan(0, 0, 0, 1);
            inkSyncTimer.Tick += new EventHandler(InkSyncTimer_Tick);

            boardStatusTimer = new DispatcherTimer();
            boardStatusTimer.Interval = new TimeSpan(0, 0, 0, 3);
            boardStatusTimer.Tick += new EventHandler(BoardTipTimer_Tick);
            
            postVideoTimer = new DispatcherTimer();
            postVideoTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            postVideoTimer.Tick += new EventHandler(PostVideoTimer_Tick);

            colPieDelayTimer = new DispatcherTimer();
            colPieDelayTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            colPieDelayTimer.Tick += new EventHandler(ColPieDelayTimer_Tick);

            // The three emoji timers share EmojiTimer_Tick with equal 5 second intervals, so the
            // handler can tell them apart only through its sender argument.
            emojiTimer1 = new DispatcherTimer();
            emojiTimer1.Interval = new TimeSpan(0, 0, 0, 5);
            emojiTimer1.Tick += new EventHandler(EmojiTimer_Tick);

            emojiTimer2 = new DispatcherTimer();
            emojiTimer2.Interval = new TimeSpan(0, 0, 0, 5);
            emojiTimer2.Tick += new EventHandler(EmojiTimer_Tick);

            emojiTimer3 = new DispatcherTimer();
            emojiTimer3.Interval = new TimeSpan(0, 0, 0, 5);
            emojiTimer3.Tick += new EventHandler(EmojiTimer_Tick);

            toolTipTimer = new DispatcherTimer();
            toolTipTimer.Interval = new TimeSpan(0, 0, 0, 5);
            toolTipTimer.Tick += new EventHandler(TooltipTimer_Tick);

            shareScreenDelayTimer = new DispatcherTimer();
            shareScreenDelayTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            shareScreenDelayTimer.Tick += new EventHandler(ShareScreenDelayTimer_Tick);

            shareToolAnimateTimer = new DispatcherTimer();
            shareToolAnimateTimer.Interval = new TimeSpan(0, 0, 0, 5);
            shareToolAnimateTimer.Tick += new EventHandler(ShareToolAnimateTimer_Tick);

            postToolList.ItemsSource = postToolItems;
            subjToolList.ItemsSource = subjToolItems;

            this.SizeChanged += DanmakuCurtain_SizeChanged;

            spotlight = new SpotlightShot();
            magnifier = new MagnifyShot();

            // LazyThreadSafetyMode.ExecutionAndPublication makes GetManager run at most once even
            // when several threads read the value together, and every reader gets that one
            // instance.
            this._liveManager = new Lazy<KwaiLiveManager>(new Func<KwaiLiveManager>(this.GetManager), LazyThreadSafetyMode.ExecutionAndPublication);
        }
        /// <summary>
        /// Copies each stroke collected on curPage into sPage; the Contains check skips a stroke
        /// already there, so the same Stroke object is not added twice.
        /// </summary>
        private void CurPage_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            //ink未收集
            if (!sPage.Strokes.Contains(e.Stroke))
            {
                sPage.Strokes.Add(e.Stroke);
            }
            ThisAddIn.log("CurPage_StrokeCollected");
        }
        /// <summary>
        /// Only the "danmu" and "post" types are handled; any other WordleType leaves the click
        /// ignored.
        /// </summary>
        private void Wordlecanvas_OnLeftBtnClick(string txt)
        {
            switch (WVM.WordleType)
            {
                case "danmu":
                    DanmuWordleLeftBtnClick(txt);
                    break;
                case "post":
                    PostWordleLeftBtnClick(txt);
                    break;
            }
        }
        /// <summary>
        /// Hover is acted on only while wordleGrid is visible, so the tip is not updated behind a
        /// hidden cloud.
        /// </summary>
        private void Wordlecanvas_OnMouseOver(string txt)
        {
            if (wordleGrid.Visibility == Visibility.Visible)
            {
                switch(WVM.WordleType)
                {
                    case "danmu":
                        DanmuWordleMouseover(txt);break;
                    case "post":
                        PostWordleMouseover(txt);break;
                }            
            }                        
        }
        /// <summary>
        /// Clears the tip on leaving a word, again only while the cloud is visible.
        /// </summary>
        private void Wordlecanvas_OnMouseLeave()
        {
            if (wordleGrid.Visibility == Visibility.Visible)
            {
                WVM.WordTip = ""; 
            }
        }
        /// <summary>
        /// Raised when the canvas finishes its data; it hides the toast message.
        /// </summary>
        private void Wordlecanvas_OnDataComplete()
        {
            HideToastMessage();
        }
        /// <summary>
        /// With refresh true it shows a loading indicator with a 5 second span and requests the
        /// list for the clicked word; with refresh false it rebinds to whatever WordleList already
        /// holds.
        /// </summary>
        private void DanmuWordleLeftBtnClick(string txt, bool refresh = true)
        {
            WVM.DWord = txt;
            if (refresh)
            {
                ShowCenterLoading(TimeSpan.FromSeconds(5));
                ThisAddIn.ActiveLesson.DM.GetDWList(WVM.DWord);
            }
            // Rebinding happens in both cases, so the list control points at the current
            // WordleList before a refreshed one arrives; DM_WordleAdded later updates the counts.
            danmuList.ItemsSource = ThisAddIn.ActiveLesson.DM.WordleList;            
            CurList = danmuList;
            // The first item is selected only when nothing is selected yet, so an existing
            // selection survives; an empty list keeps SelectedIndex at -1.
            if (danmuList.Items.Count > 0 && danmuList.SelectedIndex < 0)
            {
                danmuList.SelectedIndex = 0;
            }

            // The cloud is hidden and the list grid shown and recorded in VisibleElement before
            // NTWinActivate(true) is called.
            wordleGrid.Visibility = Visibility.Hidden;
            danmuListGrid.Visibility = Visibility.Visible;
            VisibleElement = danmuListGrid;
            ThisAddIn.NTWinActivate(true);
        }
        /// <summary>
        /// Builds the hover tip from the word and its count, e.g. if GetWorldeCount returns 4,
        /// wordsmentioned is formatted with the word and 4.
        /// </summary>
        private void DanmuWordleMouseover(string txt)
        {
            WVM.DWord = txt;
            WVM.NCount = ThisAddIn.ActiveLesson.DM.GetWorldeCount(txt);
            WVM.WordTip = String.Format(RainData.Properties.Resources.wordsmentioned, WVM.DWord, WVM.NCount);            
        }
        /// <summary>
        /// Same flow as DanmuWordleLeftBtnClick, but with the post word list and postList.
        /// </summary>
        private void PostWordleLeftBtnClick(string txt, bool refresh = true)
        {
            WVM.DWord = txt;
            if (refresh)
            {
                ShowCenterLoading(TimeSpan.FromSeconds(5));
                ThisAddIn.ActiveLesson.PM.GetPWordleList(WVM.DWord);
            }
            postList.ItemsSource = ThisAddIn.ActiveLesson.PM.WordleList;            
            CurList = postList;
            if (postList.Items.Count > 0 && postList.SelectedIndex < 0)
            {
                postList.SelectedIndex = 0;
            }
            wordleGrid.Visibility = Visibility.Hidden;
            postListGrid.Visibility = Visibility.Visible;
            VisibleElement = postListGrid;
            ThisAddIn.NTWinActivate(true);
        }
        private void PostWordleMouseover(string txt)
        {
            WVM.DWord = txt;
            WVM.NCount = ThisAddIn.ActiveLesson.PM.GetWorldeCount(txt);
            WVM.WordTip = String.Format(RainData.Properties.Resources.wordsmentioned, WVM.DWord, WVM.NCount);
        }
        /// <summary>
        /// Reads the X scale of the device transform, e.g. 1.5 at 144 DPI (150% scaling); with no
        /// source or composition target dpiScale keeps its last value.
        /// </summary>
        private void ResetDPIScale()
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null && source.CompositionTarget != null)
            {
                dpiScale = source.CompositionTarget.TransformToDevice.M11;
            }
        }

        /// <summary>
        /// DPI is refreshed first, then each cached bitmap is checked against the new size.
        /// </summary>
        private void DanmakuCurtain_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            ResetDPIScale();

            for (int i = 0; i < bitmapDict.Count; i++)
            { 
                // Entries are read by position with ElementAt; assigning an existing key through
                // the indexer only replaces its value, so Count and the loop bounds stay the same.
                int key = bitmapDict.ElementAt(i).Key;
                System.Drawing.Bitmap value = bitmapDict.ElementAt(i).Value;
                // E.g. a 1280x720 bitmap with the control at 1280.4x720 is kept, both differences
                // being at most 1, while at 1366x768 it is redrawn; the int casts drop any
                // fraction of the size.
                if (Math.Abs(this.ActualWidth - value.Width) > 1.0 ||
                    Math.Abs(this.ActualHeight - value.Height) > 1.0)
                { 
                    bitmapDict[key] = ImageUtils.DrawImageS(value, (int)this.ActualWidth, (int)this.ActualHeight);
                }
            }
        }

        /// <summary>
        /// With no active lesson nothing is hooked. Each handler is removed before it is added, so
        /// calling this again for the same lesson still leaves one subscription per event.
        /// </summary>
        public void AddManagerEHandler()
        { 
            if (ThisAddIn.ActiveLesson != null) 
            {
                ThisAddIn.ActiveLesson.PM.VideoDownloadCompleted -= PM_VideoDownloadCompleted;
                ThisAddIn.ActiveLesson.PM.VideoDownloadCompleted += PM_VideoDownloadCompleted;

                ThisAddIn.ActiveLesson.PM.DataLoading -= PM_DataLoading;
                ThisAddIn.ActiveLesson.PM.DataLoading += PM_DataLoading;

                ThisAddIn.ActiveLesson.PM.PostAdded -= PM_PostAdded;
                ThisAddIn.ActiveLesson.PM.PostAdded += PM_PostAdded;

                ThisAddIn.ActiveLesson.PM.ShowProfileChanged -= PM_ShowProfileChanged;
                ThisAddIn.ActiveLesson.PM.ShowProfileChanged += PM_ShowProfileChanged;

                ThisAddIn.ActiveLesson.PM.HasAnyTextChanged -= PM_HasAnyTextChanged;
                ThisAddIn.ActiveLesson.PM.HasAnyTextChanged += PM_HasAnyTextChanged;

                ThisAddIn.ActiveLesson.PM.WordleAdded -= PM_WordleAdded;
                ThisAddIn.ActiveLesson.PM.WordleAdded += PM_WordleAdded;

                // DataLoading from both sources goes to the same PM_DataLoading handler.
                ThisAddIn.ActiveLesson.DM.DataLoading -= PM_DataLoading;
                ThisAddIn.ActiveLesson.DM.DataLoading += PM_DataLoading;

                ThisAddIn.ActiveLesson.DM.WordleAdded -= DM_WordleAdded;
                ThisAddIn.ActiveLesson.DM.WordleAdded += DM_WordleAdded;
            }

        }

        /// <summary>
        /// Dispatcher.Invoke runs the body on the UI thread and blocks the raising thread until it
        /// finishes, so the event can be raised from a worker thread; the count shown is read from
        /// WordleList.Count.
        /// </summary>
        private void PM_WordleAdded(int value)
        {
            this.Dispatcher.Invoke(new Action(() => {
                WVM.NCount = ThisAddIn.ActiveLesson.PM.WordleList.Count;
                // WVM's tip gets wordsmappend appended, while CWVM copies WVM's type, word and
                // count and gets the plain tip; e.g. 12 entries puts 12 in both tips.
                WVM.WordTip = String.Format(RainData.Properties.Resources.wordsmentioned, WVM.DWord, WVM.NCount) + RainData.Properties.Resources.wordsmappend;
                CWVM.WordleType = WVM.WordleType;
                CWVM.DWord = WVM.DWord;
                CWVM.NCount = WVM.NCount;
                CWVM.WordTip = String.Format(RainData.Properties.Resources.wordsmentioned, WVM.DWord, WVM.NCount);
                HideToastMessage();
                ThisAddIn.NTWinActivate(true);
                // The first post is selected only if none is selected yet.
                if (postList.Items.Count > 0 && postList.SelectedIndex < 0)
                {
                    postList.SelectedIndex = 0;
                }
            }));            
        }
        private void DM_WordleAdded(int value)
        {
            // Same as PM_WordleAdded but counts the danmu WordleList and selects in danmuList.
            this.Dispatcher.Invoke(new Action(() => {
                WVM.NCount = ThisAddIn.ActiveLesson.DM.WordleList.Count;
                WVM.WordTip = String.Format(RainData.Properties.Resources.wordsmentioned, WVM.DWord, WVM.NCount) + RainData.Properties.Resources.wordsmappend;
                CWVM.WordleType = WVM.WordleType;
                CWVM.DWord = WVM.DWord;
                CWVM.NCount = WVM.NCount;
                CWVM.WordTip = String.Format(RainData.Properties.Resources.wordsmentioned, WVM.DWord, WVM.NCount);
                HideToastMessage();
                ThisAddIn.NTWinActivate(true);
                if (danmuList.Items.Count > 0 && danmuList.SelectedIndex < 0)
                {
                    danmuList.SelectedIndex = 0;
                }
            }));
        }

        /// <summary>
        /// Marshals to the UI thread, selects the post with the given id and falls back to the
        /// first post when GetSelectedIndex returns a negative index, then shows that post,
        /// refreshes the tools and focuses the tool list.
        /// </summary>
        private void PM_PostAdded(int postid)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // An empty PostList leaves the selection alone and sends nothing.
                if (ThisAddIn.ActiveLesson.PM.PostList.Count > 0)
                {
                    int index = ThisAddIn.ActiveLesson.PM.GetSelectedIndex(postid);
                    if (index >= 0)
                    {
                        postList.SelectedIndex = index;
                    }
                    else
                    {
                        postList.SelectedIndex = 0;
                    }
                    SetPostItem(postList.SelectedItem as PostInfo);
                    SetPostTools();

                    postToolList.Focus();

                    //热点内容展示在学生端
                    ThisAddIn.RainMessager.Send(new { action = "postshown", lessonid = ThisAddIn.ActiveLesson.ID, postid = ThisAddIn.ActiveLesson.PM.PostList[postList.SelectedIndex].ID, msgid = RainClassroom.RainProtocol.NewMsgID() });
                }
            }));
        }
    }
}
