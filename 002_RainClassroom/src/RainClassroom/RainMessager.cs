using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rain.Definations;

namespace RainClassroom
{
    /// <summary>
    /// The connection to the classroom server: a WebSocket carrying JSON objects keyed "action".
    /// Messages wait in a queue until a socket is open. While the connection is wanted
    /// (NeedConnectServer), a failed or dropped socket is opened again every RECONNECT ms. What
    /// reaches App (events, banner, tray, logs) is in RainMessager.Route.cs.
    /// </summary>
    public partial class RainMessager
    {
        private const int HEARTBEAT = 10000;    // a heartbeat goes out after this long without sending
        private const int RECONNECT = 5000;
        private readonly ConcurrentQueue<string> _queue = new ConcurrentQueue<string>();
        private readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
        private CancellationTokenSource _cts;
        private DateTime _lastReceived;

        internal bool NeedConnectServer { get; private set; }

        public RainMessager(bool needConnectServer)
        {
            if (needConnectServer)
            {
                initConnection();
            }
        }

        /// <summary>
        /// Connects unless the connection is already open or being opened.
        /// </summary>
        public void TryInitConnection()
        {
            if (!NeedConnectServer)
            {
                initConnection();
            }
        }

        /// <summary>
        /// Drops the current socket, if any, and connects again at once.
        /// </summary>
        public void initConnection()
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            NeedConnectServer = true;
            CancellationToken ct = _cts.Token;
            Task.Run(() => Run(ct));
        }

        public void Reconnect()
        {
            initConnection();
        }

        public void CloseConnection()
        {
            NeedConnectServer = false;
            _cts?.Cancel();
            ConnState(false, false);
        }

        /// <summary>
        /// Drops the messages not sent yet (on logout).
        /// </summary>
        public void ClearData()
        {
            string msg;
            while (_queue.TryDequeue(out msg))
            { }
        }

        public void Send(object msg)
        {
            _queue.Enqueue(JsonConvert.SerializeObject(msg));
            _signal.Release();
        }

        private async Task Run(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                bool opened = false;
                using (ClientWebSocket ws = new ClientWebSocket())
                using (CancellationTokenSource conn = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    try
                    {
                        await ws.ConnectAsync(new Uri(Rain.Conf.Config.WS_HOST), ct);
                        opened = true;
                        _lastReceived = DateTime.Now;
                        log("Server connected", LogLevel.INFO);
                        ConnState(true, false);
                        _signal.Release();
                        // Either loop ending ends the connection.
                        await Task.WhenAny(Receive(ws, conn.Token), SendQueued(ws, conn.Token));
                        log("Server connection closed", LogLevel.INFO);
                    }
                    catch (Exception e)
                    {
                        log("Connect to server failed. " + e.Message, LogLevel.ERROR);
                    }
                    conn.Cancel();
                    ws.Abort();
                }
                if (ct.IsCancellationRequested)
                {
                    break;
                }
                ConnState(false, opened);
                try
                {
                    await Task.Delay(RECONNECT, ct);
                }
                catch
                {
                    break;
                }
            }
        }

        private async Task Receive(ClientWebSocket ws, CancellationToken ct)
        {
            byte[] buffer = new byte[8192];
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), ct);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    return;
                }
                ms.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage)
                {
                    continue;
                }
                string json = Encoding.UTF8.GetString(ms.ToArray());
                ms.SetLength(0);
                _lastReceived = DateTime.Now;
                try
                {
                    JObject msg = JObject.Parse(json);
                    string action = (string)msg["action"];
                    if (action == "heartbeat")
                    {
                        HeartBeat("receive", json);
                    }
                    else
                    {
                        Route(action, msg);
                    }
                }
                catch (Exception e)
                {
                    log("Process server message failed. Msg: " + json + Environment.NewLine + e.ToString(), LogLevel.ERROR);
                }
            }
        }

        /// <summary>
        /// The only sender on the socket. The server answers every heartbeat, so three heartbeat
        /// periods without a message from it end the connection.
        /// </summary>
        private async Task SendQueued(ClientWebSocket ws, CancellationToken ct)
        {
            while (true)
            {
                if (!await _signal.WaitAsync(HEARTBEAT, ct))
                {
                    if ((DateTime.Now - _lastReceived).TotalMilliseconds > 3 * HEARTBEAT)
                    {
                        return;
                    }
                    string hb = JsonConvert.SerializeObject(new { action = "heartbeat" });
                    await SendText(ws, hb, ct);
                    HeartBeat("send", hb);
                    continue;
                }
                // A message leaves the queue only once it is sent, so a failed one goes out on the
                // next connection.
                string msg;
                while (_queue.TryPeek(out msg))
                {
                    await SendText(ws, msg, ct);
                    _queue.TryDequeue(out msg);
                }
            }
        }

        private static Task SendText(ClientWebSocket ws, string text, CancellationToken ct)
        {
            return ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, ct);
        }
    }
}
