// Stand-in for Windows Media Player's ActiveX (AxWMPLib/WMPLib, interop of wmp.dll), which cannot be had:
// a plain WinForms control with the members WMPForm/WMPAudioForm call. It keeps the URL, the play state and the
// full-screen flag and plays nothing.
using System.ComponentModel;
using System.Windows.Forms;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined, wmppsStopped, wmppsPaused, wmppsPlaying, wmppsScanForward, wmppsScanReverse, wmppsBuffering,
        wmppsWaiting, wmppsMediaEnded, wmppsTransitioning, wmppsReady, wmppsReconnecting, wmppsLast
    }

    public interface IWMPControls
    {
        void play();
        void pause();
        void stop();
    }

    public interface IWMPPlaylist
    {
        void clear();
    }
}

namespace AxWMPLib
{
    using WMPLib;

    public class AxWindowsMediaPlayer : Control, ISupportInitialize, IWMPControls, IWMPPlaylist
    {
        private string _url = "";

        public bool enableContextMenu { get; set; } = true;
        public bool stretchToFit { get; set; }
        public bool fullScreen { get; set; }
        public WMPPlayState playState { get; private set; } = WMPPlayState.wmppsUndefined;
        public IWMPControls Ctlcontrols { get { return this; } }
        public IWMPPlaylist currentPlaylist { get { return this; } }

        /// <summary>
        /// A new media is opened ready to play; an empty URL closes it.
        /// </summary>
        public string URL
        {
            get { return _url; }
            set
            {
                _url = value ?? "";
                playState = _url.Length > 0 ? WMPPlayState.wmppsReady : WMPPlayState.wmppsUndefined;
            }
        }

        public void BeginInit() { }
        public void EndInit() { }

        void IWMPControls.play()
        {
            if (_url.Length > 0)
                playState = WMPPlayState.wmppsPlaying;
        }

        void IWMPControls.pause()
        {
            if (playState == WMPPlayState.wmppsPlaying)
                playState = WMPPlayState.wmppsPaused;
        }

        void IWMPControls.stop()
        {
            if (_url.Length > 0)
                playState = WMPPlayState.wmppsStopped;
            fullScreen = false;
        }

        void IWMPPlaylist.clear()
        {
            URL = "";
        }
    }
}
