using System;
using System.Runtime.InteropServices;

namespace Rain
{
    /// <summary>
    /// The system's mouse pointer. The laser pointer replaces the arrow for every program (the
    /// slide show too) until DefaultCursor puts the system's cursors back.
    /// </summary>
    public static class MouseCursor
    {
        private const uint OCR_NORMAL = 32512;
        private const uint SPI_SETCURSORS = 0x0057;

        [DllImport("user32.dll")]
        private static extern int ShowCursor(bool bShow);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadCursorFromFile(string lpFileName);

        [DllImport("user32.dll")]
        private static extern bool SetSystemCursor(IntPtr hcur, uint id);

        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        /// <summary>
        /// Raises (true) or lowers (false) the pointer's display count; calls are made in pairs.
        /// </summary>
        public static void Show(bool show)
        {
            ShowCursor(show);
        }

        /// <summary>
        /// The cursor file becomes the system's arrow; a file that cannot be loaded changes nothing.
        /// </summary>
        public static void ChageCursor(string path)
        {
            IntPtr cursor = LoadCursorFromFile(path);
            if (cursor != IntPtr.Zero)
            {
                SetSystemCursor(cursor, OCR_NORMAL);
            }
        }

        public static void DefaultCursor()
        {
            SystemParametersInfo(SPI_SETCURSORS, 0, IntPtr.Zero, 0);
        }
    }
}
