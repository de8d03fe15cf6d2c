using fenrelin.live.agent;
using ProtoBuf;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace RainClassroom.Live
{
    /// <summary>
    /// 快手直播：向后台取权限和参数，经直播间插件（live agent，另一个程序）开播、静音、停播。
    /// The agent listens on a loopback port; both sides write protobuf messages with a base-128
    /// length prefix (CSMessage to the agent, SCMessage back). Events are raised on the link's
    /// own threads.
    /// </summary>
    public class KwaiLiveManager
    {
        private const int HEARTBEATINTERVAL = 5000;
        private const int REPLYTIMEOUT = 10000;

        private readonly Func<int> _startAgent;
        private readonly object _sendLock = new object();
        private TcpClient _client;
        private Stream _stream;
        private TaskCompletionSource<SCMessage> _reply;
        private SCMessage.PayloadOneofCase _replyCase;
        private Timer _heartBeatTimer;
        private DateTime _lastAck;
        private LiveType _type;
        private string _bizId;
        private CSStartLive _startLive;
        private bool _previewOpen;

        public LiveStatus Status { get; private set; }
        public bool AllMuted { get; private set; }

        public event Action<LiveStatus> StatusChanged;
        public event Action<bool> MutedChanged;
        /// <summary>
        /// Link failures come as FenrelinIPCException, errors the agent reports as
        /// FenrelinIPCException too, backend failures as they were thrown.
        /// </summary>
        public event Action<ErrorType, Exception> ErrorOccurred;

        /// <param name="startAgent">starts the agent program and gives the loopback port it listens on</param>
        public KwaiLiveManager(Func<int> startAgent)
        {
            _startAgent = startAgent;
        }

        /// <summary>
        /// Checks the permission and gets the parameters, starts the agent, hands it the context
        /// (and watermark) and opens its settings window; the live starts when the agent reports
        /// the settings done. Only a refused permission is thrown, other failures go to
        /// ErrorOccurred.
        /// </summary>
        public async Task PrepareLive(LiveType type)
        {
            if (Status != LiveStatus.None) return;
            _type = type;
            SetStatus(LiveStatus.Preparing);
            CSSetContext context;
            try
            {
                (context, _startLive) = await PrepareBackend(type);
            }
            catch (LiveClientNoPermissionException)
            {
                SetStatus(LiveStatus.None);
                throw;
            }
            catch (Exception ex)
            {
                Fail(ex is LiveClientException ? ErrorType.PrepareFailed_Backend : ErrorType.PrepareFailed_Network, ex);
                return;
            }
            try
            {
                _bizId = context.BizId;
                Connect();
                await Request(new CSMessage { SetContext = context }, SCMessage.PayloadOneofCase.SetContextResponse);
                if (LiveClient.Watermark_Type == (int)WatermarkType.WatermarkTypeImage)
                {
                    Send(new CSMessage
                    {
                        AddWatermark = new CSAddWatermark
                        {
                            Type = WatermarkType.WatermarkTypeImage,
                            Image = new ImageWatermark
                            {
                                Url = LiveClient.Watermark_Image_Url,
                                Width = (uint)Math.Max(0, LiveClient.Watermark_Image_Width),
                                Height = (uint)Math.Max(0, LiveClient.Watermark_Image_Height),
                                OffsetX = (uint)Math.Max(0, LiveClient.Watermark_Image_Offset_X),
                                OffsetY = (uint)Math.Max(0, LiveClient.Watermark_Image_Offset_Y)
                            }
                        }
                    });
                }
                SetStatus(LiveStatus.WaitingLiveStart);
                Send(new CSMessage { ShowMainWindow = new CSShowMainWindow() });
            }
            catch (FenrelinIPCException ex)
            {
                if (Status != LiveStatus.None) Fail(ErrorType.PrepareFailed_Kwai, ex);
            }
        }

        /// <summary>
        /// Opens the agent's settings window again (live settings while living).
        /// </summary>
        public void ShowSettings()
        {
            try
            {
                Send(new CSMessage { ShowMainWindow = new CSShowMainWindow() });
            }
            catch (FenrelinIPCException ex)
            {
                LinkLost(ex);
            }
        }

        /// <summary>
        /// Opens or closes the agent's preview window.
        /// </summary>
        public void SwitchPreview()
        {
            try
            {
                Send(new CSMessage { SetPreviewStatus = new CSSetPreviewStatus { OpenPreview = _previewOpen = !_previewOpen } });
            }
            catch (FenrelinIPCException ex)
            {
                LinkLost(ex);
            }
        }

        public async Task SwitchMuted(bool muted)
        {
            try
            {
                var reply = await Request(new CSMessage { SetAudioParameters = new CSSetAudioParameters { MicMute = muted, SpeakerMute = muted } },
                    SCMessage.PayloadOneofCase.AudioParametersChanged);
                SetMuted(reply.AudioParametersChanged);
            }
            catch (FenrelinIPCException ex)
            {
                LinkLost(ex);
            }
        }

        /// <summary>
        /// Stops a running live (agent, then backend) and closes the agent; before the live has
        /// started it only closes the agent.
        /// </summary>
        public async Task StopPush()
        {
            if (Status == LiveStatus.None) return;
            if (Status == LiveStatus.Living)
            {
                SetStatus(LiveStatus.WaitingLiveStop);
                try
                {
                    await Request(new CSMessage { StopLive = new CSStopLive { StopReason = "teacher" } }, SCMessage.PayloadOneofCase.LiveStatusChanged);
                }
                catch (FenrelinIPCException ex)
                {
                    if (Status != LiveStatus.None) ErrorOccurred?.Invoke(ErrorType.StopLiveFailed_CannotKillKwai, ex);
                }
                try
                {
                    await StopBackend();
                }
                catch (Exception ex)
                {
                    ErrorOccurred?.Invoke(ErrorType.UnknownError, ex);
                }
            }
            Close();
            SetStatus(LiveStatus.None);
        }

        protected virtual async Task<(CSSetContext, CSStartLive)> PrepareBackend(LiveType type)
        {
            await LiveClient.CheckPermission();
            await LiveClient.Prepare();
            return (new CSSetContext { AppId = LiveClient.AppId, BizId = LiveClient.BizId, UserId = LiveClient.UserId, AppToken = LiveClient.AppToken, StreamType = type.ExternalRepresentation() },
                new CSStartLive { Extra1 = LiveClient.Extra1, Extra2 = LiveClient.Extra2 });
        }

        protected virtual Task StartBackend(string streamName, LiveType type)
        {
            return LiveClient.StartLive(streamName, type.ExternalRepresentation());
        }

        protected virtual Task StopBackend()
        {
            return LiveClient.StopLive();
        }

        private void Connect()
        {
            try
            {
                var client = new TcpClient();
                client.Connect(IPAddress.Loopback, _startAgent());
                _client = client;
                _stream = client.GetStream();
            }
            catch (Exception ex)
            {
                throw new FenrelinIPCException("Cannot connect to the live agent", ex);
            }
            _lastAck = DateTime.UtcNow;
            new Thread(Receive) { IsBackground = true }.Start(_client);
            _heartBeatTimer = new Timer(HeartBeat_Ticks, _client, HEARTBEATINTERVAL, HEARTBEATINTERVAL);
        }

        private void Send(CSMessage msg)
        {
            lock (_sendLock)
            {
                if (_stream == null) throw new FenrelinIPCException("Not connected to the live agent");
                try
                {
                    Serializer.SerializeWithLengthPrefix(_stream, msg, PrefixStyle.Base128);
                    _stream.Flush();
                }
                catch (Exception ex)
                {
                    throw new FenrelinIPCException("Sending to the live agent failed: " + msg.PayloadCase, ex);
                }
            }
        }

        private async Task<SCMessage> Request(CSMessage msg, SCMessage.PayloadOneofCase replyCase)
        {
            var reply = new TaskCompletionSource<SCMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            _replyCase = replyCase;
            _reply = reply;
            Send(msg);
            if (await Task.WhenAny(reply.Task, Task.Delay(REPLYTIMEOUT)) != reply.Task)
            {
                throw new FenrelinIPCException("The live agent did not answer " + msg.PayloadCase);
            }
            return await reply.Task;
        }

        private void Receive(object state)
        {
            var client = (TcpClient)state;
            try
            {
                while (true)
                {
                    var msg = Serializer.DeserializeWithLengthPrefix<SCMessage>(client.GetStream(), PrefixStyle.Base128);
                    if (msg == null) break;
                    OnMessage(msg);
                }
            }
            catch (Exception ex)
            {
                if (client == _client) LinkLost(new FenrelinIPCException("Receiving from the live agent failed", ex));
                return;
            }
            if (client == _client) LinkLost(new FenrelinIPCException("The live agent closed the link"));
        }

        private void OnMessage(SCMessage msg)
        {
            switch (msg.PayloadCase)
            {
                case SCMessage.PayloadOneofCase.HeartBeatAck:
                    _lastAck = DateTime.UtcNow;
                    break;
                case SCMessage.PayloadOneofCase.AudioParametersChanged:
                    SetMuted(msg.AudioParametersChanged);
                    break;
                case SCMessage.PayloadOneofCase.SettingDone:
                    if (Status != LiveStatus.WaitingLiveStart) break;
                    if (msg.SettingDone.Canceled)
                    {
                        Close();
                        SetStatus(LiveStatus.None);
                    }
                    else
                    {
                        try
                        {
                            Send(new CSMessage { StartLive = _startLive });
                        }
                        catch (FenrelinIPCException ex)
                        {
                            LinkLost(ex);
                        }
                    }
                    break;
                case SCMessage.PayloadOneofCase.LiveStatusChanged:
                    OnLiveStatus(msg.LiveStatusChanged);
                    break;
                case SCMessage.PayloadOneofCase.ClientError:
                    ErrorOccurred?.Invoke(KwaiError(), AgentError(msg.ClientError));
                    break;
            }
            var reply = _reply;
            if (reply != null && msg.PayloadCase == _replyCase)
            {
                _reply = null;
                reply.TrySetResult(msg);
            }
        }

        private async void OnLiveStatus(SCLiveStatusChanged changed)
        {
            switch (changed.LiveStatus)
            {
                case fenrelin.live.agent.LiveStatus.LiveStatusStarted:
                    if (Status != LiveStatus.WaitingLiveStart) break;
                    try
                    {
                        await StartBackend(_bizId, _type);
                        SetStatus(LiveStatus.Living);
                    }
                    catch (Exception ex)
                    {
                        Fail(ex is LiveClientException ? ErrorType.StartLiveFailed_Backend : ErrorType.StartLiveFailed_Network, ex);
                    }
                    break;
                case fenrelin.live.agent.LiveStatus.LiveStatusStartedError:
                case fenrelin.live.agent.LiveStatus.LiveStatusTokenInvalid:
                    if (Status == LiveStatus.Preparing || Status == LiveStatus.WaitingLiveStart) Fail(KwaiError(), AgentError(changed.ErrorInfo, changed.LiveStatusMessage));
                    break;
                case fenrelin.live.agent.LiveStatus.LiveStatusStoped:
                case fenrelin.live.agent.LiveStatus.LiveStatusStopedError:
                    if (Status == LiveStatus.Living)
                    {
                        // Stopped by the agent itself: the backend session is closed as well.
                        Fail(ErrorType.LiveBroken_KwaiReportedError, AgentError(changed.ErrorInfo, changed.LiveStatusMessage));
                        try
                        {
                            await StopBackend();
                        }
                        catch { }
                    }
                    break;
                case fenrelin.live.agent.LiveStatus.LiveStatusIdleError:
                    ErrorOccurred?.Invoke(ErrorType.IdleError_KwaiReportedError, AgentError(changed.ErrorInfo, changed.LiveStatusMessage));
                    break;
            }
        }

        private void HeartBeat_Ticks(object state)
        {
            if (state != _client) return;
            try
            {
                if ((DateTime.UtcNow - _lastAck).TotalMilliseconds > 3 * HEARTBEATINTERVAL)
                {
                    throw new FenrelinIPCException("The live agent stopped answering heartbeats");
                }
                Send(new CSMessage { HeartBeat = new CSHeartbeat { Timestamp = (ulong)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds } });
            }
            catch (FenrelinIPCException ex)
            {
                LinkLost(ex);
            }
        }

        private void SetMuted(SCAudioParametersChanged changed)
        {
            bool muted = changed.MicMute && changed.SpeakerMute;
            if (muted == AllMuted) return;
            AllMuted = muted;
            MutedChanged?.Invoke(muted);
        }

        private void SetStatus(LiveStatus status)
        {
            if (Status == status) return;
            Status = status;
            StatusChanged?.Invoke(status);
        }

        private ErrorType KwaiError()
        {
            switch (Status)
            {
                case LiveStatus.Preparing: return ErrorType.PrepareFailed_Kwai;
                case LiveStatus.WaitingLiveStart: return ErrorType.StartLiveFailed_Kwai;
                case LiveStatus.Living: return ErrorType.LiveBroken_KwaiReportedError;
                case LiveStatus.WaitingLiveStop: return ErrorType.StopLiveFailed_CannotKillKwai;
                default: return ErrorType.IdleError_KwaiReportedError;
            }
        }

        private static FenrelinIPCException AgentError(SCClientErrorInfo info, string message = null)
        {
            return new FenrelinIPCException(info == null ? message : $"{info.ErrorCategory} {info.ErrorCode}: {info.ErrorMessage}");
        }

        /// <summary>
        /// A lost link ends whatever was under way; while living it counts as the agent having
        /// crashed.
        /// </summary>
        private void LinkLost(FenrelinIPCException ex)
        {
            if (Status == LiveStatus.None) _reply?.TrySetException(ex);
            else Fail(Status == LiveStatus.Living ? ErrorType.LiveBroken_KwaiKeptCrashing : KwaiError(), ex);
        }

        /// <summary>
        /// Ends the live attempt: the agent is closed, a request still waiting fails, and the
        /// error is reported.
        /// </summary>
        private void Fail(ErrorType error, Exception ex)
        {
            Close();
            SetStatus(LiveStatus.None);
            _reply?.TrySetException(ex as FenrelinIPCException ?? new FenrelinIPCException(error.ToString(), ex));
            ErrorOccurred?.Invoke(error, ex);
        }

        /// <summary>
        /// Asks the agent to exit, then drops the link.
        /// </summary>
        private void Close()
        {
            var client = _client;
            _client = null;
            _heartBeatTimer?.Dispose();
            _heartBeatTimer = null;
            if (client == null) return;
            try
            {
                Send(new CSMessage { CloseServer = new CSCloseServer { CloseReason = "live ended" } });
            }
            catch { }
            lock (_sendLock)
            {
                _stream = null;
            }
            client.Close();
            AllMuted = false;
            _previewOpen = false;
        }
    }
}
