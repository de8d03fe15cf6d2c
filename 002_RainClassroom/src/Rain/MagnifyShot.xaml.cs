using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rain.Data;
using SD = System.Drawing;

namespace Rain
{
    /// <summary>
    /// The magnifier: a full-screen window over the slide show with a lens that follows the mouse
    /// and shows the screen around it (taken when the magnifier opens) ZOOM times enlarged. Esc or a
    /// right click ends it.
    /// </summary>
    public partial class MagnifyShot : Window
    {
        private const double ZOOM = 2;

        public MagnifyShot()
        {
            InitializeComponent();
        }

        public void ShowMagnifier()
        {
            using (SD.Bitmap shot = ScreenCaputre.Grab(ScreenCaputre.CoverScreen(this)))
            {
                zoom.ImageSource = ImageUtils.BitmapToImageSource(shot);
            }
            Show();
            Activate();
            MoveLens(Mouse.GetPosition(this));
        }

        public void HideMagnifier()
        {
            Hide();
            zoom.ImageSource = null;
        }

        /// <summary>
        /// Centres the lens on p; its brush shows the part of the screenshot ZOOM times smaller
        /// than the lens, also centred on p (in parts of the whole screen).
        /// </summary>
        private void MoveLens(Point p)
        {
            Canvas.SetLeft(lens, p.X - lens.Width / 2);
            Canvas.SetTop(lens, p.Y - lens.Height / 2);
            double w = lens.Width / ZOOM;
            zoom.Viewbox = new Rect((p.X - w / 2) / Width, (p.Y - w / 2) / Height, w / Width, w / Height);
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            MoveLens(e.GetPosition(this));
        }

        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            HideMagnifier();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                HideMagnifier();
            }
        }
    }
}
