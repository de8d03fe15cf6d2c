// Stand-in for the vendor RTC SDK behind RainRtcEngine (Kwai and Tencent engines), which cannot be had: it joins
// no real channel, captures and sends nothing, and keeps what it was asked. Its callbacks are raised as the calls
// imply (join success and first local frames after JoinChannel, mute and screen-capture changes).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Rain.Live
{
    public static class RainLiveUtils
    {
        public enum EngineType { KWAI, TENCENT, Tencent = TENCENT }

        public static EngineType CurEngineType { get; set; }
    }

    public enum VideoStreamType { VIDEO_HIGH = 0, VIDEO_SCREEN_HIGH = 2 }

    public struct RainSize
    {
        public int Width, Height;
        public RainSize(int width, int height) { Width = width; Height = height; }
    }

    public struct RainRectangle
    {
        public int X, Y, Width, Height;
        public RainRectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
    }

    public class DeviceInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class RainRtcVolumeInfo
    {
        public string UserId { get; set; }
        public uint Volume { get; set; }
    }

    public class RainRtcScreenCaptureSourceInfo
    {
        /// <summary>0: a window, 1: a screen.</summary>
        public int Type { get; set; }
        public IntPtr SourceId { get; set; }
        public string Title { get; set; }
        public Bitmap ThumbPic { get; set; }
        public RainRectangle Bounds { get; set; }
    }

    public class AudioDeviceManager
    {
        private int _micVolume = 100, _speakerVolume = 100;
        public string MicDevice { get; private set; }
        public string SpeakerDevice { get; private set; }
        public bool MicTesting { get; private set; }
        public bool SpeakerTesting { get; private set; }

        // No audio device is reached through the stand-in.
        public List<DeviceInfo> GetMicDevices() { return new List<DeviceInfo>(); }
        public List<DeviceInfo> GetSpeakerDevices() { return new List<DeviceInfo>(); }
        public int GetMicDeviceVolume() { return _micVolume; }
        public int GetSpeakerDeviceVolume() { return _speakerVolume; }
        public void SetMicDevice(string id) { MicDevice = id; }
        public void SetSpeakerDevice(string id) { SpeakerDevice = id; }
        public void SetMicDeviceVolume(int volume) { _micVolume = Math.Max(0, Math.Min(100, volume)); }
        public void SetSpeakerDeviceVolume(int volume) { _speakerVolume = Math.Max(0, Math.Min(100, volume)); }
        public void StartMicDeviceTest(int interval) { MicTesting = true; }
        public void StopMicDeviceTest() { MicTesting = false; }
        public void StartSpeakerDeviceTest() { SpeakerTesting = true; }
        public void StopSpeakerDeviceTest() { SpeakerTesting = false; }
    }

    public class VideoDeviceManager
    {
        public string VideoDevice { get; private set; }
        public IntPtr TestView { get; private set; }

        /// <summary>
        /// Always returns an empty list; a real engine lists the cameras attached to the machine.
        /// </summary>
        public List<DeviceInfo> GetVideoDevices() { return new List<DeviceInfo>(); }
        public void SetVideoDevice(string id) { VideoDevice = id; }
        public void StartVideoDeviceTest(IntPtr view) { TestView = view; }
        public void StopVideoDeviceTest() { TestView = IntPtr.Zero; }
    }

    public class RainRtcEngine : IDisposable
    {
        public event Action OnJoinChannelSuccess, OnRejoinChannelSuccess, OnScreenCaptureStarted, OnSendFirstLocalAudioFrame;
        public event Action<string> OnUserJoined;
        public event Action<string, int> OnUserOffline;
        public event Action<string, bool> OnRemoteVideoStateChanged, OnRemoteAudioStateChanged;
        public event Action<bool> OnMuteLocalVideo;
        public event Action<int> OnScreenCaptureStoped, OnTestMicVolume, OnTestSpeakerVolume, OnSendFirstLocalVideoFrame;
        public event Action<RainRtcVolumeInfo[], uint, int> OnAudioVolumeIndication;
        public event Action<uint, bool> OnAudioDeviceCaptureVolumeChanged, OnAudioDevicePlayoutVolumeChanged;
        public event Action<string, int, int, int> OnFirstVideoFrame;

        private bool _joined, _audioOn = true, _videoOn, _videoMuted, _capturing;

        public AudioDeviceManager AudioDeviceManager { get; } = new AudioDeviceManager();
        public VideoDeviceManager VideoDeviceManager { get; } = new VideoDeviceManager();
        public string AppId { get; private set; }
        public string ChannelId { get; private set; }
        public string UserId { get; private set; }
        public IntPtr LocalView { get; private set; }
        public Dictionary<string, IntPtr> RemoteViews { get; } = new Dictionary<string, IntPtr>();
        public bool Previewing { get; private set; }
        public string PublishUrl { get; private set; }
        public RainRtcTranscoding Transcoding { get; private set; }

        public static RainRtcEngine CreateRtcEngine(RainLiveUtils.EngineType type)
        {
            if (type == RainLiveUtils.EngineType.KWAI)
                return new Kwai.RainKwaiRtcEngine();
            return new Tencent.RainTencentRtcCloud();
        }

        public bool Initialize(string appID)
        {
            AppId = appID;
            return !string.IsNullOrEmpty(appID);
        }

        public bool IsJoined() { return _joined; }

        /// <summary>
        /// The token and privateMapKey are ignored, and join success plus the first local audio and
        /// video frame events are raised at once on the caller's thread; a real RTC SDK checks the
        /// token with its server and reports these only after the server answers.
        /// </summary>
        public void JoinChannel(string token, string channelId, string userId, string privateMapKey)
        {
            ChannelId = channelId;
            UserId = userId;
            _joined = true;
            OnJoinChannelSuccess?.Invoke();
            if (_audioOn)
                OnSendFirstLocalAudioFrame?.Invoke();
            if (_videoOn && !_videoMuted)
                OnSendFirstLocalVideoFrame?.Invoke((int)VideoStreamType.VIDEO_HIGH);
        }

        public void LeaveChannel()
        {
            _joined = false;
            ChannelId = null;
            RemoteViews.Clear();
        }

        public void EnableLocalAudio(bool state) { _audioOn = state; }

        public void EnableLocalVideo(bool state) { _videoOn = state; }

        public void MuteLocalVideo(bool state)
        {
            bool changed = _videoMuted != state;
            _videoMuted = state;
            if (changed && _joined)
                OnMuteLocalVideo?.Invoke(state);
        }

        public void SetupLocalVideo(IntPtr view) { LocalView = view; }

        public void SetupRemoteVideo(string uid, IntPtr view)
        {
            if (view == IntPtr.Zero)
                RemoteViews.Remove(uid);
            else
                RemoteViews[uid] = view;
        }

        public void StartPreview() { Previewing = true; }
        public void StopPreview() { Previewing = false; }

        public void SetLiveTranscodingConfig(RainRtcTranscoding transcoding) { Transcoding = transcoding; }

        public bool StartPublishing(string url)
        {
            if (!_joined || string.IsNullOrEmpty(url))
                return false;
            PublishUrl = url;
            return true;
        }

        public bool StopPublishing()
        {
            bool ret = PublishUrl != null;
            PublishUrl = null;
            return ret;
        }

        /// <summary>
        /// Screens only: the stand-in lists no windows. Each screen comes with a thumbnail of thumbSize.
        /// </summary>
        public List<RainRtcScreenCaptureSourceInfo> GetScreenCaptureSources(List<IntPtr> excludeWnds, ref RainSize thumbSize, ref RainSize iconSize)
        {
            var list = new List<RainRtcScreenCaptureSourceInfo>();
            // The excludeWnds and iconSize arguments are ignored and whole screens are captured
            // here with GDI+; a real SDK lists windows as well as screens and leaves the excluded
            // windows out.
            Screen[] screens = Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++)
            {
                Rectangle b = screens[i].Bounds;
                Bitmap thumb = null;
                try
                {
                    using (var shot = new Bitmap(b.Width, b.Height))
                    {
                        using (var g = Graphics.FromImage(shot))
                            g.CopyFromScreen(b.Location, Point.Empty, b.Size);
                        thumb = new Bitmap(shot, thumbSize.Width, thumbSize.Height);
                    }
                }
                catch
                { }
                list.Add(new RainRtcScreenCaptureSourceInfo { Type = 1, SourceId = new IntPtr(i + 1), Title = screens[i].DeviceName, ThumbPic = thumb, Bounds = new RainRectangle(b.X, b.Y, b.Width, b.Height) });
            }
            return list;
        }

        public bool StartScreenCapture(IntPtr sourceId, RainRectangle rect)
        {
            if (sourceId == IntPtr.Zero)
                return false;
            _capturing = true;
            OnScreenCaptureStarted?.Invoke();
            if (_joined)
                OnSendFirstLocalVideoFrame?.Invoke((int)VideoStreamType.VIDEO_SCREEN_HIGH);
            return true;
        }

        public void StopScreenCapture()
        {
            if (_capturing)
            {
                _capturing = false;
                OnScreenCaptureStoped?.Invoke(0);
            }
        }

        public void Dispose()
        {
            _joined = false;
            _capturing = false;
        }
    }
}

namespace Rain.Live.Kwai
{
    public class RainKwaiRtcEngine : RainRtcEngine
    {
        public string AppName { get; private set; }
        public string AppVersion { get; private set; }
        public string ParamUserId { get; private set; }

        public void SetParamsBeforeInit(string appName, string appVersion, string userId)
        {
            AppName = appName;
            AppVersion = appVersion;
            ParamUserId = userId;
        }
    }
}

namespace Rain.Live.Tencent
{
    public class RainTencentRtcCloud : RainRtcEngine
    {
    }
}
