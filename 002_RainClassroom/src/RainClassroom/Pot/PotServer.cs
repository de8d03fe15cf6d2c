/*
 * Runs a loopback TCP server for a separately started paint client process. It reads JSON messages
 * from that client and turns touch frames, button events, device connect and disconnect notices
 * and settings into whiteboard actions and stroke uploads. Initialize binds the first usable port,
 * writes it to a file, starts the listener thread and then launches the client. Each accepted
 * connection replaces the previous one and gets its own receiver thread, which queues raw messages
 * in _msgPool for a single ProcessRemote thread. Touch points are scaled, drawn by the DrawStrokes
 * thread through _dataList and batched to _dc.SendStroke every 200 ms and on pen up. Board
 * permission is a nullable cache that a timer keeps requesting from a server endpoint while it is
 * null.
 */
using Newtonsoft.Json;
using Rain;
using Rain.Data;
using Rain.Data.Conf;
using Rain.Definations;
using RainData.Properties;
using RainUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Input;

namespace RainClassroom.Pot
{
    /// <summary>
    /// Holds at most one client connection at a time. Most state lives in instance fields shared by
    /// the listener, receiver, processing and drawing threads and the timer callbacks. PotDevices
    /// and the configuration flags are static, so every instance sees the same values.
    /// </summary>
    public class PotServer : IDisposable
    {
        public const int POTDRAWINGVERSION = 2;

        public const int GENERAL = 0;
        public const int RAIN = 1;
        public const int RAIN2 = 2;

        public const Int32 POTBTNCONFIG_INDEX = 2;

        /// <summary>
        /// Used by Send to turn each character chunk into bytes before writing it to the socket.
        /// </summary>
        internal static Encoding ENCODING = Encoding.UTF8;

        /// <summary>
        /// Passed to Socket.Listen as the backlog, which is the length of the queue of pending
        /// connections. Accepted connections still replace one another one at a time.
        /// </summary>
        static int MAX = 5;//=max number of connections.

        /// <summary>
        /// Tried in this order. Each value first goes through TcpUtils.GetNewPort, so the port
        /// actually bound can differ from the listed one.
        /// </summary>
        internal static int[] PotServerPorts = new int[] { 3420, 8343, 23913 };
        /// <summary>
        /// When true, ProcessTDU drops points whose touch id differs from the stroke already in
        /// progress, so only one contact draws at a time.
        /// </summary>
        internal static bool IgnoreMultiInput = true;
        /// <summary>
        /// When true, touch data inside the working area opens the whiteboard if it is not shown,
        /// and only during a slide show (see CallWhiteBoard).
        /// </summary>
        internal static bool ShowWhiteBoardWhenGettingTouchData = false;
        /// <summary>
        /// Size of the receive buffer that is allocated again for each accepted connection.
        /// </summary>
        static int BUFFERLENGTH = Rain.Data.Utils.BUFFERLENGTH;

        /// <summary>
        /// Process name passed to KillProc before every client restart and on Dispose.
        /// </summary>
        private const string PAINT_PROC_NAME = "UIPaint.exe";

        /// <summary>
        /// The mname values that ProcessRemote switches on. ApplySettings writes the settings name
        /// as a literal, so changing it here alone does not change outgoing messages.
        /// </summary>
        private const string MSGNAME_TOUCHDATA = "BOARD/TOUCHDATA/UPLOAD";
        private const string MSGNAME_BTNEVENT = "BOARD/BUTTON/EVENT";
        private const string MSGNAME_CLOSE = "BOARD/APPLICATION/CLOSE";
        private const string MSGNAME_SHOW = "BOARD/APPLICATION/SHOW";
        private const string MSGNAME_HIDE = "BOARD/APPLICATION/HIDE";
        private const string MSGNAME_SETTINGS = "BOARD/APPLICATION/SETTINGS";
        private const string MSGNAME_DEVICECONNECTED = "BOARD/DEVICE/CONNECTED";
        private const string MSGNAME_DEVICEDISCONNECTED = "BOARD/DEVICE/DISCONNECTED";

        /// <summary>
        /// Milliseconds between batched partial stroke uploads in UploadTimer_Ticks.
        /// </summary>
        private const int UPLOADINTERVAL = 200;

        /// <summary>
        /// Keyed by serial number. ClearPotDevices empties it on every new connection, and its
        /// connected entries are what the permission request sends.
        /// </summary>
        internal static Dictionary<string, PotDevice> PotDevices = new Dictionary<string, PotDevice>();
        /// <summary>
        /// UTC time of the last client start. It is compared against INITTIME to decide whether a
        /// start has stalled.
        /// </summary>
        private DateTime _clientStartedAt = DateTime.MinValue;
        /// <summary>
        /// RebootPotClient stores the StartPotExe result here, or 0 when starting threw, and
        /// InitPotClient restarts the client whenever it is 0 or below.
        /// </summary>
        private int _potProcID = -1;//-1: not started, 0: started but failed, other: succeeded started.

        /// <summary>
        /// Null means unknown. While it is null and devices are present, the permission timer keeps
        /// retrying. When the free-trial flag is on, readers force it to true before looking at it.
        /// </summary>
        private bool? _isBoardAuthorized;
        /// <summary>
        /// Holds the server's NoPermissionMessage or a local resource string when permission is
        /// false. It is cleared together with the devices.
        /// </summary>
        internal string NoPermissionMsg;

        /// <summary>
        /// Created stopped. It is started with Change(0, INITTIME) whenever permission becomes
        /// unknown, and re-armed every INITTIME until an answer is stored.
        /// </summary>
        private System.Threading.Timer _checkBoardPermisionTimer = null;
        private Thread _listenThread = null;
        /// <summary>
        /// Listening socket. Null means not started or already closed, and the listener loop exits
        /// when it sees null.
        /// </summary>
        private Socket _serverSocket = null;
        /// <summary>
        /// The single active connection. Send and ApplySettings target it, and CloseCurConnect
        /// shuts it down.
        /// </summary>
        private Socket _clientSocket = null;
        /// <summary>
        /// Receiver thread of the current connection. CloseCurConnect may abort it, and DrawStrokes
        /// stops when it is null.
        /// </summary>
        private Thread _receiver = null;
        private byte[] _buffer;
        /// <summary>
        /// Remote endpoint text of the current connection. A receiver whose own endpoint no longer
        /// matches this value stops, so receivers of replaced connections exit. Null also tells
        /// InitPotClient that no client has connected yet.
        /// </summary>
        private string _curEndPoint = null;
        private DanmakuCurtain _dc;
        /// <summary>
        /// True while the ListenClientConnect loop is running, and reset in its finally block.
        /// </summary>
        internal bool ServerWorking;
        /// <summary>
        /// Fires once, 3 s after RebootPotClientAsync, and stops itself on each tick.
        /// </summary>
        private System.Threading.Timer _rebootTimer = null;
        /// <summary>
        /// Polls every 500 ms after a client start until INITTIME has elapsed.
        /// </summary>
        private System.Threading.Timer _initTimer = null;
        private bool _initializingServer = false;
        private bool _initializingClient = false;
        /// <summary>
        /// 10000 ms, which is twenty 500 ms polls. It is the client start timeout and also the
        /// retry period of the permission request.
        /// </summary>
        private const int INITTIME = 500 * 20;

        /// <summary>
        /// Queue of raw JSON strings, where _msgSeek is the index of the next unread one. Both are
        /// changed only under a lock on _msgPool, which is also the monitor that ProcessRemote
        /// waits on.
        /// </summary>
        private List<string> _msgPool = new List<string>();
        private int _msgSeek = 0;
        /// <summary>
        /// Single consumer thread. ReceiveMessage starts it when the first message arrives, or
        /// again after it has died.
        /// </summary>
        private Thread _processThread = null;
        /// <summary>
        /// Device size taken from the latest touch frame. It is overwritten per message and used by
        /// WorkingAreaHitText and PenDown_2.
        /// </summary>
        private double dev_width, dev_height;
        /// <summary>
        /// Strokes still in progress, keyed by touch id. On pen up the entry is removed, while the
        /// same DrawData stays in _dataList until DrawStrokes has drawn it.
        /// </summary>
        Dictionary<int, DrawData> dataDic = new Dictionary<int, DrawData>();
        /// <summary>
        /// Empties the drawing queue, waiting at most 2 s for its lock. An already empty list skips
        /// locking entirely, and any exception is swallowed.
        /// </summary>
        internal void ClearDataList()
        {
            try
            {
                if (_dataList.Count > 0)
                {
                    if (Monitor.TryEnter(_dataList, 2000))
                    {
                        try
                        {
                            _dataList.Clear();
                        }
                        catch { }
                        finally
                        {
                            Monitor.Exit(_dataList);
                        }
                    }
                    //Empty directly if failed to acquire locker, because it is low priority.
                    if (_dataList.Count > 0) _dataList.Clear();
                }
            }
            catch { }
        }
        /// <summary>
        /// DrawData items queued for DrawStrokes in pen-down order. It is guarded by a lock on
        /// itself, which is also the monitor DrawStrokes waits on, and an item leaves only after it
        /// is Done.
        /// </summary>
        List<DrawData> _dataList = new List<DrawData>();
        private Thread _drawDataThread = null;
        /// <summary>
        /// One lock object per socket, so concurrent Send calls on the same socket cannot
        /// interleave their chunks. CloseCurConnect removes the entry when it closes that socket.
        /// </summary>
        private Dictionary<Socket, object> sendLockers = new Dictionary<Socket, object>();
        /// <summary>
        /// Set by PenMove_02 when more than one stroke is active, and reset by DrawStrokes before
        /// it handles each queued item.
        /// </summary>
        private bool _needDrawOthers = false;
        /// <summary>
        /// One stroke's points plus drawing progress. seek_draw is the index of the next segment's
        /// start point, and DrawStrokes draws the pair at seek_draw and seek_draw+1.
        /// </summary>
        public class DrawData
        {
            public double dev_width { get; set; }
            public double dev_height { get; set; }
            public int seek_draw = 0;
            public bool PenUp = false;
            [JsonIgnore]
            public bool Done { get { return PenUp && Wait_Draw; } }
            [JsonIgnore]
            public System.Windows.Ink.Stroke CurStroke = null;
            [JsonIgnore]
            public bool Wait_Draw { get { return seek_draw >= data_points.Count - 1; } }
            public List<TDU> data_points = new List<TDU>();
        }
        /// <summary>
        /// Latest point per touch id for the PenMove_01/PenDown_1 path. A non-empty map also blocks
        /// other ids when IgnoreMultiInput is on.
        /// </summary>
        private Dictionary<int, List<TDU>> pointsDic = new Dictionary<int, List<TDU>>();
        /// <summary>
        /// Points waiting for upload, per touch id. Every access in this class happens under a lock
        /// on stsDic, and SendStroke flushes and trims the entries.
        /// </summary>
        private Dictionary<int, StrokeS> stsDic = new Dictionary<int, StrokeS>();

