// Stand-in for AForge.NET's camera capture (AForge.Video, AForge.Video.DirectShow,
// AForge.Controls), which is not served. Cameras are listed by the names ffmpeg sees (the live
// push goes through ffmpeg); it captures no frames: a preview ends at once as a source error,
// and no capabilities are known.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace AForge.Video
{
    public enum ReasonToFinishPlaying
    {
        EndOfStreamReached,
        StoppedByUser,
        DeviceLost,
        VideoSourceError
    }

    public delegate void PlayingFinishedEventHandler(object sender, ReasonToFinishPlaying reason);

    public interface IVideoSource
    {
    }
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public string Name { get; }
        public string MonikerString { get; }

        public FilterInfo(string name)
        {
            Name = name;
            // In this stub MonikerString repeats the name, whereas AForge gives the DirectShow
            // device moniker.
            MonikerString = name;
        }
    }

    public class FilterInfoCollection : ReadOnlyCollectionBase
    {
        public FilterInfoCollection(Guid category)
        {
            if (category != FilterCategory.VideoInputDevice) return;
            RainClassroom.DeveiceUtils.GetDevicesOfCat(RainClassroom.DeviceEnum.VideoInputDevice, out ArrayList devices, out string _);
            foreach (RainClassroom.DsDevice d in devices) InnerList.Add(new FilterInfo(d.Name));
        }

        public FilterInfo this[int index] => (FilterInfo)InnerList[index];
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; set; }
    }

    public class VideoCaptureDevice : AForge.Video.IVideoSource
    {
        public VideoCaptureDevice(string deviceMoniker)
        {
        }

        /// <summary>
        /// Always empty in this stub, whereas AForge lists the frame sizes the device supports.
        /// </summary>
        public VideoCapabilities[] VideoCapabilities { get; } = new VideoCapabilities[0];

        public int DesiredFrameRate { get; set; }
    }
}

namespace AForge.Controls
{
    public class VideoSourcePlayer : Control
    {
        public AForge.Video.IVideoSource VideoSource { get; set; }
        public Color BorderColor { get; set; }

        public event AForge.Video.PlayingFinishedEventHandler PlayingFinished;

        /// <summary>
        /// This stub captures nothing and only raises PlayingFinished with VideoSourceError,
        /// whereas AForge starts the video source.
        /// </summary>
        public void Start()
        {
            if (IsHandleCreated)
                BeginInvoke((Action)(() => PlayingFinished?.Invoke(this, AForge.Video.ReasonToFinishPlaying.VideoSourceError)));
        }

        public void SignalToStop()
        {
        }

        public void WaitForStop()
        {
        }
    }
}
