// Stand-in for the vendor RTC SDK's CDN transcoding (mix) settings behind RainRtcTranscoding: plain holders of
// what the caller sets; nothing is mixed or published.
using System.Collections.Generic;

namespace Rain.Live
{
    public enum AudioChannels { Mono = 1 }

    public enum AudioSampleRateType { AudioSampleRate_48000 = 48000 }

    public class RainRtcTranscoding
    {
        private List<RainRtcTranscodingUser> _users;

        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        public int VideoBitrate { get; set; }
        public int VideoFrameRate { get; set; }
        public int VideoGop { get; set; }
        public int BackgroundColor { get; set; }
        public AudioSampleRateType AudioSampleRate { get; set; }
        public AudioChannels AudioChannels { get; set; }
        public int AudioBitrate { get; set; }

        public static RainRtcTranscoding CreateRtcTranscoding(RainLiveUtils.EngineType type)
        {
            if (type == RainLiveUtils.EngineType.Tencent)
                return new Tencent.RainTencentRTCTranscodingConfig();
            return new RainRtcTranscoding();
        }

        /// <summary>
        /// A copy of the list last set (the same user objects), or null before any SetUsers.
        /// </summary>
        public List<RainRtcTranscodingUser> GetUsers()
        {
            return _users == null ? null : new List<RainRtcTranscodingUser>(_users);
        }

        public void SetUsers(List<RainRtcTranscodingUser> users)
        {
            _users = users == null ? null : new List<RainRtcTranscodingUser>(users);
        }
    }

    public class RainRtcTranscodingUser
    {
        public string UserId { get; set; }
        public RainRectangle Rectangle { get; set; }
        public int ZOrder { get; set; }
        public bool PureAudio { get; set; }
        public bool IsMainStream { get; set; }

        public static RainRtcTranscodingUser CreateRtcTranscoding(RainLiveUtils.EngineType type)
        {
            return new RainRtcTranscodingUser();
        }
    }
}

namespace Rain.Live.Tencent
{
    public class RainTencentRTCTranscodingConfig : RainRtcTranscoding
    {
        public uint AppId { get; set; }
        public uint BizId { get; set; }
    }
}