        private System.Threading.Timer _uploadTimer = null;
        /// <summary>
        /// Keeps ProcessTDU from re-arming the timer on every point. It is cleared when a tick
        /// finds no strokes or when the connection closes.
        /// </summary>
        private bool _uploadTimerStarted = false;
        public bool IsInitializing
        {
            get
            {
                // True while Initialize runs or while a started client has not yet connected or
                // sent a device message.
                return _initializingServer || _initializingClient;
            }
        }

        public bool HasPotPermission
        {
            // With the free-trial flag on, the result is the negation of _dc.PotTrialEnd.
            // Otherwise it is CheckBoardAuthorized(true), which can start a permission request as
            // a side effect.
            get { return Rain.Conf.FuncStatus.FreeTrialForBoard && !_dc.PotTrialEnd || !Rain.Conf.FuncStatus.FreeTrialForBoard && CheckBoardAuthorized(true); }
        }

        /// <summary>
        /// Returns the cached decision. When the decision is unknown it returns false, and if
        /// runCheckPermission is set it passes the null cache to SetBoardAuthorized, which starts
        /// the request timer at once.
        /// </summary>
        internal bool CheckBoardAuthorized(bool runCheckPermission)
        {
            if (Rain.Conf.FuncStatus.FreeTrialForBoard) _isBoardAuthorized = true;
            if (_isBoardAuthorized != null)
            {
                return _isBoardAuthorized.Value;
            }
            if (runCheckPermission) SetBoardAuthorized(_isBoardAuthorized, null);
            return false;
        }

        internal bool IsBoardAuthorized
        {
            get
            {
                // Same lookup as HasPotPermission's check, but it never starts a permission
                // request.
                return CheckBoardAuthorized(false);
            }
        }

        /// <summary>
        /// True once any decision is cached. Like the other readers, it forces true when the
        /// free-trial flag is on.
        /// </summary>
        internal bool BoardPermissionIsSet
        {
            get
            {
                if (Rain.Conf.FuncStatus.FreeTrialForBoard) _isBoardAuthorized = true;
                return _isBoardAuthorized != null;
            }
        }

        /// <summary>
        /// Raised synchronously on whichever thread stored a definite permission value. Both
        /// arguments are the values just cached.
        /// </summary>
        internal delegate void AfterCheckBoardPermissionHandler(bool hasPermission, string noPermissionMessage);
        internal event AfterCheckBoardPermissionHandler AfterCheckBoardPermission;

        /// <summary>
        /// A null argument resets the cache to unknown and fires the request timer now and every
        /// INITTIME after that. A definite value is stored and raised only while the current state
        /// is not authorized. A stored false can later become true, but once true is cached,
        /// further values are ignored until ClearPotDevices or a null resets it.
        /// </summary>
        private void SetBoardAuthorized(bool? isBoardAuthorized, string noPermissionMsg)
        {
            if (isBoardAuthorized == null)
            {
                if (_isBoardAuthorized != null) _isBoardAuthorized = null;
                _checkBoardPermisionTimer.Change(0, INITTIME);
                return;
            }
            else if (!IsBoardAuthorized)
            {
                _isBoardAuthorized = isBoardAuthorized;
                NoPermissionMsg = noPermissionMsg;
                if (_isBoardAuthorized != null)
                {
                    AfterCheckBoardPermission?.Invoke((bool)_isBoardAuthorized, NoPermissionMsg);
                }
            }
        }

