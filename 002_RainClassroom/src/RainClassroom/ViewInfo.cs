using System;

namespace RainClassroom
{
    /// <summary>
    /// A video view of the preview form: its window handle, slot index, whether it is free, and the
    /// meeting uid of the member shown in it (tag, empty when none).
    /// </summary>
    public class ViewInfo
    {
        public IntPtr handle;
        public int index;
        public bool available;
        public string tag;
    }
}
