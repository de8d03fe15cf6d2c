/*
 * Acts as the application object of the desktop teaching client: it starts up, keeps the lesson
 * and slide-show state, and routes requests between the server connection, connected add-ins and
 * the NTWin held in n. OnStartup hooks crash logging, restores backed-up user settings and
 * language, holds a per-user mutex, starts the add-in server on a retry timer and opens the server
 * connection. It then builds the tray menu and the message windows. Most other members marshal
 * onto a dispatcher and forward to n, which only the ActiveLesson setter creates and closes, so
 * they do nothing while no lesson with an ID above zero is active. Add-ins feed presentation
 * changes into SlideShowTables through ResetSlideInfos and the Slides* methods, and replies go out
 * through Broadcast, SendTo and SendToActiveClient. OnExit releases timers, servers, players, the
 * tray icon and the mutex in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Rain;
using System.Xml;
using Rain.Data;
using RainClassroom.Video;
using WMPLib;
using Rain.Data.Lesson;
using H.NotifyIcon;
using Rain.Definations;
using RainClassroom.Lordera;
using System.Net.NetworkInformation;
using RainClassroom.Pot;
using Rain.Data.Conf;
using System.Windows.Interop;
using System.Drawing;
using RainUtils;
using RainClassroom.Lesson;
using Rain.PPTalk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Application = System.Windows.Application;

namespace RainClassroom
{
    public partial class App : Application, IDisposable
    {
        /// <summary>
        /// True only while OnStartup runs; both unhandled-exception handlers read it to decide
        /// whether to send a remote report as well as writing the log, so crashes after startup are
        /// only logged.
        /// </summary>
        private static bool _initializing = false;

        /// <summary>
        /// Static lock that serializes File.AppendAllText in log, so lines written by different
        /// threads to the same file do not interleave.
        /// </summary>
        static readonly object logSavingLock = new object();

        /// <summary>
        /// Cast to int and sent as the "status" field of the "livestatus" message by LiveStatusMsg,
        /// so these numbers are the values on the wire and must not be renumbered.
        /// </summary>
        public enum LiveStatusCode
        {
            SrcSwitched = -4,
            MuteOn = -3,
            SlowNet = -2,
            NoStream = -1,
            NoLive = 0,
            Normal = 1,
        }

        /// <summary>
        /// Sent as the "voice" field next to LiveStatusCode; there is no zero member, so a
        /// default(VoiceCode) would send a value outside this set.
        /// </summary>
        public enum VoiceCode
        {
            Mute = -1,
            NotMute = 1,
        }

        /// <summary>
        /// Created from the "NotifyIcon" resource only when FuncStatus.CloseExeWithoutClient is
        /// false, so it stays null otherwise and OnExit disposes it only if it was built.
        /// </summary>
        internal TaskbarIcon notifyIcon;
        /// <summary>
        /// Built together with notifyIcon and used as its popup; every caller in this class
        /// null-checks it, because it is never created when the tray icon is skipped.
        /// </summary>
        internal MenuPopup TN_MenuPopup;

        /// <summary>
        /// Outer key is the add-in endpoint taken from ActiveAddin, inner key the presentation full
        /// name; the slide methods create the inner table on first use, and ClearSlideShowTableData
        /// empties the whole map on logout and lesson clear.
        /// </summary>
        internal Dictionary<string, Dictionary<string, Presentation>> SlideShowTables = new Dictionary<string, Dictionary<string, Presentation>>();

        /// <summary>
        /// Never reassigned in this class; logout calls Logout on the same object, which is why
        /// many members dereference ActiveUser without a null check.
        /// </summary>
        internal RainUser ActiveUser = new RainUser();

        internal Rain.Data.Conf.RainLocalConfig LocalConfig = new Rain.Data.Conf.RainLocalConfig();

        /// <summary>
        /// Created and shown by initDebug only when Config.IS_DEBUG is set; log falls back to the
        /// file when it is null or disposed.
        /// </summary>
        private Rain.Debug.LogForm logForm = null;
        /// <summary>
        /// Default file name passed to GetLogFilePath when log is called without a filename.
        /// </summary>
        private string logFileName = "exe.debug.log";
        /// <summary>
        /// Debug buffer: log appends under lock(logs) and LogsTimer_Ticks drains it with
        /// Monitor.TryEnter on the same object.
        /// </summary>
        private StringBuilder logs = new StringBuilder();
        /// <summary>
        /// Backing field of ActiveLesson; assign through the property, since the setter also closes
        /// and rebuilds n.
        /// </summary>
        private RainLesson _lesson = null;
        /// <summary>
        /// Endpoint of the add-in that SendToActiveClient targets and the key into SlideShowTables;
        /// while it is null or empty, messages to the active client are dropped.
        /// </summary>
        internal string ActiveAddin = null;
        /// <summary>
        /// Holds the last avatar download; TryGetAvatar aborts it before starting a new one and
        /// OnExit aborts it if still alive.
        /// </summary>
        private Thread _downloadAvatarThread = null;

        public double aWidth = 1024d;     // SlideShow视图区域的宽
        public double aHeight = 768d;     // SlideShow视图区域的高
        public double wWidth = 1024d;     // 教师端窗口的宽
        public double wHeight = 768d;    // 教师端窗口的高
        /// <summary>
        /// Filled together with aWidth and aHeight from the add-in reply in CalSizePosition and
        /// copied into the PPT bounds of both CVM objects by ResetAllWndPos.
        /// </summary>
        internal double aLeft = 0d;
        internal double aTop = 0d;
        internal double aRight = 0d;
        internal double aBottom = 0d;
        /// <summary>
        /// Applied to n by ResetAllWndPos; ShowNTWin compares n's size against wWidth and wHeight
        /// to decide whether a reposition is needed.
        /// </summary>
        public double wLeft = 0d;
        public double wTop = 0d;
        public double wRight = 0d;
        public double wBottom = 0d;
        public bool SharedVersion;                                   // 是否是共享屏幕版
        public bool IsSlideShow = false;                             // 是否正使用slideshow
        /// <summary>
        /// ActiveLesson resets this to 100 whenever the lesson is set to null.
        /// </summary>
        public float Volume = 100;                                   // 所有文件的Volume均为这个值：最大100
        internal Presentation ActivePres = null;                     // 当前正在使用的presentation
        /// <summary>
        /// One-based: every use checks 0 &lt; CurrentSlideIndex &lt;= ActivePres.Slides.Count and
        /// then indexes with CurrentSlideIndex - 1, so 0 means no current slide.
        /// </summary>
        internal int CurrentSlideIndex;                              // 当前正在使用的slide的index

        public Guid TsProperty;                       //剩余时间window的id

        /// <summary>
        /// Created in OnStartup and nulled in OnExit; QRCodeZoomed, SpeedTest and the danmu
        /// messages call it without a null check.
        /// </summary>
        internal RainMessager RainMessager;
        /// <summary>
        /// Set by StartAppServer on a timer thread and stays null until Initialize succeeds, which
        /// is why every Broadcast and Send wrapper checks it first.
        /// </summary>
        internal AppServer AddinsServer;
        internal bool Closing;
        /// <summary>
        /// Assigned only in the ActiveLesson setter: closed on every assignment and rebuilt when
        /// the new lesson has an ID above zero. Read it once per use, as another thread may null it
        /// between calls.
        /// </summary>
        private NTWin n;
        /// <summary>
        /// Created in OnStartup without the show-and-hide step used for msgForm and promptWin;
        /// ResetAllWndPos sizes it to the slide area.
        /// </summary>
        private MessageWin msgWin;
        public MsgNetWin msgForm;
        public MsgPromptWin promptWin;
        /// <summary>
        /// Both actions are created in OnStartup and handed to MessageContent.ClickAction and
        /// MessageNet.ClickAction, which are static, so the last App to start owns those clicks.
        /// </summary>
        public Action<object> MsgWinClickAction;
        public Action<object> MsgNetWinClickAction;
        /// <summary>
        /// Created on first use by ShowMediaPlayer; file_type 2 goes to WMPAudioPlayer and every
        /// other type to this form, and OnExit disposes both.
        /// </summary>
        internal WMPForm WMPPlayer;
        internal WMPAudioForm WMPAudioPlayer;
        internal WebBrowserForm WebBrowser;
        /// <summary>
        /// Created in OnStartup after base.OnStartup; its LessonID follows the active lesson and
        /// OnExit stops its threads.
        /// </summary>
        public SignInList Participations;
        public int ClassMemNums;
        /// <summary>
        /// Both flags are reset to false when ActiveLesson is set to null.
        /// </summary>
        public bool NeedNotify;
        public bool Notified;
        /// <summary>
        /// The teacher allowed the camera for video live (asked once by the live dialogs).
        /// </summary>
        public bool VideoPermit;
        /// <summary>
        /// Set by LoadCursorFile, either to the install-folder cursor or to the temp copy written
        /// by SaveCursorLocalPath.
        /// </summary>
        public string CursorPath;
        public bool HasForm;
        public HelpForm HelpDialog;

        /// <summary>
        /// Excluded from JSON output; set true for the span of LoginSuccess and reset in its
        /// finally block.
        /// </summary>
        [JsonIgnore]
        internal bool UpdatingUserInfo;
        /// <summary>
        /// Guards against two avatar downloads running at once; set and cleared inside the download
        /// thread of TryGetAvatar.
        /// </summary>
        [JsonIgnore]
        internal bool DownloadingUserAvatar;

        /// <summary>
        /// Last media info and owner rectangle passed to ShowMediaPlayer; comparing against them is
        /// how a repeated call is told apart from a new item. Rectangle.Empty makes the first call
        /// count as changed.
        /// </summary>
        private Rain.Video.MOOCVideo _curMediainfo;
        private System.Drawing.Rectangle _curOwnerRect = System.Drawing.Rectangle.Empty;

        // Local Show Danmu Animation Property
        private bool? _showDanmuAnim = null;
        /// <summary>
        /// Null means no local override. The setter pushes the combined state: animation shows only
        /// if a lesson is active, its DanmuOn is true and the override is null or true. For
        /// example, DanmuOn true with value false sends SetDMShowAnim(false).
        /// </summary>
        public bool? LocalShowDanmuAnim
        {
            get
            {
                return _showDanmuAnim;
            }
            set
            {
                _showDanmuAnim = value;
                try
                {
                    SetDMShowAnim(ActiveLesson != null
                        && ActiveLesson.DanmuOn
                        && (!_showDanmuAnim.HasValue || _showDanmuAnim.Value)
                    );
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Assigned in OnStartup before CultureChanged is subscribed, because
        /// ResourcesManager_CultureChanged calls SetLanguage on it.
        /// </summary>
        public LanguageHelper LanguageHelperObj
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by SwitchConfigIndex after a switch; once it has a value, later calls made with
        /// isInit true return without changing anything.
        /// </summary>
        public int? NewConfigIndex = null;

        internal RainLesson ActiveLesson
        {
            get { return _lesson; }
            // Order matters: the old n is closed first (AutoBroadcast is turned off only when the
            // lesson becomes null), then the experiment window is closed, then the field is
            // stored, then a new n is built if the ID is above zero. Assigning the same lesson
            // again still rebuilds n. Window work goes through Dispatcher.Invoke, so any thread
            // may set this.
            set
            {
                if (this.n != null)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        // Checked again on the UI thread because n may have been cleared by
                        // another call while this delegate waited in the queue.
                        if (this.n != null)
                        {
                            if (value == null)
                            {
                                this.n.dc.AutoBroadcast(false);
                            }

                            try
                            {
                                this.n.Close();
                            }
                            catch (Exception e)
                            {
                                Globals.ThisAddIn.log("Close NTWin failed. " + e.ToString(), LogLevel.FORCE);
                            }
                            // Cleared even when Close throws, so later calls never reach a
                            // half-closed window.
                            this.n = null;
                        }
                    }));
                }

                try
                {
                    LorderaHelper.CloseExpWnd();
                }
                catch
                { }

                // Stored after the old window is gone and before the new one is built, so the QR
                // code and sign-in list below read the new lesson.
                _lesson = value;

                if (this._lesson != null && this._lesson.ID > 0)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            Globals.ThisAddIn.log("New creating NTWin.", LogLevel.INFO);
                            this.n = new NTWin();
                            Globals.ThisAddIn.log("New NTWin created.", LogLevel.INFO);
                            // ChangeQRCode receives the new lesson's URL, invite code and text. If
                            // construction throws, n stays null and the AutoBroadcast block below
                            // is skipped.
                            this.n.p.ChangeQRCode(_lesson.QRCodeURL, _lesson.InviteCode, _lesson.QRCodeText);
                            this.Participations.LessonID = _lesson.ID;
                        }
                        catch (Exception e)
                        {
                            Globals.ThisAddIn.log("New create NTWin failed. " + e.ToString(), LogLevel.FORCE);
                        }
                    }));

                    try
                    {
                        if (this.n != null)
                        {
                            // Runs outside the dispatcher call; ResetWndPos is called only when n
                            // is not already visible, and then broadcasting is switched on.
                            if (!NIsShown)
                                this.ResetWndPos();
                            this.n.dc.AutoBroadcast(true);
                        }
                    }
                    catch
                    { }
                }
                else
                {
                    // Reached for null and for a lesson whose ID is zero or below; both clear the
                    // sign-in list's lesson to 0.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            if (this.Participations != null)
                            {
                                this.Participations.LessonID = 0;
                            }
                        }
                        catch (Exception e)
                        {
                            Globals.ThisAddIn.log("CLear SignIn list failed. " + e.ToString(), LogLevel.FORCE);
                        }
                    }));
                }

                // Only a null lesson resets these, so a lesson object with ID 0 keeps the notify
                // flags and volume.
                if (this._lesson == null)
                {
                    NeedNotify = false;
                    Notified = false;
                    Volume = 100;
                }
            }
        }

        /// <summary>
        /// Forwards to the tray menu; a null isChecked is passed through as is, as OnStartup does.
        /// Any exception is swallowed, so a failed update leaves the menu as it was.
        /// </summary>
        public void SetConnState(bool isEnabled, bool? isChecked)
        {
            try
            {
                if (this.TN_MenuPopup != null)
                {
                    this.TN_MenuPopup.SetConnState(isEnabled, isChecked);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Same forwarding as SetConnState, for the second tray toggle.
        /// </summary>
        public void SetPotState(bool isEnabled, bool? isChecked)
        {
            try
            {
                if (this.TN_MenuPopup != null)
                {
                    this.TN_MenuPopup.SetPotState(isEnabled, isChecked);
                }
            }
            catch
            { }
        }

        internal bool IsLogin
        {
            get
            {
                // Also false when ActiveUser is null, so IsLogin can be read at any time.
                return this.ActiveUser != null && this.ActiveUser.IsLogined;
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Due time and period are both CheckEnvInterval; since that constant is
            // Timeout.Infinite, CheckEnvState_Ticks runs only if the timer is re-armed with
            // Change.
            _checkEnvStateTimer = new System.Threading.Timer(CheckEnvState_Ticks, null, CheckEnvInterval, CheckEnvInterval);

            LoadCursorFile();

            LoadCustomFile();
        }

        /// <summary>
        /// If the install folder holds a file named "custom", its path is passed to
        /// StreamFileUtils.GetStream and the result is discarded; a missing install path, a missing
        /// file or any exception leaves nothing changed.
        /// </summary>
        public void LoadCustomFile()
        {
            try
            {
                string path = RegistryHelpers.GetInstallPath();
                if (!string.IsNullOrEmpty(path))
                {
                    string fullFilePath = Path.Combine(path, "custom");
                    if (File.Exists(fullFilePath))
                    {
                        Rain.Utils.StreamFileUtils.GetStream(fullFilePath);
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Prefers laser_dot.cur from the install folder. When the install path is empty or the
        /// file is missing, it falls back to extracting the embedded cursor into a temp folder.
        /// </summary>
        public void LoadCursorFile()
        {
            try
            {
                string path = RegistryHelpers.GetInstallPath();
                if (!string.IsNullOrEmpty(path))
                {
                    string fullFilePath = Path.Combine(path, "laser_dot.cur");
                    if (!File.Exists(fullFilePath))
                    {
                        SaveCursorLocalPath();
                    }
                    else
                    {
                        CursorPath = fullFilePath;
                    }
                }
                else
                {
                    SaveCursorLocalPath();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// CursorPath is set before the write, so it names the temp file even if SaveCursorFile
        /// fails.
        /// </summary>
        public void SaveCursorLocalPath()
        {
            String tempPath = Utils.GetTemporaryDirectory();
            CursorPath = Path.Combine(tempPath, "laser_dot.cur");
            SaveCursorFile(CursorPath);
        }

        /// <summary>
        /// Copies the embedded WPF resource "Resource/Cursor/laser_dot.cur" to path; failures are
        /// swallowed, and nothing is reported to the caller.
        /// </summary>
        public void SaveCursorFile(string path)
        {
            try
            {
                Stream stream = GetResourceStream(new Uri("Resource/Cursor/laser_dot.cur", UriKind.Relative)).Stream;
                using (FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate))
                {
                    stream.CopyTo(fileStream);
                    fileStream.Flush();
                }
            }
            catch
            { }
        }

        System.Threading.Timer _checkEnvStateTimer = null;
        const int CheckEnvInterval = Timeout.Infinite;
        /// <summary>
        /// Logs at DEBUG only when GetProcSetSize returns a positive size and a non-empty
        /// description; errors are swallowed so a timer thread never throws.
        /// </summary>
        private void CheckEnvState_Ticks(object state)
        {
            string info = null;
            try
            {
                long ulSetSize = ProcUtils.GetProcSetSize(Process.GetCurrentProcess(), out info);
                if (ulSetSize > 0 && !string.IsNullOrEmpty(info))
                {
                    Globals.ThisAddIn.log(info, LogLevel.DEBUG);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Logs every UI-thread exception at FORCE. Only during startup, with a network adapter up
        /// and CheckInternet true, is a report also sent with ReportCollectNow. Handled is left
        /// false, so the dispatcher still treats the exception as unhandled.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                string exception = null;
                if (e.Exception != null)
                {
                    exception = e.Exception.ToString();
                }
                else
                {
                    exception = e.ToString();
                }

                Globals.ThisAddIn.log("UI thread exception: " + exception, LogLevel.FORCE);

                if (_initializing && NetworkInterface.GetIsNetworkAvailable() && Rain.NetworkUtils.CheckInternet())
                {
                    Utils.ReportCollectNow("StartUp UI thread exception: " + exception, 3);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// ExceptionObject need not be an Exception, so the event args' own ToString is the
        /// fallback text; the reporting rule is the same as for UI-thread exceptions.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                string exception = null;
                if (e.ExceptionObject != null && e.ExceptionObject is Exception)
                {
                    exception = (e.ExceptionObject as Exception).ToString();
                }
                else
                {
                    exception = e.ToString();
                }

                Globals.ThisAddIn.log("Current domain exception: " + exception, LogLevel.FORCE);

                if (_initializing && NetworkInterface.GetIsNetworkAvailable() && Rain.NetworkUtils.CheckInternet())
                {
                    Utils.ReportCollectNow("StartUp Current domain exception: " + exception, 3);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// 若在App.xaml中StartupUri属性被去除，这里需要加入窗口显示代码，否则应用启动时UI无响应；本处代码可以参照App.xaml自动生成的代码
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Set before the handlers are attached so that a failure anywhere in startup is
            // reported as well as logged.
            _initializing = true;
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // With explicit shutdown, closing windows never ends the process; only
            // Application.Shutdown does, which is what DoShutdown and the duplicate check call.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            Globals.ThisAddIn.log("ProductID       = " + Rain.Conf.Config.CONFIG_INDEX.ToString(), LogLevel.IMPORTANT);
            Globals.ThisAddIn.log("ProductVersion  = " + Rain.Conf.Config.PRODUCT_VERSION, LogLevel.IMPORTANT);
            Globals.ThisAddIn.log("ServerProtocol  = " + Rain.Conf.Config.SERVER_INDEX.ToString(), LogLevel.IMPORTANT);
            Globals.ThisAddIn.log("ProtocolVersion = 1.6", LogLevel.IMPORTANT);
            Globals.ThisAddIn.log("OSCaption       = " + RainUtils.MachineInfo.GetOSCaption(), LogLevel.IMPORTANT);
            Globals.ThisAddIn.log("OSVersion       = " + RainUtils.MachineInfo.GetOSVersion(), LogLevel.IMPORTANT);
            Globals.ThisAddIn.log("OSx64           = " + Environment.Is64BitOperatingSystem.ToString(), LogLevel.IMPORTANT);
            Globals.ThisAddIn.log("Processx64      = " + Environment.Is64BitProcess.ToString(), LogLevel.IMPORTANT);

            Globals.ThisAddIn.log("Do StartUp", LogLevel.DEBUG);


            // Get user configs from %AppData%
            Globals.ThisAddIn.log("GetUserConfig", LogLevel.INFO);
            // Runs first so values restored from the backup copy are already in the user settings
            // when the language key is read below.
            GetUserConfig();

            Rain.Conf.ConfigHelper.InitConfig(Globals.ThisAddIn.log);

            Globals.ThisAddIn.log("Init Language settings", LogLevel.INFO);

            // The language choice is kept in the user setting LANGUAGE; the saved one is applied
            // by ApplyCulture below.
            Rain.ResourcesManager.ReadLanguageConfigHandler readLanguage = () => Utils.GetUserSettingsValueOnly(Rain.ResourcesManager.LANGUAGE_CONFIGKEY);
            // The same settings key is given as both reader and writer, so a culture picked later
            // is saved and read back on the next start.
            Rain.ResourcesManager.Initialize(readLanguage, cultureName => Utils.UpdateUserSettings(Rain.ResourcesManager.LANGUAGE_CONFIGKEY, cultureName));
            Rain.ResourcesManager.ConfigCultureName = readLanguage();

            Globals.ThisAddIn.log("Init language helper", LogLevel.INFO);
            // The helper exists and CultureChanged is hooked before ApplyCulture, so if applying
            // raises the event the handler finds LanguageHelperObj set. Its add-in broadcast is a
            // no-op here, as AddinsServer is not up yet.
            this.LanguageHelperObj = new LanguageHelper();
            Rain.ResourcesManager.CultureChanged += new EventHandler(ResourcesManager_CultureChanged);
            Rain.ResourcesManager.ApplyCulture(-1);

            // Check if duplicated
            bool createdNew;
            // The name includes the user name, so each Windows user gets a separate instance. The
            // mutex is requested as owned and kept until Dispose releases it on the UI thread.
            string mutexName = "RainClassroom.EXE" + Environment.UserName;
            Globals.ThisAddIn.log("MutexName:" + mutexName, LogLevel.DEBUG);
            mutex = new System.Threading.Mutex(true, mutexName, out createdNew);
            if (!createdNew)
            {
                Globals.ThisAddIn.log("Duplicated", LogLevel.DEBUG);
                // IsRunning returns true, so a second launch by the same user shuts itself down
                // here; the return leaves _initializing true and the later setup undone, and
                // OnExit null-checks what it releases.
                if (IsRunning())
                {
                    Globals.ThisAddIn.log("Shutdown current process.", LogLevel.DEBUG);
                    Application.Current.Shutdown();
                    return;
                }
                else
                {
                    Globals.ThisAddIn.log("Kill others and go on.", LogLevel.DEBUG);
                    RainUtils.ProcUtils.KillProcessAsUser("RainClassroom.exe", Process.GetCurrentProcess().Id, true);
                }
            }

            // Created disarmed, then fired at once with a 5000 period; StartAppServer disarms it
            // on entry and re-arms it only after a failed start, giving one attempt every 5 s
            // until Initialize succeeds.
            _initAppServerTimer = new System.Threading.Timer(StartAppServer, null, Timeout.Infinite, Timeout.Infinite);
            _initAppServerTimer.Change(0, 5000);

            // Init connection to server
            Globals.ThisAddIn.log("Init connection to server", LogLevel.INFO);
            this.RainMessager = new RainMessager(false);

            // Probes the installer-named mutex by creating it and releasing it at once.
            // ReleaseMutex fails when this process did not become the owner; that failure is
            // swallowed and Close still runs.
            bool addinMutexCreatedNew = false;
            try
            {
                const string ADDIN_MUTEX = "RainClassroomInstaller";
                Mutex itemMutex = null;
                try
                {
                    itemMutex = new Mutex(true, ADDIN_MUTEX, out addinMutexCreatedNew);
                }
                catch
                { }
                finally
                {
                    if (itemMutex != null)
                    {
                        try
                        {
                            itemMutex.ReleaseMutex();
                        }
                        catch
                        { }
                        itemMutex.Close();
                        itemMutex = null;
                    }
                }
            }
            catch
            { }
            // The connection is started here only when the mutex already existed or could not be
            // created; if this process created it new, TryInitConnection is not called.
            if (!addinMutexCreatedNew)
            {
                this.RainMessager.TryInitConnection();
            }

            Globals.ThisAddIn.log("Application StartUp", LogLevel.DEBUG);

            // Raises the Startup event, so Application_Startup runs after the mutex, server timer
            // and connection are set up.
            base.OnStartup(e);

            if (Rain.Conf.Config.IS_DEBUG)
            {
                Globals.ThisAddIn.log("Init Debug form", LogLevel.INFO);
                initDebug();
            }

            Globals.ThisAddIn.log("New participation list", LogLevel.INFO);
            // Built after base.OnStartup; the ActiveLesson setter writes its LessonID, so a lesson
            // set before this point would find it null.
            this.Participations = new SignInList();

            if (!Rain.Conf.FuncStatus.CloseExeWithoutClient)
            {
                // Show notify Icon
                notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
                // Fixed popup size for the tray menu; both toggles start enabled with no checked
                // state.
                TN_MenuPopup = new MenuPopup();
                TN_MenuPopup.Width = 210;
                TN_MenuPopup.Height = 184;
                this.TN_MenuPopup.SetConnState(true, null);
                this.TN_MenuPopup.SetPotState(true, null);
                notifyIcon.TrayPopup = TN_MenuPopup;
                // A TaskbarIcon kept in resources is never loaded, so it must be created by hand.
                notifyIcon.ForceCreate(false);
            }

            Globals.ThisAddIn.log("Init Data Server", LogLevel.INFO);
            Utils.initQiniu();

            // Init window
            Globals.ThisAddIn.log("Init message windows", LogLevel.INFO);
            // Showing once creates the native window and lets Top be set; doing it at zero opacity
            // keeps it from flashing, and opacity is restored after hiding for later shows.
            // promptWin below gets the same treatment.
            this.msgForm = new MsgNetWin();
            msgForm.Opacity = 0;
            msgForm.Show();
            msgForm.Top = 0;
            msgForm.Hide();
            msgForm.Opacity = 1;

            this.msgWin = new MessageWin();
            this.promptWin = new MsgPromptWin();
            promptWin.Opacity = 0;
            promptWin.Show();
            promptWin.Top = 0;
            promptWin.Hide();
            promptWin.Opacity = 1;

            // Clicking a message hides msgWin; clicking a network message hides msgForm and starts
            // a reconnect.
            this.MsgWinClickAction = new Action<object>(MsgWinClick);
            this.MsgNetWinClickAction = new Action<object>(MsgNetWinClick);
            MessageContent.ClickAction = this.MsgWinClickAction;
            MessageNet.ClickAction = this.MsgNetWinClickAction;

            Globals.ThisAddIn.log("Done StartUp", LogLevel.DEBUG);

            // Not reached on the duplicate-instance path, which returns early.
            _initializing = false;
        }

        System.Threading.Timer _initAppServerTimer = null;
        /// <summary>
        /// Runs on a thread-pool thread. The timer is disarmed first so a slow Initialize cannot
        /// overlap with the next tick. On failure the partial server is disposed and the timer
        /// re-armed for 5 s; on success it stays disarmed.
        /// </summary>
        private void StartAppServer(object state)
        {
            try
            {
                _initAppServerTimer.Change(Timeout.Infinite, Timeout.Infinite);

                bool bInited = false;
                // Local Server
                Globals.ThisAddIn.log("Start service for addin", LogLevel.INFO);
                try
                {
                    this.AddinsServer = new AppServer();
                    bInited = this.AddinsServer.Initialize();
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Start service for addin failed. " + ex.ToString(), LogLevel.FORCE);
                }

                if (!bInited)
                {
                    if (this.AddinsServer != null)
                    {
                        try
                        {
                            this.AddinsServer.Dispose();
                        }
                        catch
                        { }
                        this.AddinsServer = null;
                    }

                    // After OnExit has cleared the field the server is not retried.
                    if (_initAppServerTimer != null)
                    {
                        _initAppServerTimer.Change(5000, 5000);
                    }
                }
            }
            catch
            { }
        }

        private bool IsRunning()
        {
            // Always true, so the duplicate-instance check in OnStartup takes the shutdown branch.
            return true;
        }

        private Socket _clientSocket = null;
        private System.Threading.Timer _clientCountDownTimer = null;
        /// <summary>
        /// Timer callback: disarms its timer first so it runs once, then shuts down both directions
        /// and closes _clientSocket if it is still connected, clearing the field; errors are
        /// swallowed.
        /// </summary>
        private void CountDown(object sender)
        {
            try
            {
                _clientCountDownTimer.Change(Timeout.Infinite, Timeout.Infinite);
                if (_clientSocket!=null && _clientSocket.Connected)
                {
                    try
                    {
                        _clientSocket.Shutdown(SocketShutdown.Both);
                        _clientSocket.Close();
                        _clientSocket = null;
                    }
                    catch { }
                }
            }
            catch { }                       
        }

        /// <summary>
        /// Pushes the new culture to the language helper, n and the tray menu, then tells every
        /// connected add-in with an "updatelang" message carrying the culture name.
        /// </summary>
        private void ResourcesManager_CultureChanged(object sender, EventArgs e)
        {
            Globals.ThisAddIn.LanguageHelperObj.SetLanguage(ResourcesManager.CurrentUsedCultureName);

            if (this.n != null)
            {
                this.n.SetLange();
            }

            if (this.TN_MenuPopup != null)
            {
                this.TN_MenuPopup.SetLang();
            }

            this.Broadcast(new { action = "updatelang", lang = ResourcesManager.CurrentUsedCultureName });
        }

        /// <summary>
        /// Teardown order: stop the env timer, save the user-config backup while settings are
        /// intact, stop the add-in server timer and server, close the server connection, stop
        /// sign-in threads and the avatar download, dispose players, debug form and tray icon, then
        /// release the mutex. Each step catches its own errors so the rest still run.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Globals.ThisAddIn.log("Do Exit", LogLevel.DEBUG);

            try
            {
                if (this._checkEnvStateTimer != null)
                {
                    this._checkEnvStateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    this._checkEnvStateTimer = null;
                }
            }
            catch
            { }

            // Pairs with GetUserConfig at startup: the copy written now is what the next launch
            // restores.
            SetUserConfig();

            if (_initAppServerTimer != null)
            {
                _initAppServerTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _initAppServerTimer = null;
            }

            if (this.AddinsServer != null)
            {
                Globals.ThisAddIn.log("Close server for addin", LogLevel.INFO);
                try
                {
                    this.AddinsServer.CloseServer();
                    this.AddinsServer = null;
                }
                catch
                { }
            }

            // Release connection
            if (this.RainMessager != null)
            {
                Globals.ThisAddIn.log("Close connection to server", LogLevel.INFO);
                try
                {
                    this.RainMessager.CloseConnection();
                    this.RainMessager = null;
                }
                catch
                { }
            }

            // Release pariticipations
            if (this.Participations != null)
            {
                Globals.ThisAddIn.log("Stop refreshing participation list", LogLevel.INFO);
                try
                {
                    this.Participations.AbortThreads();
                }
                catch
                { }
            }

            // Abort Downloading
            if (_downloadAvatarThread != null && _downloadAvatarThread.IsAlive)
            {
                Globals.ThisAddIn.log("Stop downloading avaters", LogLevel.INFO);
                // Abort ends the download even if it is blocked on the network; any exception from
                // it is ignored.
                try { _downloadAvatarThread.Abort(); }
                catch { }
            }

            // Release WMPPlayer
            if (WMPPlayer != null)
            {
                Globals.ThisAddIn.log("Stop WMP player", LogLevel.INFO);
                try
                {
                    // The Dispose calls are guarded by IsDisposed, and the fields are cleared even
                    // if Dispose throws.
                    if (!WMPPlayer.IsDisposed)
                    {
                        WMPPlayer.Dispose();
                    }
                }
                catch
                { }
                WMPPlayer = null;
            }

            if (WMPAudioPlayer != null)
            {
                Globals.ThisAddIn.log("Stop WMP audio player", LogLevel.INFO);
                try
                {
                    if (!WMPAudioPlayer.IsDisposed)
                    {
                        WMPAudioPlayer.Dispose();
                    }
                }
                catch
                { }
                WMPAudioPlayer = null;
            }

            // Release Debug Windows
            if (Rain.Conf.Config.IS_DEBUG)
            {
                Globals.ThisAddIn.log("Release Debug window", LogLevel.INFO);
                try
                {
                    // The log timer is stopped before the form is disposed so a late tick cannot
                    // invoke into a disposed form.
                    if (_logsTimer != null)
                        _logsTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    if (logForm != null && !logForm.IsDisposed)
                    {
                        logForm.Dispose();
                    }
                }
                catch
                { }
            }

            Globals.ThisAddIn.log("Release resources", LogLevel.DEBUG);
            // Release TaskbarIcon
            if (this.notifyIcon != null)
            {
                try
                {
                    this.notifyIcon.Dispose();
                    this.notifyIcon = null;
                }
                catch
                { }
            }

            // Releases the mutex; OnExit runs on the UI thread, so the Dispatcher.Invoke inside
            // Dispose executes inline. Application_Exit calls Dispose again and then finds the
            // mutex already null.
            this.Dispose();

            Globals.ThisAddIn.log("Application Exit", LogLevel.DEBUG);
            base.OnExit(e);
            Globals.ThisAddIn.log("Done Exit", LogLevel.DEBUG);
        }

        private System.Threading.Mutex mutex;

        /// <summary>
        /// The mutex was acquired on the UI thread in OnStartup and a Mutex can only be released by
        /// the thread that owns it, hence the dispatcher call. If ReleaseMutex throws, Close is
        /// skipped and the field stays set.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.mutex != null)
                {
                    Globals.ThisAddIn.log("Release Application mutex", LogLevel.INFO);

                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        // Release mutex
                        try
                        {
                            this.mutex.ReleaseMutex();
                            this.mutex.Close();
                            this.mutex = null;
                        }
                        catch
                        { }
                    }));
                }
            }
        }

        /// <summary>
        /// Called from both OnExit and Application_Exit; repeated calls are harmless because the
        /// mutex field is cleared after release.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// kill true ends the process with Process.Kill, skipping OnExit and all cleanup. Otherwise
        /// it marshals to the UI thread, asks the main window to close and calls Shutdown, which is
        /// the only way out under OnExplicitShutdown and does run OnExit.
        /// </summary>
        internal static void DoShutdown(bool kill = false)
        {
            if (kill)
            {
                try
                {
                    Process currp = Process.GetCurrentProcess();
                    if (currp != null)
                    {
                        currp.Kill();
                    }
                }
                catch
                { }
            }
            else
            {
                try
                {
                    Globals.ThisAddIn.log("Shutdown", LogLevel.DEBUG);
                }
                catch
                { }

                // Application.Exit
                Globals.ThisAddIn.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        Process currp = Process.GetCurrentProcess();
                        if (currp != null)
                        {
                            currp.CloseMainWindow();
                        }
                    }
                    catch
                    { }

                    try
                    {
                        Globals.ThisAddIn.Shutdown();
                    }
                    catch
                    { }
                }));
            }
        }

        /// <summary>
        /// Copies the current per-user config (roaming and local) to a fixed folder under
        /// LocalApplicationData under its own file name, overwriting the old copy, so GetUserConfig
        /// can reapply it at the next start. Nothing is written when the config has no file, and
        /// errors are swallowed.
        /// </summary>
        internal void SetUserConfig()
        {
            try
            {
                string userFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft_Corporation\\Rain_Classroom_Exe");
                Configuration myAppConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                if (!Directory.Exists(userFilePath))
                {
                    Directory.CreateDirectory(userFilePath);
                }

                string dfn = Path.Combine(userFilePath, Path.GetFileName(myAppConfig.FilePath));
                if (myAppConfig.HasFile)
                {
                    myAppConfig.SaveAs(dfn);
                }
            }
            catch { }
        }

        /// <summary>
        /// Restores settings from the copy saved by SetUserConfig. Each setting element with a name
        /// and a non-empty value is applied, except that APPSETTING__ keys are gathered and
        /// resolved as a pair by CheckAppSettings. A missing backup file leaves the current
        /// settings as they are.
        /// </summary>
        private void GetUserConfig()
        {
            try
            {
                string userFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft_Corporation\\Rain_Classroom_Exe");
                Configuration myAppConfig = null;
                try
                {
                    myAppConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                }
                catch (ConfigurationErrorsException ce)
                {
                    try
                    {
                        if (ce != null && File.Exists(ce.Filename))
                        {
                            File.Delete(ce.Filename);
                        }

                        myAppConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                    }
                    catch
                    { }
                }
                catch
                { }

                if (myAppConfig == null)
                {
                    Globals.ThisAddIn.log("OpenExeConfiguration Failed.", LogLevel.FORCE);
                    return;
                }

                string userConfigPath = Path.Combine(userFilePath, Path.GetFileName(myAppConfig.FilePath));
                if (File.Exists(userConfigPath))
                {
                    XmlDocument doc = new XmlDocument();
                    // No resolver, so loading the backup never fetches DTDs or external entities.
                    doc.XmlResolver = null;
                    doc.Load(userConfigPath);

                    XmlNodeList nodes = doc.SelectNodes("//setting[@name]");

                    Dictionary<string, string> modifiedAppSettings = new Dictionary<string, string>();

                    foreach (XmlNode node in nodes)
                    {
                        try
                        {
                            if (node.Attributes["name"] != null)
                            {
                                string key = node.Attributes["name"].Value;

                                string value = null;
                                try
                                {
                                    // The value is the text of the first child of <value>; a
                                    // setting with an empty or missing value is skipped rather
                                    // than written as empty.
                                    XmlNode valueNode = node.SelectSingleNode("value");
                                    if (valueNode != null && valueNode.FirstChild != null)
                                    {
                                        value = valueNode.FirstChild.Value;
                                    }
                                }
                                catch
                                { }

                                if (!string.IsNullOrEmpty(value))
                                {
                                    if (key.StartsWith("APPSETTING__"))
                                    {
                                        modifiedAppSettings[key] = value;
                                    }
                                    else
                                    {
                                        // Writing only on a difference avoids resaving settings
                                        // that already match the backup.
                                        if (!string.Equals(value, Utils.GetUserSettingsValueOnly(key)))
                                        {
                                            Utils.UpdateUserSettings(key, value);
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        { }
                    }

                    if (modifiedAppSettings.Count > 0)
                    {
                        // Only the video iframe date/format pair is resolved here, even if other
                        // APPSETTING__ keys were collected.
                        CheckAppSettings(modifiedAppSettings, "VIDEO_IFRAMES_DATE", "VIDEO_IFRAMES_FORMAT");
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("GetUserConfig Failed. " + ex.ToString(), LogLevel.FORCE);
            }
        }

        /// <summary>
        /// Decides which copy of a date/data pair wins. The backup wins only if both its values are
        /// present, its date parses, and the app.config pair is missing, unparsable or older in
        /// UTC. Otherwise user overrides are cleared so app.config stands. Example: backup date
        /// later than app.config date copies the backup pair; an equal date clears the overrides,
        /// since the test is strict &lt;.
        /// </summary>
        private static void CheckAppSettings(Dictionary<string, string> modifiedAppSettings, string appDateKey, string appDataKey)
        {
            // The backup and the user settings store these under the APPSETTING__ prefix, while
            // app.config uses the bare key.
            string dateXMLKey = "APPSETTING__" + appDateKey;
            string dataXMLKey = "APPSETTING__" + appDataKey;
            string iFramesDateXMLValue = null;
            string iFramesDataXMLValue = null;
            if (modifiedAppSettings.ContainsKey(dateXMLKey))
            {
                iFramesDateXMLValue = modifiedAppSettings[dateXMLKey];
            }
            if (modifiedAppSettings.ContainsKey(dataXMLKey))
            {
                iFramesDataXMLValue = modifiedAppSettings[dataXMLKey];
            }

            bool echoSection = true;
            try
            {
                DateTime dtXML;
                if (!string.IsNullOrEmpty(iFramesDateXMLValue) && !string.IsNullOrEmpty(iFramesDataXMLValue) && DateTime.TryParse(iFramesDateXMLValue, out dtXML))
                {
                    // App.config 中有值，并且时间有效
                    string appSettingIFramesDate = Utils.GetAppSettingsValue(appDateKey);
                    string appSettingIFramesData = Utils.GetAppSettingsValue(appDataKey);

                    DateTime dtApp;
                    if (string.IsNullOrEmpty(appSettingIFramesDate) || string.IsNullOrEmpty(appSettingIFramesData) || !DateTime.TryParse(appSettingIFramesDate, out dtApp) || dtApp.ToUniversalTime() < dtXML.ToUniversalTime())
                    {
                        // 其中一个值无效，或都无效，或者 App.config 时间比较旧
                        echoSection = false;
                    }
                }
                if (echoSection)
                {
                    // Each key is cleared only if it currently holds a value, so an already-empty
                    // setting is not rewritten.
                    if (!string.IsNullOrEmpty(Utils.GetUserSettingsValueOnly(dateXMLKey)))
                    {
                        Utils.UpdateUserSettings(dateXMLKey, "");
                    }
                    if (!string.IsNullOrEmpty(Utils.GetUserSettingsValueOnly(dataXMLKey)))
                    {
                        Utils.UpdateUserSettings(dataXMLKey, "");
                    }
                }
                else
                {
                    if (!string.Equals(iFramesDateXMLValue, Utils.GetUserSettingsValueOnly(dateXMLKey)))
                    {
                        Utils.UpdateUserSettings(dateXMLKey, iFramesDateXMLValue);
                    }
                    if (!string.Equals(iFramesDataXMLValue, Utils.GetUserSettingsValueOnly(dataXMLKey)))
                    {
                        Utils.UpdateUserSettings(dataXMLKey, iFramesDataXMLValue);
                    }
                }
            }
            catch
            { }
        }

        #region 与插件通信
        /// <summary>
        /// Serializes with Json.NET before broadcasting; the string overload below sends a prebuilt
        /// command as is. Both drop the message while AddinsServer is null, before the first
        /// successful start or after exit.
        /// </summary>
        internal void Broadcast(object obj)
        {
            if (Globals.ThisAddIn.AddinsServer != null)
            {
                Globals.ThisAddIn.AddinsServer.Broadcast(JsonConvert.SerializeObject(obj));
            }
        }

        internal void Broadcast(string cmd)
        {
            if (Globals.ThisAddIn.AddinsServer != null)
            {
                Globals.ThisAddIn.AddinsServer.Broadcast(cmd);
            }
        }

        /// <summary>
        /// Passes obj to AddinsServer.Send unserialized, unlike Broadcast; what Send does with it
        /// decides the wire format.
        /// </summary>
        internal void SendTo(string endPoint, object obj)
        {
            if (Globals.ThisAddIn.AddinsServer != null)
            {
                Globals.ThisAddIn.AddinsServer.Send(endPoint, obj);
            }
        }

        internal void SendTo(string endPoint, string cmd)
        {
            if (Globals.ThisAddIn.AddinsServer != null)
            {
                Globals.ThisAddIn.AddinsServer.Send(endPoint, cmd);
            }
        }

        /// <summary>
        /// Needs both a running server and a non-empty ActiveAddin; otherwise the message is
        /// dropped silently.
        /// </summary>
        internal void SendToActiveClient(object obj)
        {
            if (Globals.ThisAddIn.AddinsServer != null && !string.IsNullOrEmpty(this.ActiveAddin))
            {
                Globals.ThisAddIn.AddinsServer.Send(this.ActiveAddin, obj);
            }
        }

        internal void SendToActiveClient(string cmd)
        {
            if (Globals.ThisAddIn.AddinsServer != null && !string.IsNullOrEmpty(this.ActiveAddin))
            {
                Globals.ThisAddIn.AddinsServer.Send(this.ActiveAddin, cmd);
            }
        }
        #endregion

        internal void DoRainUSBDeviceChanged(bool hasDevice)
        {
            try
            {
                // Forwards the device state to n; without a lesson window the change is ignored.
                if (this.n != null)
                {
                    this.n.DoRainUSBDeviceChanged(hasDevice);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Sent through the server connection; ActiveLesson is dereferenced without a check, so
        /// callers need an active lesson.
        /// </summary>
        public void QRCodeZoomed(int qrcode)
        {
            this.RainMessager.Send(new { action = "qrcodezoomed", lessonid = ActiveLesson.ID, qrcode = qrcode });
        }

        public void SpeedTest(string msgid, string rec)
        {
            // Same precondition as QRCodeZoomed; the "addin" source and the caller's msgid are
            // passed through unchanged.
            this.RainMessager.Send(new { action = "speedtest", source = "addin", msgid = msgid, lessonid = ActiveLesson.ID, rec = rec });
        }

        public void LiveStatusMsg(LiveStatusCode status, VoiceCode voice)
        {
            // Only sent when the lesson has an ID above zero; both enums are cast to their integer
            // values.
            if (Globals.ThisAddIn.ActiveLesson != null && Globals.ThisAddIn.ActiveLesson.ID > 0)
            {
                this.RainMessager.Send(new { action = "livestatus", lessonid = ActiveLesson.ID, status = (int)status, voice = (int)voice });
            }
        }

        #region 用户
        /// <summary>
        /// Ends the lesson quietly on a background thread first when a lesson is active and the
        /// user ID is above zero; the arguments are read now, so the logout below does not change
        /// the request. Then logs out, clears slide tables and messager data, and refreshes the
        /// tray login button.
        /// </summary>
        public void LogoutOps()
        {
            if (Globals.ThisAddIn.ActiveLesson != null && Globals.ThisAddIn.ActiveUser != null && Globals.ThisAddIn.ActiveUser.UserID > 0)
            {
                Globals.ThisAddIn.EndLesson(true, Globals.ThisAddIn.ActiveUser.UserID, Globals.ThisAddIn.ActiveUser.Auth, Globals.ThisAddIn.ActiveLesson.ID, Rain.Conf.Config.SERVER_HOST);
            }

            Globals.ThisAddIn.ActiveUser.Logout();
            Globals.ThisAddIn.ClearTableData();

            if (Globals.ThisAddIn.TN_MenuPopup != null)
            {
                Globals.ThisAddIn.TN_MenuPopup.updateLoginBtn(Globals.ThisAddIn.ActiveUser);
            }
        }

        /// <summary>
        /// UpdatingUserInfo is true for the whole update and reset in finally even if update
        /// throws; the machine report starts only after the user data and tray button are
        /// refreshed.
        /// </summary>
        public void LoginSuccess(string json, string loginID)
        {
            Globals.ThisAddIn.UpdatingUserInfo = true;
            try
            {
                Globals.ThisAddIn.ActiveUser.update(json);
                if (Globals.ThisAddIn.TN_MenuPopup != null)
                {
                    Globals.ThisAddIn.TN_MenuPopup.updateLoginBtn(Globals.ThisAddIn.ActiveUser);
                }
                Globals.ThisAddIn.ReportInfos();
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("LoginSuccess failed. " + ex.ToString(), LogLevel.ERROR);
            }
            finally
            {
                Globals.ThisAddIn.UpdatingUserInfo = false;
            }
        }

        /// <summary>
        /// A newer request aborts the previous download. The image is applied only if the same user
        /// is still logged in when the data arrives. The MemoryStream is left open, as the image
        /// reads it for as long as it lives.
        /// </summary>
        internal void TryGetAvatar(RainUser user)
        {
            // An empty avatar URL returns before the previous download is touched, so a running
            // download keeps going.
            if (string.IsNullOrEmpty(user.Avatar))
            {
                return;
            }

            if (_downloadAvatarThread != null && _downloadAvatarThread.IsAlive)
            {
                _downloadAvatarThread.Abort();
                // The aborted thread may not have reached its finally yet.
                DownloadingUserAvatar = false;
            }

            _downloadAvatarThread = new Thread(() =>
            {
                // A download still marked as running makes the new thread exit without doing
                // anything.
                if (DownloadingUserAvatar)
                {
                    return;
                }

                DownloadingUserAvatar = true;
                try
                {
                    // The download runs on this worker thread; the image is built on the UI
                    // thread, where the tray popup and add-in broadcast also happen.
                    byte[] avatarData = Utils.DownloadData(user.Avatar);
                    MemoryStream ms = new MemoryStream(avatarData);
                    Globals.ThisAddIn.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            // Skips the result if a different user logged in while the data was
                            // downloading.
                            if (user.UserID == Globals.ThisAddIn.ActiveUser.UserID)
                            {
                                Globals.ThisAddIn.ActiveUser.avatarImage = System.Drawing.Image.FromStream(ms);
                                if (Globals.ThisAddIn.TN_MenuPopup != null)
                                {
                                    Globals.ThisAddIn.TN_MenuPopup.RefreshUserInfo(Globals.ThisAddIn.ActiveUser.avatarImage);
                                }
                                // With no endpoint this takes the broadcast branch, so every
                                // add-in learns the new avatar path.
                                this.TryResetAvatar(null, -1);
                            }
                        }
                        catch
                        { }
                    }));
                }
                catch
                { }
                finally
                {
                    DownloadingUserAvatar = false;
                }
            });
            _downloadAvatarThread.Start();
        }

        /// <summary>
        /// Reuses the cached PNG path while that file still exists; otherwise saves the image to a
        /// new temp name with a .png extension and caches the path only if the file appeared.
        /// Returns an empty string, never null, when there is no avatar image.
        /// </summary>
        internal string GetAvaterPath()
        {
            string avatarPath = null;
            if (Globals.ThisAddIn.ActiveUser.avatarImage != null)
            {
                avatarPath = Globals.ThisAddIn.ActiveUser.avatarLocalPath;
                if (string.IsNullOrEmpty(avatarPath) || !File.Exists(avatarPath))
                {
                    avatarPath = Path.ChangeExtension(Path.GetTempFileName(), ".png");
                    Globals.ThisAddIn.ActiveUser.avatarImage.Save(avatarPath);
                    if (File.Exists(avatarPath))
                    {
                        Globals.ThisAddIn.ActiveUser.avatarLocalPath = avatarPath;
                    }
                }
            }

            return avatarPath ?? string.Empty;
        }

        /// <summary>
        /// With a file: no endpoint broadcasts to all add-ins, an endpoint with msgID &gt; 0
        /// answers the active add-in with that msgid, and an endpoint without one sends to the
        /// active add-in. clientEndPoint only chooses the branch; the target is always ActiveAddin.
        /// Without a file, only a request carrying an ID gets an answer, with an empty avatar.
        /// </summary>
        internal void TryResetAvatar(string clientEndPoint = null, int addinMsgID = -1)
        {
            string avatarPath = GetAvaterPath();
            int userID = Globals.ThisAddIn.ActiveUser.UserID;
            if (File.Exists(avatarPath))
            {
                if (string.IsNullOrEmpty(clientEndPoint))
                {
                    Globals.ThisAddIn.Broadcast(new { action = "updateavatar", avatar = avatarPath, userid = userID });
                }
                else if (addinMsgID > 0)
                {
                    Globals.ThisAddIn.SendToActiveClient(new { action = "updateavatar", avatar = avatarPath, userid = userID, msgid = addinMsgID });
                }
                else
                {
                    Globals.ThisAddIn.SendToActiveClient(new { action = "updateavatar", avatar = avatarPath, userid = userID });
                }
            }
            else if (addinMsgID > 0)
            {
                Globals.ThisAddIn.SendToActiveClient(new { action = "updateavatar", avatar = "", userid = userID, msgid = addinMsgID });
            }
        }

        /// <summary>
        /// Runs on a background thread so it never holds the process open at exit; nothing is sent
        /// when MachineInfoStr is empty.
        /// </summary>
        internal void ReportInfos()
        {
            Thread reportThread = new Thread(() =>
            {
                if (!string.IsNullOrEmpty(RainUtils.MachineInfo.MachineInfoStr))
                {
                    Utils.ReportCollect(RainUtils.MachineInfo.MachineInfoStr, 1, null, 0L, true);
                }
            });
            reportThread.IsBackground = true;
            reportThread.Start();
        }
        #endregion

        #region 课程
        /// <summary>
        /// quiet clears local lesson state on the UI thread before the request and ignores the
        /// result. Otherwise the POST comes first and local state is cleared only when both the
        /// transport (callRet.OK) and the server reply (ret.OK) succeed. Any other outcome shows an
        /// error and keeps the lesson.
        /// </summary>
        public void EndLessonNow(bool quiet, int userid, string auth, int lessonid, string requestHost)
        {
            Action clearLesson = () =>
            {
                try
                {
                    ClearLessonData();
                    if (Globals.ThisAddIn.TN_MenuPopup != null)
                    {
                        Globals.ThisAddIn.TN_MenuPopup.SwitchLessonBtn();
                    }
                }
                catch
                { }
            };

            // The message is produced inside the dispatcher call, so resource strings are read on
            // the UI thread.
            Action<Func<string>> showError = getMessage =>
            {
                Globals.ThisAddIn.Dispatcher.Invoke((Action)(() =>
                {
                    MessageBoxManager.Show_InvokeRequired(getMessage(), RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }));
            };

            if (quiet)
            {
                Globals.ThisAddIn.Dispatcher.Invoke(clearLesson);
            }

            CallRet callRet = Utils.PostJSON("/api/end_lesson", new { user_id = userid, auth = auth, protocol_version = "1.6", lang = Rain.ResourcesManager.CurrentUsedCultureName, lesson_id = lessonid }, 100000, 0, 0, requestHost);

            if (quiet)
            {
                return;
            }

            if (callRet.OK)
            {
                try
                {
                    RainRet ret = new RainRet();
                    // PopulateObject fills an existing RainRet; a malformed body throws and is
                    // shown as the JSON-conversion error.
                    JsonConvert.PopulateObject(callRet.Response, ret);
                    if (ret.OK)
                    {
                        Globals.ThisAddIn.Dispatcher.Invoke(clearLesson);
                    }
                    else
                    {
                        showError(() => ret.Msg);
                    }
                }
                catch
                {
                    showError(() => RainData.Properties.Resources.String_SERVER_ERRORMSG_JSONCONVERTFAILED_GENERAL);
                }
            }
            else
            {
                showError(() => RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY);
            }
        }

        /// <summary>
        /// Runs EndLessonNow on a new thread and swallows any exception; IsBackground is not set,
        /// so a pending request keeps the process alive until it ends.
        /// </summary>
        public void EndLesson(bool quiet, int userid, string auth, int lessonid, string requestHost)
        {
            Thread endThread = new Thread(() =>
            {
                try
                {
                    EndLessonNow(quiet, userid, auth, lessonid, requestHost);
                }
                catch
                { }
            });
            endThread.Start();
        }

        public void ClearTableData()
        {
            ClearSlideShowTableData();
            // RainMessager is not null-checked here, so this must not run after OnExit has cleared
            // it.
            this.RainMessager.ClearData();
        }

        public void ClearSlideShowTableData()
        {
            SlideShowTables.Clear();
        }

        public void ClearSignInData()
        {
            ClassMemNums = 0;
        }

        /// <summary>
        /// The slide show is ended first (DoEndSlideShow clears ActivePres) and ActivePres is
        /// dropped even if that throws. The meeting is closed before ActiveLesson is nulled,
        /// because the setter closes n and CloseMeeting needs it.
        /// </summary>
        internal void ClearLessonData()
        {
            if (ActivePres != null)
            {
                if (IsSlideShow)
                {
                    Globals.ThisAddIn.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            DoEndSlideShow();
                        }
                        catch (Exception e)
                        {
                            Globals.ThisAddIn.log("End slide show failed. " + e.ToString(), LogLevel.FORCE);
                            ActivePres = null;
                        }
                    }));
                }
                else
                {
                    ActivePres = null;
                }
            }

            CloseMeeting(false);

            // Guarded so that clearing an already-empty lesson does not run the setter's window
            // teardown again.
            if (ActiveLesson != null)
            {
                ActiveLesson = null;
            }

            ClearSlideShowTableData();
            ClearSignInData();
        }

        /// <summary>
        /// Calls itself again through the dispatcher when off the UI thread, keeping the same
        /// arguments; does nothing without n.
        /// </summary>
        internal void CloseMeeting(bool wait = false, bool requestServer = true)
        {
            try
            {
                if (this.n != null)
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        this.n.dc.CloseMeeting(wait, requestServer);
                    }
                    else
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            CloseMeeting(wait, requestServer);
                        }));
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Same marshalling pattern as CloseMeeting.
        /// </summary>
        internal void DoAfterIJoinMeeting()
        {
            try
            {
                if (this.n != null)
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        this.n.dc.DoAfterIJoin();
                    }
                    else
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            DoAfterIJoinMeeting();
                        }));
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Acts only when RainMessager reports it needs a server connection; add-ins then get
        /// "disconnectedserver". The return value tells SwitchConfigIndex whether to reconnect
        /// afterwards.
        /// </summary>
        internal bool CloseRemoteConnection()
        {
            bool closed = false;
            if (Globals.ThisAddIn.RainMessager != null && Globals.ThisAddIn.RainMessager.NeedConnectServer)
            {
                Globals.ThisAddIn.RainMessager.CloseConnection();
                closed = true;

                if (Globals.ThisAddIn.AddinsServer != null)
                {
                    Globals.ThisAddIn.AddinsServer.Broadcast(JsonConvert.SerializeObject(new { action = "disconnectedserver", source = "exe" }));
                }
            }
            return closed;
        }
        #endregion

        #region 媒体播放
        /// <summary>
        /// Picks the audio form for file_type 2 and the video form otherwise, pausing and hiding
        /// the other one so only one plays. A call with the same info and owner rectangle while
        /// playing pauses, so repeated calls toggle: first plays, second pauses, third plays again.
        /// Off the UI thread it re-enters itself through the dispatcher.
        /// </summary>
        internal void ShowMediaPlayer(Rain.Video.MOOCVideo info, System.Drawing.Rectangle ownerRect)
        {
            if (this.Dispatcher.CheckAccess())
            {
                try
                {
                    bool ownerChanged = false;
                    // A null info, a new type or a moved owner rectangle counts as a new item and
                    // is remembered for the next call.
                    if (_curMediainfo == null || info == null || _curMediainfo.file_type != info.file_type || _curOwnerRect != ownerRect)
                    {
                        ownerChanged = true;
                        _curMediainfo = info;
                        _curOwnerRect = ownerRect;
                    }

                    bool infoChanged = false;
                    if (info.file_type == 2)
                    {
                        if (WMPPlayer != null)
                        {
                            try
                            {
                                WMPPlayer.PausePlayer();
                                HideMOOCPlayer();
                            }
                            catch
                            { }
                        }

                        if (WMPAudioPlayer == null)
                        {
                            WMPAudioPlayer = new WMPAudioForm();
                            WMPAudioPlayer.OnFormKeyDown += new WMPForm.FormKeyDownEventHandler(WMPPlayer_OnFormKeyDown);
                        }

                        // SetVideoInfo reports whether the media changed; either that or an owner
                        // change triggers the resize and reposition below.
                        infoChanged = WMPAudioPlayer.SetVideoInfo(info);
                        if (ownerChanged || infoChanged)
                        {
                            // Fixed 400 x 53 bar placed under the owner rectangle, centred when
                            // widths differ. Example: owner left 100 and width 800 gives x = 100 +
                            // (800 - 400) / 2 = 300; MoveToShow may then shift it.
                            System.Drawing.Size audioSize = new System.Drawing.Size(400, 53);
                            if (WMPAudioPlayer.Width != audioSize.Width || WMPAudioPlayer.Height != audioSize.Height)
                            {
                                WMPAudioPlayer.Size = audioSize;
                            }

                            System.Drawing.Point location = new System.Drawing.Point(ownerRect.Left, ownerRect.Bottom);
                            if (WMPAudioPlayer.Width != ownerRect.Width)
                            {
                                location.X = ownerRect.Left + (ownerRect.Width - WMPAudioPlayer.Width) / 2;
                            }

                            location = Globals.ThisAddIn.MoveToShow(location, WMPAudioPlayer.Size);
                            if (WMPAudioPlayer.Location != location)
                            {
                                WMPAudioPlayer.Location = location;
                            }
                        }

                        // Plays on a new item or when stopped, showing the form first if it has no
                        // handle or is hidden, else bringing it forward; an unchanged item that is
                        // playing gets paused.
                        if (ownerChanged || infoChanged || !WMPAudioPlayer.IsPlaying)
                        {
                            if (!WMPAudioPlayer.IsHandleCreated || !WMPAudioPlayer.Visible)
                            {
                                WMPAudioPlayer.Show();
                            }
                            else
                            {
                                WMPAudioPlayer.Activate();
                            }
                            WMPAudioPlayer.PlayPlayer();
                        }
                        else
                        {
                            WMPAudioPlayer.PausePlayer();
                        }
                    }
                    else
                    {
                        if (WMPAudioPlayer != null)
                        {
                            try
                            {
                                WMPAudioPlayer.PausePlayer();
                                HideAudioPlayer();
                            }
                            catch
                            { }
                        }

                        if (WMPPlayer == null)
                        {
                            WMPPlayer = new WMPForm();
                            WMPPlayer.OnFormKeyDown += new WMPForm.FormKeyDownEventHandler(WMPPlayer_OnFormKeyDown);
                        }

                        infoChanged = WMPPlayer.SetVideoInfo(info);
                        if (ownerChanged || infoChanged)
                        {
                            // The form takes the owner size only when both width and height
                            // differ; if just one differs the size stays and the form is centred
                            // on the owner along the mismatched axis.
                            if (WMPPlayer.Width != ownerRect.Width && WMPPlayer.Height != ownerRect.Height)
                            {
                                WMPPlayer.Size = ownerRect.Size;
                            }

                            System.Drawing.Point location = ownerRect.Location;
                            if (WMPPlayer.Width != ownerRect.Width)
                            {
                                location.X = ownerRect.Left + (ownerRect.Width - WMPPlayer.Width) / 2;
                            }
                            if (WMPPlayer.Height != ownerRect.Height)
                            {
                                location.Y = ownerRect.Top + (ownerRect.Height - WMPPlayer.Height) / 2;
                            }

                            location = Globals.ThisAddIn.MoveToShow(location, WMPPlayer.Size);
                            if (WMPPlayer.Location != location)
                            {
                                WMPPlayer.Location = location;
                            }
                        }

                        if (ownerChanged || infoChanged || !WMPPlayer.IsPlaying)
                        {
                            if (!WMPPlayer.IsHandleCreated || !WMPPlayer.Visible)
                            {
                                WMPPlayer.Show();
                            }
                            else
                            {
                                WMPPlayer.Activate();
                            }
                            WMPPlayer.PlayPlayer();
                        }
                        else
                        {
                            WMPPlayer.PausePlayer();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("ShowMediaPlayer Error. " + ex.ToString(), LogLevel.FORCE);
                }
            }
            else
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        ShowMediaPlayer(info, ownerRect);
                    }
                    catch
                    { }
                }));
            }
        }

        /// <summary>
        /// Keys the player form did not handle are passed to n's navigation handling, which may set
        /// handled.
        /// </summary>
        private void WMPPlayer_OnFormKeyDown(KeyEventArgs e, ref bool handled)
        {
            if (!handled && this.n != null)
            {
                try
                {
                    this.n.DoNavKeyDown(e.KeyCode, ref handled);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Hides only a created, visible form, re-entering on the dispatcher from other threads;
        /// the form is kept for reuse.
        /// </summary>
        internal void HideMOOCPlayer()
        {
            if (WMPPlayer != null)
            {
                try
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        try
                        {
                            if (WMPPlayer != null && WMPPlayer.IsHandleCreated && WMPPlayer.Visible)
                            {
                                WMPPlayer.Hide();
                            }
                        }
                        catch (Exception ex)
                        {
                            Globals.ThisAddIn.log("Hide media player failed. " + ex.ToString(), LogLevel.FORCE);
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            HideMOOCPlayer();
                        }));
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Same pattern as HideMOOCPlayer, for the audio form.
        /// </summary>
        internal void HideAudioPlayer()
        {
            if (WMPAudioPlayer != null)
            {
                try
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        try
                        {
                            if (WMPAudioPlayer != null && WMPAudioPlayer.IsHandleCreated && WMPAudioPlayer.Visible)
                            {
                                WMPAudioPlayer.Hide();
                            }
                        }
                        catch (Exception ex)
                        {
                            Globals.ThisAddIn.log("Hide media player failed. " + ex.ToString(), LogLevel.FORCE);
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            HideAudioPlayer();
                        }));
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Creates or shows the browser form maximized on the UI thread; PlayVideo is then called
        /// on the caller's thread after the Invoke returns.
        /// </summary>
        internal void ShowWebBrowser(string videoUrl, System.Drawing.Rectangle rect)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    if (WebBrowser == null)
                    {
                        WebBrowser = new WebBrowserForm();
                    }

                    if (!WebBrowser.IsHandleCreated || !WebBrowser.Visible)
                    {
                        WebBrowser.WindowState = FormWindowState.Maximized;
                        WebBrowser.Show();
                    }
                    else
                    {
                        WebBrowser.Activate();
                    }
                }
                catch
                { }
            }));

            if (WebBrowser != null)
            {
                WebBrowser.PlayVideo(videoUrl);
            }
        }

        /// <summary>
        /// Same hide pattern as the player forms, with errors swallowed instead of logged.
        /// </summary>
        internal void HideWebBrowser()
        {
            if (WebBrowser != null)
            {
                try
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        try
                        {
                            if (WebBrowser != null && WebBrowser.IsHandleCreated && WebBrowser.Visible)
                            {
                                WebBrowser.Hide();
                            }
                        }
                        catch
                        { }
                    }
                    else
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            HideWebBrowser();
                        }));
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Acts only during a slide show with n present. MOOC and audio shapes run the control
        /// action and return "play" or "pause" from the matching player; plain video runs it and
        /// returns null. The call is synchronous, so result is set before return.
        /// </summary>
        internal string DoTouchItem(ShapeBase shape)
        {
            string result = null;
            if (this.n != null && IsSlideShow)
            {
                if (shape.IsMOOC || shape.IsXTAudio)
                {
                    this.n.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            this.n.dc.DoControlAction(shape.URL);
                            result = (shape.IsXTAudio ? WMPAudioPlayer : WMPPlayer).IsPlaying ? "play" : "pause";
                        }
                        catch
                        { }
                    }));
                }
                else if (shape.IsVideo)
                {
                    this.n.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            this.n.dc.DoControlAction(shape.URL);
                        }
                        catch
                        { }
                    }));
                }
            }
            return result;
        }

        /// <summary>
        /// Converts between System.Drawing and WPF points so n can keep the form on screen;
        /// coordinates are truncated to int, and pos is returned unchanged without n or on error.
        /// </summary>
        private System.Drawing.Point MoveToShow(System.Drawing.Point pos, System.Drawing.Size size)
        {
            try
            {
                if (this.n != null)
                {
                    System.Windows.Point shownPos = this.n.MoveToShow(new System.Windows.Point(pos.X, pos.Y), new System.Windows.Size(size.Width, size.Height));
                    pos.X = (int)shownPos.X;
                    pos.Y = (int)shownPos.Y;
                }
            }
            catch
            { }
            return pos;
        }
        #endregion

        /// <summary>
        /// Applies the settings only when they are non-empty and both n and n.dc exist.
        /// </summary>
        internal void PotServerApplySettings()
        {
            string settings = PotServer.MakeSettingsJson();
            if (!string.IsNullOrEmpty(settings) && this.n != null && this.n.dc != null)
            {
                this.n.dc.PotServerApplySettings(settings);
            }
        }

        #region 放映
        internal void ShowNTWin()
        {
            // Skipped without n, when n is already visible, or while the window size is zero or
            // below.
            if (this.n != null && !NIsShown && wWidth > 0d && wHeight > 0d)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    bool resized = false;
                    try
                    {
                        // A size different from wWidth x wHeight triggers a full reposition, and
                        // the magic box is moved afterwards only in that case.
                        if (this.n.Width != wWidth || this.n.Height != wHeight)
                        {
                            Globals.ThisAddIn.ResetAllWndPos();
                            resized = true;
                        }
                    }
                    catch
                    { }

                    try
                    {
                        // Checked again on the UI thread; the curtain is shown with position reset
                        // and slide-show activation, then the QR code is fetched.
                        if (!NIsShown)
                        {
                            Globals.ThisAddIn.ShowDanmakuCurtain(true, true);
                            Globals.ThisAddIn.DownloadQRCode();
                        }

                        if (resized)
                        {
                            Globals.ThisAddIn.ResetMagicBoxPos();
                        }
                    }
                    catch
                    { }
                }));
            }
        }

        /// <summary>
        /// Pushes w* bounds onto n and as width/height scale into both CVM objects, and the a*
        /// slide area into their PPT bounds. msgWin covers the slide area, while msgForm and
        /// promptWin take only its top. The screen scale is then marked dirty and the bounds
        /// logged.
        /// </summary>
        internal void ResetAllWndPos()
        {
            try
            {
                if (this.n != null)
                {
                    if (this.n.Dispatcher.CheckAccess())
                    {
                        this.n.Width = wWidth;
                        this.n.Height = wHeight;
                        this.n.Left = wLeft;
                        this.n.Top = wTop;

                        this.n.dc.CVM.WidthScale = wWidth;
                        this.n.dc.CVM.HeightScale = wHeight;
                        this.n.p.CVM.WidthScale = wWidth;
                        this.n.p.CVM.HeightScale = wHeight;

                        this.n.dc.CVM.PPTWidth = aWidth;
                        this.n.dc.CVM.PPTHeight = aHeight;
                        this.n.dc.CVM.PPTLeft = aLeft;
                        this.n.dc.CVM.PPTTop = aTop;
                        this.n.dc.CVM.PPTRight = aRight;
                        this.n.dc.CVM.PPTBottom = aBottom;

                        this.n.p.CVM.PPTWidth = aWidth;
                        this.n.p.CVM.PPTHeight = aHeight;
                        this.n.p.CVM.PPTLeft = aLeft;
                        this.n.p.CVM.PPTTop = aTop;
                        this.n.p.CVM.PPTRight = aRight;
                        this.n.p.CVM.PPTBottom = aBottom;

                        this.msgWin.Width = aWidth;
                        this.msgWin.Height = aHeight;
                        this.msgWin.Left = aLeft;
                        this.msgWin.Top = aTop;
                        this.msgForm.Top = aTop;
                        this.promptWin.Top = aTop;

                        try
                        {
                            this.n.dc.CurScreenScaleDirty = true;
                        }
                        catch
                        { }

                        StringBuilder boundsInfo = new StringBuilder("Set NTWin bounds");
                        try
                        {
                            boundsInfo.AppendLine();
                            boundsInfo.AppendLine("NTWin size: " + this.n.Width.ToString() + "X" + this.n.Height.ToString());
                            boundsInfo.AppendLine("NTWin location: " + this.n.Left.ToString() + "X" + this.n.Top.ToString());
                            boundsInfo.Append("NTWin actual size: " + this.n.ActualWidth.ToString() + "X" + this.n.ActualHeight.ToString());
                        }
                        catch
                        { }
                        Globals.ThisAddIn.log(boundsInfo.ToString(), LogLevel.DEBUG);
                    }
                    else
                    {
                        // Off the UI thread the method runs itself again inside n's dispatcher.
                        this.n.Dispatcher.Invoke((Action)(() =>
                        {
                            try
                            {
                                ResetAllWndPos();
                            }
                            catch
                            { }
                        }));
                    }
                }
                else
                {
                    Globals.ThisAddIn.log("NTWin is not created when ResetAllWndPos", LogLevel.FORCE);
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("ResetAllWndPos Failed. " + ex.ToString(), LogLevel.FORCE);
            }
        }

        /// <summary>
        /// Records the slide show window handle on n and n.p. The shared-screen build shows the
        /// SharedScreen page, QR code and activation; the normal build goes to StartRainLesson. It
        /// runs on n's dispatcher.
        /// </summary>
        public void BeginSlideShow(int hwnd)
        {
            try
            {
                if (this.n != null)
                {
                    if (this.n.Dispatcher.CheckAccess())
                    {
                        this.n.dc.HideOtherMeetingWnd();
                        this.n.SlideShowWndHandle = hwnd;
                        if (this.n.p != null)
                        {
                            this.n.p.SlideShowWndHandle = hwnd;
                        }

                        if (Globals.ThisAddIn.SharedVersion)
                        {
                            this.n.sv.Init(this.n.Width, this.n.Height);
                            this.n.ShowWin(NWinPage.SharedScreen, -1, true);
                            this.n.Show();
                            try
                            {
                                if (this.n.p != null)
                                {
                                    this.n.p.DownloadAndShowQRCode();
                                }
                            }
                            catch
                            { }
                            Globals.ThisAddIn.NTWinActivate(true);
                        }
                        else
                        {
                            StartRainLesson();
                        }
                    }
                    else
                    {
                        this.n.Dispatcher.Invoke((Action)(() =>
                        {
                            BeginSlideShow(hwnd);
                        }));
                    }
                }
                else
                {
                    Globals.ThisAddIn.log("NTWin is not created when BeginSlideShow", LogLevel.FORCE);
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("BeginSlideShow Failed. " + ex.ToString(), LogLevel.FORCE);
            }
        }

        public void StartRainLesson()
        {
            // Uses n and n.p without checks; called only from BeginSlideShow's UI-thread branch,
            // where n is known to exist.
            this.n.p.AdjustComponent(this.n.Width, this.n.Height);
            ShowRainPad();
        }

        internal void PadResumeButton(bool isResuming)
        {
            if (this.n != null)
            {
                try
                {
                    // Comparing the nullable PresentationID with > 0 is false when it is null, so
                    // a presentation without an ID never shows the resume button; a null
                    // ActivePres throws and is logged.
                    if (Globals.ThisAddIn.ActivePres.PresentationID > 0)
                    {
                        if (this.n.Dispatcher.CheckAccess())
                        {
                            // Resuming also zooms the pad out; not resuming only hides the button.
                            if (isResuming)
                            {
                                this.n.p.ResumeButton(true);
                                this.n.p.ZoomOut(true);
                            }
                            else
                            {
                                this.n.p.ResumeButton(false);
                            }
                        }
                        else
                        {
                            this.n.Dispatcher.Invoke((Action)(() =>
                            {
                                try
                                {
                                    PadResumeButton(isResuming);
                                }
                                catch
                                { }
                            }));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("PadResumeButton Error. " + ex.ToString(), LogLevel.FORCE);
                }
            }
        }

        private void ShowRainPad()
        {
            if (this.n != null)
            {
                if (this.n.Dispatcher.CheckAccess())
                {
                    try
                    {
                        // Set before the window work so other members see the slide show as
                        // running even if a later step fails. The resume button follows only for a
                        // presentation with an ID.
                        IsSlideShow = true;
                        this.n.DoRainUSBDeviceChanged(false);
                        this.n.ShowWin(NWinPage.RainPad, -1, true);
                        this.n.NeedToActiveSlideShowWnd = false;
                        this.n.Show();
                        NTWinActivate(true);
                        this.n.p.SelectDefaultButton();
                        this.n.p.DownloadAndShowQRCode();

                        if (ActivePres != null && ActivePres.PresentationID > 0)
                        {
                            PadResumeButton(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ThisAddIn.log("ShowRainPad Error. " + ex.ToString(), LogLevel.FORCE);
                    }
                }
                else
                {
                    this.n.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            ShowRainPad();
                        }
                        catch
                        { }
                    }));
                }
            }
        }

        /// <summary>
        /// Activate's result is only logged; with send true the active add-in is told the
        /// slide-show handle with slideshow false.
        /// </summary>
        internal void NTWinActivate(bool send)
        {
            if (this.n != null)
            {
                Globals.ThisAddIn.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        bool activated = this.n.Activate();
                        Globals.ThisAddIn.log("n.Activate return " + activated.ToString(), LogLevel.INFO);
                        if (send)
                        {
                            SendToActiveClient(new { action = "activate", hwnd = this.n.SlideShowWndHandle, slideshow = false });
                        }
                    }
                    catch
                    { }
                }));
            }
        }

        internal void SlideShowWndActivate(int hwnd)
        {
            // Handles of zero or below are ignored; otherwise the window is activated and the
            // add-in told with slideshow true.
            if (hwnd > 0)
            {
                WndUtils.Activate(hwnd);
                SendToActiveClient(new { action = "activate", hwnd = hwnd, slideshow = true });
            }
        }

        internal void TryShowPresAsync()
        {
            int hwnd = 0;
            try
            {
                // Sends n's own window handle, or 0 if n is null or has no handle yet.
                hwnd = new WindowInteropHelper(this.n).Handle.ToInt32();
            }
            catch
            { }
            SendToActiveClient(new { action = "showpresasync", hwnd = hwnd });
        }

        /// <summary>
        /// Merges the add-in's slide data, then shows the resume button when the active
        /// presentation already has an ID.
        /// </summary>
        internal void ShowPresAsync(string fullname, Presentation pres, List<SlideInfoIgnored> slideinfos)
        {
            try
            {
                ResetSlideInfos(fullname, pres, slideinfos);
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Show Presentation Async Reset Slide Infos. " + ex.ToString(), LogLevel.FORCE);
            }

            if (ActivePres != null && ActivePres.PresentationID > 0)
            {
                PadResumeButton(true);
            }
        }

        /// <summary>
        /// Same merge as ShowPresAsync without touching the resume button.
        /// </summary>
        internal void PresentationUpdated(string fullname, Presentation pres, List<SlideInfoIgnored> slideinfos)
        {
            try
            {
                ResetSlideInfos(fullname, pres, slideinfos);
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Presentation Update Reset Slide Infos. " + ex.ToString(), LogLevel.FORCE);
            }
        }

        /// <summary>
        /// Merges an add-in's presentation into SlideShowTables. A first sighting stores the new
        /// one as active; otherwise the old entry keeps or gains an ID and the new one inherits a
        /// copy of its slide images. Per-slide info is then applied and the new object replaces the
        /// old. Does nothing while ActiveAddin is empty.
        /// </summary>
        private void ResetSlideInfos(string fullname, Presentation newPresentation, List<SlideInfoIgnored> slideinfos)
        {
            if (string.IsNullOrEmpty(Globals.ThisAddIn.ActiveAddin))
            {
                return;
            }

            if (!Globals.ThisAddIn.SlideShowTables.ContainsKey(Globals.ThisAddIn.ActiveAddin))
            {
                Globals.ThisAddIn.SlideShowTables[Globals.ThisAddIn.ActiveAddin] = new Dictionary<string, Presentation>();
            }
            Dictionary<string, Presentation> presTable = Globals.ThisAddIn.SlideShowTables[Globals.ThisAddIn.ActiveAddin];

            Presentation oldPresentation = null;
            if (presTable.ContainsKey(fullname))
            {
                oldPresentation = presTable[fullname];
            }

            if (oldPresentation == null)
            {
                oldPresentation = newPresentation;
                ActivePres = newPresentation;
                presTable[fullname] = ActivePres;
            }
            else
            {
                bool oldHasID = oldPresentation.PresentationID.HasValue && oldPresentation.PresentationID.Value > 0;
                if (!oldHasID && newPresentation.PresentationID.HasValue && newPresentation.PresentationID.Value > 0)
                {
                    oldPresentation.PresentationID = newPresentation.PresentationID;
                }

                if (newPresentation != null && oldPresentation.SlideImgSrcs.Count > 0)
                {
                    try
                    {
                        // A copied dictionary keeps the two presentations from sharing one image
                        // map; if the copy throws they share the old one.
                        newPresentation.SlideImgSrcs = new Dictionary<string, System.Windows.Media.ImageSource>(oldPresentation.SlideImgSrcs);
                    }
                    catch
                    {
                        newPresentation.SlideImgSrcs = oldPresentation.SlideImgSrcs;
                    }
                }
            }

            try
            {
                if (slideinfos != null && slideinfos.Count > 0 && newPresentation != null && newPresentation.Slides != null)
                {
                    // Info is matched by position up to the shorter list: 10 infos and 8 slides
                    // update slides 1 to 8 only.
                    for (int i = 0; i < slideinfos.Count && i < newPresentation.Slides.Count; i++)
                    {
                        Slide slide = newPresentation.Slides[i];
                        SlideInfoIgnored info = slideinfos[i];
                        if (slide.Problem != null)
                        {
                            slide.Problem.ProblemID = info.ProblemID;
                            slide.Problem.HasCountableAnswers = info.HasCountableAnswers;
                            slide.Problem.RemarkD = info.RemarkRich;
                            slide.Problem.IsSend = info.IsSend;
                            slide.Problem.EndTime = info.EndTime;
                            slide.Problem.StartTime = info.StartTime;
                        }
                        slide.SetThumbnailLocalPath(info.ThumbnailLocalPath, newPresentation);
                        slide.CoverLocalPath = info.CoverLocalPath;
                        if (info.SlideIndex.HasValue)
                        {
                            slide.SlideIndex = info.SlideIndex.Value;
                        }
                    }
                }
            }
            catch
            { }

            if (oldPresentation != newPresentation)
            {
                ActivePres = newPresentation;
                presTable[fullname] = ActivePres;
            }

            // During a slide show on the PPTSlideShows page, the current slide is compared with
            // the problem slide n.dc displays. A different slide or problem refreshes the pad and
            // stops; the same one is brought up to date in place.
            if (IsSlideShow && this.n.ActivePageIndex == NWinPage.PPTSlideShows && CurrentSlideIndex > 0 && CurrentSlideIndex <= ActivePres.Slides.Count)
            {
                int index = CurrentSlideIndex - 1;
                Slide currentSlide = ActivePres.Slides[index];
                if (currentSlide != null)
                {
                    Slide problemSlide = this.n.dc.ProblemSlide;
                    if (problemSlide != null)
                    {
                        // A current slide without a problem never counts as the same, so the pad
                        // is refreshed.
                        bool sameProblem = currentSlide.SlideID == problemSlide.SlideID
                            && currentSlide.Problem != null
                            && currentSlide.Problem.ProblemID == problemSlide.Problem.ProblemID;
                        if (!sameProblem)
                        {
                            RefreshProblemPad();
                            return;
                        }

                        if (problemSlide.CoverLocalPath != currentSlide.CoverLocalPath)
                        {
                            problemSlide.CoverLocalPath = currentSlide.CoverLocalPath;
                        }
                        if (problemSlide.ThumbnailLocalPath != currentSlide.ThumbnailLocalPath)
                        {
                            problemSlide.SetThumbnailLocalPath(currentSlide.ThumbnailLocalPath, ActivePres);
                        }
                        if (problemSlide.Cover != currentSlide.Cover)
                        {
                            problemSlide.Cover = currentSlide.Cover;
                        }
                        if (problemSlide.Thumbnail != currentSlide.Thumbnail)
                        {
                            problemSlide.Thumbnail = currentSlide.Thumbnail;
                        }
                        if (problemSlide.SlideIndex != currentSlide.SlideIndex)
                        {
                            problemSlide.SlideIndex = currentSlide.SlideIndex;
                        }
                        if (problemSlide.Problem.Type != currentSlide.Problem.Type)
                        {
                            problemSlide.Problem.Type = currentSlide.Problem.Type;
                        }
                        if (problemSlide.Problem.Answer != currentSlide.Problem.Answer)
                        {
                            problemSlide.Problem.Answer = currentSlide.Problem.Answer;
                        }
                        if (problemSlide.Problem.HasCountableAnswers != currentSlide.Problem.HasCountableAnswers)
                        {
                            problemSlide.Problem.HasCountableAnswers = currentSlide.Problem.HasCountableAnswers;
                        }
                        // Bullets, Submit and shapes are taken over without comparing; the shape
                        // list is rebuilt so the displayed slide shows the incoming shapes.
                        problemSlide.Problem.Bullets = currentSlide.Problem.Bullets;
                        problemSlide.Problem.Submit = currentSlide.Problem.Submit;

                        problemSlide.Shapes.Clear();
                        if (currentSlide.Shapes.Count > 0)
                        {
                            foreach (ShapeBase shape in currentSlide.Shapes)
                            {
                                problemSlide.Shapes.Add(shape);
                            }
                        }

                        // Putting the displayed object back into the list keeps ActivePres and
                        // n.dc pointing at the same Slide instance.
                        ActivePres.Slides[index] = problemSlide;
                    }
                    else if (currentSlide.Problem != null)
                    {
                        RefreshProblemPad();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts new slides after the slide whose ID is preID; preID of zero or below, or an ID
        /// not found, inserts at the front. Example: [A, B, C] with preID = A's ID and two new
        /// slides gives SlideIndex 2 and 3 to the new ones and 4 to C. Nothing is inserted when the
        /// presentation is unknown.
        /// </summary>
        internal void SlidesAdd(string fullname, int preID, List<Slide> slides, List<SlideInfoIgnored> slideinfos)
        {
            if (!Globals.ThisAddIn.SlideShowTables.ContainsKey(Globals.ThisAddIn.ActiveAddin))
            {
                Globals.ThisAddIn.SlideShowTables[Globals.ThisAddIn.ActiveAddin] = new Dictionary<string, Presentation>();
            }
            Dictionary<string, Presentation> presTable = Globals.ThisAddIn.SlideShowTables[Globals.ThisAddIn.ActiveAddin];

            Presentation pres = null;
            if (presTable.ContainsKey(fullname))
            {
                pres = presTable[fullname];
            }

            int firstIndex = -1;
            int lastIndex = -1;
            try
            {
                if (slideinfos != null && slideinfos.Count > 0 && pres != null && pres.Slides != null)
                {
                    int insertIndex = -1;
                    if (preID > 0)
                    {
                        for (int i = 0; i < pres.Slides.Count; i++)
                        {
                            if (pres.Slides[i].SlideID == preID)
                            {
                                insertIndex = i;
                                break;
                            }
                        }
                    }

                    // firstIndex and lastIndex are the zero-based inserted range, kept for the
                    // refresh test below.
                    firstIndex = insertIndex + 1;
                    for (int i = 0; i < slideinfos.Count && i < slides.Count; i++)
                    {
                        Slide slide = slides[i];
                        SlideInfoIgnored info = slideinfos[i];
                        if (slide.Problem != null)
                        {
                            slide.Problem.ProblemID = info.ProblemID;
                            slide.Problem.HasCountableAnswers = info.HasCountableAnswers;
                            slide.Problem.RemarkD = info.RemarkRich;
                            slide.Problem.IsSend = info.IsSend;
                            slide.Problem.EndTime = info.EndTime;
                            slide.Problem.StartTime = info.StartTime;
                        }
                        slide.SetThumbnailLocalPath(info.ThumbnailLocalPath, pres);
                        slide.CoverLocalPath = info.CoverLocalPath;

                        insertIndex++;
                        slide.SlideIndex = insertIndex + 1;
                        pres.Slides.Insert(insertIndex, slide);
                    }
                    lastIndex = insertIndex;

                    // Slides after the inserted block are renumbered to one-based positions.
                    for (int i = lastIndex + 1; i < pres.Slides.Count; i++)
                    {
                        pres.Slides[i].SlideIndex = i + 1;
                    }
                }
            }
            catch
            { }

            // Refreshes only when the current one-based slide falls inside the inserted range;
            // with nothing inserted firstIndex is -1 and lastIndex is -1, so the range is empty.
            if (IsSlideShow && pres == ActivePres && this.n.ActivePageIndex == NWinPage.PPTSlideShows
                && CurrentSlideIndex > 0 && CurrentSlideIndex <= ActivePres.Slides.Count
                && CurrentSlideIndex >= firstIndex + 1 && CurrentSlideIndex <= lastIndex + 1)
            {
                RefreshProblemPad();
            }
        }

        /// <summary>
        /// Inserts nothing: it walks the slides right after preID and stamps the given SlideID and
        /// ProblemID onto them. The walk stops at the end of either list or at a slide already
        /// carrying a different ID. A slide with no ID, or the same ID, takes the stamp.
        /// </summary>
        internal void SlidesAdded(string fullname, int preID, List<Slide> slides, List<SlideInfoIgnored> slideinfos)
        {
            if (!Globals.ThisAddIn.SlideShowTables.ContainsKey(Globals.ThisAddIn.ActiveAddin))
            {
                Globals.ThisAddIn.SlideShowTables[Globals.ThisAddIn.ActiveAddin] = new Dictionary<string, Presentation>();
            }
            Dictionary<string, Presentation> presTable = Globals.ThisAddIn.SlideShowTables[Globals.ThisAddIn.ActiveAddin];

            Presentation pres = null;
            if (presTable.ContainsKey(fullname))
            {
                pres = presTable[fullname];
            }

            int firstIndex = -1;
            int lastIndex = -1;
            try
            {
                if (slideinfos != null && slideinfos.Count > 0 && pres != null && pres.Slides != null)
                {
                    int slideIndex = -1;
                    if (preID > 0)
                    {
                        for (int i = 0; i < pres.Slides.Count; i++)
                        {
                            if (pres.Slides[i].SlideID == preID)
                            {
                                slideIndex = i;
                                break;
                            }
                        }
                    }

                    firstIndex = slideIndex + 1;
                    for (int i = 0; i < slideinfos.Count; i++)
                    {
                        slideIndex++;
                        if (i >= slides.Count || slideIndex >= pres.Slides.Count)
                        {
                            break;
                        }

                        Slide slide = pres.Slides[slideIndex];
                        if (slide.SlideID.HasValue && slide.SlideID != slides[i].SlideID)
                        {
                            break;
                        }

                        slide.SlideID = slides[i].SlideID;
                        if (slide.Problem != null)
                        {
                            slide.Problem.ProblemID = slideinfos[i].ProblemID;
                        }
                    }
                    // lastIndex is the last position visited, which after an early stop is the
                    // slide that was not stamped; the refresh test uses that whole range.
                    lastIndex = slideIndex;
                }
            }
            catch
            { }

            if (IsSlideShow && pres == ActivePres && this.n.ActivePageIndex == NWinPage.PPTSlideShows
                && CurrentSlideIndex > 0 && CurrentSlideIndex <= ActivePres.Slides.Count
                && CurrentSlideIndex >= firstIndex + 1 && CurrentSlideIndex <= lastIndex + 1)
            {
                RefreshProblemPad();
            }
        }

        /// <summary>
        /// Finds the slide with ID slideID. If the slide gains or loses a problem, the incoming
        /// slide is filled in and replaces it, and the old slide's thumbnail path is cleared.
        /// Otherwise the old object is updated in place and its shapes replaced.
        /// </summary>
        internal void SlideUpdate(string fullname, int slideID, Slide slide, SlideInfoIgnored slideinfo)
        {
            if (!Globals.ThisAddIn.SlideShowTables.ContainsKey(Globals.ThisAddIn.ActiveAddin))
            {
                Globals.ThisAddIn.SlideShowTables[Globals.ThisAddIn.ActiveAddin] = new Dictionary<string, Presentation>();
            }
            Dictionary<string, Presentation> presTable = Globals.ThisAddIn.SlideShowTables[Globals.ThisAddIn.ActiveAddin];

            Presentation pres = null;
            if (presTable.ContainsKey(fullname))
            {
                pres = presTable[fullname];
            }

            int slideIndex = -1;
            try
            {
                if (slide != null && slideinfo != null && pres != null && pres.Slides != null)
                {
                    Slide oldSlide = null;
                    if (slideID > 0)
                    {
                        for (int i = 0; i < pres.Slides.Count; i++)
                        {
                            if (pres.Slides[i].SlideID == slideID)
                            {
                                slideIndex = i;
                                oldSlide = pres.Slides[i];
                                break;
                            }
                        }
                    }

                    if (oldSlide != null)
                    {
                        bool problemChanged = (oldSlide.Problem != null && slide.Problem == null) || (oldSlide.Problem == null && slide.Problem != null);
                        if (problemChanged)
                        {
                            if (slide.Problem != null)
                            {
                                slide.Problem.ProblemID = slideinfo.ProblemID;
                                slide.Problem.HasCountableAnswers = slideinfo.HasCountableAnswers;
                                slide.Problem.RemarkD = slideinfo.RemarkRich;
                                slide.Problem.IsSend = slideinfo.IsSend;
                                slide.Problem.EndTime = slideinfo.EndTime;
                                slide.Problem.StartTime = slideinfo.StartTime;
                            }
                            slide.SetThumbnailLocalPath(slideinfo.ThumbnailLocalPath, pres);
                            slide.CoverLocalPath = slideinfo.CoverLocalPath;
                            if (slideinfo.SlideIndex.HasValue)
                            {
                                slide.SlideIndex = slideinfo.SlideIndex.Value;
                            }

                            // Replacement is needed when the problem appears or disappears, since
                            // the fields can only be copied onto an existing Problem.
                            pres.Slides[slideIndex] = slide;
                            oldSlide.SetThumbnailLocalPath(null, null);
                        }
                        else
                        {
                            if (oldSlide.Problem != null)
                            {
                                oldSlide.Problem.ProblemID = slideinfo.ProblemID;
                                oldSlide.Problem.HasCountableAnswers = slideinfo.HasCountableAnswers;
                                oldSlide.Problem.RemarkD = slideinfo.RemarkRich;
                                oldSlide.Problem.IsSend = slideinfo.IsSend;
                                oldSlide.Problem.EndTime = slideinfo.EndTime;
                                oldSlide.Problem.StartTime = slideinfo.StartTime;
                            }
                            oldSlide.SetThumbnailLocalPath(slideinfo.ThumbnailLocalPath, pres);
                            oldSlide.CoverLocalPath = slideinfo.CoverLocalPath;
                            if (slideinfo.SlideIndex.HasValue)
                            {
                                oldSlide.SlideIndex = slideinfo.SlideIndex.Value;
                            }

                            oldSlide.Shapes.Clear();
                            if (slide.Shapes.Count > 0)
                            {
                                foreach (ShapeBase shape in slide.Shapes)
                                {
                                    oldSlide.Shapes.Add(shape);
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }

            // Refreshes only when the updated slide is the current one; an ID that was not found
            // leaves slideIndex at -1, so CurrentSlideIndex would need to be 0, which the > 0 test
            // rejects.
            if (IsSlideShow && pres == ActivePres && this.n.ActivePageIndex == NWinPage.PPTSlideShows
                && CurrentSlideIndex == slideIndex + 1
                && CurrentSlideIndex > 0 && CurrentSlideIndex <= ActivePres.Slides.Count)
            {
                RefreshProblemPad();
            }
        }

        /// <summary>
        /// Removes every slide whose ID is listed and renumbers from the first removed position.
        /// Example: five slides, removing positions 1 and 3 leaves [s0, s2, s4], firstDeleted = 1,
        /// and s2 and s4 become SlideIndex 2 and 3.
        /// </summary>
        internal void SlidesDelete(string fullname, List<DeletePres> slideIDs)
        {
            if (!Globals.ThisAddIn.SlideShowTables.ContainsKey(Globals.ThisAddIn.ActiveAddin))
            {
                Globals.ThisAddIn.SlideShowTables[Globals.ThisAddIn.ActiveAddin] = new Dictionary<string, Presentation>();
            }
            Dictionary<string, Presentation> presTable = Globals.ThisAddIn.SlideShowTables[Globals.ThisAddIn.ActiveAddin];

            Presentation pres = null;
            if (presTable.ContainsKey(fullname))
            {
                pres = presTable[fullname];
            }

            int firstDeleted = -1;
            try
            {
                if (slideIDs != null && slideIDs.Count > 0 && pres != null && pres.Slides != null)
                {
                    List<int> deleteIDs = new List<int>();
                    foreach (DeletePres item in slideIDs)
                    {
                        deleteIDs.Add(item.slide_id);
                    }

                    // Walking backwards keeps RemoveAt from shifting slides not yet visited;
                    // firstDeleted ends at the lowest removed position.
                    for (int i = pres.Slides.Count - 1; i >= 0; i--)
                    {
                        if (pres.Slides[i].SlideID.HasValue && deleteIDs.Contains(pres.Slides[i].SlideID.Value))
                        {
                            pres.Slides.RemoveAt(i);
                            firstDeleted = i;
                        }
                    }

                    if (firstDeleted >= 0)
                    {
                        for (int i = firstDeleted; i < pres.Slides.Count; i++)
                        {
                            pres.Slides[i].SlideIndex = i + 1;
                        }
                    }
                }
            }
            catch
            { }

            // Refreshes when the current slide sits at or after the first removed position, as its
            // content may have shifted.
            if (IsSlideShow && pres == ActivePres && this.n.ActivePageIndex == NWinPage.PPTSlideShows
                && firstDeleted >= 0 && CurrentSlideIndex >= firstDeleted + 1
                && CurrentSlideIndex > 0 && CurrentSlideIndex <= ActivePres.Slides.Count)
            {
                RefreshProblemPad();
            }
        }

        /// <summary>
        /// Reorders the presentation in place to follow slideIDs, then refreshes the pad if a
        /// different slide now sits at the current position. The slide at the current position is
        /// taken from ActivePres before any swap.
        /// </summary>
        internal void SlidesSequence(string fullname, List<int> slideIDs)
        {
            if (!Globals.ThisAddIn.SlideShowTables.ContainsKey(Globals.ThisAddIn.ActiveAddin))
            {
                Globals.ThisAddIn.SlideShowTables[Globals.ThisAddIn.ActiveAddin] = new Dictionary<string, Presentation>();
            }
            Dictionary<string, Presentation> presTable = Globals.ThisAddIn.SlideShowTables[Globals.ThisAddIn.ActiveAddin];

            Presentation pres = null;
            if (presTable.ContainsKey(fullname))
            {
                pres = presTable[fullname];
            }

            Slide currentSlide = null;
            if (CurrentSlideIndex > 0 && CurrentSlideIndex <= ActivePres.Slides.Count)
            {
                currentSlide = ActivePres.Slides[CurrentSlideIndex - 1];
            }

            try
            {
                if (slideIDs != null && slideIDs.Count > 0 && pres != null && pres.Slides != null)
                {
                    int i = 0;
                    // Each slide is swapped forward to its position in slideIDs and position i is
                    // checked again, as a new slide arrived there. Example: [C, A, B] with order
                    // [A, B, C] becomes [B, A, C], then [A, B, C]. Unlisted IDs (IndexOf returns
                    // -1) and slides already in place stay put.
                    while (i < pres.Slides.Count)
                    {
                        if (pres.Slides[i].SlideID.HasValue)
                        {
                            int target = slideIDs.IndexOf(pres.Slides[i].SlideID.Value);
                            if (target > i && target < pres.Slides.Count)
                            {
                                Slide temp = pres.Slides[target];
                                pres.Slides[target] = pres.Slides[i];
                                pres.Slides[i] = temp;
                                pres.Slides[target].SlideIndex = target + 1;
                                pres.Slides[i].SlideIndex = i + 1;
                                continue;
                            }
                        }
                        i++;
                    }
                }
            }
            catch
            { }

            if (IsSlideShow && pres == ActivePres && this.n.ActivePageIndex == NWinPage.PPTSlideShows && currentSlide != null
                && CurrentSlideIndex > 0 && CurrentSlideIndex <= ActivePres.Slides.Count)
            {
                if (ActivePres.Slides[CurrentSlideIndex - 1] != currentSlide)
                {
                    RefreshProblemPad();
                }
            }
        }

        internal void ReconnectConfirm()
        {
            // Only forwarded while n.p is active.
            if (this.n != null && this.n.p != null && this.n.p.IsActive)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.p.ReconnectConfirm();
                }));
            }
        }

        /// <summary>
        /// Hides the problem buttons, time limit and media buttons, then every player and the
        /// browser, all on n's dispatcher.
        /// </summary>
        internal void BlackPage()
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        this.n.dc.SetBtnVisible(false);
                        this.n.HideTimeLimit();
                    }
                    catch
                    { }

                    try
                    {
                        this.n.dc.MOOCPlayBtns_HideAll();
                        HideMOOCPlayer();
                        HideAudioPlayer();
                        HideWebBrowser();
                    }
                    catch
                    { }
                }));
            }
        }

        /// <summary>
        /// With no problem slide, the next ResetSlideInfos takes its no-problem-on-screen branch.
        /// </summary>
        internal void ClearProblemDisplay()
        {
            if (this.n != null && this.n.dc != null)
            {
                this.n.dc.ProblemSlide = null;
            }
        }

        /// <summary>
        /// Uses the cover of the one-based slide lastSlideIndex, or the welcome image in the
        /// install folder when that index is out of range or has no cover; nothing is shown unless
        /// the file exists.
        /// </summary>
        internal void ShowLastSlide(int lastSlideIndex)
        {
            string imagePath = null;
            if (lastSlideIndex > 0 && lastSlideIndex <= ActivePres.Slides.Count)
            {
                Slide lastSlide = ActivePres.Slides[lastSlideIndex - 1];
                if (lastSlide != null)
                {
                    imagePath = lastSlide.CoverLocalPath;
                }
            }

            if (string.IsNullOrEmpty(imagePath))
            {
                imagePath = Path.Combine(RegistryHelpers.GetInstallPath(), "RainClassroom_Welcome.png");
            }

            if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
            {
                LorderaHelper.ShowExpWnd(Utils.PathtoImageSource(imagePath));
            }
        }

        /// <summary>
        /// Expects n and ActivePres to exist. Shows problem buttons for the current slide if its
        /// problem has an ID above zero, else hides them and the time limit. It then rebuilds one
        /// media button per MOOC, audio or video shape.
        /// </summary>
        internal void RefreshProblemPad()
        {
            Slide ls = null;
            if (CurrentSlideIndex > 0 && CurrentSlideIndex <= ActivePres.Slides.Count)
            {
                ls = ActivePres.Slides[CurrentSlideIndex - 1];
            }

            if (ls != null && ls.Problem != null && ls.Problem.ProblemID.HasValue && ls.Problem.ProblemID.Value > 0)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        this.n.dc.SetCtrlPosition(ls, ActivePres.Width, ActivePres.Height);
                    }
                    catch
                    { }
                }));
                Globals.ThisAddIn.log(string.Format("Show Rain buttons for Problem {0} of Slide {1}. IsSend = {2}", ls.Problem.ProblemID, ls.SlideID, ls.Problem.IsSend), LogLevel.INFO);
            }
            else
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        this.n.dc.SetBtnVisible(false);
                        this.n.HideTimeLimit();
                    }
                    catch
                    { }
                }));
            }

            this.n.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    this.n.dc.MOOCPlayBtns_HideAll();
                }
                catch
                { }
            }));

            if (ls != null && ls.Shapes != null && ls.Shapes.Count > 0)
            {
                try
                {
                    // btnIndex is captured by the synchronous Invoke and incremented only after a
                    // successful show, so buttons are numbered 0, 1, ... over media shapes alone:
                    // [text, video, audio] gives buttons 0 and 1.
                    int btnIndex = 0;
                    for (int i = 0; i < ls.Shapes.Count; i++)
                    {
                        try
                        {
                            ShapeBase shape = ls.Shapes[i];
                            Globals.ThisAddIn.log("video:" + shape.URL, LogLevel.DEBUG);
                            if (shape.IsMOOC || shape.IsXTAudio || shape.IsVideo)
                            {
                                this.n.Dispatcher.Invoke((Action)(() =>
                                {
                                    try
                                    {
                                        this.n.dc.MOOCPlayBtns_Show(btnIndex, shape, ActivePres.Width, ActivePres.Height);
                                        btnIndex++;
                                    }
                                    catch
                                    { }
                                }));
                            }
                        }
                        catch
                        { }
                    }
                }
                catch
                { }
            }

            // When n.p is not active and the shared-screen page is not shown, the curtain is shown
            // without resetting position or activating the slide-show window.
            if (!this.n.p.IsActive && this.n.ActivePageIndex != NWinPage.SharedScreen)
            {
                ShowDanmakuCurtain(false, false);
            }
        }

        /// <summary>
        /// Same dispatcher pattern as ResetAllWndPos, forwarding to SetMagicBoxPos(true).
        /// </summary>
        internal void ResetMagicBoxPos()
        {
            if (this.n != null)
            {
                try
                {
                    if (this.n.Dispatcher.CheckAccess())
                    {
                        this.n.dc.SetMagicBoxPos(true);
                    }
                    else
                    {
                        this.n.Dispatcher.Invoke((Action)(() =>
                        {
                            ResetMagicBoxPos();
                        }));
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Hides the experiment and meeting windows, then turns n back into the plain PPTSlideShows
        /// page. Handles are cleared, n.p is collapsed and deactivated, overlays hidden and the
        /// whiteboard page marked for resend. It finishes by dropping ActivePres, the problem slide
        /// and all players.
        /// </summary>
        internal void DoEndSlideShow()
        {
            try
            {
                LorderaHelper.HideExpWnd();
            }
            catch
            { }

            try
            {
                if (this.n != null)
                {
                    this.n.dc.HideOtherMeetingWnd();
                }
            }
            catch
            { }

            // Everything from here on, including resetting IsSlideShow and ActivePres, is skipped
            // when n is null.
            if (this.n != null)
            {
                IsSlideShow = false;
                try
                {
                    this.n.NeedToActiveSlideShowWnd = false;
                    this.n.p.SlideShowWndHandle = 0;
                    if (this.n.p.Visibility == Visibility.Visible)
                    {
                        this.n.p.Visibility = Visibility.Collapsed;
                    }
                    this.n.p.IsActive = false;
                    this.n.SlideShowWndHandle = 0;
                    this.n.ShowWin(NWinPage.PPTSlideShows, -1, true);
                    this.n.dc.HideAll(false);
                    this.n.dc.HideProblemCanvas();
                    this.n.dc.HideCodePanelZoomBtn();
                    SetNeedToResendWBPage();
                    this.n.Show();
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Clear NTWin states failed. " + ex.ToString(), LogLevel.FORCE);
                }

                try
                {
                    this.msgWin.Hide();
                }
                catch
                { }

                ActivePres = null;
                Globals.ThisAddIn.ClearProblemDisplay();
                Globals.ThisAddIn.HideMOOCPlayer();
                Globals.ThisAddIn.HideAudioPlayer();
                Globals.ThisAddIn.HideWebBrowser();
            }
        }

        /// <summary>
        /// The "endshow" message carries the lesson ID only for a lesson with ID above zero, and
        /// the presentation ID only when that is above zero too; clearDataOnly is always passed
        /// through.
        /// </summary>
        internal void SlideShowWnd_EndShow(bool clearDataOnly = false)
        {
            if (ActiveLesson != null && ActiveLesson.ID > 0)
            {
                if (ActivePres != null && ActivePres.PresentationID.HasValue && ActivePres.PresentationID.Value > 0)
                {
                    SendToActiveClient(new { action = "endshow", cleardataonly = clearDataOnly, lessonid = ActiveLesson.ID, presentationid = ActivePres.PresentationID });
                }
                else
                {
                    SendToActiveClient(new { action = "endshow", cleardataonly = clearDataOnly, lessonid = ActiveLesson.ID });
                }
            }
            else
            {
                SendToActiveClient(new { action = "endshow", cleardataonly = clearDataOnly });
            }
        }

        /// <summary>
        /// Sends the one-based index and the slide's ID; an index out of range or a slide without
        /// an ID sends slideid 0.
        /// </summary>
        internal void SlideShowWnd_GotoSlide(int slideIndex)
        {
            if (ActiveLesson != null && ActivePres != null)
            {
                int? slideID = null;
                try
                {
                    if (slideIndex > 0 && slideIndex <= ActivePres.Slides.Count)
                    {
                        slideID = ActivePres.Slides[slideIndex - 1].SlideID;
                    }
                }
                catch
                { }

                if (!slideID.HasValue)
                {
                    slideID = 0;
                }

                SendToActiveClient(new { action = "navtoslide", lessonid = ActiveLesson.ID, presentationid = ActivePres.PresentationID, slideindex = slideIndex, slideid = slideID });
            }
        }

        /// <summary>
        /// Needs both a lesson and a presentation; the presentation ID may be null in the message.
        /// </summary>
        internal void SlideShowWnd_ViewNext()
        {
            if (ActiveLesson != null && ActivePres != null)
            {
                SendToActiveClient(new { action = "next", lessonid = ActiveLesson.ID, presentationid = ActivePres.PresentationID });
            }
        }

        internal void SlideShowWnd_ViewPrevious()
        {
            if (ActiveLesson != null && ActivePres != null)
            {
                SendToActiveClient(new { action = "prev", lessonid = ActiveLesson.ID, presentationid = ActivePres.PresentationID });
            }
        }

        internal void RetryUpload()
        {
            SendToActiveClient(new { action = "startupload" });
        }

        internal void StopUpload()
        {
            SendToActiveClient(new { action = "stopupload" });
        }

        internal void RainPadShown()
        {
            SendToActiveClient(new { action = "lessonloaded" });
        }

        /// <summary>
        /// ShowNTWin does nothing while the window size is zero or below, so in that case the
        /// add-in is asked to send the window position again.
        /// </summary>
        internal void ResetWndPos()
        {
            ShowNTWin();
            if (wWidth <= 0d || wHeight <= 0d)
            {
                SendToActiveClient(new { action = "resetwndpos" });
            }
        }

        /// <summary>
        /// Waits up to 15000 for the add-in's "resetwndarea" reply and copies the six area values.
        /// A reply that fails to parse changes nothing; a missing key throws at its cast, so the
        /// values before it are already updated: with aWidth and aHeight but no aLeft, only the
        /// size changes.
        /// </summary>
        internal void CalSizePosition()
        {
            int msgID = AppServer.NewMsgID();
            string ret = this.AddinsServer.SendWait(msgID, this.ActiveAddin, new { action = "resetwndarea", msgid = msgID }, 15000);
            try
            {
                JObject area = JObject.Parse(ret);
                Globals.ThisAddIn.aWidth = (double)area["aWidth"];
                Globals.ThisAddIn.aHeight = (double)area["aHeight"];
                Globals.ThisAddIn.aLeft = (double)area["aLeft"];
                Globals.ThisAddIn.aTop = (double)area["aTop"];
                Globals.ThisAddIn.aRight = (double)area["aRight"];
                Globals.ThisAddIn.aBottom = (double)area["aBottom"];

                Globals.ThisAddIn.log("NTWin gets SlideShowWindow view area", LogLevel.INFO);
                Globals.ThisAddIn.log("SlideShowWindow view area size: " + aWidth.ToString() + "X" + aHeight.ToString(), LogLevel.DEBUG);
                Globals.ThisAddIn.log("SlideShowWindow view area location: " + aLeft.ToString() + "X" + aTop.ToString(), LogLevel.DEBUG);
            }
            catch
            { }
        }
        #endregion

        #region 消息窗口
        private void MsgWinClick(object obj)
        {
            HideMessage();
        }

        /// <summary>
        /// Hiding first, then asking the connection to reconnect.
        /// </summary>
        private void MsgNetWinClick(object obj)
        {
            HideMsgForm();
            Globals.ThisAddIn.RainMessager.Reconnect();
        }

        internal bool ShowMessage(string msg, string btnText, bool showOK, int closeCountDown = -1)
        {
            // The result managers call in from their polling threads; the overlay is read on its own.
            if (!this.Dispatcher.CheckAccess())
            {
                return this.Dispatcher.Invoke(new Func<bool>(() => ShowMessage(msg, btnText, showOK, closeCountDown)));
            }
            // Returns true only when msgWin exists and n is visible, even if SetMessage then
            // throws; false tells the caller nothing was shown.
            if (this.msgWin != null && this.n != null && this.n.Visibility == Visibility.Visible)
            {
                Globals.ThisAddIn.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        this.msgWin.SetMessage(msg, btnText, showOK, closeCountDown);
                    }
                    catch
                    { }
                }));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Also requires an active presentation; returns true even when msgWin is hidden, in which
        /// case it is only not activated.
        /// </summary>
        internal bool MessageWinActive()
        {
            if (this.msgWin != null && ActivePres != null && this.n != null && this.n.Visibility == Visibility.Visible)
            {
                this.msgWin.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        if (this.msgWin.Visibility == Visibility.Visible)
                        {
                            this.msgWin.Activate();
                        }
                    }
                    catch
                    { }
                }));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same conditions as MessageWinActive, so with no presentation the message stays visible.
        /// </summary>
        internal void HideMessage()
        {
            if (this.msgWin != null && ActivePres != null && this.n != null && this.n.Visibility == Visibility.Visible)
            {
                this.msgWin.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        if (this.msgWin.Visibility == Visibility.Visible)
                        {
                            this.msgWin.Hide();
                        }
                    }
                    catch
                    { }
                }));
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread; nothing happens before OnStartup has created
        /// msgForm.
        /// </summary>
        internal void ShowMsgForm(string msg, string btnTxt, string closeText, int secCount = 0)
        {
            Globals.ThisAddIn.Dispatcher.Invoke((MethodInvoker)(() =>
            {
                if (this.msgForm != null)
                {
                    SetMsgNetLocation();
                    this.msgForm.SetMessage(msg, btnTxt, closeText, secCount);
                }
            }));
        }

        internal void SetMsgNetLocation()
        {
        }

        internal void HideMsgForm()
        {
            Globals.ThisAddIn.Dispatcher.Invoke((MethodInvoker)(() =>
            {
                if (this.msgForm != null)
                {
                    this.msgForm.Hide();
                }
            }));
        }

        /// <summary>
        /// Switches n to the PPTSlideShows page and shows it first. A positive secCount becomes a
        /// duration (5 gives 00:00:05); zero or below passes null to ShowToastMessage.
        /// </summary>
        internal void ShowToastMsg(string msg, int secCount = 0)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();

                    TimeSpan? duration = null;
                    if (secCount > 0)
                    {
                        duration = new TimeSpan(0, 0, secCount);
                    }
                    this.n.dc.ShowToastMessage(msg, duration);
                }));
            }
        }

        internal void HideToastMsg()
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.dc.HideToastMessage();
                }));
            }
        }

        /// <summary>
        /// Passes the optional button and close texts as given, null included; errors are
        /// swallowed.
        /// </summary>
        internal void ShowPromptWin(string msg, string btnTxt = null, string closeText = null, int secCount = 0)
        {
            Globals.ThisAddIn.Dispatcher.Invoke((MethodInvoker)(() =>
            {
                try
                {
                    if (this.promptWin != null)
                    {
                        this.promptWin.SetMessage(msg, btnTxt, closeText, secCount);
                    }
                }
                catch
                { }
            }));
        }

        /// <summary>
        /// Hides only a window that is currently visible.
        /// </summary>
        internal void HidePromptWin()
        {
            Globals.ThisAddIn.Dispatcher.Invoke((MethodInvoker)(() =>
            {
                try
                {
                    if (this.promptWin != null && this.promptWin.Visibility == Visibility.Visible)
                    {
                        this.promptWin.Hide();
                    }
                }
                catch
                { }
            }));
        }
        #endregion

        #region 弹窗
        internal bool NIsShown
        {
            get
            {
                // Visible means Visibility.Visible; a hidden or collapsed n counts as not shown.
                return this.n != null && this.n.Visibility == Visibility.Visible;
            }
        }

        internal bool NPIsAlive
        {
            get
            {
                // Reads n.p.IsActive, so it is false whenever n is null.
                return this.n != null && this.n.p.IsActive;
            }
        }
        internal bool NSVIsAlive
        {
            get
            {
                // True only while n is visible on the SharedScreen page.
                return this.NIsShown && n.ActivePageIndex == NWinPage.SharedScreen;
            }
        }

        /// <summary>
        /// -1 stands for no window, distinct from any page value.
        /// </summary>
        public int GetNWinPage()
        {
            if (this.n != null)
            {
                return this.n.ActivePageIndex;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Prefers the recorded slide-show handle when positive, then n's own window handle (0 if
        /// it has none yet), and -1 without n or on error.
        /// </summary>
        public int GetWndHandler()
        {
            if (this.n != null)
            {
                if (this.n.SlideShowWndHandle > 0)
                {
                    return this.n.SlideShowWndHandle;
                }

                try
                {
                    IntPtr ptrHwnd = new WindowInteropHelper(this.n).Handle;
                    return ptrHwnd.ToInt32();
                }
                catch
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// -1 when there is no lesson window to ask.
        /// </summary>
        public int GetStatusCode(string type)
        {
            if (this.n != null)
            {
                return this.n.GetStatusCode(type);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Like most forwarders below, this switches n to the PPTSlideShows page and shows it
        /// before calling n.dc, so the overlay appears even if another page was active.
        /// </summary>
        public void ShowColumnChart(int problemid, bool showAnswer)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.ShowColumnChart(false, problemid, showAnswer);
                }));
            }
        }

        public void HideColumnChart()
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.HideColumnChart(false);
                }));
            }
        }

        public void ShowQuizResult(int quizid)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.ShowPieChart(quizid);
                }));
            }
        }

        /// <summary>
        /// Updates the user's quiz state before n.dc, both on n's dispatcher; the page is not
        /// switched.
        /// </summary>
        public void QuizSended(QuizNew item)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    Globals.ThisAddIn.ActiveUser.PM.QuizSended(item);
                    this.n.dc.QuizSended();
                }));
            }
        }

        /// <summary>
        /// Mirrors QuizSended for a quiz that has been collected.
        /// </summary>
        public void QuizFinished(int quizid)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    Globals.ThisAddIn.ActiveUser.PM.QuizCollected(quizid);
                    this.n.dc.QuizCollected();
                }));
            }
        }

        public void HideQuizResult()
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.HidePieChart(false);
                }));
            }
        }

        public void ShowRemark(int probID, int msgID)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.ShowExplain(probID, msgID);
                }));
            }
        }

        /// <summary>
        /// Shown only when slideid matches the current slide; this reads
        /// ActivePres.Slides[CurrentSlideIndex - 1], so an active presentation and a current slide
        /// are required.
        /// </summary>
        public void ShowEmoji(int slideid, int emoji, int count)
        {
            if (this.n != null)
            {
                if (Globals.ThisAddIn.ActivePres.Slides[CurrentSlideIndex - 1].SlideID == slideid)
                {
                    this.n.Dispatcher.Invoke((Action)(() =>
                    {
                        this.n.ShowWin(NWinPage.PPTSlideShows);
                        this.n.Show();
                        this.n.dc.ShowEmoji(emoji, count);
                    }));
                }
            }
        }

        /// <summary>
        /// Stores 0 for hide and 1 for show; hiding also clears the emoji at once, while showing
        /// only affects later ones.
        /// </summary>
        public void SetDisplayEmoji(bool hide)
        {
            Globals.ThisAddIn.ActiveUser.PPT_Config_Data.show_emoji = (hide) ? 0 : 1;
            if (hide && this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.dc.HideEmoji();
                }));
            }
        }

        public void SetRemarkSend(int pres, int sid, int prob)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.dc.SetExplainSend(pres, sid, prob);
                }));
            }
        }

        public void ShowAnswer(bool show)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.dc.ShowAnswer(show);
                }));
            }
        }

        public void ShowProfile(bool show)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.dc.ShowProfile(show);
                }));
            }
        }

        public void ShowQRCodeZoom(bool showZoomBtn)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.SetQRCodePanel(showZoomBtn);
                }));
            }
        }

        public void HideQRCodeZoom()
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.HideQRCodePanel();
                }));
            }
        }

        public void ShowRollCallReady()
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    // Passes the current sign-in list count to the ready view.
                    this.n.dc.ShowRollCallReady(Globals.ThisAddIn.Participations.Count);
                }));
            }
        }

        /// <summary>
        /// Dropped unless n.p is visible at the time.
        /// </summary>
        public void SignIn(StudentInfo stu)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    if (this.n.p.Visibility == Visibility.Visible)
                    {
                        this.n.p.SignIn(stu);
                    }
                }));
            }
        }

        public void ShowRollCallStart(int lessonid, int? msgid)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.ShowRollCallStart(lessonid, msgid);
                }));
            }
        }

        public void ShowRollCallPause(int lessonid, int msgid)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.ShowRollCallPause(lessonid, msgid);
                }));
            }
        }

        public void ShowDanmuStill(int lessonid, int danmuid, string danmu, int msgid)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    // true is passed as the last argument to n.dc.ShowDanmuStill.
                    this.n.dc.ShowDanmuStill(lessonid, danmuid, danmu, msgid, true);
                }));
            }
        }

        public void ShowPost(int lessonid, int postid, bool showProfile)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.ShowPost(lessonid, postid, showProfile);
                }));
            }
        }

        public void ShowWordCloud(int lessonid, string cat, int msgid)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.ShowWordCloud(cat, msgid);
                }));
            }
        }

        public void PostUnread(int number)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.dc.PostUnread(number);
                }));
            }
        }

        public void PostSend(int lessonid, int postid, bool issend)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.dc.PostSend(lessonid, postid, issend);
                }));
            }
        }

        public void SubjQuesReplySend(int lessonid, int spid, bool issend)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.dc.SubjQuesReplySend(lessonid, spid, issend);
                }));
            }
        }

        public void ShowSubjQuesReply(int lessonid, int spid, int msgid, bool showProfile)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.ShowSubjQuesReply(lessonid, spid, msgid, showProfile);
                }));
            }
        }

        public void RollStop(int lessonid, int? msgid, int uid, long dt)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.dc.RollStop(lessonid, msgid, uid, dt);
                }));
            }
        }

        public void HideRollCall(bool wsSend)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.HideRollCall(wsSend);
                }));
            }
        }

        public void HidePost(bool wsSend)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.HidePost(wsSend);
                }));
            }
        }

        public void HideSubjReply(bool wsSend)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.HideSubjQuesReply(wsSend);
                }));
            }
        }

        public void HideDanmu(bool wsSend)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.HideDanmu(wsSend);
                }));
            }
        }

        public void HideWordle(bool wsSend)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.HideWordle(wsSend);
                }));
            }
        }

        public void HideRemark(bool wsSend)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.ShowWin(NWinPage.PPTSlideShows);
                    this.n.Show();
                    this.n.dc.HideExplain(wsSend);
                }));
            }
        }

        /// <summary>
        /// The UI work runs first; with wsSend a closed-mask message for "all" follows, which reads
        /// ActiveLesson.ID and so needs an active lesson.
        /// </summary>
        public void HideAll(bool wsSend)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        this.n.ShowWin(NWinPage.PPTSlideShows);
                        this.n.Show();
                        this.n.dc.HideAll();
                    }
                    catch
                    { }
                }));

                if (wsSend)
                {
                    RainProtocol.WSSend_ClosedMask(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), "all");
                }
            }
        }

        public void HideAllExSWnd()
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.dc.HideAllExSWnd();
                }));
            }
        }

        /// <summary>
        /// Hides n without closing it; the next ShowNTWin or forwarder can show it again.
        /// </summary>
        public void HideNTWin()
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.Hide();
                }));
            }
        }

        /// <summary>
        /// Records the member in the user's list before updating the member form.
        /// </summary>
        public void MeetingUserJoin(Rain.Data.StudentInfo mem)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        Globals.ThisAddIn.ActiveUser.MM.AddMember(mem);
                        this.n.dc.TryUpdateMemForm(mem);
                    }
                    catch
                    { }
                }));
            }
        }

        /// <summary>
        /// Removes the member from the user's list, the member form and the talking list, and only
        /// then drops the UID.
        /// </summary>
        public void MeetingUserLeave(string uid)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        Globals.ThisAddIn.ActiveUser.MM.RemoveMember(uid);
                        this.n.dc.TryRemoveMember(uid);
                        this.n.dc.TryRemoveTalkingMember(uid);
                        Globals.ThisAddIn.ActiveUser.MM.RemoveUID(uid);
                    }
                    catch
                    { }
                }));
            }
        }

        public void SetProblemTime(bool isSend, DateTime? endTime, DateTime? startTime, bool? hasGroup)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        this.n.dc.SetProblemTime(isSend, endTime, startTime, hasGroup);
                    }
                    catch
                    { }
                }));
            }
        }

        /// <summary>
        /// Same dispatcher pattern as ResetAllWndPos; activation of the slide-show window happens
        /// only when asked.
        /// </summary>
        public void ShowDanmakuCurtain(bool resetPos, bool activeSlideShowWnd)
        {
            if (this.n != null)
            {
                try
                {
                    if (this.n.Dispatcher.CheckAccess())
                    {
                        this.n.ShowWin(NWinPage.PPTSlideShows, resetPos: resetPos);
                        this.n.Show();
                        if (activeSlideShowWnd)
                        {
                            Globals.ThisAddIn.log("show dc activate slide window", LogLevel.INFO);
                            this.n.dc.ActiveSlideShowWnd();
                        }
                    }
                    else
                    {
                        this.n.Dispatcher.Invoke((Action)(() =>
                        {
                            this.ShowDanmakuCurtain(resetPos, activeSlideShowWnd);
                        }));
                    }
                }
                catch
                { }
            }
        }

        public void LaunchPresentation()
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.p.LaunchPresentation();
                }));
            }
        }

        /// <summary>
        /// A positive id stores the text in the lesson's danmu list; the animation runs only when
        /// the user's DanmakuConfig.ShowAnim is set, and never forced.
        /// </summary>
        public void NewDanmaku(string danmu, int id = -1)
        {
            if (this.n != null)
            {
                try
                {
                    if (id > 0)
                    {
                        Globals.ThisAddIn.ActiveLesson.DM.AddDanmu(id, danmu);
                    }

                    if (Globals.ThisAddIn.ActiveUser.PPT_Config_Data.DanmakuConfig.ShowAnim)
                    {
                        this.NewDanmakuAnim(danmu, false);
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Shoots only when n.dc.CanMenuActive; the page switch and the shot are separate
        /// dispatcher calls.
        /// </summary>
        public void NewDanmakuAnim(string danmu, bool showAlways)
        {
            if (this.n != null)
            {
                try
                {
                    if (this.n.dc.CanMenuActive)
                    {
                        if (this.n.ActivePageIndex != NWinPage.PPTSlideShows)
                        {
                            this.n.Dispatcher.Invoke((Action)(() =>
                            {
                                this.n.ShowWin(NWinPage.PPTSlideShows);
                                this.n.Show();
                            }));
                        }

                        this.n.Dispatcher.Invoke((Action)(() => this.n.dc.Shoot(danmu, showAlways)));
                    }
                }
                catch
                { }
            }
        }

        public void SetDanmuMenu(bool danmuOn)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    this.n.dc.DanmuSwitch(danmuOn);
                }));
            }
        }

        /// <summary>
        /// Stores the switch on the lesson first. Turning on shows the curtain, a tip when on the
        /// PPTSlideShows page, and the user's animation setting; turning off forces animation off.
        /// With sendMessage the server gets "turnondanmu" or "turnoffdanmu" with a timestamped
        /// event text.
        /// </summary>
        internal void TurnOnDanmu(bool danmuOn, bool sendMessage)
        {
            Globals.ThisAddIn.ActiveLesson.DanmuOn = danmuOn;

            if (Globals.ThisAddIn.ActiveLesson.DanmuOn)
            {
                this.ShowDanmakuCurtain(false, false);

                if (this.GetNWinPage() == NWinPage.PPTSlideShows)
                {
                    string turnOnTip = "";
                    // Resource strings are read on the UI thread; if that fails the tip stays
                    // empty and is not shot.
                    Globals.ThisAddIn.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            if (Globals.ThisAddIn.ActiveUser.PPT_Config_Data.DanmakuConfig.ShowAnim)
                                turnOnTip = RainData.Properties.Resources.String_ONLESSON_DANMAKU_TURNONTIP;
                            else
                                turnOnTip = RainData.Properties.Resources.String_ONLESSON_DANMAKU_TURNONWITHOUTANIMTIP;
                        }
                        catch { }
                    }));

                    if (!string.IsNullOrEmpty(turnOnTip))
                    {
                        this.NewDanmakuAnim(turnOnTip, true);
                    }
                }

                SetDMShowAnim(Globals.ThisAddIn.ActiveUser.PPT_Config_Data.DanmakuConfig.ShowAnim);//开启弹幕时弹幕动画根据用户配置是否开启
            }
            else
            {
                SetDMShowAnim(false);//关闭弹幕时注意弹幕动画为false，MsgNetWin中不提示弹幕动画可视性
            }

            if (sendMessage)
            {
                if (Globals.ThisAddIn.ActiveLesson.DanmuOn)
                {
                    string turnOnTip = "";
                    Globals.ThisAddIn.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            turnOnTip = RainData.Properties.Resources.String_ONLESSON_DANMAKU_TURNONTIP;
                        }
                        catch { }
                    }));

                    this.RainMessager.Send(new { action = "turnondanmu", lessonid = ActiveLesson.ID, message = new { type = "event", content = turnOnTip, ts = Utils.GetTimeStemp(DateTime.UtcNow) } });
                }
                else
                {
                    string turnOffTip = "";
                    Globals.ThisAddIn.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            turnOffTip = RainData.Properties.Resources.String_ONLESSON_DANMAKU_TURNOFFTIP;
                        }
                        catch { }
                    }));

                    this.RainMessager.Send(new { action = "turnoffdanmu", lessonid = ActiveLesson.ID, message = new { type = "event", content = turnOffTip, ts = Utils.GetTimeStemp(DateTime.UtcNow) } });
                }
            }
        }

        /// <summary>
        /// Checks n and n.dc again inside the dispatcher call, as n may be replaced meanwhile.
        /// </summary>
        public void SetDMShowAnim(bool showAnim)
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    try {
                        if (this.n != null && this.n.dc != null)
                        {
                            this.n.dc.SetDMShowAnim(showAnim);
                        }
                    }
                    catch { }
                }));
            }
        }

        public void ClearDanmaku()
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        this.n.dc.ClearDanmu();
                    }
                    catch
                    { }
                }));
            }
        }

        /// <summary>
        /// Sets the pad state to false, then for a lesson with an ID above zero reloads danmu and
        /// the first page of the called list; each step swallows its own errors.
        /// </summary>
        internal void LessonResumed()
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        this.n.p.SetPadState(false);
                    }
                    catch
                    { }
                }));
            }


            // 课程恢复 重新获取弹幕和花名册
            if (Globals.ThisAddIn.ActiveLesson != null && Globals.ThisAddIn.ActiveLesson.ID > 0)
            {
                try
                {
                    Globals.ThisAddIn.ActiveLesson.DM.DataShow = true;
                    Globals.ThisAddIn.ActiveLesson.DM.GetDanmuList2();
                }
                catch
                { }

                try
                {
                    SignInList.CalledList(Globals.ThisAddIn.ActiveLesson.ID, RainProtocol.NewMsgID(), 0, SignInList.CalledListPageSize);
                }
                catch
                { }
            }
        }

        public void ShowQRCode(int qrcode)    // qrcode=0/1/2/99 99=zoom, 0=OFF 1/2=ON
        {
            if (this.n != null)
            {
                this.n.Dispatcher.Invoke((Action)(() =>
                {
                    // 99 puts n.p in as the window content directly, activates it, shows the
                    // resume button, and reports back with QRCodeZoomed(99). Other values only
                    // zoom when the pad page is already active.
                    if (qrcode == 99)
                    {
                        this.n.Content = this.n.p;
                        n.ActivePageIndex = NWinPage.RainPad;
                        this.n.p.IsActive = true;
                        this.n.NeedToActiveSlideShowWnd = false;
                        this.n.p.SetPadState(true);
                        this.n.p.ResumeButton(true);
                        this.n.p.Visibility = Visibility.Visible;
                        this.n.Show();
                        Globals.ThisAddIn.NTWinActivate(true);
                        this.n.p.SelectDefaultButton();
                        this.QRCodeZoomed(99);
                    }
                    else if (n.ActivePageIndex == NWinPage.RainPad)
                    {
                        this.n.p.ZoomQRCode(qrcode);
                    }
                }));

                // The add-in is told about every value, 99 included, whenever a lesson is set.
                if (ActiveLesson != null)
                {
                    Globals.ThisAddIn.SendToActiveClient(new { action = "tryzoomqrcode", lessonid = ActiveLesson.ID, qrcode = qrcode });
                }
            }
        }

        /// <summary>
        /// Needs n and n.p; failures are swallowed.
        /// </summary>
        internal void DownloadQRCode()
        {
            try
            {
                this.n.p.DownloadAndShowQRCode();
            }
            catch
            { }
        }
        #endregion

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // The second Dispose after OnExit finds the mutex already cleared.
            this.Dispose();
        }

        internal void SetSlideShowWnd(int hwnd)
        {
            if (this.n != null)
            {
                // Unlike BeginSlideShow, only n's handle is set, not n.p's.
                this.n.SlideShowWndHandle = hwnd;
            }
        }

        internal void LiveBroadcastAsync(bool onLive)
        {
            if (this.n != null)
            {
                try
                {
                    this.n.dc.LiveBroadcastAsync(onLive);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Marks the whiteboard page for resending; DoEndSlideShow calls this.
        /// </summary>
        internal void SetNeedToResendWBPage()
        {
            if (this.n != null)
            {
                try
                {
                    this.n.dc.NeedToResendWBPage = true;
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Accepts indexes 0 to 14 that differ from the current one; 15 or the current index are
        /// ignored. A call with isInit true yields once a switch has been made. It logs out, closes
        /// the server connection, switches the index, broadcasts it to add-ins, and reconnects only
        /// if the connection was closed.
        /// </summary>
        internal void SwitchConfigIndex(int newIndex, bool isInit)
        {
            if (isInit && Globals.ThisAddIn.NewConfigIndex.HasValue)
            {
                return;
            }

            if (newIndex != Rain.Conf.Config.CONFIG_INDEX && newIndex >= 0 && newIndex <= 14)
            {
                try
                {
                    // 切换内部客户端, 需退出登录
                    if (Globals.ThisAddIn.IsLogin)
                    {
                        Globals.ThisAddIn.LogoutOps();
                    }
                }
                catch (Exception)
                { }

                bool switched = false;
                try
                {
                    switched = Globals.ThisAddIn.CloseRemoteConnection();
                }
                catch
                { }

                try
                {
                    Rain.Conf.Config.CONFIG_INDEX = newIndex;

                    Globals.ThisAddIn.NewConfigIndex = newIndex;
                    this.Broadcast(new { action = "switchconfigindex", ci = newIndex, cis = Rain.Conf.ConfigHelper.CurConfigIndexesStr });

                    Globals.ThisAddIn.log("ProductID       = " + Rain.Conf.Config.CONFIG_INDEX.ToString(), LogLevel.IMPORTANT);
                }
                catch (Exception)
                { }

                if (switched && Globals.ThisAddIn.RainMessager != null)
                {
                    Globals.ThisAddIn.RainMessager.initConnection();
                }

                try
                {
                    // CResources.SetDefault(true) runs for index 0 when FuncStatus.SwitchRain is
                    // set, and for indexes 4 and 10.
                    if (Rain.Conf.Config.CONFIG_INDEX == 0 && Rain.Conf.FuncStatus.SwitchRain)
                    {
                        CResources.SetDefault(true);
                    }
                    else if (Rain.Conf.Config.CONFIG_INDEX == 4 || Rain.Conf.Config.CONFIG_INDEX == 10)
                    {
                        CResources.SetDefault(true);
                    }
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Reuses a live form or builds a new one, then creates the log timer disarmed; log arms it
        /// at (0, 1000) when text is buffered.
        /// </summary>
        private void initDebug()
        {
            if (this.logForm == null || this.logForm.IsDisposed)
            {
                this.logForm = new Rain.Debug.LogForm();
            }

            this.logForm.Show();

            this._logsTimer = new System.Threading.Timer(LogsTimer_Ticks, null, Timeout.Infinite, Timeout.Infinite);
        }
        System.Threading.Timer _logsTimer = null;
        bool _logging = false;
        /// <summary>
        /// Disarms the timer and sets _logging so log does not re-arm it during the drain. It takes
        /// the buffer with TryEnter on the same monitor log locks, sleeping 1 s when busy, and
        /// hands each chunk to the form through a synchronous Invoke.
        /// </summary>
        private void LogsTimer_Ticks(object status)
        {
            _logsTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _logging = true;
            try
            {
                while (logs.Length > 0)
                {
                    string logText = null;

                    if (Monitor.TryEnter(logs))
                    {
                        logText = logs.ToString();
                        logs.Clear();
                        Monitor.Exit(logs);
                    }
                    else
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    if (logText != null)
                    {
                        try
                        {
                            if (this.logForm != null && !this.logForm.IsDisposed)
                            {
                                this.logForm.Invoke((MethodInvoker)(() =>
                                {
                                    try
                                    {
                                        this.logForm.appendLogs(logText);
                                    }
                                    catch
                                    { }
                                }));
                            }
                        }
                        catch
                        { }
                    }
                }
            }
            catch
            { }
            _logging = false;
        }
         
        /// <summary>
        /// Filters by Config.LOG_LEVEL, stamps the text, and puts pending heartbeat lines before it
        /// in the order send, receive, message. The result goes to the debug buffer when IS_DEBUG
        /// is set. It goes to a file when SAVEFILEFORDEBUGLOG is set, or in debug mode with no live
        /// form.
        /// </summary>
        internal void log(string logText, LogLevel logLevel = LogLevel.INFO, string filename = null)
        {
            if (logLevel >= Rain.Conf.Config.LOG_LEVEL)
            {
                DateTime dtn = DateTime.Now;
                string logdt = dtn.ToString("yyyy-MM-dd HH:mm:ss.fff");

                string hbLogText = null;
                // The empty check happens outside the lock as a quick test; if the lock is not
                // taken within 100 ms, the heartbeat stays for the next log call.
                if (!string.IsNullOrEmpty(_sendHeartBeat[0]) && Monitor.TryEnter(this._sendHeartBeat, 100))
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(_sendHeartBeat[1]))
                        {
                            // Slot 0 is the first heartbeat since the last flush and slot 1 the
                            // latest. Three sends between log calls give "from first to third",
                            // and the second is lost.
                            hbLogText = logdt + ":Send HeartBeat from " + _sendHeartBeat[0] + " to " + _sendHeartBeat[1];
                        }
                        else
                        {
                            hbLogText = logdt + ":Send " + _sendHeartBeat[0];
                        }

                        _sendHeartBeat[0] = null;
                        _sendHeartBeat[1] = null;
                    }
                    catch
                    { }
                    Monitor.Exit(this._sendHeartBeat);
                }
                string hbRecLogText = null;
                if (!string.IsNullOrEmpty(_receiveHeartBeat[0]) && Monitor.TryEnter(this._receiveHeartBeat, 100))
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(_receiveHeartBeat[1]))
                        {
                            hbRecLogText = logdt + ":Receive HeartBeat from " + _receiveHeartBeat[0] + " to " + _receiveHeartBeat[1];
                        }
                        else
                        {
                            hbRecLogText = logdt + ":Receive " + _receiveHeartBeat[0];
                        }

                        _receiveHeartBeat[0] = null;
                        _receiveHeartBeat[1] = null;
                    }
                    catch
                    { }
                    Monitor.Exit(this._receiveHeartBeat);
                }

                // A null message is logged as a fixed placeholder rather than an empty line.
                if (logText == null)
                {
                    logText = "#### null string ####";
                }

                logText = logdt + ":" + logLevel.ToString() + " " + logText;

                if (!string.IsNullOrEmpty(hbRecLogText))
                {
                    logText = hbRecLogText + Environment.NewLine + logText;
                }
                if (!string.IsNullOrEmpty(hbLogText))
                {
                    logText = hbLogText + Environment.NewLine + logText;
                }

                if (Rain.Conf.Config.IS_DEBUG)
                {
                    lock (logs)
                    {
                        logs.AppendLine(logText);
                        if (_logsTimer != null && !_logging)
                        {
                            _logsTimer.Change(0, 1000);
                        }
                    }
                }

                if (Rain.Conf.Config.SAVEFILEFORDEBUGLOG
                    || (Rain.Conf.Config.IS_DEBUG && (this.logForm == null || this.logForm.IsDisposed))
                    )
                {
                    if (string.IsNullOrEmpty(filename))
                    {
                        filename = this.logFileName;
                    }

                    string logPath = RainUtils.Utils.GetLogFilePath(filename);

                    lock (logSavingLock)
                    {
                        try
                        {
                            // Lines are appended only to a file that already exists; log never
                            // creates it.
                            if (File.Exists(logPath))
                            {
                                File.AppendAllText(logPath, logText + Environment.NewLine);
                            }
                        }
                        catch
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Any mode other than "send" is treated as receive. The first heartbeat fills slot 0 and
        /// later ones overwrite slot 1 until log flushes both.
        /// </summary>
        internal void LogHeartBeat(string mode, string json, LogLevel logLevel = LogLevel.DEBUG)
        {
            if (logLevel >= Rain.Conf.Config.LOG_LEVEL)
            {
                string logTextHB = string.Format("HeartBeat({0}) at {1}", json, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                if (mode == "send")
                {
                    lock (this._sendHeartBeat)
                    {
                        if (this._sendHeartBeat[0] == null)
                            this._sendHeartBeat[0] = logTextHB;
                        else
                            this._sendHeartBeat[1] = logTextHB;
                    }
                }
                else
                {
                    lock (this._receiveHeartBeat)
                    {
                        if (this._receiveHeartBeat[0] == null)
                            this._receiveHeartBeat[0] = logTextHB;
                        else
                            this._receiveHeartBeat[1] = logTextHB;
                    }
                }
            }
        }

        /// <summary>
        /// Each array holds the first and latest heartbeat text since the last flush and doubles as
        /// the lock object for its own pair.
        /// </summary>
        private string[] _sendHeartBeat = new string[2];
        private string[] _receiveHeartBeat = new string[2];
    }
}
