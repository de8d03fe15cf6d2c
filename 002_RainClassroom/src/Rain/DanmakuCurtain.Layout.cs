/*
 * Creates the element objects of the DanmakuCurtain user control and attaches the control's event
 * handlers to them, all in one pass through InitializeLayout. Elements kept in the internal fields
 * are grouped by feature: whiteboard, QR code, meeting, toolbox, charts, papers and problems, roll
 * call, posts, subjective replies, danmaku, word cloud, menu, and send confirmation and toasts.
 * Buttons that need only a click handler and are not stored are locals built by small factory
 * helpers, which return a new button or image with its handlers already attached. Every field is
 * null until InitializeLayout has run, so it must run before any member of the class reads them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Rain
{
    public partial class DanmakuCurtain : System.Windows.Controls.UserControl, IWin
    {
        #region 界面元素
        /// <summary>
        /// Set to this as the first step of InitializeLayout. Like every field in this region it
        /// holds null until that method has run.
        /// </summary>
        internal DanmakuCurtain UC;
        internal Grid container;
        /// <summary>
        /// Takes the left-button press, any mouse move and the left-button release through three
        /// separate handlers. boardGrid, boardContainer, selectwndGrid and rollcall are wired with
        /// the same down/move/up pattern. Because MouseMove is not limited to the left button, a
        /// move handler is called whether or not a press is in progress.
        /// </summary>
        internal Canvas mCanvas;
        internal Viewbox countingViewbox;
        internal StackPanel countingPanel;
        internal Label timeLabel;
        internal Viewbox sendViewbox;
        /// <summary>
        /// Wired to Click, Checked and Unchecked. On a user click a WPF ToggleButton flips
        /// IsChecked first and raises Click afterwards. For example, an unchecked button runs
        /// SendProblem_Checked and then sendBtn_Click. Setting IsChecked in code raises only
        /// Checked or Unchecked, never Click.
        /// </summary>
        internal ToggleButton sendBtn;
        internal Canvas moocCanvas;

        // 白板
        internal Grid boardGrid;
        internal Grid boardViewGrid;
        internal Grid boardContainer;
        internal Image boardImage;
        /// <summary>
        /// Ink surface of the large whiteboard view. sPage is a second, separate InkCanvas instance
        /// that InitializeLayout creates for the small view.
        /// </summary>
        internal InkCanvas curPage;
        internal DetailScope scope;
        internal StackPanel whiteboardpanel;
        /// <summary>
        /// Its Closed event goes to PenPopup_Closed. WPF raises Closed however the popup closes,
        /// for example when IsOpen is set to false, or on an outside click when StaysOpen is false.
        /// </summary>
        internal Popup penPopup;
        internal Grid pop;
        internal Border lineBorder;
        internal Border border;
        internal ListBox rects;
        internal Border fillBorder;
        /// <summary>
        /// The eraser counterpart of penPopup, with its own grid, borders and width slider. Its
        /// Closed event goes to ErasePopup_Closed.
        /// </summary>
        internal Popup erasePopup;
        internal Grid epop;
        internal Border elineBorder;
        internal Border eborder;
        internal Border efillBorder;
        /// <summary>
        /// Created without any handler; boardStatusLabel is the label created next to it.
        /// </summary>
        internal Popup statusPopup;
        internal Label boardStatusLabel;
        internal StackPanel boardtoolpanel;
        internal Button penBtn;
        internal Button eraseBtn;
        /// <summary>
        /// Besides Click, this button gets PreviewMouseLeftButtonDown and PreviewMouseLeftButtonUp
        /// handlers. Preview events tunnel from the root down to the button before its own mouse
        /// handling runs. With the default Release click mode, both preview handlers run before
        /// Click is raised on release.
        /// </summary>
        internal Button clearBtn;
        internal Label pageNLabel;
        internal Viewbox boardVb;
        internal Grid sWBGrid;
        internal Image sImage;
        internal InkCanvas sPage;
        internal Grid boardLoadingGrid;
        /// <summary>
        /// Its OnClose event uses the control's own ShowBeginLoading.CloseEventHander delegate type
        /// instead of a framework handler type.
        /// </summary>
        internal ShowBeginLoading boardLoading;

        // 二维码
        internal Grid QRCodePanel;
        internal Button showqrcodeBtn;
        internal Border inner;
        internal Image qrImage;
        internal StackPanel inviteCodePanel;
        internal Label inviteLabel;
        internal TextBlock codeTxt;
        internal Grid emojiGrid;
        internal ListBox emojiList;
        internal Grid checkGrid;
        internal ListBox MemberList;

        // 会议
        internal Grid meetingGrid;
        internal Border shareToolBox;
        /// <summary>
        /// One of four TextButton fields built by NewTextButton, each with a separate Interact
        /// handler for mute, camera, screen sharing and silencing everyone.
        /// </summary>
        internal TextButton meetingMuteBtn;
        internal TextButton meetingCameraBtn;
        internal TextButton meetingShareBtn;
        internal TextButton meetingsilenceBtn;
        internal Border shareMini;
        internal Grid iconsGrid;
        internal ListBox iconList;
        internal Grid selectwndGrid;
        internal Border selctWndPanel;
        /// <summary>
        /// Receives PreviewMouseWheel, which tunnels and so reaches this scroll viewer before any
        /// descendant element sees the wheel event.
        /// </summary>
        internal ScrollViewer sharelistScrollViewer;
        internal ListBox screenList;
        internal ListBox appList;
        internal CheckBox mixAudioCheckbox;
        internal Button shareBtn;
        /// <summary>
        /// Uses the fully qualified type name Rain.Controls.LoadingControl.LoadingAnimation, as do
        /// colChartLoading and selectwndloading's other counterpart in the charts region.
        /// </summary>
        internal Rain.Controls.LoadingControl.LoadingAnimation selectwndloading;
        /// <summary>
        /// Wired to a click handler, IsVisibleChanged, MouseEnter and MouseLeave, so hovering and
        /// visibility changes reach their handlers separately from the click. appRightPopup and
        /// appLeftPopup, created right after it, get no handlers here.
        /// </summary>
        internal Button appBtn;
        internal Popup appRightPopup;
        internal Popup appLeftPopup;
        internal Grid R3Grid;
        internal Border R3Border;
        internal Border laserBorder;

        // 工具箱
        internal Border boxPanel;
        internal Button endliveBtn;
        internal Button endmeetingBtn;
        internal ListBox boxList;
        /// <summary>
        /// Like blivePanel, livePanel and meetingPanel, this panel sends its left-button press to
        /// RevokeCanvasMouseDown and has a back button wired to BackBoxOpen_Click.
        /// </summary>
        internal Border danmuPanel;
        internal Button danmuSwitchBtn;
        internal Border blivePanel;
        internal Border livePanel;
        internal Button muteBtn;
        internal Button minlivebtn;
        internal Button switchbtn;
        internal Button settingbtn;
        internal Button notifybtn;
        internal Border meetingPanel;
        internal Button meetingsettingbtn;
        internal Button meetingnotifybtn;

        // 图表
        internal Grid columnChartGrid;
        internal Viewbox cdViewbox;
        internal StackPanel countDownPanel;
        internal Button showAnsBtn;
        internal Button sendColBtn;
        internal Viewbox colVB;
        internal ColumnControl colChart;
        internal Rain.Controls.LoadingControl.LoadingAnimation colChartLoading;
        internal StackPanel ccpanel;
        internal Button colScaleBtn;
        internal Grid pieChartGrid;
        /// <summary>
        /// A second ColumnControl instance, separate from colChart, held in the pie-chart section
        /// next to pieChart.
        /// </summary>
        internal ColumnControl colpieChart;
        internal Viewbox collectViewbox;
        internal StackPanel collectPanel;
        internal Label stopWatchLabel;
        internal Button collectBtn;
        internal Viewbox statusViewbox;
        internal StackPanel statusPanel;
        internal Button sendPieBtn;
        internal Grid quizResSucGrid;
        internal Rain.PieControls.PieChart pieChart;
        internal StackPanel zCountPanel;
        internal StackPanel noResPanel;
        internal Grid quizResFailedGrid;
        internal Grid dataLoadPanel;
        internal StackPanel piecpanel;
        internal Button pieScaleBtn;

        // 试卷与题目
        internal Grid paperGrid;
        internal ListBox paperList;
        internal StackPanel paperNaviPanel;
        internal Grid nopaperGrid;
        internal StackPanel rootEmpty;
        internal Button pqBackBtn;
        internal StackPanel folderEmpty;
        internal Button pqBackListBtn;
        internal StackPanel paperpanel;
        internal Grid problemGrid;
        internal Label optionTitleLable;
        internal StackPanel probpanel;
        /// <summary>
        /// timerList and groupList each get their own previous and next buttons. Those buttons
        /// reuse Previous_Click and Next_Click, the same handlers as the paper, danmaku, post,
        /// reply and menu lists.
        /// </summary>
        internal ListBox timerList;
        internal ListBox groupList;
        internal Button timePreBtn;
        internal Button timeNextBtn;
        internal Button groupPreBtn;
        internal Button groupNextBtn;
        internal Grid explainGrid;
        internal Button sendRemarkBtn;
        internal Border explainBorder;
        internal StackPanel explainPanel;
        internal StackPanel explainpanel;

        // 点名
        internal Grid callGrid;
        internal Viewbox rollcallVb;
        internal Grid rollcall;
        internal Grid fGrid;
        internal Grid sGrid;
        internal StackPanel sbar;
        internal Grid ReadyPanel;
        internal Button ReadyBtn;
        internal Label countLabel;
        internal Grid nameGrid;
        internal ListBox nameList2;
        internal Grid NotReadyPanel;
        internal Button BackBtn;
        internal Grid RollingGrid;
        internal TextBlock tip;
        internal Viewbox theVb;
        internal Viewbox cardVb;
        internal Border cardB;
        internal Image iconImg;
        internal TextBlock nameBlk;
        internal TextBlock idBlk;
        /// <summary>
        /// A ToggleButton wired only to Click. Its checked state therefore flips on each click
        /// without any Checked or Unchecked handler being attached here.
        /// </summary>
        internal ToggleButton rollBtn;
        internal Grid calledGrid;
        internal ListBox nameList;
        internal Grid RCTipGrid;
        internal StackPanel callpanel;
        internal Button callNarrowBtn;

        // 投稿
        internal Grid postGrid;
        internal Grid postItemGrid;
        internal Viewbox postTxtVb;
        internal TextBlock postTb;
        internal Grid videoGrid;
        /// <summary>
        /// Wired for click-to-play, hover, open, end and failure. MediaOpened, MediaEnded and
        /// MediaFailed each go to their own Post handler, so a media source that fails to load
        /// reaches PostMediaFailed instead of PostMediaOpened.
        /// </summary>
        internal MediaElement postME;
        internal Image videoThumb;
        internal Grid MCGrid;
        internal Image MCimage;
        internal Label curPosLabel;
        /// <summary>
        /// Thumb drag events and MouseLeftButtonUp are attached in InitializeLayout. Dragging the
        /// thumb and clicking the track therefore reach different handlers.
        /// </summary>
        internal Slider timelineSlider;
        internal StackPanel posttagUpGrid;
        internal StackPanel posttagUpAnoGrid;
        internal ListBox postToolList;
        internal StackPanel ppanel;

        // 主观题回复
        internal Grid subjQuesReplyGrid;
        internal Grid replyGrid;
        internal Viewbox subjTxtVb;
        internal TextBlock subjTb;
        internal StackPanel tagUpGrid;
        internal StackPanel tagAnoUpGrid;
        internal ListBox subjToolList;
        internal StackPanel srpanel;

        // 弹幕
        internal Grid danmuGrid;
        internal Grid danmuCGrid;
        internal TextBlock danmuTb;
        internal Button senddanmuBtn;
        internal StackPanel danmupanel;
        internal Grid slidesGrid;
        internal Grid sideGird;
        /// <summary>
        /// A ScaleTransform held in a field. A newly created ScaleTransform has ScaleX and ScaleY
        /// equal to 1, which leaves the target unscaled until code changes them.
        /// </summary>
        internal ScaleTransform slideScaleTransform;
        internal ListBox slideList;
        internal Grid danmuListGrid;
        internal Button senddanmuListBtn;
        internal Button danmuWordleBtn;
        internal ListBox danmuList;
        internal StackPanel danmuNaviPanel;
        internal Label noDanmuLabel;
        internal Button dBackBtn;
        internal StackPanel danmulistpanel;

        // 投稿列表与回复列表
        internal Grid postListGrid;
        internal Button postWordleBtn;
        internal ListBox postList;
        internal Button postPreBtn;
        internal Button postNextBtn;
        internal Button pBackBtn;
        internal StackPanel postpanel;
        internal Grid subjReListGrid;
        internal StackPanel srlistpanel;
        internal ListBox subjReList;
        internal Button replyPreBtn;
        internal Button replyNextBtn;

        // 词云
        internal Grid wordleGrid;
        internal WordleCanvas wordlecanvas;
        internal Button wordleSendBtn;
        internal StackPanel wordlepanel;

        // 菜单
        internal Grid menuGrid;
        internal StackPanel menupanel;
        internal ListBox menuList;
        internal Button menuPreBtn;
        internal Button menuNextBtn;

        // 发送确认与提示
        internal Grid sendToastGrid;
        internal TextBlock toastTbTop;
        internal TextBlock toastTb;
        internal TextBlock toastTbBot;
        internal Grid sendCGrid;
        internal StackPanel confirmPanel;
        internal Button sendConfirmBtn;
        internal Button sendCancelBtn;
        internal Button cancelBtn;
        internal Label enLabel;
        internal Label chLabel;
        internal Button gobackBtn;
        internal Grid tipGrid;
        internal Viewbox barTipView;
        internal StackPanel barTipPanel;
        internal Canvas curtain;
        internal Grid msgGrid;
        internal Border ksloading;
        /// <summary>
        /// Created without an ImageSource. Until one is set, the brush has no image to paint.
        /// </summary>
        internal ImageBrush liveloadingKS;
        #endregion

        #region 界面事件
        /// <summary>
        /// Returns a new Button whose Click is already wired to the given handler. Most buttons in
        /// InitializeLayout come from here. A handler passed for several buttons is called for each
        /// of them, with the clicked button as sender.
        /// </summary>
        private static Button NewButton(RoutedEventHandler click)
        {
            Button button = new Button();
            button.Click += click;
            return button;
        }

        /// <summary>
        /// The cast selects the Click event declared on ButtonBase. The handler therefore attaches
        /// to the framework routed click event even if ImageButtonW declares a member of the same
        /// name.
        /// </summary>
        private static ImageButtonW NewImageButton(RoutedEventHandler click)
        {
            ImageButtonW button = new ImageButtonW();
            ((ButtonBase)button).Click += click;
            return button;
        }

        /// <summary>
        /// Same pattern as NewImageButton for TextButton: the ButtonBase cast picks the framework
        /// Click event.
        /// </summary>
        private static TextButton NewTextButton(RoutedEventHandler click)
        {
            TextButton button = new TextButton();
            ((ButtonBase)button).Click += click;
            return button;
        }

        /// <summary>
        /// Returns an Image with press, move and release handlers, the three events a drag needs.
        /// postImage and replyImage both pass the same Image_MouseDown, Image_MouseMove and
        /// Image_MouseUp trio, so those handlers serve both images.
        /// </summary>
        private static Image NewDraggableImage(MouseButtonEventHandler down, MouseEventHandler move, MouseButtonEventHandler up)
        {
            Image image = new Image();
            image.MouseDown += down;
            image.MouseMove += move;
            image.MouseUp += up;
            return image;
        }

        /// <summary>
        /// Each call creates fresh elements and overwrites every field. If it ran a second time,
        /// the earlier elements would keep their handlers but would no longer be reachable through
        /// the fields. Handlers are bound as instance method groups, so each delegate refers back
        /// to this control.
        /// </summary>
        private void InitializeLayout()
        {
            UC = this;
            container = new Grid();
            mCanvas = new Canvas();
            // Only the left button starts and ends a drag here, but MouseMove fires for plain
            // hovering as well.
            mCanvas.MouseLeftButtonDown += Canvas_MouseDown;
            mCanvas.MouseMove += Canvas_MouseMove;
            mCanvas.MouseLeftButtonUp += Canvas_MouseUp;
            countingViewbox = new Viewbox();
            countingPanel = new StackPanel();
            timeLabel = new Label();
            sendViewbox = new Viewbox();
            // Visibility changes of sendViewbox, including those caused by an ancestor, reach
            // ProblemCanvas_VisibleChanged.
            sendViewbox.IsVisibleChanged += ProblemCanvas_VisibleChanged;
            sendBtn = new ToggleButton();
            sendBtn.Click += sendBtn_Click;
            sendBtn.Checked += SendProblem_Checked;
            sendBtn.Unchecked += SendProblem_Unchecked;
            moocCanvas = new Canvas();

            // 白板
            boardGrid = new Grid();
            // boardGrid and the boardContainer inside the same whiteboard region each get their
            // own down/move/up handler set.
            boardGrid.MouseLeftButtonDown += BoardGrid_MouseDown;
            boardGrid.MouseMove += BoardGrid_MouseMove;
            boardGrid.MouseLeftButtonUp += BoardGrid_MouseUp;
            boardViewGrid = new Grid();
            boardContainer = new Grid();
            boardContainer.MouseLeftButtonDown += WhiteBoard_MouseLButtonDown;
            boardContainer.MouseMove += WhiteBoard_MouseMove;
            boardContainer.MouseLeftButtonUp += WhiteBoard_MouseLButtonUp;
            boardImage = new Image();
            curPage = new InkCanvas();
            scope = new DetailScope();
            whiteboardpanel = new StackPanel();
            // scaleWhiteBoardBtn and scaleBackWhiteBoardBtn switch between the large and small
            // views. closeBoardGridBtn and closeSmallBoardGridBtn both call CloseBoardGrid_Click,
            // so either view closes through the same handler.
            Button scaleWhiteBoardBtn = NewButton(ScaleWhiteBoard_Click);
            Button closeBoardGridBtn = NewButton(CloseBoardGrid_Click);
            penPopup = new Popup();
            penPopup.Closed += PenPopup_Closed;
            pop = new Grid();
            lineBorder = new Border();
            border = new Border();
            Slider penWidthSlider = new Slider();
            // ValueChanged is raised whenever Value changes, both from dragging and from code
            // setting Value, so PenWidthSlider_ValueChanged also runs on programmatic updates.
            penWidthSlider.ValueChanged += PenWidthSlider_ValueChanged;
            rects = new ListBox();
            // SelectionChanged also fires when the selection is cleared, which gives an empty
            // AddedItems collection.
            rects.SelectionChanged += PenColor_SelectionChanged;
            fillBorder = new Border();
            erasePopup = new Popup();
            erasePopup.Closed += ErasePopup_Closed;
            epop = new Grid();
            elineBorder = new Border();
            eborder = new Border();
            Slider eraserWidthSlider = new Slider();
            eraserWidthSlider.ValueChanged += EraserWidthSlider_ValueChanged;
            efillBorder = new Border();
            statusPopup = new Popup();
            boardStatusLabel = new Label();
            boardtoolpanel = new StackPanel();
            penBtn = NewButton(Pen_Click);
            eraseBtn = NewButton(Erase_Click);
            clearBtn = NewButton(Clear_Click);
            // These preview handlers are attached after Click was wired in NewButton. Order of
            // attachment does not matter here, because tunneling preview events run before the
            // bubbling mouse-up that produces Click.
            clearBtn.PreviewMouseLeftButtonUp += ClearBtn_MouseLeftButtonUp;
            clearBtn.PreviewMouseLeftButtonDown += ClearBtn_MouseLeftButtonDown;
            Button inkPagePreviousBtn = NewButton(InkPagePrevious_Click);
            pageNLabel = new Label();
            Button inkPageNextBtn = NewButton(InkPageNext_Click);
            Button newWhitePageBtn = NewButton(NewWhitePage_Click);
            Button sendInkPageBtn = NewButton(SendInkPage_Click);
            boardVb = new Viewbox();
            sWBGrid = new Grid();
            sImage = new Image();
            sPage = new InkCanvas();
            Button scaleBackWhiteBoardBtn = NewButton(ScaleBackWhiteBoard_Click);
            Button closeSmallBoardGridBtn = NewButton(CloseBoardGrid_Click);
            boardLoadingGrid = new Grid();
            boardLoading = new ShowBeginLoading();
            // The handler is wrapped explicitly in the control's delegate type CloseEventHander.
            boardLoading.OnClose += new ShowBeginLoading.CloseEventHander(boardLoading_OnClose);

            // 二维码
            QRCodePanel = new Grid();
            // showqrcodeBtn is kept in a field, while the close button stays local. Both only
            // dispatch to the QRCodePanel scale and close handlers.
            showqrcodeBtn = NewButton(QRCodePanelScale_Click);
            Button qrCodeCloseBtn = NewButton(QRCodePanelClose_Click);
            inner = new Border();
            qrImage = new Image();
            inviteCodePanel = new StackPanel();
            inviteLabel = new Label();
            codeTxt = new TextBlock();
            emojiGrid = new Grid();
            emojiList = new ListBox();
            checkGrid = new Grid();
            MemberList = new ListBox();

            // 会议
            meetingGrid = new Grid();
            shareToolBox = new Border();
            // The expanded tool box and the mini bar have different enter handlers. shareToolBox
            // uses shareToolBox_MouseEnter for entering and AnimateSharetool_MouseLeave for
            // leaving, while shareMini enters through AnimateSharetool_MouseEnter.
            shareToolBox.MouseEnter += shareToolBox_MouseEnter;
            shareToolBox.MouseLeave += AnimateSharetool_MouseLeave;
            meetingMuteBtn = NewTextButton(InteractMute_Click);
            meetingCameraBtn = NewTextButton(InteractEnableCamera_Click);
            meetingShareBtn = NewTextButton(InteractShareScreen_Click);
            meetingsilenceBtn = NewTextButton(InteractSilenceAll_Click);
            Button screenShareEndBtn = NewButton(ScreenShareEnd_Click);
            shareMini = new Border();
            shareMini.MouseEnter += AnimateSharetool_MouseEnter;
            iconsGrid = new Grid();
            iconList = new ListBox();
            selectwndGrid = new Grid();
            // The window-selection grid uses handler names prefixed MeetingGrid for its drag trio,
            // even though it is attached to selectwndGrid and not meetingGrid.
            selectwndGrid.MouseLeftButtonDown += MeetingGrid_MouseLBDown;
            selectwndGrid.MouseMove += MeetingGrid_MouseMove;
            selectwndGrid.MouseLeftButtonUp += MeetingGrid_MouseLBUp;
            selctWndPanel = new Border();
            Button shareCancelTopBtn = NewButton(ShareCancelBtn_Click);
            sharelistScrollViewer = new ScrollViewer();
            // Preview wheel events tunnel from the top of the tree downward, so
            // ShareList_PreviewMouseWheel sees the wheel before any descendant inside this scroll
            // viewer.
            sharelistScrollViewer.PreviewMouseWheel += ShareList_PreviewMouseWheel;
            screenList = new ListBox();
            // screenList and appList have separate SelectionChanged handlers; each receives its
            // own list as sender.
            screenList.SelectionChanged += ScreenList_SelectionChanged;
            appList = new ListBox();
            appList.SelectionChanged += APPList_SelectionChanged;
            mixAudioCheckbox = new CheckBox();
            // A top and a bottom cancel button share ShareCancelBtn_Click, so either one cancels
            // the share selection the same way.
            Button shareCancelBottomBtn = NewButton(ShareCancelBtn_Click);
            shareBtn = NewButton(ShareBtn_Click);
            selectwndloading = new Rain.Controls.LoadingControl.LoadingAnimation();
            appBtn = NewButton(AppBox_Click);
            appBtn.IsVisibleChanged += AppVisibleChanged;
            appBtn.MouseEnter += AppBtnMouseEnter;
            appBtn.MouseLeave += AppBtnMouseLeave;
            appRightPopup = new Popup();
            appLeftPopup = new Popup();
            R3Grid = new Grid();
            R3Border = new Border();
            // laserBtn, magnifyBtn, spotlightBtn and hideLaserBtn are ImageButtonW instances made
            // by NewImageButton, each with its own click handler.
            ImageButtonW laserBtn = NewImageButton(Laser_Click);
            ImageButtonW magnifyBtn = NewImageButton(Magnify_Click);
            ImageButtonW spotlightBtn = NewImageButton(Spotlight_Click);
            // r3CloseBtn and laserCloseBtn share R3Close_Click, so the R3 panel and the laser
            // panel close through one handler.
            Button r3CloseBtn = NewButton(R3Close_Click);
            laserBorder = new Border();
            ImageButtonW hideLaserBtn = NewImageButton(HideLaser_Click);
            Button laserCloseBtn = NewButton(R3Close_Click);

            // 工具箱
            boxPanel = new Border();
            endliveBtn = NewButton(EndLiveBtn_Click);
            endmeetingBtn = NewButton(EndMeetingBtn_Click);
            boxList = new ListBox();
            danmuPanel = new Border();
            // A press on the panel's own background reaches this handler. Presses on child buttons
            // bubble here too, unless the button handles them first; a Button does handle the left
            // press.
            danmuPanel.MouseLeftButtonDown += RevokeCanvasMouseDown;
            Button danmuBackBoxBtn = NewButton(BackBoxOpen_Click);
            danmuSwitchBtn = NewButton(DanmuSwitchBtn_Click);
            Button showDanmuListBtn = NewButton(ShowDanmuList_Click);
            blivePanel = new Border();
            blivePanel.MouseLeftButtonDown += RevokeCanvasMouseDown;
            Button bliveBackBoxBtn = NewButton(BackBoxOpen_Click);
            Button liveBtn = NewButton(LiveBtn_Click);
            Button videoLiveBtn = NewButton(VideoLiveBtn_Click);
            Button externalLinkLiveBtn = NewButton(ExternalLinkLiveBtn_Click);
            livePanel = new Border();
            livePanel.MouseLeftButtonDown += RevokeCanvasMouseDown;
            Button liveBackBoxBtn = NewButton(BackBoxOpen_Click);
            muteBtn = NewButton(LiveMuteBtn_Click);
            minlivebtn = NewButton(MinLiveBtn_Click);
            switchbtn = NewButton(SwitchBtn_Click);
            settingbtn = NewButton(SettingBtn_Click);
            notifybtn = NewButton(NotifyBtn_Click);
            meetingPanel = new Border();
            meetingPanel.MouseLeftButtonDown += RevokeCanvasMouseDown;
            Button meetingBackBoxBtn = NewButton(BackBoxOpen_Click);
            meetingsettingbtn = NewButton(MeetingSettingBtn_Click);
            meetingnotifybtn = NewButton(MeetingNotifyBtn_Click);

            // 柱状图
            columnChartGrid = new Grid();
            // Visibility of this grid reaches the shared GridVisibleChanged handler, together with
            // those of the pie chart, paper, problem, explain, call, post, reply, danmaku, slides,
            // lists, word cloud and menu grids.
            columnChartGrid.IsVisibleChanged += GridVisibleChanged;
            cdViewbox = new Viewbox();
            countDownPanel = new StackPanel();
            showAnsBtn = NewButton(ShowAnswer_Click);
            // sendColBtn, sendPieBtn, senddanmuBtn and senddanmuListBtn all dispatch to
            // SendScreenShot_Click, which receives the clicked button as sender.
            sendColBtn = NewButton(SendScreenShot_Click);
            colVB = new Viewbox();
            colChart = new ColumnControl();
            colChartLoading = new Rain.Controls.LoadingControl.LoadingAnimation();
            ccpanel = new StackPanel();
            colScaleBtn = NewButton(ScaleColumnChart_Click);
            // Closing the column chart and closing the pie chart go to separate handlers.
            Button closeColumnChartBtn = NewButton(closeColumnChart_Click);

            // 饼图
            pieChartGrid = new Grid();
            pieChartGrid.IsVisibleChanged += GridVisibleChanged;
            colpieChart = new ColumnControl();
            collectViewbox = new Viewbox();
            collectPanel = new StackPanel();
            stopWatchLabel = new Label();
            collectBtn = NewButton(CollectPaper_Click);
            statusViewbox = new Viewbox();
            statusPanel = new StackPanel();
            // Shares SendScreenShot_Click with the column chart's send button.
            sendPieBtn = NewButton(SendScreenShot_Click);
            quizResSucGrid = new Grid();
            pieChart = new Rain.PieControls.PieChart();
            zCountPanel = new StackPanel();
            noResPanel = new StackPanel();
            quizResFailedGrid = new Grid();
            dataLoadPanel = new Grid();
            piecpanel = new StackPanel();
            pieScaleBtn = NewButton(ScalePieChart_Click);
            Button closePieChartBtn = NewButton(closePieChart_Click);

            // 试卷
            paperGrid = new Grid();
            paperGrid.IsVisibleChanged += GridVisibleChanged;
            paperList = new ListBox();
            paperNaviPanel = new StackPanel();
            // paperPreBtn and paperNextBtn join Previous_Click and Next_Click, the handlers shared
            // by seven list navigations.
            Button paperPreBtn = NewButton(Previous_Click);
            Button paperNextBtn = NewButton(Next_Click);
            nopaperGrid = new Grid();
            rootEmpty = new StackPanel();
            // Back_Click is shared by seven back buttons across the paper, post, reply, danmaku
            // and list sections.
            pqBackBtn = NewButton(Back_Click);
            folderEmpty = new StackPanel();
            pqBackListBtn = NewButton(BackPaperList_Click);
            paperpanel = new StackPanel();
            Button paperBackBtn = NewButton(Back_Click);
            Button closePaperlistBtn = NewButton(closePaperlistBtn_Click);

            // 题目
            problemGrid = new Grid();
            problemGrid.IsVisibleChanged += GridVisibleChanged;
            optionTitleLable = new Label();
            probpanel = new StackPanel();
            // HideParent serves this problem panel and the danmaku list, post list, reply list and
            // menu panels. The slides panel uses HideParentWithAnimation instead.
            Button problemHideBtn = NewButton(HideParent);
            timerList = new ListBox();
            groupList = new ListBox();
            timePreBtn = NewButton(Previous_Click);
            timeNextBtn = NewButton(Next_Click);
            groupPreBtn = NewButton(Previous_Click);
            groupNextBtn = NewButton(Next_Click);
            explainGrid = new Grid();
            explainGrid.IsVisibleChanged += GridVisibleChanged;
            sendRemarkBtn = NewButton(SendProblemRemark_Click);
            explainBorder = new Border();
            explainPanel = new StackPanel();
            explainpanel = new StackPanel();
            Button closeExplainBtn = NewButton(closeExplain_Click);

            // 点名
            callGrid = new Grid();
            // callGrid's visibility goes to GridVisibleChanged, while the rollcall grid inside it
            // gets its own drag handlers.
            callGrid.IsVisibleChanged += GridVisibleChanged;
            rollcallVb = new Viewbox();
            rollcall = new Grid();
            rollcall.MouseLeftButtonDown += Rollcall_MouseLButtonDown;
            rollcall.MouseMove += Rollcall_MouseMove;
            rollcall.MouseLeftButtonUp += Rollcall_MouseLButtonUp;
            fGrid = new Grid();
            sGrid = new Grid();
            sbar = new StackPanel();
            // scaleBackRollCallBtn and callNarrowBtn switch between roll-call sizes.
            // smallCallCloseBtn, BackBtn and callCloseBtn all call CallPanelClose.
            Button scaleBackRollCallBtn = NewButton(ScaleBackRollCall_Click);
            Button smallCallCloseBtn = NewButton(CallPanelClose);
            ReadyPanel = new Grid();
            ReadyBtn = NewButton(ShowStartRolling_Click);
            countLabel = new Label();
            nameGrid = new Grid();
            nameList2 = new ListBox();
            NotReadyPanel = new Grid();
            BackBtn = NewButton(CallPanelClose);
            RollingGrid = new Grid();
            tip = new TextBlock();
            theVb = new Viewbox();
            cardVb = new Viewbox();
            cardB = new Border();
            iconImg = new Image();
            nameBlk = new TextBlock();
            idBlk = new TextBlock();
            rollBtn = new ToggleButton();
            // Click on this ToggleButton is raised after IsChecked has already flipped, so
            // StartRolling_Click sees the new state.
            rollBtn.Click += StartRolling_Click;
            calledGrid = new Grid();
            nameList = new ListBox();
            RCTipGrid = new Grid();
            callpanel = new StackPanel();
            callNarrowBtn = NewButton(ScaleRollCall_Click);
            Button callCloseBtn = NewButton(CallPanelClose);

            // 投稿
            postGrid = new Grid();
            postGrid.IsVisibleChanged += GridVisibleChanged;
            postItemGrid = new Grid();
            // postImage and replyImage are the only images that are drag-wired, and they share one
            // handler trio.
            Image postImage = NewDraggableImage(Image_MouseDown, Image_MouseMove, Image_MouseUp);
            postTxtVb = new Viewbox();
            // SizeChanged fires after layout gives the viewbox a new size, including its first
            // measured size.
            postTxtVb.SizeChanged += PostVb_SizeChanged;
            postTb = new TextBlock();
            // postTb and subjTb share the Text_MouseDown, Text_MouseMove and Text_MouseUp
            // handlers, so these handlers act on whichever text block is the sender.
            postTb.MouseDown += Text_MouseDown;
            postTb.MouseMove += Text_MouseMove;
            postTb.MouseUp += Text_MouseUp;
            videoGrid = new Grid();
            postME = new MediaElement();
            // The media element, the control grid and its image all route a press to
            // PlayPause_Click. If one of them lies inside another in the tree, the bubbling
            // MouseDown reaches the handler once for each element it passes.
            postME.MouseDown += PlayPause_Click;
            postME.MouseMove += Media_MouseMove;
            postME.MouseLeave += Media_MouseLeave;
            // MediaOpened fires once the source has loaded, and NaturalDuration is available from
            // that point.
            postME.MediaOpened += PostMediaOpened;
            postME.MediaEnded += PostMediaEnded;
            postME.MediaFailed += PostMediaFailed;
            videoThumb = new Image();
            MCGrid = new Grid();
            MCGrid.MouseDown += PlayPause_Click;
            MCimage = new Image();
            MCimage.MouseDown += PlayPause_Click;
            curPosLabel = new Label();
            timelineSlider = new Slider();
            // Slider does not expose the thumb drag events as CLR events. AddHandler with the
            // Thumb routed events catches them as they bubble up from the thumb inside the
            // slider's template.
            timelineSlider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(ThumbDragStarted));
            timelineSlider.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(ThumbDragDelta));
            timelineSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(ThumbDragCompleted));
            // Added with +=, so this handler is not called for a MouseLeftButtonUp that an inner
            // part of the slider has already marked handled.
            timelineSlider.MouseLeftButtonUp += TimelineSlider_LBtnUp;
            posttagUpGrid = new StackPanel();
            posttagUpAnoGrid = new StackPanel();
            postToolList = new ListBox();
            ppanel = new StackPanel();
            Button postBackBtn = NewButton(Back_Click);
            Button closePostBtn = NewButton(closePostBtn_Click);

            // 主观题回复
            subjQuesReplyGrid = new Grid();
            subjQuesReplyGrid.IsVisibleChanged += GridVisibleChanged;
            replyGrid = new Grid();
            // Same image drag trio as postImage, so the handlers must find the dragged image
            // through the sender.
            Image replyImage = NewDraggableImage(Image_MouseDown, Image_MouseMove, Image_MouseUp);
            subjTxtVb = new Viewbox();
            subjTxtVb.SizeChanged += SubjVb_SizeChanged;
            subjTb = new TextBlock();
            subjTb.MouseDown += Text_MouseDown;
            subjTb.MouseMove += Text_MouseMove;
            subjTb.MouseUp += Text_MouseUp;
            tagUpGrid = new StackPanel();
            tagAnoUpGrid = new StackPanel();
            subjToolList = new ListBox();
            srpanel = new StackPanel();
            Button replyBackBtn = NewButton(Back_Click);
            Button closeReplyBtn = NewButton(closeReplyBtn_Click);

            // 弹幕
            danmuGrid = new Grid();
            danmuGrid.IsVisibleChanged += GridVisibleChanged;
            danmuCGrid = new Grid();
            danmuTb = new TextBlock();
            // senddanmuBtn shares SendScreenShot_Click with the chart send buttons and
            // senddanmuListBtn.
            senddanmuBtn = NewButton(SendScreenShot_Click);
            danmupanel = new StackPanel();
            Button danmuBackBtn = NewButton(Back_Click);
            Button closeDanmuStillBtn = NewButton(closeDanmuStillBtn_Click);
            slidesGrid = new Grid();
            slidesGrid.IsVisibleChanged += GridVisibleChanged;
            // The only hide button wired to HideParentWithAnimation; the other hide buttons use
            // HideParent.
            Button slidesHideBtn = NewButton(HideParentWithAnimation);
            sideGird = new Grid();
            slideScaleTransform = new ScaleTransform();
            slideList = new ListBox();
            danmuListGrid = new Grid();
            danmuListGrid.IsVisibleChanged += GridVisibleChanged;
            senddanmuListBtn = NewButton(SendScreenShot_Click);
            danmuWordleBtn = NewButton(DanmuWordCloud_Click);
            danmuList = new ListBox();
            danmuNaviPanel = new StackPanel();
            Button danmuPreBtn = NewButton(Previous_Click);
            Button danmuNextBtn = NewButton(Next_Click);
            noDanmuLabel = new Label();
            dBackBtn = NewButton(Back_Click);
            danmulistpanel = new StackPanel();
            // danmuWordleBtn and danmuListWordleBtn both call DanmuWordCloud_Click. postWordleBtn
            // and postListWordleBtn likewise share PostWordCloud_Click.
            Button danmuListWordleBtn = NewButton(DanmuWordCloud_Click);
            Button danmuListHideBtn = NewButton(HideParent);

            // 投稿列表
            postListGrid = new Grid();
            postListGrid.IsVisibleChanged += GridVisibleChanged;
            postWordleBtn = NewButton(PostWordCloud_Click);
            postList = new ListBox();
            postPreBtn = NewButton(Previous_Click);
            postNextBtn = NewButton(Next_Click);
            pBackBtn = NewButton(Back_Click);
            postpanel = new StackPanel();
            Button postListWordleBtn = NewButton(PostWordCloud_Click);
            Button postListHideBtn = NewButton(HideParent);

            // 回复列表
            subjReListGrid = new Grid();
            // The reply list grid takes a plain mouse move in addition to the shared visibility
            // handler.
            subjReListGrid.MouseMove += SubjReplyList_OnMouseMove;
            subjReListGrid.IsVisibleChanged += GridVisibleChanged;
            srlistpanel = new StackPanel();
            Button replyListHideBtn = NewButton(HideParent);
            subjReList = new ListBox();
            replyPreBtn = NewButton(Previous_Click);
            replyNextBtn = NewButton(Next_Click);

            // 词云
            wordleGrid = new Grid();
            wordleGrid.IsVisibleChanged += GridVisibleChanged;
            wordlecanvas = new WordleCanvas();
            // Sending the word cloud has its own handler. Going back and closing use
            // WordleBack_Click and closeWordle_Click instead of the shared Back_Click.
            wordleSendBtn = NewButton(SendWordCloud_Click);
            wordlepanel = new StackPanel();
            Button wordleBackBtn = NewButton(WordleBack_Click);
            Button closeWordleBtn = NewButton(closeWordle_Click);

            // 菜单
            menuGrid = new Grid();
            menuGrid.IsVisibleChanged += GridVisibleChanged;
            menupanel = new StackPanel();
            Button menuHideBtn = NewButton(HideParent);
            menuList = new ListBox();
            menuPreBtn = NewButton(Previous_Click);
            menuNextBtn = NewButton(Next_Click);

            // 发送确认与提示
            sendToastGrid = new Grid();
            toastTbTop = new TextBlock();
            toastTb = new TextBlock();
            toastTbBot = new TextBlock();
            sendCGrid = new Grid();
            confirmPanel = new StackPanel();
            // sendCancelBtn, cancelBtn and gobackBtn all call SendCancel_Click. Only
            // sendConfirmBtn goes to SendConfirm_Click.
            sendConfirmBtn = NewButton(SendConfirm_Click);
            sendCancelBtn = NewButton(SendCancel_Click);
            cancelBtn = NewButton(SendCancel_Click);
            enLabel = new Label();
            chLabel = new Label();
            gobackBtn = NewButton(SendCancel_Click);
            tipGrid = new Grid();
            barTipView = new Viewbox();
            barTipPanel = new StackPanel();
            curtain = new Canvas();
            msgGrid = new Grid();
            ksloading = new Border();
            liveloadingKS = new ImageBrush();
            // hideToastTopBtn and hideToastBottomBtn share HideToastWnd_Click. hideToastOKBtn uses
            // the separate HideToastWndOK_Click, so the OK button is handled apart from the other
            // two.
            Button hideToastTopBtn = NewButton(HideToastWnd_Click);
            Button hideToastOKBtn = NewButton(HideToastWndOK_Click);
            Button hideToastBottomBtn = NewButton(HideToastWnd_Click);
        }
        #endregion
    }
}