        private bool _isCheckingBoardPermission = false;
        /// <summary>
        /// Stops its own timer first so ticks cannot overlap. With connected devices it posts their
        /// serial numbers on a new thread. With none it records false and the no-board message. The
        /// busy flag covers only this synchronous part, because finally resets it as soon as the
        /// thread has been started.
        /// </summary>
        private void CheckBoardPermision_Ticks(object state)
        {
            try
            {
                _checkBoardPermisionTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                if (_isCheckingBoardPermission) return;

                // Stays true unless the request thread was started. In that case finally re-arms
                // the timer when the answer is still unknown and devices exist, so an attempt that
                // threw before starting the thread is retried after INITTIME.
                bool dirty = true;
                _isCheckingBoardPermission = true;
                try
                {
                    try
                    {
                        bool needReport;
                        string[] ids = GetConnectedPotDevices(out needReport);

                        if (ids != null && ids.Length > 0)
                        {
                            new Thread(() =>
                            {
                                try
                                {
                                    RainUser _user = Globals.ThisAddIn.ActiveUser;
                                    // Sends the user id and token, the UI culture, the lesson and
                                    // classroom ids (0 when there is no active lesson) and the
                                    // distinct serial numbers.
                                    var serverRet = Utils.PostJSON(
                                            "/api/lesson/pc_check_board_permission",
                                            new
                                            {
                                                userid = _user.UserID,
                                                accesstoken = _user.Auth,
                                                version = "1.6",
                                                lang = ResourcesManager.CurrentUsedCultureName,
                                                lessonid = Globals.ThisAddIn.ActiveLesson == null ? 0 : Globals.ThisAddIn.ActiveLesson.ID,
                                                classroomid = Globals.ThisAddIn.ActiveLesson == null ? 0 : Globals.ThisAddIn.ActiveLesson.ClassroomID,
                                                ids = ids
                                            }
                                        );
                                    // If the devices were cleared while the request was in flight,
                                    // for example by a new connection, the answer is dropped and
                                    // no retry is scheduled from this thread.
                                    if (PotDevices == null || PotDevices.Count == 0) return;
                                    if (serverRet.OK)
                                    {
                                        string json = serverRet.Response;
                                        if (!string.IsNullOrEmpty(json))
                                        {
                                            try
                                            {
                                                var jo = Newtonsoft.Json.Linq.JObject.Parse(json);
                                                // Only a boolean HasPermission counts as an answer.
                                                // NoPermissionMessage is read only when permission
                                                // is false and the message is a string.
                                                if (jo["HasPermission"] != null && jo["HasPermission"].Type == Newtonsoft.Json.Linq.JTokenType.Boolean)
                                                {
                                                    string noPermMsg = null;
                                                    if (!(bool)jo["HasPermission"] && jo["NoPermissionMessage"] != null && jo["NoPermissionMessage"].Type == Newtonsoft.Json.Linq.JTokenType.String)
                                                        noPermMsg = (string)jo["NoPermissionMessage"];
                                                    SetBoardAuthorized(((bool)jo["HasPermission"]), noPermMsg);
                                                    return;
                                                }
                                            }
                                            catch { }
                                            // Reached when a non-empty body fails to parse or has
                                            // no boolean HasPermission. Such a false is a definite
                                            // value, so the retry below does not run. An empty
                                            // body stores nothing and is retried.
                                            SetBoardAuthorized(false, Resources.String_GENERAL_MSG_SERVERERROR);
                                        }
                                    }
                                    else
                                        SetBoardAuthorized(false, "\r\n" + Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY);
                                }
                                catch
                                {
                                    SetBoardAuthorized(false, "\r\n" + Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY);
                                }
                                try
                                {
                                    if (PotDevices == null || PotDevices.Count == 0) return;
                                    // Retries after INITTIME only while no decision has been
                                    // stored and devices are still present.
                                    if (_isBoardAuthorized == null) _checkBoardPermisionTimer.Change(INITTIME, INITTIME);
                                }
                                catch { }
                            }).Start();
                            dirty = false;
                        }
                        else
                        {
                            // No connected device: storing false also keeps finally from re-arming
                            // the timer, because the cache is no longer null.
                            SetBoardAuthorized(false, Resources.String_BOARD_MSG_NOBOARDCONNECTED);
                        }
                    }
                    catch { }
                }
                finally
                {
                    _isCheckingBoardPermission = false;
                    if (dirty && _isBoardAuthorized == null && PotDevices != null && PotDevices.Count > 0) _checkBoardPermisionTimer.Change(INITTIME, INITTIME);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the distinct serial numbers of connected devices, in dictionary order. The out
        /// flag becomes true when any connected device has IsRain set to true. An entry whose read
        /// throws is skipped, and a missing or empty map yields an empty array, never null.
        /// </summary>
        internal static string[] GetConnectedPotDevices(out bool isBoardAuthorized)
        {
            isBoardAuthorized = false;
            // Used as a set, so a serial number that appears twice is returned once.
            Dictionary<string, string> ids = new Dictionary<string, string>();
            if (PotDevices != null && PotDevices.Count > 0)
            {
                for (Int32 i = 0; i < PotDevices.Count; i++)
                {
                    try
                    {
                        PotDevice device = PotDevices.Values.ElementAt(i);
                        if (device.IsConnected)
                        {
                            ids[device.serialnumber] = device.serialnumber;
                            if (device.IsRain != null && (bool)device.IsRain)
                                isBoardAuthorized = true;
                        }
                    }
                    catch { }
                }
            }
            return ids.Keys.ToArray();
        }

        /// <summary>
        /// All four timers are created stopped, so nothing runs until Initialize or a later call
        /// arms them.
        /// </summary>
        public PotServer(DanmakuCurtain dc)
        {
            _dc = dc;
            _checkBoardPermisionTimer = new System.Threading.Timer(CheckBoardPermision_Ticks, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _rebootTimer = new System.Threading.Timer(RebootTimer_Ticks, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _initTimer = new System.Threading.Timer(InitTimer_Ticks, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _uploadTimer = new System.Threading.Timer(UploadTimer_Ticks, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _uploadTimerStarted = false;
        }

        /// <summary>
        /// Returns false when no listed port could be bound and listened on. Otherwise it starts
        /// the listener thread and then the client and returns true. _initializingServer covers
        /// only the duration of this call, and exceptions other than bind or listen failures
        /// propagate to the caller.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                _initializingServer = true;
                // Resets devices and the permission cache before a fresh start.
                ClearPotDevices();
                //创建一个负责监听IP地址和端口号的Socket  
                IPAddress ip = IPAddress.Loopback;
                _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                int port = 0;
                bool listening = false;
                //创建一个IPEndPoint对象
                for (int i = 0; i < PotServerPorts.Length; i += 1)
                {
                    port = PotServerPorts[i];
                    try
                    {
                        port = TcpUtils.GetNewPort(port);
                        Globals.ThisAddIn.log($"Pot Server Socket Bind {ip}:{port}", LogLevel.PROMPT);
                        //绑定监听的IP和端口  
                        _serverSocket.Bind(new IPEndPoint(ip, port));
                        // A socket that did not bind moves on to the next listed port with the
                        // same socket.
                        if (!_serverSocket.IsBound)
                        {
                            Globals.ThisAddIn.log($"IsBound = false. {ip}:{port}", LogLevel.DEBUG);
                            continue;
                        }
                        Globals.ThisAddIn.log($"Pot Bind Local EndPoint: {_serverSocket.LocalEndPoint}", LogLevel.PROMPT);
                    }
                    catch
                    {
                        Globals.ThisAddIn.log($"Pot Bind Failed. {ip}:{port}", LogLevel.DEBUG);
                        continue;
                    }
                    try
                    {
                        Globals.ThisAddIn.log($"Pot Server Socket Listen", LogLevel.ACTION);
                        //设置监听  
                        _serverSocket.Listen(MAX);
                        // Stops at the first port that accepts Listen, so port keeps the value
                        // actually in use.
                        listening = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        Globals.ThisAddIn.log($"Pot Listen Failed. {ip}:{port}", LogLevel.DEBUG);
                        Globals.ThisAddIn.log(ex.ToString(), LogLevel.PROMPT);
                        // The socket stays bound to the failed port; the next port needs a new one.
                        _serverSocket.Close();
                        _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    }
                }
                // Reached after every listed port failed to bind or listen. The unused socket is
                // closed and the field cleared, so the listener and the close paths see null.
                if (!listening)
                {
                    Globals.ThisAddIn.log("Pot quits for no port could be used.", LogLevel.ERROR);
                    _serverSocket.Close();
                    _serverSocket = null;
                    return false;
                }
                // Only reached with a listening socket, so the file always names the port that is
                // being listened on.
                TcpUtils.WritePort2File(port, "potport.config.text");

                //創建綫程 專門負責監聽連接請求  
                _listenThread = new Thread(ListenClientConnect);
                _listenThread.IsBackground = true;
                //啟動綫程  
                _listenThread.Start();
                // The short pause lets the listener thread start before the client process is
                // launched.
                Thread.Sleep(100);
                InitPotClient();
                return true;
            }
            finally
            {
                _initializingServer = false;
            }
        }

        /// <summary>
        /// Restarts the client when it was never started or failed (id 0 or below), when its
        /// process is gone, or when no connection arrived within INITTIME of the start. Because
        /// &amp;&amp; binds tighter than ||, the last condition needs both a null endpoint and an
        /// elapsed timeout. For example, a start 12 s ago with no endpoint gives 12000 &gt; 10000,
        /// so the client restarts.
        /// </summary>
        internal void InitPotClient()
        {

            try
            {
                if (_potProcID <= 0 || !RainUtils.ProcUtils.HasProc(_potProcID) || _curEndPoint == null && (DateTime.UtcNow - _clientStartedAt).TotalMilliseconds > INITTIME)
                    RebootPotClient();
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Init UIPaint Failed. " + ex.ToString(), LogLevel.DEBUG);
            }
        }

        /// <summary>
        /// Kills every process with the client's name, clears the endpoint so InitPotClient and the
        /// receivers treat the old connection as gone, starts a new process and arms the 500 ms
        /// init poll. It returns the new process id, or 0 when any step threw.
        /// </summary>
        internal int RebootPotClient()
        {
            try
            {

                _initializingClient = true;
                RainUtils.ProcUtils.KillProc(PAINT_PROC_NAME);
                _curEndPoint = null;
                _potProcID = PotHelper.StartPotExe();
                _clientStartedAt = DateTime.UtcNow;
                _initTimer.Change(500, 500);
            }
            catch (Exception ex)
            {
                _initializingClient = false;
                Globals.ThisAddIn.log("Start UIPaint Failed. " + ex.ToString(), LogLevel.DEBUG);
                _potProcID = 0;
            }
            return _potProcID;
        }

        /// <summary>
        /// Stops the poll, then checks it only while a client start is pending and the server is
        /// up. Once INITTIME has passed, it ends the start phase and, if permission is not granted,
        /// resets permission to unknown so the request timer runs again. Before that it re-arms
        /// itself for another 500 ms. A device message can end the start phase earlier.
        /// </summary>
        private void InitTimer_Ticks(object state)
        {
            try
            {
                _initTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                if (_initializingClient && _serverSocket != null && _listenThread != null)
                {
                    if ((DateTime.UtcNow - _clientStartedAt).TotalMilliseconds > INITTIME)
                    {
                        if (!IsBoardAuthorized)
                        {
                            SetBoardAuthorized(null, null);
                        }
                        _initializingClient = false;
                    }
                    else _initTimer.Change(500, 500);
                }
            }
            catch { }
        }

        /// <summary>
        /// Defers a restart by 3 s. Calling it again before the tick pushes the restart back to 3 s
        /// from the new call.
        /// </summary>
        internal void RebootPotClientAsync()
        {
            _rebootTimer.Change(3000, 3000);
        }

        /// <summary>
        /// The restart is skipped when _dc.WhiteBoardShown or _dc.WhiteBoardLoading is true at tick
        /// time, and it is not rescheduled.
        /// </summary>
        private void RebootTimer_Ticks(object state)
        {
            _rebootTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            try
            {
                if (!_dc.WhiteBoardShown && !_dc.WhiteBoardLoading)
                    RebootPotClient();
            }
            catch { }
        }
        /// <summary>
        /// Blocks in Accept. The loop ends when _serverSocket or _listenThread has become null,
        /// which CloseServer arranges. A failed Accept yields a null socket, marks the status not
        /// ready, and the loop tries again.
        /// </summary>
        private void ListenClientConnect()
        {
            ServerWorking = true;
            try
            {
                while (true)
                {
                    if (_serverSocket == null) break;
                    Globals.ThisAddIn.log("Try Pot Socket Accept", LogLevel.ACTION);
                    Socket clientSocket = null;
                    try
                    {
                        clientSocket = _serverSocket.Accept();
                    }
                    catch { clientSocket = null; }
                    if (_listenThread == null || _serverSocket == null) break;
                    Globals.ThisAddIn.log("Pot Socket Accepted", LogLevel.ACTION);
                    //open thread to receive message && process
                    if (clientSocket != null)
                    {
                        // A new connection always wins. The old one is closed with its receiver
                        // aborted.
                        if (this._clientSocket != null)
                        {
                            CloseCurConnect(true);
                            this._clientSocket = null;
                        }
                        // Clears devices, permission and the message queue under the same lock
                        // ProcessRemote reads under, so messages from the old connection are not
                        // processed for the new one.
                        ClearPotDevices();
                        lock (_msgPool)
                        {
                            _msgPool.Clear();
                            _msgSeek = 0;
                        }

                        Thread t = new Thread(ReceiveMessage);
                        String remoteEndPoint = clientSocket.RemoteEndPoint.ToString();
                        Globals.ThisAddIn.log(string.Format("Pot Socket Accept {0}", remoteEndPoint), LogLevel.PROMPT);
                        // The endpoint is stored before the receiver starts, so the receiver's
                        // first endpoint comparison already matches.
                        this._clientSocket = clientSocket;
                        _buffer = new byte[BUFFERLENGTH];
                        _receiver = t;
                        _curEndPoint = remoteEndPoint;
                        t.Start(clientSocket);

                        MarkPotReady(true);
                        Globals.ThisAddIn.log("Start to receive Pot data", LogLevel.ACTION);
                    }
                    else
                        MarkPotReady(false);
                }
            }
            catch { }
            finally { ServerWorking = false; }
        }

        /// <summary>
        /// Runs synchronously on the add-in dispatcher thread, so the calling thread waits for the
        /// status update. Exceptions inside the update are swallowed.
        /// </summary>
        private void MarkPotReady(bool ready)
        {
            Globals.ThisAddIn.Dispatcher.Invoke(() =>
            {
                try
                {
                    _dc.PotShowStatus(ready);
                }
                catch { }
            });
        }

        /// <summary>
        /// Shape of a touch-data message, filled by JsonConvert.PopulateObject. Fields it cannot
        /// fill stay null or 0.
        /// </summary>
        internal class PotPoints
        {
            public string ver { get; set; }
            public int mtype { get; set; }
            public string mname { get; set; }
            public string seq { get; set; }
            public long ts { get; set; }
            public TDPData args { get; set; }
        }

        public class TDPData
        {
            public TDP data { get; set; }
        }

        /// <summary>
        /// frames is jagged: ProcessRemote walks each frame and each point in order. dev_width and
        /// dev_height give the coordinate range of the points.
        /// </summary>
        public class TDP
        {
            public int len_unit { get; set; }
            public double dev_width { get; set; }
            public double dev_height { get; set; }
            public TDU[][] frames { get; set; }
        }

        /// <summary>
        /// ts is treated as DateTime ticks (100 ns) elsewhere. t selects write (0) or erase (1) in
        /// SendStroke, and ProcessTDU rewrites pt in place.
        /// </summary>
        public class TDU
        {
            public int t { get; set; }
            public long ts { get; set; }
            public TP pt { get; set; }
        }

        /// <summary>
        /// s is the contact state that ProcessTDU switches on, and id groups points into strokes.
        /// x, y, w and h start in the same units as dev_width and dev_height until ProcessTDU
        /// scales them.
        /// </summary>
        public class TP
        {
            public int id { get; set; }
            public double x { get; set; }
            public double y { get; set; }
            public double w { get; set; }
            public double h { get; set; }
            public int s { get; set; }
        }

        /// <summary>
        /// Returns true only when every chunk was written under the socket's lock. A null or
        /// disconnected socket sends nothing and returns false. On any exception it logs and closes
        /// the current connection, which is _clientSocket even if a different socket was passed.
        /// </summary>
        private bool Send(Socket socket, string cmd)
        {
            bool sent = false;
            if (socket != null && socket.Connected)
            {
                Globals.ThisAddIn.log($"Try send data to Pot({socket.RemoteEndPoint}): {cmd}", LogLevel.PROMPT);
                string shortCmd = null;
                // Only for log lines: a command longer than 40 characters is logged as its first
                // 32 characters plus "...". For example, a 41-character command becomes 35
                // characters.
                if (cmd.Length > 40)
                {
                    shortCmd = cmd.Substring(0, 32) + "...";
                }
                else
                    shortCmd = cmd;
                object locker;
                lock (sendLockers)
                {
                    if (!sendLockers.ContainsKey(socket) || sendLockers[socket] == null)
                    {
                        sendLockers[socket] = new Object();
                    }
                    locker = sendLockers[socket];
                }
                try
                {
                    lock (locker)
                    {
                        if (socket != null && socket.Connected)
                        {
                            Globals.ThisAddIn.log("Sending data to Pot: " + shortCmd, LogLevel.PROMPT);
                            // Working copy that shrinks by each chunk. For example, 1200
                            // characters go out as 512, 512 and 176, and the loop ends when
                            // sentcount reaches the original length.
                            List<char> msgstr = new List<char>(cmd);
                            int sentcount = 0;
                            int totalcount = msgstr.Count;
                            while (sentcount != totalcount)
                            {
                                // Sends 512 characters at a time. Each chunk is encoded on its
                                // own, so a chunk that would end inside a surrogate pair ends one
                                // character earlier.
                                var count = msgstr.Count >= 512 ? 512 : msgstr.Count;
                                if (count < msgstr.Count && char.IsHighSurrogate(msgstr[count - 1]))
                                    count -= 1;
                                var part = msgstr.Take(count).ToList();
                                sentcount += count;
                                msgstr = msgstr.Skip(count).ToList();
                                byte[] msg = ENCODING.GetBytes(new string(part.ToArray()));
                                socket.Send(msg);
                            }
                            sent = true;
                        }
                    }
                    if (sent)
                        Globals.ThisAddIn.log("Sent to Pot: " + shortCmd, LogLevel.PROMPT);
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Send data to Pot failed. " + shortCmd + Environment.NewLine + ex.ToString(), LogLevel.ERROR);
                    try
                    {
                        CloseCurConnect(true);
                    }
                    catch { }
                }
            }
            else
            {
                Globals.ThisAddIn.log("Send data to Pot failed for disconnected. " + cmd, LogLevel.DEBUG);
            }
            return sent;
        }
        /// <summary>
        /// Each ReceiveData result is logged and queued whole. The loop ends on a receive
        /// exception, a thread abort, a changed _curEndPoint, or an empty result on a socket that
        /// is no longer connected. An empty result on a connected socket is skipped.
        /// </summary>
        private void ReceiveMessage(object clientSocket)
        {
            Socket socket = (Socket)clientSocket;
            String remoteEndPoint = socket.RemoteEndPoint.ToString();
            while (true)
            {
                try
                {
                    string json = null;
                    try
                    {
                        json = Rain.Data.Utils.ReceiveData(socket, true, Globals.ThisAddIn.log);
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (System.Exception ex)
                    {
                        Globals.ThisAddIn.log("Receive data from Pot engine failed. " + ex.ToString(), LogLevel.PROMPT);
                        // Closes the connection only when this receiver still belongs to the
                        // current connection, so a receiver of a replaced connection cannot shut
                        // down its successor.
                        if (remoteEndPoint == _curEndPoint)
                        {
                            CloseCurConnect(false);
                        }

                        break;
                    }
                    Globals.ThisAddIn.log("Receive data from Pot engine: " + json, LogLevel.ACTION, "potmsg.log");


                    //Rec... from other remoteEndPoint
                    if (remoteEndPoint != _curEndPoint)
                    {
                        break;
                    }


                    if (string.IsNullOrEmpty(json))
                    {
                        if (socket != null && !socket.Connected)
                        {
                            Globals.ThisAddIn.log("Receive empty data from Pot engine for connection error.", LogLevel.PROMPT);
                            CloseCurConnect(false);
                            socket = null;

                            break;
                        }
                        continue;
                    }

                    // Appends under the lock. It starts the processing thread when none is alive,
                    // and otherwise wakes it with PulseAll in case it is waiting on the pool.
                    lock (_msgPool)
                    {
                        try
                        {
                            _msgPool.Add(json);
                            //Thread Start
                            if (_processThread == null || !_processThread.IsAlive)
                            {
                                _processThread = new Thread(ProcessRemote);
                                _processThread.IsBackground = true;
                                _processThread.Start();
                            }
                            else
                                Monitor.PulseAll(_msgPool);
                        }
                        catch (ThreadAbortException)
                        {
                            break;

                        }
                        catch { }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;

                }
                catch (System.Exception ex)
                {
                    Globals.ThisAddIn.log("Receive Msg Failed from Pot " + remoteEndPoint, LogLevel.ERROR);
                    Globals.ThisAddIn.log(ex.ToString(), LogLevel.ERROR);
                    // After an unexpected error the loop continues only while this receiver still
                    // owns the current connection.
                    if (_receiver == null || remoteEndPoint != _curEndPoint) break;
                }
            }
        }

        /// <summary>
        /// Clears the endpoint first, so the receiver sees a mismatch and exits. It then drops
        /// pending data, forgets the socket's send lock, closes the socket, shows the not-ready
        /// status and stops the upload timer. The receiver thread itself passes false, so it never
        /// aborts itself, while the other callers pass true.
        /// </summary>
        private void CloseCurConnect(bool abortReceiver = false)
        {
            Globals.ThisAddIn.log("Close one connection from Pot", LogLevel.ACTION);
            _curEndPoint = null;
            if (_clientSocket != null)
            {
                Rain.Data.Utils.DropPendingData(_clientSocket);
                lock (sendLockers)
                {
                    sendLockers.Remove(_clientSocket);
                }
                try
                {
                    if (_clientSocket.Connected)
                        _clientSocket.Shutdown(SocketShutdown.Both);
                    _clientSocket.Close();
                    _clientSocket = null;
                }
                catch { }
            }
            MarkPotReady(false);
            if (_receiver != null)
            {
                if (abortReceiver)
                {
                    try
                    {
                        _receiver.Abort();
                    }
                    catch { }
                }
                _receiver = null;
            }
            if (_uploadTimer != null)
            {
                _uploadTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                _uploadTimerStarted = false;
            }
        }

        /// <summary>
        /// Stops itself, then under the stsDic lock sends a partial upload for each stroke with
        /// more than one point and re-arms for another 200 ms. With no strokes it stays stopped and
        /// clears the flag, so the next ProcessTDU call re-arms it. The outer loop repeats a pass
        /// only when something outside the inner handlers throws.
        /// </summary>
        private void UploadTimer_Ticks(object state)
        {
            _uploadTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            while (true)
            {
                try
                {
                    lock (stsDic)
                    {
                        if (stsDic.Count > 0)
                        {
                            try
                            {
                                // Keys are copied first because SendStroke can remove entries
                                // while the loop runs.
                                int[] ids = stsDic.Keys.ToArray();
                                if (ids != null && ids.Length > 0)
                                {
                                    foreach (int id in ids)
                                    {
                                        if (stsDic.ContainsKey(id))
                                        {
                                            try
                                            {
                                                var sts = stsDic[id];
                                                // A count of 1 means nothing new since the last
                                                // batch, because a partial SendStroke keeps only the
                                                // last point as the start of the next batch.
                                                if (sts != null && sts.collection.Count > 1)
                                                {
                                                    SendStroke(id, false);
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.ThisAddIn.log("Send all Strokes(Pot) for timer tick Failed. " + ex.ToString(), LogLevel.PROMPT);
                            }

                            _uploadTimer.Change(UPLOADINTERVAL, UPLOADINTERVAL);
                            _uploadTimerStarted = true;
                        }
                        else
                        {
                            Globals.ThisAddIn.log("SendStroke(Pot) Timer stops for no data.", LogLevel.ACTION);
                            _uploadTimerStarted = false;
                        }
                    }
                    break;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Single consumer of _msgPool. When no message is unread and the lock is free, it compacts
        /// the pool: consumed entries are dropped, and if nothing is unread it clears the pool and
        /// waits for a pulse. If the lock is busy, it falls through to the locked read below and
        /// loops again.
        /// </summary>
        private void ProcessRemote()
        {
            while (true)
            {
                string msg = null;
                try
                {
                    if (_msgSeek >= _msgPool.Count && Monitor.TryEnter(this._msgPool))
                    {
                        try
                        {
                            // Re-checked under the lock because the receiver may have added
                            // messages since the unlocked test. For example, with seek 3 and now 4
                            // entries, the first 3 are removed and seek becomes 0.
                            if (_msgSeek < _msgPool.Count)
                            {
                                if (_msgSeek > 0)
                                {
                                    _msgPool.RemoveRange(0, _msgSeek);
                                    _msgSeek = 0;
                                }
                            }
                            else
                            {
                                if (_msgSeek > 0)
                                {
                                    _msgPool.Clear();
                                    _msgSeek = 0;
                                }
                                Monitor.Wait(_msgPool);
                                continue;
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            break;
                        }
                        catch { }
                        finally
                        {
                            Monitor.Exit(this._msgPool);
                        }
                    }
                    // Read under the lock, so a new connection's reset cannot come between the
                    // read and the step.
                    lock (_msgPool)
                    {
                        if (_msgSeek < _msgPool.Count)
                        {
                            msg = _msgPool[_msgSeek];
                            _msgSeek++;
                        }
                        else continue;
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch { }
                // msg stays null when nothing was read or reading threw, and then the loop simply
                // goes round again.
                if (msg is string)
                {
                    string json = msg;
                    if (!string.IsNullOrEmpty(msg))
                    {
                        try
                        {
                            var jo = Newtonsoft.Json.Linq.JObject.Parse(json);
                            string mname = (string)jo["mname"];
                            // Messages with other or missing mname values fall through the switch
                            // and are ignored.
                            switch (mname)
                            {
                                case MSGNAME_TOUCHDATA:
                                    // Touch data is dropped without permission. Checking
                                    // HasPotPermission can itself start a permission request.
                                    if (!HasPotPermission) break;
                                    PotPoints pp = new PotPoints();
                                    try
                                    {
                                        JsonConvert.PopulateObject(json, pp, new JsonSerializerSettings { DateFormatString = "s" });
                                    }
                                    catch { }
                                    if (pp.args != null && pp.args.data != null && pp.args.data.frames != null && pp.args.data.frames.Length > 0)
                                    {
                                        var data = pp.args.data;
                                        dev_width = data.dev_width;
                                        dev_height = data.dev_height;
                                        // The device size is stored before this check, so even a
                                        // rejected frame updates dev_width and dev_height.
                                        if (dev_width <= 0 || dev_height <= 0) break;

                                        if (!_dc.WhiteBoardShown && ShowWhiteBoardWhenGettingTouchData)
                                        {
                                            bool inWorkingArea = false;
                                            for (int i = 0; i < data.frames.Length; i++)
                                            {
                                                for (int x = 0; x < data.frames[i].Length; x++)
                                                {
                                                    var item = data.frames[i][x];

                                                    // Uses raw device coordinates, so it must run before
                                                    // ProcessTDU scales the points. One point inside the
                                                    // area is enough.
                                                    if (WorkingAreaHitText(item))
                                                    {//No input in bottom area
                                                        inWorkingArea = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (inWorkingArea)
                                                CallWhiteBoard(true);
                                        }

                                        // Touch data that arrives while the whiteboard is not
                                        // shown is discarded, not buffered.
                                        if (!_dc.WhiteBoardShown) break;

                                        for (int i = 0; i < data.frames.Length; i++)
                                        {
                                            for (int x = 0; x < data.frames[i].Length; x++)
                                            {
                                                var item = data.frames[i][x];
                                                // Every point of every frame goes through ProcessTDU
                                                // in order, which keeps each touch id's points in
                                                // time order.
                                                ProcessTDU(item);
                                            }
                                        }

                                    }
                                    else
                                        Globals.ThisAddIn.log("Get Pot touch points failed. " + msg, LogLevel.PROMPT);
                                    break;
                                case MSGNAME_BTNEVENT:
                                    if (!HasPotPermission) break;
                                    Globals.ThisAddIn.log("Processing button event: " + msg, LogLevel.PROMPT);
                                    int evt = -1;
                                    int type = -1;
                                    try
                                    {
                                        if (jo["args"] != null && jo["args"].Type == Newtonsoft.Json.Linq.JTokenType.Object)
                                        {
                                            evt = (int)jo["args"]["event"];
                                            type = (int)jo["args"]["type"];
                                        }
                                    }
                                    catch { }
                                    // Only type 0 events are handled. Missing or malformed args
                                    // leave type at -1, so the event is ignored.
                                    if (type != 0) break;
                                    Exception exception = null;
                                    try
                                    {
                                        // Each button is debounced on its own timestamp. Every UI
                                        // action runs synchronously on the dispatcher, and
                                        // exceptions raised there are captured in exception and
                                        // logged after the switch.
                                        switch (evt)
                                        {
                                            case 0://ClearBtn
                                                long ticks0 = (long)jo["ts"];
                                                // Accepted only when the message ts exceeds this
                                                // button's last accepted ts by more than 1500000.
                                                // For example, with last 10000000 and new 11000000
                                                // the difference is 1000000, so the press is
                                                // ignored.
                                                if (ticks0 - _timestamp_ClearBtn > BUTTONCLICKINTERVALTICKS)
                                                {
                                                    _timestamp_ClearBtn = ticks0;
                                                    // Opens the whiteboard first (only during a slide
                                                    // show) and adds a new page only if it is then
                                                    // shown.
                                                    CallWhiteBoard(true);
                                                    if (_dc.WhiteBoardShown)
                                                        Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                                        {
                                                            try
                                                            {
                                                                _dc.NewWhitePage_Click(null, null);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                exception = ex;
                                                            }
                                                        });
                                                }
                                                break;
                                            case 1://SaveBtn
                                                long ticks1 = (long)jo["ts"];
                                                if (ticks1 - _timestamp_SaveBtn > BUTTONCLICKINTERVALTICKS)
                                                {
                                                    _timestamp_SaveBtn = ticks1;
                                                    if (_dc.WhiteBoardShown)
                                                        Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                                        {
                                                            try
                                                            {
                                                                _dc.SendInkPage_Click(null, null);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                exception = ex;
                                                            }
                                                        });
                                                }
                                                break;
                                            case 2://SwitchBtn
                                                long ticks2 = (long)jo["ts"];
                                                if (ticks2 - _timestamp_SwitchBtn > BUTTONCLICKINTERVALTICKS)
                                                {
                                                    _timestamp_SwitchBtn = ticks2;
                                                    // Toggles: it closes the whiteboard when shown or
                                                    // loading, and otherwise opens it only during a
                                                    // slide show.
                                                    if (_dc.WhiteBoardShown || _dc.WhiteBoardLoading)
                                                        Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                                        {
                                                            try
                                                            {
                                                                _dc.CloseBoardGrid_Click(null, null);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                exception = ex;
                                                            }
                                                        });
                                                    else if (Globals.ThisAddIn.GetNWinPage() == NWinPage.PPTSlideShows)
                                                    {
                                                        _dc.ShowWhiteBoard(false);
                                                    }
                                                }
                                                break;
                                            case 3://PreviousBtn
                                                long ticks3 = (long)jo["ts"];
                                                if (ticks3 - _timestamp_PrevBtn > BUTTONCLICKINTERVALTICKS)
                                                {
                                                    _timestamp_PrevBtn = ticks3;
                                                    Globals.ThisAddIn.log("Pot Previous", LogLevel.ACTION);
                                                    Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                                   {
                                                       try
                                                       {
                                                           // During a slide show whose window can be activated,
                                                           // it pages the ink pages when the whiteboard is
                                                           // visible and the slides otherwise. Outside that
                                                           // case it forwards Key.Up.
                                                           if (Globals.ThisAddIn.GetNWinPage() == NWinPage.PPTSlideShows && _dc.CanActiveSlideWnd())
                                                           {
                                                               if (_dc.WhiteBoardVisible)
                                                                   _dc.InkPagePrevious_Click(null, null);
                                                               else
                                                                   Globals.ThisAddIn.SlideShowWnd_ViewPrevious();
                                                           }
                                                           else
                                                               _dc.ParentDoKeyDown(Key.Up);
                                                       }
                                                       catch (Exception ex)
                                                       {
                                                           exception = ex;
                                                       }
                                                   });
                                                }
                                                break;
                                            case 4://NextBtn
                                                long ticks4 = (long)jo["ts"];
                                                if (ticks4 - _timestamp_NextBtn > BUTTONCLICKINTERVALTICKS)
                                                {
                                                    _timestamp_NextBtn = ticks4;
                                                    Globals.ThisAddIn.log("Pot Next", LogLevel.ACTION);
                                                    Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                                    {
                                                        try
                                                        {
                                                            // Mirrors the previous button with next-page and
                                                            // next-slide actions, and Key.Down as the fallback.
                                                            if (Globals.ThisAddIn.GetNWinPage() == NWinPage.PPTSlideShows && _dc.CanActiveSlideWnd())
                                                            {
                                                                if (_dc.WhiteBoardVisible)
                                                                    _dc.InkPageNext_Click(null, null);
                                                                else
                                                                    Globals.ThisAddIn.SlideShowWnd_ViewNext();
                                                            }
                                                            else
                                                                _dc.ParentDoKeyDown(Key.Down);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            exception = ex;
                                                        }
                                                    });
                                                }
                                                break;
                                            case 5://RedBtn
                                                long ticks5 = (long)jo["ts"];
                                                if (ticks5 - _timestamp_RedBtn > BUTTONCLICKINTERVALTICKS)
                                                {
                                                    _timestamp_RedBtn = ticks5;
                                                    if (_dc.WhiteBoardShown)
                                                        Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                                        {
                                                            try
                                                            {
                                                                _dc.ChangePenColor_Red();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                exception = ex;
                                                            }
                                                        });
                                                }
                                                break;
                                            case 6://BlueBtn
                                                long ticks6 = (long)jo["ts"];
                                                if (ticks6 - _timestamp_BlueBtn > BUTTONCLICKINTERVALTICKS)
                                                {
                                                    _timestamp_BlueBtn = ticks6;
                                                    if (_dc.WhiteBoardShown)
                                                        Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                                        {
                                                            try
                                                            {
                                                                _dc.ChangePenColor_Blue();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                exception = ex;
                                                            }
                                                        });
                                                }
                                                break;
                                            case 7://BlackBtn
                                                long ticks7 = (long)jo["ts"];
                                                if (ticks7 - _timestamp_BlackBtn > BUTTONCLICKINTERVALTICKS)
                                                {
                                                    _timestamp_BlackBtn = ticks7;
                                                    if (_dc.WhiteBoardShown)
                                                        Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                                        {
                                                            try
                                                            {
                                                                _dc.ChangePenColor_Black();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                exception = ex;
                                                            }
                                                        });
                                                }
                                                break;
                                            case 8://LogoBtn
                                                long ticks8 = (long)jo["ts"];
                                                if (ticks8 - _timestamp_LogoBtn > BUTTONCLICKINTERVALTICKS)
                                                {
                                                    _timestamp_LogoBtn = ticks8;
                                                    // The timer is created on first use and then reused.
                                                    // Its object also serves as the lock shared with
                                                    // LogoBtnClick_Ticks.
                                                    if (_logoBtnClickTimer == null)
                                                        _logoBtnClickTimer = new System.Threading.Timer(LogoBtnClick_Ticks, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                                                    // If the lock cannot be taken within 500 ms, this
                                                    // press is dropped, although its timestamp has
                                                    // already been recorded.
                                                    if (!Monitor.TryEnter(_logoBtnClickTimer, 500)) break;
                                                    try
                                                    {
                                                        _clickCount_LogoBtn += 1;
                                                        // The first press schedules the tick 450 ms later,
                                                        // and a second press before then fires it at once.
                                                        // For example, presses at 0 and 300 ms give count 2
                                                        // and a double action, while a lone press fires at
                                                        // 450 ms with count 1.
                                                        if (_clickCount_LogoBtn >= 2)
                                                        {
                                                            _logoBtnClickTimer.Change(0, BUTTONDOUBLECLICKINTERVAL);
                                                        }
                                                        else
                                                        {
                                                            _logoBtnClickTimer.Change(BUTTONDOUBLECLICKINTERVAL, BUTTONCLICKINTERVAL);
                                                        }
                                                    }
                                                    finally
                                                    {
                                                        Monitor.Exit(_logoBtnClickTimer);
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        exception = ex;
                                    }
                                    // Any exception, from the event switch or captured from a
                                    // dispatcher lambda, is logged once here together with the raw
                                    // message.
                                    if (exception != null)
                                    {
                                        Globals.ThisAddIn.log("Pot button event failed. " + msg, LogLevel.PROMPT);
                                        Globals.ThisAddIn.log("Pot button event failed. " + exception.ToString(), LogLevel.ERROR);
                                    }
                                    break;
                                case MSGNAME_DEVICECONNECTED:
                                case MSGNAME_DEVICEDISCONNECTED:
                                    try
                                    {
                                        PotDeviceMsg pdm = new PotDeviceMsg();
                                        try
                                        {
                                            JsonConvert.PopulateObject(json, pdm, new JsonSerializerSettings { DateFormatString = "s" });
                                        }
                                        catch { }
                                        // Messages without a serial number change nothing, but
                                        // they still end the client start phase below.
                                        if (pdm.args != null && !string.IsNullOrEmpty(pdm.args.serialnumber))
                                        {
                                            Globals.ThisAddIn.log("Pot device is got. " + msg, LogLevel.PROMPT);

                                            bool modi = false;
                                            // Connect adds a new device or marks a known one
                                            // connected, and disconnect marks a known connected
                                            // one. modi is set only on a real change, so a
                                            // repeated message does not re-trigger the permission
                                            // logic.
                                            switch (pdm.mname)
                                            {
                                                case MSGNAME_DEVICECONNECTED:
                                                    if (PotDevices.ContainsKey(pdm.args.serialnumber))
                                                    {
                                                        if (!PotDevices[pdm.args.serialnumber].IsConnected)
                                                        {
                                                            PotDevices[pdm.args.serialnumber].IsConnected = true;
                                                            modi = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        pdm.args.IsConnected = true;
                                                        PotDevices.Add(pdm.args.serialnumber, pdm.args);
                                                        modi = true;
                                                    }
                                                    break;
                                                case MSGNAME_DEVICEDISCONNECTED:
                                                    if (PotDevices.ContainsKey(pdm.args.serialnumber) && PotDevices[pdm.args.serialnumber].IsConnected)
                                                    {
                                                        PotDevices[pdm.args.serialnumber].IsConnected = false;
                                                        modi = true;
                                                    }
                                                    break;
                                            }
                                            if (modi)
                                            {
                                                // Without permission, the status goes off and
                                                // permission resets to unknown, so a new request for
                                                // the changed device set starts at once. With
                                                // permission granted, the status shows whether any
                                                // device is still connected and the grant is kept.
                                                if (!IsBoardAuthorized)
                                                {
                                                    Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                                    {
                                                        try
                                                        {
                                                            _dc.PotShowStatus(false);
                                                        }
                                                        catch
                                                        { }
                                                    });

                                                    SetBoardAuthorized(null, null);
                                                }
                                                else
                                                {
                                                    bool needReport;
                                                    string[] ids = GetConnectedPotDevices(out needReport);
                                                    Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                                    {
                                                        try
                                                        {
                                                            _dc.PotShowStatus(ids != null && ids.Length > 0);
                                                        }
                                                        catch
                                                        { }
                                                    });
                                                }
                                            }
                                        }
                                        else
                                            Globals.ThisAddIn.log("No Pot device is got. " + msg, LogLevel.PROMPT);
                                    }
                                    catch { }
                                    // The first device message ends the client start phase even
                                    // before INITTIME has elapsed.
                                    if (_initializingClient)
                                    {
                                        _initializingClient = false;
                                    }
                                    break;
                                case MSGNAME_SETTINGS:
                                    Globals.ThisAddIn.log("Setting Json from Pot is " + msg, LogLevel.PROMPT);
                                    BoardConfig bc = Globals.ThisAddIn.LocalConfig.BoardConfig;
                                    try
                                    {
                                        // Each of the four fields is accepted as a JSON integer or
                                        // as text that parses as an int. A missing or invalid
                                        // field leaves its config value unchanged, independently
                                        // of the others.
                                        if (jo["frame_angle"] != null)
                                        {
                                            if (jo["frame_angle"].Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                                                bc.PotFrameAngle_Device = (int)jo["frame_angle"];
                                            else
                                            {
                                                int val;
                                                if (int.TryParse(jo["frame_angle"].ToString(), out val))
                                                    bc.PotFrameAngle_Device = val;
                                            }
                                        }
                                    }
                                    catch { }
                                    try
                                    {
                                        if (jo["Finger_Width"] != null)
                                        {
                                            if (jo["Finger_Width"].Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                                                bc.PotEraserThreshold_Device = (int)jo["Finger_Width"];
                                            else
                                            {
                                                int val;
                                                if (int.TryParse(jo["Finger_Width"].ToString(), out val))
                                                    bc.PotEraserThreshold_Device = val;
                                            }
                                        }
                                    }
                                    catch { }
                                    try
                                    {
                                        if (jo["button_type"] != null)
                                        {
                                            if (jo["button_type"].Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                                                bc.PotBtnType_Device = (int)jo["button_type"];
                                            else
                                            {
                                                int val;
                                                if (int.TryParse(jo["button_type"].ToString(), out val))
                                                    bc.PotBtnType_Device = val;
                                            }
                                        }
                                    }
                                    catch { }
                                    try
                                    {
                                        if (jo["pensize"] != null)
                                        {
                                            if (jo["pensize"].Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                                                bc.PotPenSize_Device = (int)jo["pensize"];
                                            else
                                            {
                                                int val;
                                                if (int.TryParse(jo["pensize"].ToString(), out val))
                                                    bc.PotPenSize_Device = val;
                                            }
                                        }
                                    }
                                    catch { }

                                    // Rebuilt from the config after the updates above. An empty
                                    // result sends nothing back to the client and skips the
                                    // broadcast.
                                    string args = MakeSettingsJson();
                                    Globals.ThisAddIn.log("Setting Json after Pot connected is " + args, LogLevel.PROMPT);
                                    if (string.IsNullOrEmpty(args)) break;
                                    ApplySettings(args);
                                    // The local config is serialized to a string and nested as a
                                    // string field inside the broadcast message.
                                    var jwd = Newtonsoft.Json.JsonConvert.SerializeObject(new { method = "updatelocalconfig", device = "exe", args = JsonConvert.SerializeObject(Globals.ThisAddIn.LocalConfig) });
                                    Globals.ThisAddIn.Broadcast(jwd);
                                    break;
                                // Close and hide both close the whiteboard when it is shown or
                                // loading, without a permission check.
                                case MSGNAME_CLOSE:
                                case MSGNAME_HIDE:
                                    Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                    {
                                        try
                                        {
                                            if (_dc.WhiteBoardShown || _dc.WhiteBoardLoading)
                                                _dc.CloseBoardGrid_Click(null, null);
                                        }
                                        catch { }
                                    });
                                    break;
                                case MSGNAME_SHOW:
                                    // Show opens the whiteboard only with permission and only when
                                    // it is neither shown nor loading.
                                    if (HasPotPermission)
                                        Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                        {
                                            try
                                            {
                                                if (!_dc.WhiteBoardShown && !_dc.WhiteBoardLoading)
                                                    _dc.WhiteBoardBtn_Click(null, null);
                                            }
                                            catch { }
                                        });
                                    break;
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            break;
                        }
                        catch (Exception ex)
                        {
                            Globals.ThisAddIn.log("Process Pot Msg Failed. Msg: " + msg, LogLevel.ERROR);
                            Globals.ThisAddIn.log(ex.ToString(), LogLevel.ERROR);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the point is strictly inside a margin band of the device area: x between 0.005
        /// and 0.995 of the width, and y between 0.005 and 0.984 of the height. For example, with
        /// dev_height 1000 the y value must be above 5 and below 984.
        /// </summary>
        private bool WorkingAreaHitText(TDU item)
        {
            return item.pt.y < (dev_height * VALIDHEIGHTPART_BOTTOM) &&
                item.pt.y > dev_height * VALIDHEIGHTPART_TOP &&
                item.pt.x < dev_width * VALIDWIDTHPART_RIGHT &&
                item.pt.x > dev_width * VALIDWIDTHPART_LEFT;
        }

        /// <summary>
        /// Opens the whiteboard only during a slide show and only when it is neither shown nor
        /// loading. executeWait is passed through unchanged.
        /// </summary>
        private void CallWhiteBoard(bool executeWait)
        {
            if (!_dc.WhiteBoardShown && !_dc.WhiteBoardLoading && Globals.ThisAddIn.GetNWinPage() == NWinPage.PPTSlideShows)
                _dc.ShowWhiteBoard(executeWait);
        }

        /// <summary>
        /// Stops the timer, then under the same lock as the click handler sends one key combination
        /// for the counted presses (F9 for two or more, F8 for one) and resets the count. A tick
        /// with count 0 does nothing.
        /// </summary>
        private void LogoBtnClick_Ticks(object state)
        {
            try
            {
                _logoBtnClickTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                lock (_logoBtnClickTimer)
                {
                    if (_clickCount_LogoBtn > 0)
                    {
                        try
                        {
                            if (_clickCount_LogoBtn > 1)
                            {
                                _dc.ParentDoKeyDown(NTWin.PresenterDeviceType.BlackBoard, Keys.F9 | Keys.Shift | Keys.Control | Keys.Alt);
                            }
                            else
                            {
                                _dc.ParentDoKeyDown(NTWin.PresenterDeviceType.BlackBoard, Keys.F8 | Keys.Shift | Keys.Control | Keys.Alt);
                            }
                        }
                        finally
                        {
                            _clickCount_LogoBtn = 0;
                        }
                    }
                }
            }
            catch { }
        }

        const double VALIDHEIGHTPART_BOTTOM = 0.984;
        const double VALIDHEIGHTPART_TOP = 0.005;
        const double VALIDWIDTHPART_RIGHT = 0.995;
        const double VALIDWIDTHPART_LEFT = 0.005;
        /// <summary>
        /// Works in this order: the area filter on raw coordinates, the multi-input filter,
        /// in-place scaling, arming the upload timer, then dispatch on the contact state. A move
        /// without an active stroke starts one, an up without one is ignored, and a down while one
        /// is active first ends and uploads the old stroke.
        /// </summary>
        private void ProcessTDU(TDU item)
        {
            if (!WorkingAreaHitText(item))
                return;

            if (IgnoreMultiInput)
            {
                // With id 3 active, a point with id 4 is dropped until id 3's pen up removes its
                // entry.
                if ((pointsDic.Count > 0 && !pointsDic.ContainsKey(item.pt.id)) ||
                    (dataDic.Count > 0 && !dataDic.ContainsKey(item.pt.id))
                    )
                    return;
            }

            double scale; double XOffset, YOffset;
            // The item is changed in place, so every stored point is already in whiteboard
            // coordinates. For example, scale 2 and offset (10, 20) turn raw (100, 50) with w 3
            // into (210, 120) with w 6.
            _dc.CalcPotLocationParams(dev_width, dev_height, out scale, out XOffset, out YOffset);
            item.pt.x = item.pt.x * scale + XOffset;
            item.pt.y = item.pt.y * scale + YOffset;
            item.pt.w = item.pt.w * scale;
            item.pt.h = item.pt.h * scale;

            // Arms the timer only once per active period, so later points do not keep resetting
            // its due time.
            if (!_uploadTimerStarted)
            {
                _uploadTimer.Change(UPLOADINTERVAL, UPLOADINTERVAL);
                _uploadTimerStarted = true;
            }
            switch (item.pt.s)
            {
                case 2://Move
                    if (dataDic.ContainsKey(item.pt.id))
                        PenMove_02(item, false);
                    else
                        PenDown_2(dev_width, dev_height, item);
                    break;
                case 0://Up
                    if (dataDic.ContainsKey(item.pt.id))
                    {
                        PenMove_02(item, true);
                    }
                    break;
                case 1://Down
                    if (dataDic.ContainsKey(item.pt.id))
                    {
                        var data = dataDic[item.pt.id];
                        dataDic.Remove(item.pt.id);
                        data.PenUp = true;
                        StartDrawDataThread();
                        lock (stsDic)
                        {
                            Globals.ThisAddIn.log("SendStroke(Pot) for new pen down without pen up.", LogLevel.ACTION);
                            SendStroke(item.pt.id, true);
                        }
                    }
                    PenDown_2(dev_width, dev_height, item);
                    break;
            }
        }

        /// <summary>
        /// Starts the drawing thread when none is alive, and otherwise wakes it in case it is
        /// waiting on _dataList.
        /// </summary>
        private void StartDrawDataThread()
        {
            lock (_dataList)
            {
                try
                {
                    if (_drawDataThread == null || !_drawDataThread.IsAlive)
                    {
                        _drawDataThread = new Thread(DrawStrokes);
                        _drawDataThread.IsBackground = true;
                        _drawDataThread.Start();
                    }
                    else
                        Monitor.PulseAll(_dataList);
                }
                catch { }
            }
        }

        /// <summary>
        /// Expects a pointsDic entry for the id and keeps only the latest point in slot 0. It draws
        /// the segment from the previous point to this one at once through _dc.DrawStrokes_Pot1 and
        /// records the point, scaled again, for upload.
        /// </summary>
        private void PenMove_01(TDU item, bool penUp, double scale, double XOffset, double YOffset)
        {
            var points = pointsDic[item.pt.id];
            TDU lastItem = null;
            if (points.Count > 0)
            {
                lastItem = points[0];
                //Drag should be Pen always
                if (item.t == 0 && lastItem.t == 1 && lastItem.pt.s != 1)
                {
                    item.t = 1;
                }
            }
            // Starts a new stroke when there is no previous point, when more than 5000000 ticks
            // (0.5 s) passed since it, or when the tool type changed while the previous point was
            // not a down.
            if (lastItem == null || (lastItem.ts > 0 && (item.ts - lastItem.ts) > 5000000 || item.t != lastItem.t && lastItem.pt.s != 1))
            {
                pointsDic.Remove(item.pt.id);
                lock (stsDic)
                {
                    Globals.ThisAddIn.log("SendStroke(Pot) for new touch point has different type.", LogLevel.ACTION);
                    SendStroke(item.pt.id, true);
                }
                if (!penUp) PenDown_1(item, scale, XOffset, YOffset);
                return;
            }
            points[0] = item;
            if (penUp)
                pointsDic.Remove(item.pt.id);
            List<TDU> pts = new List<TDU>();
            var del = new DrawData { dev_width = dev_width, dev_height = dev_height };
            pts.Add(lastItem);
            pts.Add(item);
            Globals.ThisAddIn.log($"Processing point ({item.pt.x}, {item.pt.y}) in {(DateTime.Now.Ticks - item.ts) / 10000}ms", LogLevel.ACTION);
            del.data_points = pts;
            _dc.DrawStrokes_Pot1(del, true);
            Globals.ThisAddIn.log($"Processed point in {(DateTime.Now.Ticks - item.ts) / 10000}ms, line width {item.pt.w}", LogLevel.ACTION);
            lock (stsDic)
            {
                try
                {
                    var tranpts = stsDic[item.pt.id].collection;
                    StrokePoint sp = new StrokePoint(item.pt.x * scale + XOffset, item.pt.y * scale + YOffset, item.pt.w * scale, item.pt.h * scale, 0.5, item.ts, item);
                    tranpts.Add(sp);
                    if (stsDic[item.pt.id].dt == 0)
                    {
                        DateTime dt0 = new DateTime(1970, 1, 1);
                        var span = new DateTime(item.ts) - dt0;
                        stsDic[item.pt.id].dt = (long)span.TotalMilliseconds;
                    }
                }
                catch { }

                if (penUp)
                {
                    Globals.ThisAddIn.log("SendStroke(Pot) for pen up.", LogLevel.ACTION);
                    SendStroke(item.pt.id, true);
                }
            }
        }

        /// <summary>
        /// Appends a point to the id's active stroke, which must exist in dataDic. A time gap or
        /// tool change ends the stroke, and a point at the same position is ignored unless it is
        /// the pen up.
        /// </summary>
        private void PenMove_02(TDU item, bool penUp)
        {
            var data = dataDic[item.pt.id];
            var points = data.data_points;
            TDU lastItem = null;
            if (points.Count > 0)
            {
                lastItem = points[points.Count - 1];
                //Drag should be Pen always
                if (item.t == 0 && lastItem.t == 1 && lastItem.pt.s != 1)
                {
                    item.t = 1;
                }
            }
            AdjustPenWidth(item);
            // For example, with last ts 10000000 and new ts 15200000 the gap is 5200000 > 5000000.
            // The stroke is closed and uploaded, and this point starts a new one unless it is the
            // pen up.
            if (lastItem == null || (item.t != lastItem.t && lastItem.pt.s != 1 || lastItem.ts > 0 && (item.ts - lastItem.ts) > 5000000))
            {
                data.PenUp = true;
                dataDic.Remove(item.pt.id);
                StartDrawDataThread();
                lock (stsDic)
                {
                    Globals.ThisAddIn.log("SendStroke(Pot) for new touch point has different type.", LogLevel.ACTION);
                    SendStroke(item.pt.id, true);
                }
                if (!penUp) PenDown_2(dev_width, dev_height, item);
                return;
            }
            else
                if (item.pt.x != lastItem.pt.x || item.pt.y != lastItem.pt.y)
            {
                points.Add(item);
                // The DrawData stays in _dataList after removal from dataDic, so DrawStrokes still
                // draws its remaining segments and then drops it.
                data.PenUp = penUp;
                if (dataDic.Count > 1) _needDrawOthers = true;
                if (penUp)
                    dataDic.Remove(item.pt.id);
                StartDrawDataThread();
                lock (stsDic)
                {
                    try
                    {
                        var tranpts = stsDic[item.pt.id].collection;
                        StrokePoint sp = new StrokePoint(item.pt.x, item.pt.y, item.pt.w, item.pt.h, 0.5, item.ts, item);
                        tranpts.Add(sp);
                        if (stsDic[item.pt.id].dt == 0)
                        {
                            DateTime dt0 = new DateTime(1970, 1, 1);
                            var span = new DateTime(item.ts) - dt0;
                            stsDic[item.pt.id].dt = (long)span.TotalMilliseconds;
                        }
                    }
                    catch { }

                    if (penUp)
                    {
                        Globals.ThisAddIn.log("SendStroke(Pot) for pen up.", LogLevel.ACTION);
                        SendStroke(item.pt.id, true);
                    }
                }
            }
            else
            if (penUp)
            {
                data.PenUp = true;
                dataDic.Remove(item.pt.id);
                StartDrawDataThread();
                lock (stsDic)
                {
                    Globals.ThisAddIn.log("SendStroke(Pot) for pen up.", LogLevel.ACTION);
                    SendStroke(item.pt.id, true);
                }
            }
        }

        /// <summary>
        /// The TICKS constants are the millisecond constants multiplied by 10000, that is 150 ms
        /// and 450 ms in 100 ns ticks.
        /// </summary>
        private const int BUTTONCLICKINTERVAL = 150;
        private const int BUTTONCLICKINTERVALTICKS = 1500000;
        private const int BUTTONDOUBLECLICKINTERVAL = 450;
        private const int BUTTONDOUBLECLICKINTERVALTICKS = 4500000;

        /// <summary>
        /// The last accepted message ts for each button, used for debouncing. Starting at 0 lets
        /// the first press pass.
        /// </summary>
        long _timestamp_ClearBtn = 0;
        long _timestamp_SaveBtn = 0;
        long _timestamp_SwitchBtn = 0;
        long _timestamp_NextBtn = 0;
        long _timestamp_PrevBtn = 0;
        long _timestamp_RedBtn = 0;
        long _timestamp_BlueBtn = 0;
        long _timestamp_BlackBtn = 0;
        long _timestamp_LogoBtn = 0;

        /// <summary>
        /// Presses counted since the logo timer last fired. It is read and reset only under the
        /// timer object's lock.
        /// </summary>
        int _clickCount_LogoBtn = 0;
        System.Threading.Timer _logoBtnClickTimer = null;

        /// <summary>
        /// Clamps w and h into _dc.penWidth_Min..penWidth_Max for t 0 only, so t 1 sizes are kept.
        /// For example, with a maximum of 8, w 12 becomes 8.
        /// </summary>
        private void AdjustPenWidth(TDU item)
        {
            if (item.t == 0)
            {
                if (item.pt.w > _dc.penWidth_Max)
                    item.pt.w = _dc.penWidth_Max;
                else if (item.pt.w < _dc.penWidth_Min)
                    item.pt.w = _dc.penWidth_Min;
                if (item.pt.h > _dc.penWidth_Max)
                    item.pt.h = _dc.penWidth_Max;
                else if (item.pt.h < _dc.penWidth_Min)
                    item.pt.h = _dc.penWidth_Min;
            }
        }

        /// <summary>
        /// Walks _dataList and draws each item's pending segments on the dispatcher. When an item
        /// is Done, it removes every Done item up to that index and adjusts i. It waits for a pulse
        /// when the list is empty or when every remaining item is fully drawn but still open. It
        /// exits when the connection, receiver, server socket or processing thread is gone.
        /// </summary>
        private void DrawStrokes()
        {
            while (true)
            {
                if (_clientSocket == null || _receiver == null || _serverSocket == null || _processThread == null)
                    return;
                try
                {
                    if (_dataList.Count > 0)
                    {
                        int i = 0;
                        while (i < _dataList.Count)
                        {
                            _needDrawOthers = false;
                            var data = _dataList[i++];
                            try
                            {
                                if (data.seek_draw < data.data_points.Count - 1)
                                {
                                    Globals.ThisAddIn.Dispatcher.Invoke(() =>
                                    {
                                        try
                                        {
                                            // Re-tested inside the loop, because the processing
                                            // thread can append points while this runs on the
                                            // dispatcher.
                                            while (data.seek_draw < data.data_points.Count - 1)
                                            {
                                                _dc.DrawStroke_Pot2(new TDU[] { data.data_points[data.seek_draw], data.data_points[data.seek_draw + 1] });
                                                data.seek_draw++;
                                            }
                                        }
                                        catch { }
                                    });
                                }
                                if (data.Done && Monitor.TryEnter(_dataList))
                                {
                                    try
                                    {
                                        int wait_count = 0;
                                        // Only indexes up to the current one are inspected, so any
                                        // item after it keeps the loop from waiting. For example,
                                        // [A done, B drawn but still open, C done] with i at 3
                                        // removes C and A, counts B, and leaves Count 1 equal to
                                        // wait_count 1, so the thread waits.
                                        for (int p = i - 1; p >= 0; p--)
                                        {
                                            if (_dataList[p].Done)
                                            {
                                                _dataList.RemoveAt(p);
                                                i -= 1;
                                            }
                                            else if (_dataList[p].Wait_Draw)
                                            {
                                                wait_count += 1;
                                            }
                                        }
                                        if (_dataList.Count == wait_count)
                                        {
                                            Monitor.Wait(_dataList);
                                            continue;
                                        }
                                    }
                                    catch (ThreadAbortException)
                                    {
                                        return;
                                    }
                                    catch (Exception ex)
                                    {
                                        Globals.ThisAddIn.log("Remove drawn points Failed. " + ex.ToString(), LogLevel.ERROR);
                                    }
                                    finally
                                    {
                                        Monitor.Exit(_dataList);
                                    }
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                return;
                            }
                            catch (Exception ex)
                            {
                                Globals.ThisAddIn.log("DrawStroke(Pot) Failed. " + ex.ToString(), LogLevel.ERROR);
                            }
                        }
                    }
                    else
                    {
                        lock (_dataList)
                        {
                            if (_dataList.Count == 0)
                            {
                                Monitor.Wait(_dataList);
                                continue;
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("DrawStrokes(Pot) Failed. " + ex.ToString(), LogLevel.ERROR);
                }
            }
        }

        /// <summary>
        /// Every caller in this class holds the stsDic lock. Duration is the last point's
        /// milliseconds since the Unix epoch minus dt, and the action comes from the last point's
        /// t. On pen up the entry is removed. Otherwise the last point is kept as the start of the
        /// next batch, with dt set to its time. A stroke with fewer than two points sends nothing,
        /// and a missing id is logged.
        /// </summary>
        private void SendStroke(int id, bool penUp)
        {
            try
            {
                var sts = stsDic[id];

                var tranpts = sts.collection;
                DateTime dt0 = new DateTime(1970, 1, 1);
                TDU item = null;
                if (tranpts.Count > 1)
                {
                    item = tranpts[tranpts.Count - 1].tdu;
                    if (item != null)
                    {
                        var span = new DateTime(item.ts) - dt0;
                        // For example, with dt 1000 and a last point 1350 ms after the epoch,
                        // duration is 350.
                        sts.duration = (long)span.TotalMilliseconds - sts.dt;
                    }
                    else
                    {
                        Globals.ThisAddIn.log("SendStroke(Pot) Ignored for the latest point has no info.", LogLevel.PROMPT);
                        if (penUp)
                            stsDic.Remove(id);
                        return;
                    }
                }
                else
                {
                    Globals.ThisAddIn.log("SendStroke(Pot) Ignored for only 1 point left.", LogLevel.PROMPT);
                    if (penUp)
                        stsDic.Remove(id);
                    return;
                }
                // A t that is neither 0 nor 1 keeps whatever action the StrokeS already had.
                if (item.t == 0)
                    sts.action = "write";
                else if (item.t == 1)
                    sts.action = "erase";
                _dc.SendStroke(sts.action, tranpts, sts.dt, sts.duration);

                if (penUp)
                {
                    stsDic.Remove(id);
                }
                else
                {
                    var lastPoint = tranpts[tranpts.Count - 1];
                    item = lastPoint.tdu;
                    sts.collection = new List<StrokePoint>();
                    sts.collection.Add(lastPoint);

                    if (item == null || item.ts == 0)
                        sts.dt = 0;
                    else
                    {
                        var span = new DateTime(item.ts) - dt0;
                        sts.dt = (long)span.TotalMilliseconds;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("SendStroke(Pot) Failed. " + ex.ToString(), LogLevel.PROMPT);
            }
        }

        /// <summary>
        /// Registers a one-point list and a new upload StrokeS under the id. It scales the point
        /// again for the StrokeS, and Add throws when the id is already present.
        /// </summary>
        private void PenDown_1(TDU item, double scale, double XOffset, double YOffset)
        {
            List<TDU> tlt = new List<TDU>();
            tlt.Add(item);
            pointsDic.Add(item.pt.id, tlt);
            StrokeS sts = new StrokeS();
            var sp = new StrokePoint(item.pt.x * scale + XOffset, item.pt.y * scale + YOffset, item.pt.w * scale, item.pt.w * scale, 0.5, item.ts, item);
            sts.collection.Add(sp);
            if (item.ts == 0)
                sts.dt = 0;
            else
            {
                DateTime dt0 = new DateTime(1970, 1, 1);
                var span = new DateTime(item.ts) - dt0;
                sts.dt = (long)span.TotalMilliseconds;
            }

            lock (stsDic)
            {
                stsDic.Add(item.pt.id, sts);
            }
        }

        /// <summary>
        /// Creates the active DrawData in dataDic, queues it in _dataList and starts an upload
        /// StrokeS in stsDic. A duplicate id makes Add throw, and the exception reaches
        /// ProcessRemote's handler, which logs the message and skips the frame's remaining points.
        /// </summary>
        private void PenDown_2(double dev_width, double dev_height, TDU item)
        {
            AdjustPenWidth(item);
            var del = new DrawData();
            del.data_points.Add(item);
            del.dev_width = dev_width;
            del.dev_height = dev_height;
            dataDic.Add(item.pt.id, del);
            lock (_dataList)
            {
                _dataList.Add(del);
            }
            StrokeS sts = new StrokeS();
            var sp = new StrokePoint(item.pt.x, item.pt.y, item.pt.w, item.pt.w, 0.5, item.ts, item);
            sts.collection.Add(sp);
            if (item.ts == 0)
                sts.dt = 0;
            else
            {
                DateTime dt0 = new DateTime(1970, 1, 1);
                var span = new DateTime(item.ts) - dt0;
                sts.dt = (long)span.TotalMilliseconds;
            }
            lock (stsDic)
            {
                stsDic.Add(item.pt.id, sts);
            }

        }

        /// <summary>
        /// args must be a fragment that starts with a comma, as MakeSettingsJson builds it. For
        /// example, ,"pensize":"3" becomes {"mname":"BOARD/APPLICATION/SETTINGS","pensize":"3"}. An
        /// empty fragment sends nothing.
        /// </summary>
        internal void ApplySettings(string args)
        {
            if (!string.IsNullOrEmpty(args))
            {
                args = "{\"mname\":\"BOARD/APPLICATION/SETTINGS\"" + args + "}";
                Send(_clientSocket, args);
            }
        }

        /// <summary>
        /// Each value is added as a quoted string only when it is 0 or more. When none qualifies,
        /// the result is an empty string, which callers treat as nothing to send.
        /// </summary>
        internal static string MakeSettingsJson()
        {
            var args = "";

            int btnType = -1;
            int frameAngle = -1;
            int eraserThreshold = -1;
            int penSize = -1;
            Globals.ThisAddIn.LocalConfig.BoardConfig.GetModifyJsonParams(
                out btnType,
                out frameAngle,
                out eraserThreshold,
                out penSize);
            if (btnType >= 0) args += ",\"button_type\":\"" + btnType.ToString() + "\"";
            if (frameAngle >= 0) args += ",\"frame_angle\":\"" + frameAngle.ToString() + "\"";
            if (eraserThreshold >= 0) args += ",\"Finger_Width\":\"" + eraserThreshold.ToString() + "\"";
            if (penSize >= 0) args += ",\"pensize\":\"" + penSize.ToString() + "\"";
            return args;
        }

        /// <summary>
        /// Resets permission to unknown but does not start the request timer. Device or connection
        /// events do that later.
        /// </summary>
        private void ClearPotDevices()
        {
            PotDevices.Clear();
            _isBoardAuthorized = null;
            NoPermissionMsg = null;
        }

        public class PotDeviceMsg
        {
            public string ver { get; set; }
            public long ts { get; set; }
            public string seq { get; set; }
            public string mname { get; set; }
            public PotDevice args { get; set; }
        }

        /// <summary>
        /// IsConnected defaults to true for a non-empty serial number until it is set explicitly,
        /// which is how a device added from a connect message counts as connected.
        /// </summary>
        public class PotDevice
        {
            public int devicenumber { get; set; }
            public string serialnumber { get; set; }
            [Newtonsoft.Json.JsonIgnore]
            public bool? IsRain;
            private bool? _isConnected = null;
            [Newtonsoft.Json.JsonIgnore]
            public bool IsConnected
            {
                get
                {
                    if (_isConnected != null)
                        return (bool)_isConnected;
                    return !string.IsNullOrEmpty(serialnumber);
                }
                set
                {
                    _isConnected = value;
                }
            }
        }

        /// <summary>
        /// Closes the server and connection, then kills any running client process by name.
        /// </summary>
        public void Dispose()
        {
            CloseServer();
            RainUtils.ProcUtils.KillProc(PAINT_PROC_NAME);
        }

        /// <summary>
        /// Each step has its own try, so one failure does not skip the rest. Clearing _listenThread
        /// and closing the server socket make the listener loop exit once Accept returns or throws.
        /// Devices and the permission cache are cleared last.
        /// </summary>
        internal void CloseServer()
        {
            try
            {
                if (_listenThread != null && _listenThread.IsAlive)
                {
                    // The listener is not aborted. Clearing the field is what its loop checks
                    // after Accept returns.
                    _listenThread = null;
                }
            }
            catch { }
            try
            {
                if (_clientSocket != null)
                {
                    // Aborts the receiver as part of closing, so the receiver check below usually
                    // finds null.
                    CloseCurConnect(true);
                    _clientSocket = null;
                }
            }
            catch { }
            try
            {
                if (_receiver != null && _receiver.IsAlive)
                {
                    _receiver.Abort();
                    _receiver = null;
                }
            }
            catch { }
            try
            {
                if (_rebootTimer != null)
                {
                    _rebootTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                }
            }
            catch { }
            try
            {
                if (_uploadTimer != null)
                {
                    _uploadTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    _uploadTimerStarted = false;
                }
            }
            catch { }
            try
            {
                if (_drawDataThread != null && _drawDataThread.IsAlive)
                {
                    // Aborting the drawing thread ends DrawStrokes through its
                    // ThreadAbortException handlers.
                    _drawDataThread.Abort();
                    _drawDataThread = null;
                }
            }
            catch { }
            try
            {
                if (_serverSocket != null)
                {
                    if (_serverSocket.Connected)
                        _serverSocket.Shutdown(SocketShutdown.Both);
                    // Closing the listening socket makes a pending Accept throw, which lets the
                    // listener loop reach its null check.
                    _serverSocket.Close();
                    _serverSocket = null;
                }
            }
            catch { }
            try
            {
                if (_processThread != null && _processThread.IsAlive)
                {
                    _processThread.Abort();
                    _processThread = null;
                }
            }
            catch { }

            ClearPotDevices();
        }
    }
}
