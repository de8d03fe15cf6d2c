using System.Drawing;

namespace RainClassroom
{
    /// <summary>
    /// A screen or window offered for screen sharing.
    /// </summary>
    public class WinThumbInfo
    {
        public string Title { get; set; }
        public Bitmap ThumbPic { get; set; }
        public System.IntPtr WndHandle { get; set; }
        public Rectangle Rect { get; set; }
    }
}
