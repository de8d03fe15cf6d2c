using System.Drawing;
using System.IO;

namespace Rain.Utils
{
    /// <summary>
    /// Reads the install folder's customisation file. Its layout is not known to this code, so no
    /// image is taken from it and the built-in images are used.
    /// </summary>
    public static class StreamFileUtils
    {
        public static Stream GetStream(string path)
        {
            return new MemoryStream(File.ReadAllBytes(path));
        }

        /// <summary>
        /// The customised image of the given type, or null when there is none.
        /// </summary>
        public static Bitmap CheckFile(CustomizeManager.ImageType type)
        {
            return null;
        }
    }
}
