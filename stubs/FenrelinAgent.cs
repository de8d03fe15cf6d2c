// Stand-in for the live agent program (the Kwai live-room plugin the live manager talks to).
// It listens on a loopback port for one manager and answers its protobuf messages (base-128
// length prefixed CSMessage in, SCMessage out). It has no encoder, camera or settings window:
// the settings are done as soon as the window is asked for, and the live starts and stops when
// asked.
using ProtoBuf;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace fenrelin.live.agent
{
    public class FenrelinAgent : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient _client;

        public int Port { get; }

        /// <summary>
        /// Starts an agent and gives its port (the live manager's way of starting the program).
        /// </summary>
        public static int Start()
        {
            return new FenrelinAgent().Port;
        }

        public FenrelinAgent()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                _client = _listener.AcceptTcpClient();
                _listener.Stop();
                var stream = _client.GetStream();
                CSMessage msg;
                while ((msg = Serializer.DeserializeWithLengthPrefix<CSMessage>(stream, PrefixStyle.Base128)) != null
                    && msg.PayloadCase != CSMessage.PayloadOneofCase.CloseServer)
                {
                    var reply = Answer(msg);
                    if (reply != null) Serializer.SerializeWithLengthPrefix(stream, reply, PrefixStyle.Base128);
                }
            }
            catch { }
            Dispose();
        }

        private static SCMessage Answer(CSMessage msg)
        {
            switch (msg.PayloadCase)
            {
                case CSMessage.PayloadOneofCase.SetContext:
                    if (string.IsNullOrEmpty(msg.SetContext.AppToken))
                        return new SCMessage { LiveStatusChanged = new SCLiveStatusChanged { LiveStatus = LiveStatus.LiveStatusTokenInvalid } };
                    return new SCMessage { SetContextResponse = new SCSetContextResponse() };
                case CSMessage.PayloadOneofCase.ShowMainWindow:
                    return new SCMessage { SettingDone = new SCSettingDone { Canceled = false } };
                case CSMessage.PayloadOneofCase.StartLive:
                    return new SCMessage { LiveStatusChanged = new SCLiveStatusChanged { LiveStatus = LiveStatus.LiveStatusStarted } };
                case CSMessage.PayloadOneofCase.StopLive:
                    return new SCMessage { LiveStatusChanged = new SCLiveStatusChanged { LiveStatus = LiveStatus.LiveStatusStoped } };
                case CSMessage.PayloadOneofCase.StartRtmpPush:
                    return new SCMessage { StartRtmpPushResponse = new SCStartRtmpPushResponse() };
                case CSMessage.PayloadOneofCase.StopRtmpPush:
                    return new SCMessage { StopRtmpPushResponse = new SCStopRtmpPushResponse() };
                case CSMessage.PayloadOneofCase.HeartBeat:
                    return new SCMessage { HeartBeatAck = new SCHeartbeatAck { Timestamp = msg.HeartBeat.Timestamp } };
                case CSMessage.PayloadOneofCase.SetAudioParameters:
                    return new SCMessage { AudioParametersChanged = new SCAudioParametersChanged { MicMute = msg.SetAudioParameters.MicMute, SpeakerMute = msg.SetAudioParameters.SpeakerMute } };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Ends the program: the link drops.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _listener.Stop();
                _client?.Close();
            }
            catch { }
        }
    }
}
