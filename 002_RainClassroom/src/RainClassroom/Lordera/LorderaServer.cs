/*
 * Runs a TCP server on the loopback address that serves one local client at a time and turns the
 * JSON commands it receives into add-in actions. These include starting a live broadcast,
 * switching danmaku and driving roll call. Initialize binds the first usable port from a fixed
 * list, writes it to a file and starts the accept thread. Each accepted client gets its own
 * receiver thread, and a newer client replaces the older one. Receivers append messages to a
 * shared pool under its lock, and one background worker reads them in order by advancing _msgSeek,
 * waiting on the pool once it has caught up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Rain;
using Rain.Data;
using Rain.Conf;
using Definations = Rain.Definations;
using Newtonsoft.Json.Linq;
using RainData;
using Newtonsoft.Json;

namespace RainClassroom.Lordera
{
    public class LorderaServer : IDisposable
    {
        /// <summary>
        /// Encoding applied to each outgoing chunk in Send.
        /// </summary>
        internal static Encoding ENCODING = Encoding.UTF8;
        /// <summary>
        /// Ports Initialize tries in this order. Each is passed through GetNewPort before binding,
        /// and a failure to bind or listen moves on to the next entry.
        /// </summary>
        internal static int[] LorderaServerPorts = new int[] {
            4320, 7343, 13913
        };
        private System.Threading.Thread _listenThread;
        private Socket _serverSocket;
        private Socket _clientSocket;
        private Thread _receiver;
        /// <summary>
        /// Backlog passed to Listen: how many pending connections may queue before Accept takes
        /// them.
        /// </summary>
        private static int MAX = 5;
        private static int BUFFERLENGTH = Rain.Data.Utils.BUFFERLENGTH;
        private byte[] _buffer;
        /// <summary>
        /// Remote end point of the client now being served. Each receiver compares its own end
        /// point with this value to learn whether it has been replaced, and CloseCurConnect sets it
        /// to null.
        /// </summary>
        private string _curEndPoint;

        private DateTime _clientStartedAt = DateTime.MinValue;

        private Rain.DanmakuCurtain _dc;
        /// <summary>
        /// Set by the accept thread for as long as its loop runs, not by Initialize.
        /// </summary>
        internal bool ServerWorking = false;

        public LorderaServer(Rain.DanmakuCurtain dc)
        {
            this._dc = dc;
        }

        
        private bool _initializingServer;
        private bool _initializingClient;
        /// <summary>
        /// True while Initialize runs; its finally block clears the flag whether it returns true,
        /// returns false or throws.
        /// </summary>
        public bool IsInitializing
        {
            get
            {
                return _initializingServer || _initializingClient;
            }
        }
        private const int INITTIME = 10000;
        /// <summary>
        /// Returns false only after every listed port has failed, with the socket closed. If the
        /// first entry fails to bind and the second binds and listens, the port derived from the
        /// second is the one written to the file and served.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                _initializingServer = true;
                // Loopback only, so just processes on this machine can connect.
                var serverIP = IPAddress.Loopback;
                _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                
                int portIdx = 0;
                int port;
                while (true)
                {
                    if(portIdx >= LorderaServerPorts.Length)
                    {
                        Globals.ThisAddIn.log("Lordera quits for no port could be used.", Definations.LogLevel.Error);
                        _serverSocket.Close();
                        _serverSocket = null;
                        return false;
                    }
                    port = LorderaServerPorts[portIdx];
                    try
                    {
                        // The port actually bound is the value GetNewPort returns, and that value
                        // is the one logged and later written to the file.
                        port = RainUtils.TcpUtils.GetNewPort(port);
                        Globals.ThisAddIn.log(string.Format("Lordera Server Socket Bind {0}:{1}", serverIP.ToString(), port), Definations.LogLevel.Debug);
                        _serverSocket.Bind(new IPEndPoint(serverIP, port));
                        if(!_serverSocket.IsBound)
                        {
                            Globals.ThisAddIn.log(string.Format("(Lordera server socket) IsBound = false. {0}:{1}", serverIP.ToString(), port), Definations.LogLevel.Warn);
                            portIdx += 1;
                            continue;
                        }
                        else
                        {
                            Globals.ThisAddIn.log("Lordera Bind Local EndPoint: " + _serverSocket.LocalEndPoint?.ToString(), Definations.LogLevel.Debug);
                        }
                    }
                    catch
                    {
                        Globals.ThisAddIn.log(string.Format("Lordera Bind Failed. {0}:{1}", serverIP.ToString(), port), Definations.LogLevel.Warn);
                        portIdx += 1;
                        continue;
                    }

                    try
                    {
                        Globals.ThisAddIn.log("Lordera Server Socket Listen", Definations.LogLevel.Info);
                        _serverSocket.Listen(MAX);
                        // A successful Listen ends the search, with port holding the bound value.
                        break;
                    }
                    catch (Exception ex)
                    {
                        Globals.ThisAddIn.log(string.Format("Lordera Listen Failed. {0}:{1}", serverIP.ToString(), port), Definations.LogLevel.Warn);
                        Globals.ThisAddIn.log(ex.ToString(), Definations.LogLevel.Debug);
                        portIdx += 1;
                        // The socket stays bound to the failed port; the next port needs a new one.
                        _serverSocket.Close();
                        _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    }
                }

                // Written only after Listen has succeeded, so the file never names a port that is
                // not already listening.
                RainUtils.TcpUtils.WritePort2File(port, "huacanport.config");

                // Background thread running ListenClientConnect, so it does not keep the process
                // alive.
                _listenThread = new Thread(new ThreadStart(ListenClientConnect));
                _listenThread.IsBackground = true;
                _listenThread.Start();
                Thread.Sleep(100);

                return true;
            }
            finally
            {
                _initializingServer = false;
            }
        }

        /// <summary>
        /// Accept loop run on _listenThread. Each new client replaces the current one: the old
        /// connection is closed with its receiver aborted. Then the message pool and read position
        /// are reset under the pool lock, dropping unread commands from the old client, and a new
        /// receiver is started. Closing the listening socket makes a blocked Accept throw, which is
        /// caught and turned into a null client.
        /// </summary>
        private void ListenClientConnect()
        {
            ServerWorking = true;
            try
            {
                while (true)
                {
                    if(_serverSocket == null)
                    {
                        break;
                    }
                    Globals.ThisAddIn.log("Try Lordera Socket Accept", Definations.LogLevel.Info);
                    Socket clientSocket = null;
                    try
                    {
                        clientSocket = _serverSocket.Accept();
                    }
                    catch
                    {
                        clientSocket = null;
                    }

                    // Checked after Accept returns because CloseServer clears these fields while
                    // Accept is blocked; the loop then ends.
                    if(_listenThread == null || _serverSocket == null)
                    {
                        break;
                    }

                    Globals.ThisAddIn.log("Lordera Socket Accepted", Definations.LogLevel.Info);
                    
                    if (clientSocket != null)
                    {
                        if(_clientSocket != null)
                        {
                            this.CloseCurConnect(true);
                            _clientSocket = null;
                        }
                        lock (_msgPool)
                        {
                            this._msgPool.Clear();
                            this._msgSeek = 0;
                        }
                        Thread receiver = new Thread(new ParameterizedThreadStart(ReceiveMessage));
                        string remoteEndPoint = clientSocket.RemoteEndPoint.ToString();
                        Globals.ThisAddIn.log(string.Format("Lordera Socket Accept {0}", remoteEndPoint), Definations.LogLevel.Debug);
                        // These fields are set before the receiver starts, so the new receiver
                        // counts as current from its first message.
                        _clientSocket = clientSocket;
                        this._buffer = new byte[LorderaServer.BUFFERLENGTH];
                        this._receiver = receiver;
                        this._curEndPoint = remoteEndPoint;
                        receiver.Start(clientSocket);
                        Globals.ThisAddIn.log("Start to receive Lordera data", Definations.LogLevel.Info);
                    }
                }
            }
            catch
            {}
            finally
            {
                ServerWorking = false;
            }
        }

        /// <summary>
        /// One lock object per socket, created on first Send, so the chunks of two commands to one
        /// socket cannot interleave. CloseCurConnect removes the entry of the client it closes.
        /// </summary>
        Dictionary<Socket, object> sendLockers = new Dictionary<Socket, object>();
        /// <summary>
        /// Writes cmd as UTF-8 chunks and returns true only when every chunk was passed to
        /// Socket.Send. A null or disconnected socket is only logged and gives false. An exception
        /// while sending is logged, closes the current client connection with its receiver aborted,
        /// and also gives false.
        /// </summary>
        private bool Send(Socket socket, string cmd)
        {
            bool success = false;
            
            if (socket != null && socket.Connected)
            {
                Globals.ThisAddIn.log(
                    string.Format("Try send data to Lordera({0}): {1}", socket.RemoteEndPoint, cmd),
                    Definations.LogLevel.Debug);

                string log = null;
                // Short form used in the later log lines: commands over 40 characters keep their
                // first 32 plus "...", so a 100-character command logs as 35 characters. Commands
                // up to 40 characters are logged whole.
                if (cmd.Length > 40)
                {
                    log = cmd.Substring(0, 32) + "...";
                }
                else
                {
                    log = cmd;
                }

                object locker;
                lock (sendLockers)
                {
                    if(!sendLockers.ContainsKey(socket) || sendLockers[socket] == null)
                    {
                        sendLockers[socket] = new Object();
                    }
                    locker = sendLockers[socket];
                }
                try
                {
                    lock (locker)
                    {
                        // Checked again inside the lock because another sender may have failed and
                        // closed the connection while this one waited.
                        if (socket != null && socket.Connected)
                        {
                            Globals.ThisAddIn.log("Sending data to Lordera: " + log, Definations.LogLevel.Debug);
                            List<char> remain = new List<char>(cmd);
                            int sentChars = 0;
                            int total = remain.Count;
                            // Sent in chunks of up to 512 characters, each encoded as UTF-8; a
                            // 1100-character command goes out as 512, 512 and 76. A surrogate pair
                            // is not split, so such a chunk ends one character earlier.
                            while(sentChars != total)
                            {
                                int sendChars = remain.Count >= 512 ? 512 : remain.Count;
                                if (sendChars < remain.Count && char.IsHighSurrogate(remain[sendChars - 1]))
                                    sendChars -= 1;
                                var cs = remain.Take(sendChars).ToList();
                                sentChars += sendChars;
                                remain = remain.Skip(sendChars).ToList();
                                var charray = cs.ToArray();
                                var ss = new String(charray);
                                var buf = ENCODING.GetBytes(ss);
                                socket.Send(buf);
                            }
                            success = true;
                        }
                    }
                    if (success)
                    {
                        Globals.ThisAddIn.log("Sent to Lordera: " + log, Definations.LogLevel.Debug);
                    }
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Send data to Lordera failed. " + log + Environment.NewLine + ex.ToString(), Definations.LogLevel.Error);

                    try
                    {
                        CloseCurConnect(true);
                    }
                    catch { }
                }
            }
            else
            {
                Globals.ThisAddIn.log("Send data to Lordera failed for disconnected. " + cmd, Definations.LogLevel.Warn);
            }

            return success;
        }

        /// <summary>
        /// Receiver thread body for one client socket. Each received string is appended to
        /// _msgPool; this starts the worker when none is alive and otherwise wakes it with
        /// PulseAll. The loop ends in several cases: a thread abort, a receive exception, a newer
        /// client replacing this one, or an empty read on a disconnected socket. An empty read on a
        /// socket that is still connected just loops.
        /// </summary>
        private void ReceiveMessage(object clientSocket)
        {
            // 和客户端通信

            Socket myClientSocket = (Socket)clientSocket;
            var _remoteEndPoint = myClientSocket.RemoteEndPoint.ToString();

            
            while (true)
            {
                try
                {
                    string str = null;
                    try
                    {
                        str = Rain.Data.Utils.ReceiveData(myClientSocket, true, Globals.ThisAddIn.log);
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception ex)
                    {
                        Globals.ThisAddIn.log("Receive data from Lordera failed. " + ex.ToString(), Definations.LogLevel.Debug);
                        // Only the current receiver may close the connection; a replaced receiver
                        // would otherwise close the newer client's socket.
                        if (_remoteEndPoint == _curEndPoint)
                        {
                            // Called without aborting the receiver, since this is the receiver
                            // thread itself; the break below ends it.
                            CloseCurConnect();
                        }
                        break;
                    }

                    Globals.ThisAddIn.log("Receive data from Lordera: " + str, Definations.LogLevel.Info, "huacanmsg.log");

                    // A newer client took over while this read was pending, so the data is dropped
                    // and this thread ends.
                    if (_remoteEndPoint != _curEndPoint)
                    {
                        break;
                    }

                    if (string.IsNullOrEmpty(str))
                    {
                        if (myClientSocket != null && !myClientSocket.Connected)
                        {
                            Globals.ThisAddIn.log("Receive empty data from Lordera for connection error.", Definations.LogLevel.Debug);
                            CloseCurConnect();
                            myClientSocket = null;
                            break;
                        }
                        continue;
                    }

                    // Append and signal happen under the pool lock, which PulseAll requires and
                    // which is the object the worker waits on.
                    lock (_msgPool)
                    {
                        try
                        {
                            _msgPool.Add(str);
                            // The worker is started on the first message and started again
                            // whenever the previous one has ended.
                            if (_processThread == null || !_processThread.IsAlive)
                            {
                                _processThread = new Thread(new ThreadStart(ProcessRemote));
                                _processThread.IsBackground = true;
                                _processThread.Start();
                            }
                            else
                            {
                                System.Threading.Monitor.PulseAll(_msgPool);
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            break;
                        }
                        catch
                        { }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Globals.ThisAddIn.log("Receive Msg Failed from Lordera " + _remoteEndPoint, Definations.LogLevel.Error);
                    Globals.ThisAddIn.log(ex.ToString(), Definations.LogLevel.Error);

                    // Other errors keep the loop running unless the connection was closed or
                    // replaced.
                    if (_receiver == null || _remoteEndPoint != _curEndPoint)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Ends the current client connection. _curEndPoint is cleared first, so a receiver still
        /// running sees it is no longer current. The send lock entry is removed, and the socket is
        /// shut down if connected, then closed. abortReceiver aborts the receiver thread; the
        /// receiver itself passes false so it does not abort its own thread. _receiver is cleared
        /// in both cases.
        /// </summary>
        private void CloseCurConnect(bool abortReceiver = false)
        {
            Globals.ThisAddIn.log("Close one connection from Lordera", Definations.LogLevel.Info);
            _curEndPoint = null;
            if (_clientSocket != null)
            {
                Rain.Data.Utils.DropPendingData(this._clientSocket);
                lock (sendLockers)
                {
                    sendLockers.Remove(this._clientSocket);
                }
                try
                {
                    if (_clientSocket.Connected)
                        _clientSocket.Shutdown(SocketShutdown.Both);
                    _clientSocket.Close();
                    _clientSocket = null;
                }
                catch
                { }
            }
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
        }
        /// <summary>
        /// The single worker running ProcessRemote; a receiver starts it and CloseServer aborts it.
        /// </summary>
        private Thread _processThread;
        /// <summary>
        /// Messages in arrival order; entries before _msgSeek have already been taken. This list is
        /// also the monitor the worker waits on and receivers pulse.
        /// </summary>
        private List<string> _msgPool = new List<string>();
        private int _potProcID = -1;
        /// <summary>
        /// Index of the next message for the worker; it returns to 0 whenever the pool is compacted
        /// or cleared.
        /// </summary>
        private int _msgSeek = 0;
        /// <summary>
        /// Worker loop that takes messages one at a time and runs the command named by the JSON
        /// field "op". Once it has read everything, it tries to take the pool lock. If messages
        /// arrived meanwhile, it drops the consumed ones from the front; otherwise it clears the
        /// pool and waits for a pulse. Example: with _msgSeek 3 and a fourth message just added,
        /// RemoveRange(0, 3) leaves one entry and reading resumes at index 0. If TryEnter fails
        /// because a receiver holds the lock, the locked read below handles it.
        /// </summary>
        private void ProcessRemote()
        {
            while (true)
            {
                string str = null;
                try
                {
                    if (_msgSeek >= _msgPool.Count)
                    {
                        if (System.Threading.Monitor.TryEnter(_msgPool))
                        {
                            try
                            {
                                try
                                {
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
                                        // Wait releases the lock until a receiver pulses, then
                                        // reacquires it; continue sends the loop back to the top
                                        // to check again.
                                        Monitor.Wait(_msgPool);
                                        continue;
                                    }
                                }
                                catch (ThreadAbortException)
                                {
                                    break;
                                }
                                catch
                                {}
                            }
                            finally
                            {
                                Monitor.Exit(_msgPool);
                            }
                        }
                    }

                    // Read under the lock, so a new client's reset cannot come between the
                    // read and the step.
                    lock (_msgPool)
                    {
                        if (_msgSeek < _msgPool.Count)
                        {
                            str = _msgPool[_msgSeek];
                            _msgSeek++;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch
                { }

                // Only a non-empty string read in this pass is handled; a pass that read nothing
                // leaves str null.
                if (str is String)
                {
                    if (!String.IsNullOrEmpty(str))
                    {
                        try
                        {
                            // A message without "op", or with an op not listed below, is ignored.
                            // Text that is not a JSON object throws and is logged together with
                            // the message.
                            var cmdtarget = (string)JObject.Parse(str)["op"];
                            switch (cmdtarget)
                            {
                                case "startlive":
                                    {
                                        Globals.ThisAddIn.LiveBroadcastAsync(true);
                                    }
                                    break;
                                case "turnondanmu":
                                    {
                                        // Menu and danmaku change only when danmaku is off, so a
                                        // repeated turnondanmu does nothing.
                                        if (!Globals.ThisAddIn.ActiveLesson.DanmuOn)
                                        {
                                            Globals.ThisAddIn.SetDanmuMenu(true);
                                            Globals.ThisAddIn.TurnOnDanmu(true, false);
                                        }
                                    }
                                    break;
                                case "turnoffdanmu":
                                    {
                                        if (Globals.ThisAddIn.ActiveLesson.DanmuOn)
                                        {
                                            Globals.ThisAddIn.SetDanmuMenu(false);
                                            Globals.ThisAddIn.TurnOnDanmu(false, false);
                                        }
                                        // Danmaku on screen is cleared on the slide-show page even
                                        // when danmaku was already off.
                                        if (Globals.ThisAddIn.GetNWinPage() == NWinPage.PPTSlideShows)
                                        {
                                            Globals.ThisAddIn.ClearDanmaku();
                                        }
                                    }
                                    break;
                                // Nothing happens without an active lesson. The participant count
                                // passed to CallWokeUp is read after StartUpdateList has been
                                // started.
                                case "callwakeup":
                                    {
                                        // 唤醒点名
                                        if (Globals.ThisAddIn.ActiveLesson == null)
                                            break;
                                        int lessonId = Globals.ThisAddIn.ActiveLesson.ID;

                                        // 更新设备列表
                                        Globals.ThisAddIn.DoRainUSBDeviceChanged(false);
                                        // 开启参与者列表沙漏
                                        Globals.ThisAddIn.Participations.StartUpdateList();
                                        // 获取最新点名记录
                                        SignInList.CalledList(lessonId, RainProtocol.NewMsgID(),
                                            0, SignInList.CalledListPageSize); //最近点名
                                        // 显示点名准备页面
                                        Globals.ThisAddIn.ShowRollCallReady();
                                        // 唤醒点名请求
                                        SignInList.CallWokeUp(lessonId, null, Globals.ThisAddIn.Participations.Count);
                                    }
                                    break;
                                case "callstart":
                                    {
                                        // 开始点名
                                        if (Globals.ThisAddIn.ActiveLesson == null)
                                            break;
                                        int lessonId = Globals.ThisAddIn.ActiveLesson.ID;
                                        // callstart and callpause are ignored while there are no
                                        // participants.
                                        if (Globals.ThisAddIn.Participations.Count == 0)
                                            break;

                                        // 显示点名进度页面
                                        Globals.ThisAddIn.ShowRollCallStart(lessonId, null);
                                    }
                                    break;
                                case "callpause":
                                    {
                                        // 暂停点名
                                        if (Globals.ThisAddIn.ActiveLesson == null)
                                            break;
                                        int lessonId = Globals.ThisAddIn.ActiveLesson.ID;
                                        if (Globals.ThisAddIn.Participations.Count == 0)
                                            break;

                                        // 显示点名暂停页面
                                        Globals.ThisAddIn.ShowRollCallPause(lessonId, RainProtocol.NewMsgID());
                                    }
                                    break;
                                // Unlike the other roll-call ops, callclose needs no active lesson
                                // or participants.
                                case "callclose":
                                    {
                                        // 关闭点名
                                        Globals.ThisAddIn.HideRollCall(true);
                                    }
                                    break;
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            break;
                        }
                        catch (Exception ex)
                        {
                            Globals.ThisAddIn.log("Process Lordera Msg Failed. Msg: " + str, Definations.LogLevel.Error);
                            Globals.ThisAddIn.log(ex.ToString(), Definations.LogLevel.Error);
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            CloseServer();
        }

        /// <summary>
        /// Stops everything in an order the accept loop relies on. The listen thread reference is
        /// dropped first, so the loop breaks once Accept returns. The client connection and its
        /// receiver go next, then closing the listening socket makes a blocked Accept throw, and
        /// the worker is aborted last. Each step has its own catch, so one failure does not stop
        /// the rest; ServerWorking is cleared by the accept thread as it exits.
        /// </summary>
        internal void CloseServer()
        {
            try
            {
                if (_listenThread != null && _listenThread.IsAlive)
                {
                    _listenThread = null;
                }
            }
            catch { }

            try
            {
                if (_clientSocket != null)
                {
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
                if (_serverSocket != null)
                {
                    if (_serverSocket.Connected)
                        _serverSocket.Shutdown(SocketShutdown.Both);
                    _serverSocket.Close();
                    _serverSocket = null;
                }
            }
            catch { }

            try
            {
                if(_processThread != null && _processThread.IsAlive)
                {
                    _processThread.Abort();
                    _processThread = null;
                }
            }
            catch { }
        }
    }
}
