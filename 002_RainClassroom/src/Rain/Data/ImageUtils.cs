using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Rain.Data
{
    /// <summary>
    /// Turns the library's GDI+ bitmaps into what WPF draws.
    /// </summary>
    public static class ImageUtils
    {
        public static ImageSource BitmapToImageSource(Bitmap bitmap)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        public static ImageBrush BitmapToImageBrush(Bitmap bitmap)
        {
            return new ImageBrush(BitmapToImageSource(bitmap));
        }

        /// <summary>
        /// A copy of the bitmap drawn at the given size.
        /// </summary>
        public static Bitmap DrawImageS(Bitmap bitmap, int width, int height)
        {
            return new Bitmap(bitmap, width, height);
        }
    }
}
