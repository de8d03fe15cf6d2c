/*
 * Keeps a slide's thumbnail image for a file path, reusing images already cached on the
 * presentation and otherwise polling the file on a timer until it loads. SetThumbnailLocalPath
 * decides between clearing the image, taking it from the presentation's SlideImgSrcs cache, or
 * starting the timer. ReadThumbnail_Ticks stops the timer, tries to load the file, and on success
 * stores the image both on the slide and in that shared cache. On failure it rearms the timer to
 * try again after 3000 ms. Property change notifications let bound views refresh, and Dispose
 * stops and releases the timer.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Newtonsoft.Json;
using RainClassroom.Problem;
using Rain.Data.Lesson;

namespace RainClassroom.Lesson
{
    public class Slide : SlideBase, INotifyPropertyChanged, IDisposable
    {
        #region PropertyChangedEventHandler

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        #endregion

        private Presentation _presentation = null;
        
        public void SetThumbnailLocalPath(string path, Presentation presentation)
        {
            // Acts only when the path changes or no image is held, so a repeated call with the
            // same path and a loaded image does nothing.
            if (path != _thumbnail || _thumbnailImg == null)
            {
                // A null or empty path clears the image and notifies without touching the timer.
                if (string.IsNullOrEmpty(path))
                {
                    _thumbnail = path;
                    _thumbnailImg = null;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ThumbnailImg)));
                    return;
                }
                System.Windows.Media.ImageSource img = null;
                _presentation = presentation;
                // The cache is keyed by file path, so an image loaded for one slide is reused by
                // any slide given the same path.
                if (_presentation != null && _presentation.SlideImgSrcs.ContainsKey(path))
                {
                    img = _presentation.SlideImgSrcs[path];
                }
                //解决bug：聊天时那张空白的图片缩略图
                if (img != null)
                {
                    _thumbnail = path;
                    _thumbnailImg = img;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ThumbnailImg)));
                    return;
                }
                // If the file is missing and not cached, nothing changes and _thumbnail keeps its
                // old path.
                if (System.IO.File.Exists(path))
                {
                    _thumbnail = path;
                    // The image held is of the old path: the tick loads only while none is held.
                    _thumbnailImg = null;

                    if (ReadThumbnailTimer == null)
                    {
                        ReadThumbnailTimer = new System.Threading.Timer(ReadThumbnail_Ticks, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    }
                    // The first tick runs at once, then every 3000 ms until a tick stops the
                    // timer.
                    ReadThumbnailTimer.Change(0, 3000);
                }
            }
        }

        System.Threading.Timer ReadThumbnailTimer;
        private void ReadThumbnail_Ticks(object state)
        {
            try 
            {
                // Stopping first keeps ticks from overlapping while a load is in progress; the
                // timer is rearmed only on the failure path below.
                ReadThumbnailTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                // If this check fails, for example when the presentation is null, the timer stays
                // stopped and no retry happens.
                if (_presentation != null && _thumbnailImg == null && !string.IsNullOrEmpty(_thumbnail) && System.IO.File.Exists(_thumbnail))
                {
                    try
                    {
                        // While NPIsAlive is true, no load is tried and the tick falls through to
                        // the retry.
                        if(!Globals.ThisAddIn.NPIsAlive)
                        {
                            var imgsrc = Utils.PngPathtoImageSource(_thumbnail);
                            if (imgsrc != null)
                            {
                                _thumbnailImg = imgsrc;
                                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ThumbnailImg)));
                                _presentation.SlideImgSrcs[_thumbnail] = imgsrc;
                                return;
                            }
                        }
                    }
                    catch { }
                    // Reached when loading was skipped, returned null or threw, so the next
                    // attempt comes 3000 ms later.
                    ReadThumbnailTimer.Change(3000, 3000);
                }
            }
            catch { }
        }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RainProblem Problem;

        [JsonIgnore]
        public override string IndexStr => SlideIndex + "/" + Globals.ThisAddIn.ActivePres.Slides.Count;

        [JsonIgnore]
        public override int Doubt_Count { get { return _doubtCount; } set { _doubtCount = value; OnPropertyChanged(new PropertyChangedEventArgs("Doubt_Count")); } }

        public Slide() : base(-1) { }

        public Slide(int index) : base(index) { }

        #region Dispose

        public void Dispose()
        {
            try
            {
                _presentation = null;
                _thumbnail = null;
                _thumbnailImg = null;
                if (ReadThumbnailTimer != null)
                {
                    // The timer is stopped before disposal so no further tick is scheduled.
                    ReadThumbnailTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    ReadThumbnailTimer.Dispose();
                    ReadThumbnailTimer = null;
                }
            }
            catch { }
        }

        #endregion
    }
}
