/*
 * Accepts local TCP connections and gives each its own receiver thread. Initialize binds the first
 * usable candidate port and starts a background accept loop that stores each socket in _clients. A
 * received message whose msgid matches a pending SendWait completes that wait; every other message
 * goes to _onMessage, which by default queues Dispatch on App's dispatcher. Any receive or send
 * failure drops that connection through CloseConnect.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rain.Definations;
using RainClassroom.Lesson;
using RainUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RainClassroom
{
    /// <summary>
    /// Loopback server the presentation add-ins connect to. Each connection is keyed by its remote
    /// endpoint string; messages are UTF-8 JSON objects keyed "action", framed by
    /// Rain.Data.Utils.ReceiveData. Only Dispatch and BroadcastLocalConfig reach App.
    /// </summary>
    public class AppServer : IDisposable
    {
        /// <summary>
        /// Used for every outgoing message; Send writes the encoded bytes with no length prefix or
        /// delimiter of its own.
        /// </summary>
        internal static Encoding ENCODING = Encoding.UTF8;
        /// <summary>
        /// Candidate ports tried in order; the one listened on is written to "addinport.config".
        /// </summary>
        internal static int[] AppServerPorts = new int[] { 2320, 6343, 33913 };
        /// <summary>
        /// The backlog handed to Listen: how many pending connections may queue before Accept takes
        /// them.
        /// </summary>
        private static int MAX = 5;
        /// <summary>
        /// The shared counter behind NewMsgID; it is static, so ids are distinct across all
        /// AppServer instances in the process.
        /// </summary>
        private static int _msgID = 0;

        private Socket _serverSocket;
        private Thread _listenThread;
        /// <summary>
        /// Every access takes lock(_clients); a second socket under the same endpoint string
        /// replaces the first entry.
        /// </summary>
        private Dictionary<string, Socket> _clients = new Dictionary<string, Socket>();
        // Replies awaited by SendWait, keyed by endpoint and msgid.
        private Dictionary<string, TaskCompletionSource<string>> _waits = new Dictionary<string, TaskCompletionSource<string>>();
        /// <summary>
        /// Set once by a constructor; all logging and all non-reply message handling go through
        /// these two callbacks.
        /// </summary>
        private Action<string, LogLevel, string> _log;
        private Action<string, string> _onMessage;

        /// <summary>
        /// Logs through App, and marshals each message onto App's dispatcher with BeginInvoke, so
        /// Dispatch runs there asynchronously and the receiver thread never waits for it.
        /// </summary>
        public AppServer()
        {
            _log = (text, level, file) => Globals.ThisAddIn.log(text, level, file);
            _onMessage = (endPoint, msg) => Globals.ThisAddIn.Dispatcher.BeginInvoke((Action)(() => Dispatch(endPoint, msg)));
        }

        /// <summary>
        /// log and onMessage(endPoint, msg) stand in for App's log and dispatch.
        /// </summary>
        public AppServer(Action<string, LogLevel, string> log, Action<string, string> onMessage)
        {
            _log = log;
            _onMessage = onMessage;
        }

        /// <summary>
        /// Interlocked gives concurrent callers distinct, increasing ids; the first id is 1.
        /// </summary>
        public static int NewMsgID()
        {
            return Interlocked.Increment(ref _msgID);
        }

        /// <summary>
        /// Tries the port TcpUtils.GetNewPort gives for each candidate, in order, until Bind and
        /// Listen both succeed, then writes that port to a file and starts the accept thread.
        /// Returns false, with no thread started, when every candidate fails.
        /// </summary>
        public bool Initialize()
        {
            IPAddress ip = IPAddress.Loopback;
            _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            int port = 0;
            bool listening = false;
            for (int i = 0; i < AppServerPorts.Length && !listening; i++)
            {
                try
                {
                    port = TcpUtils.GetNewPort(AppServerPorts[i]);
                    _log($"AppServer Socket Bind {ip}:{port}", LogLevel.DEBUG, null);
                    _serverSocket.Bind(new IPEndPoint(ip, port));
                    _serverSocket.Listen(MAX);
                    listening = true;
                }
                catch (Exception ex)
                {
                    _log($"AppServer Bind or Listen Failed. {ip}:{port} {ex.Message}", LogLevel.DEBUG, null);
                }
            }
            if (!listening)
            {
                _log("AppServer quits for no port could be used.", LogLevel.ERROR, null);
                return false;
            }
            // Reached only after listening succeeded, so the file names the port actually in use.
            TcpUtils.WritePort2File(port, "addinport.config");

            _listenThread = new Thread(ListenClientConnect);
            _listenThread.IsBackground = true;
            _listenThread.Start();
            return true;
        }

        /// <summary>
        /// Runs until CloseServer nulls _serverSocket; a failed Accept, including the one thrown
        /// once the socket is closed, loops back to that null check, which ends the thread.
        /// </summary>
        private void ListenClientConnect()
        {
            while (true)
            {
                Socket server = _serverSocket;
                if (server == null)
                {
                    break;
                }
                Socket client;
                try
                {
                    client = server.Accept();
                }
                catch
                {
                    continue;
                }
                string endPoint = client.RemoteEndPoint.ToString();
                _log("Addin connected: " + endPoint, LogLevel.INFO, null);
                lock (_clients)
                {
                    _clients[endPoint] = client;
                }
                Thread receiver = new Thread(() => ReceiveMessage(endPoint, client));
                receiver.IsBackground = true;
                receiver.Start();
            }
        }

        /// <summary>
        /// Loops on one socket until ReceiveData throws, then closes that connection and ends; a
        /// message that fails to parse or to be handled is logged and skipped, keeping the
        /// connection.
        /// </summary>
        private void ReceiveMessage(string endPoint, Socket socket)
        {
            while (true)
            {
                string msg;
                try
                {
                    msg = Rain.Data.Utils.ReceiveData(socket, true, _log);
                }
                catch (Exception ex)
                {
                    _log("Receive data from addin failed. " + endPoint + " " + ex.Message, LogLevel.DEBUG, null);
                    CloseConnect(endPoint);
                    break;
                }
                _log("Receive data from addin " + endPoint + ": " + msg, LogLevel.DEBUG, "addinmsg.log");

                try
                {
                    // A reply that SendWait waits for ends that wait; anything else is dispatched.
                    TaskCompletionSource<string> wait = null;
                    if (int.TryParse((string)JObject.Parse(msg)["msgid"], out int msgID))
                    {
                        lock (_waits)
                        {
                            _waits.TryGetValue(endPoint + "#" + msgID, out wait);
                        }
                    }
                    // TrySetResult returns false when the wait was already completed, so a
                    // duplicate reply falls through to normal dispatch instead of being lost.
                    if (wait == null || !wait.TrySetResult(msg))
                    {
                        _onMessage(endPoint, msg);
                    }
                }
                catch (Exception ex)
                {
                    _log("Process addin msg failed. Msg: " + msg + Environment.NewLine + ex.ToString(), LogLevel.ERROR, null);
                }
            }
        }

        public bool Send(string endPoint, object obj)
        {
            return Send(endPoint, JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// Returns false without sending when endPoint is null or not in _clients; a send error
        /// closes that connection, so later sends to that endpoint also return false.
        /// </summary>
        public bool Send(string endPoint, string cmd)
        {
            Socket socket = null;
            lock (_clients)
            {
                if (endPoint != null)
                {
                    _clients.TryGetValue(endPoint, out socket);
                }
            }
            if (socket == null)
            {
                _log("Send data to addin failed for disconnected. " + endPoint + " " + cmd, LogLevel.DEBUG, null);
                return false;
            }
            try
            {
                byte[] buf = ENCODING.GetBytes(cmd);
                // Locking the socket keeps two threads from interleaving their bytes on the same
                // connection.
                lock (socket)
                {
                    socket.Send(buf);
                }
                _log("Sent to addin " + endPoint + ": " + cmd, LogLevel.DEBUG, null);
                return true;
            }
            catch (Exception ex)
            {
                _log("Send data to addin failed. " + endPoint + " " + ex.ToString(), LogLevel.ERROR, null);
                CloseConnect(endPoint);
                return false;
            }
        }

        /// <summary>
        /// Copies the keys under the lock and sends outside it, so a failed send can remove its
        /// client through CloseConnect without touching the list being iterated; each Send's result
        /// is ignored.
        /// </summary>
        public void Broadcast(string cmd)
        {
            List<string> endPoints;
            lock (_clients)
            {
                endPoints = _clients.Keys.ToList();
            }
            foreach (string endPoint in endPoints)
            {
                Send(endPoint, cmd);
            }
        }

        /// <summary>
        /// Sends obj (carrying msgId) and blocks until the add-in replies with that msgid or
        /// timeoutMs passes. Returns the reply, or null.
        /// </summary>
        public string SendWait(int msgId, string endPoint, object obj, int timeoutMs)
        {
            // The key matches the one ReceiveMessage builds, so msgId must equal the msgid inside
            // obj, or the reply is never matched and the call waits the full timeout.
            string key = endPoint + "#" + msgId;
            var wait = new TaskCompletionSource<string>();
            // The wait is registered before sending, so a fast reply cannot arrive before there is
            // anything to complete.
            lock (_waits)
            {
                _waits[key] = wait;
            }
            try
            {
                // A failed Send skips the wait and returns null at once. Otherwise this blocks for
                // up to timeoutMs; the reply is completed on the connection's receiver thread, not
                // through _onMessage, so it can arrive even while the dispatcher thread is the one
                // waiting.
                if (Send(endPoint, obj) && wait.Task.Wait(timeoutMs))
                {
                    return wait.Task.Result;
                }
                _log("No reply from addin for msg " + msgId, LogLevel.DEBUG, null);
                return null;
            }
            finally
            {
                // Removed in every case, so a late reply finds no wait and is dispatched as an
                // ordinary message.
                lock (_waits)
                {
                    _waits.Remove(key);
                }
            }
        }

        /// <summary>
        /// Removing the entry under the lock makes closing happen once: a second call for the same
        /// endpoint finds nothing and returns. The socket is then passed to DropPendingData, shut
        /// down if still connected and closed, with errors ignored; if its receiver thread then
        /// fails to read, its own CloseConnect call finds no entry and returns.
        /// </summary>
        private void CloseConnect(string endPoint)
        {
            Socket socket;
            lock (_clients)
            {
                if (!_clients.TryGetValue(endPoint, out socket))
                {
                    return;
                }
                _clients.Remove(endPoint);
            }
            _log("Close one connection from addin " + endPoint, LogLevel.INFO, null);
            Rain.Data.Utils.DropPendingData(socket);
            try
            {
                if (socket.Connected)
                    socket.Shutdown(SocketShutdown.Both);
                socket.Close();
            }
            catch
            { }
        }

        /// <summary>
        /// Nulls _serverSocket before closing it, so the accept loop sees null and stops instead of
        /// retrying; clients are closed from a copy of the keys because CloseConnect removes from
        /// _clients. A second call finds a null socket and no clients and does nothing.
        /// </summary>
        public void CloseServer()
        {
            try
            {
                Socket server = _serverSocket;
                _serverSocket = null;
                _listenThread = null;
                if (server != null)
                {
                    server.Close();
                }
            }
            catch
            { }

            List<string> endPoints;
            lock (_clients)
            {
                endPoints = _clients.Keys.ToList();
            }
            foreach (string endPoint in endPoints)
            {
                CloseConnect(endPoint);
            }
        }

        public void Dispose()
        {
            CloseServer();
        }

        /// <summary>
        /// This message names its kind under "method", not "action"; args is serialized on its own,
        /// so LocalConfig arrives as a JSON string nested inside the message, not as an object.
        /// </summary>
        public void BroadcastLocalConfig()
        {
            Broadcast(JsonConvert.SerializeObject(new { method = "updatelocalconfig", device = "exe", args = JsonConvert.SerializeObject(Globals.ThisAddIn.LocalConfig) }));
        }

        /// <summary>
        /// Routes one add-in message to the App handler its action stands for; runs on App's
        /// dispatcher. Queries are answered to the sender with the request's msgid.
        /// </summary>
        private void Dispatch(string endPoint, string msg)
        {
            App app = Globals.ThisAddIn;
            try
            {
                // A parse error, or a missing or wrongly typed field that a cast below requires,
                // throws and is logged, dropping only this message; an unknown action matches no
                // case and is ignored.
                JObject jo = JObject.Parse(msg);
                string action = (string)jo["action"];
                switch (action)
                {
                    case "loginsuccess":
                        app.LoginSuccess(jo["json"]?.ToString(), (string)jo["loginid"]);
                        app.RainMessager.TryInitConnection();
                        break;
                    case "logoutops":
                        app.LogoutOps();
                        break;
                    case "updateavatar":
                        app.TryResetAvatar(endPoint, (int?)jo["msgid"] ?? -1);
                        break;
                    // The sender becomes ActiveAddin before the lesson is built; cloneclasses may
                    // be absent, giving a null list, while every other field is required.
                    case "activelesson":
                        app.ActiveAddin = endPoint;
                        app.ActiveLesson = new RainLesson((string)jo["title"], (int)jo["id"], (int)jo["classroomid"], (string)jo["qrcodeurl"],
                            (string)jo["invitecode"], (string)jo["qrcodetext"], (int)jo["clone"], jo["cloneclasses"]?.ToObject<List<int>>());
                        break;
                    case "endlesson":
                        app.EndLesson((bool)jo["quiet"], (int)jo["userid"], (string)jo["auth"], (int)jo["lessonid"], (string)jo["requesthost"]);
                        break;
                    // A missing sharedversion counts as false; hwnd is required.
                    case "beginslideshow":
                        app.ActiveAddin = endPoint;
                        app.SharedVersion = (bool?)jo["sharedversion"] ?? false;
                        app.BeginSlideShow((int)jo["hwnd"]);
                        break;
                    case "setslideshowwnd":
                        app.SetSlideShowWnd((int)jo["hwnd"]);
                        break;
                    case "blackpage":
                        app.BlackPage();
                        break;
                    case "showlastslide":
                        app.ShowLastSlide((int)jo["lastslideindex"]);
                        break;
                    case "endshow":
                        app.DoEndSlideShow();
                        break;
                    case "hidentwin":
                        app.HideNTWin();
                        break;
                    case "launchpresentation":
                        app.LaunchPresentation();
                        break;
                    // Both actions read the same fields: a new ActivePresRet built for the current
                    // ActiveLesson is filled from the whole message by PopulateObject, and the
                    // action picks which App method receives it.
                    case "showpresasync":
                    case "presentationupdated":
                        ActivePresRet ret = new ActivePresRet(app.ActiveLesson);
                        JsonConvert.PopulateObject(msg, ret);
                        if (action == "showpresasync")
                            app.ShowPresAsync(ret.fullname, ret.presentation, ret.slideinfos);
                        else
                            app.PresentationUpdated(ret.fullname, ret.presentation, ret.slideinfos);
                        break;
                    // The op field picks one of five shapes, each read by converting the whole
                    // message; an unknown op does nothing.
                    case "preschange":
                        switch ((string)jo["op"])
                        {
                            case "slidesadd":
                                AddPresInfo add = jo.ToObject<AddPresInfo>();
                                app.SlidesAdd(add.fullname, add.key, add.data, add.slideInfos);
                                break;
                            case "slidesadded":
                                AddPresInfo added = jo.ToObject<AddPresInfo>();
                                app.SlidesAdded(added.fullname, added.key, added.data, added.slideInfos);
                                break;
                            case "slideupdate":
                                UpdatePresInfo update = jo.ToObject<UpdatePresInfo>();
                                app.SlideUpdate(update.fullname, update.key, update.data, update.slideInfo);
                                break;
                            case "slidesdelete":
                                DeletePresInfo delete = jo.ToObject<DeletePresInfo>();
                                app.SlidesDelete(delete.fullname, delete.data);
                                break;
                            case "slidessequence":
                                SequencePresInfo sequence = jo.ToObject<SequencePresInfo>();
                                // SelectMany flattens the nested lists in order into one, so [[a,
                                // b], [c]] becomes [a, b, c].
                                app.SlidesSequence(sequence.fullname, sequence.data.SelectMany(ids => ids).ToList());
                                break;
                        }
                        break;
                    case "navtoslide":
                        app.CurrentSlideIndex = (int)jo["slideindex"];
                        app.RefreshProblemPad();
                        break;
                    case "resetwndpos":
                        app.wLeft = (double)jo["wLeft"];
                        app.wTop = (double)jo["wTop"];
                        app.wWidth = (double)jo["wWidth"];
                        app.wHeight = (double)jo["wHeight"];
                        app.ResetWndPos();
                        break;
                    case "calsizeposition":
                        app.CalSizePosition();
                        break;
                    case "switchconfigindex":
                        app.SwitchConfigIndex((int)jo["ci"], (bool?)jo["isinit"] ?? false);
                        break;
                    case "speedtest":
                        app.SpeedTest((string)jo["msgid"], (string)jo["rec"]);
                        break;
                    case "tryzoomqrcode":
                        app.ShowQRCode((int)jo["qrcode"]);
                        break;
                    // Query actions answer only the sender, with the same action name and msgid
                    // echoed as received so the add-in can match the reply; a missing msgid is
                    // echoed as null.
                    case "getwndhandler":
                        Send(endPoint, new { action = action, msgid = jo["msgid"], hwnd = app.GetWndHandler() });
                        break;
                    case "getstatuscode":
                        Send(endPoint, new { action = action, msgid = jo["msgid"], type = jo["type"], status = app.GetStatusCode((string)jo["type"]) });
                        break;
                    case "getnwinpage":
                        Send(endPoint, new { action = action, msgid = jo["msgid"], page = app.GetNWinPage() });
                        break;
                }
            }
            catch (Exception ex)
            {
                app.log("Process addin msg failed. Msg: " + msg + Environment.NewLine + ex.ToString(), LogLevel.ERROR);
            }
        }
    }
}
