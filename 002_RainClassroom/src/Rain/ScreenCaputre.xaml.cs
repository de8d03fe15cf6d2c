using System;
using System.Windows;
using System.Windows.Input;
using Rain.Data;
using SD = System.Drawing;
using WF = System.Windows.Forms;

namespace Rain
{
    public class ScreenCaputredEventArgs : EventArgs
    {
        /// <summary>
        /// The selected part of the screen.
        /// </summary>
        public SD.Bitmap Bitmap { get; set; }
    }

    /// <summary>
    /// Lets the teacher cut out part of the screen: a full-screen window over a screenshot in which
    /// a rectangle is drawn with the mouse. Releasing the button (or Enter) takes the selection,
    /// Esc or a right click cancels.
    /// </summary>
    public partial class ScreenCaputre : Window
    {
        public event EventHandler<ScreenCaputredEventArgs> ScreenCaputred;
        public event EventHandler<EventArgs> ScreenCaputreCancelled;

        private SD.Bitmap _shot;
        private int _minSize;
        private Rect _preset;
        private Point? _start;

        public ScreenCaputre()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lays the window over the screen under the mouse, in that screen's pixels; returns them.
        /// </summary>
        internal static SD.Rectangle CoverScreen(Window win)
        {
            SD.Rectangle bounds = WF.Screen.FromPoint(WF.Cursor.Position).Bounds;
            double f = SystemParameters.PrimaryScreenWidth / WF.Screen.PrimaryScreen.Bounds.Width;
            win.Left = bounds.Left * f;
            win.Top = bounds.Top * f;
            win.Width = bounds.Width * f;
            win.Height = bounds.Height * f;
            return bounds;
        }

        internal static SD.Bitmap Grab(SD.Rectangle bounds)
        {
            SD.Bitmap bmp = new SD.Bitmap(bounds.Width, bounds.Height);
            using (SD.Graphics g = SD.Graphics.FromImage(bmp))
            {
                g.CopyFromScreen(bounds.Location, SD.Point.Empty, bounds.Size);
            }
            return bmp;
        }

        /// <summary>
        /// A selection needs both sides of at least minSize pixels. The last selection's size (in
        /// pixels) is offered again in the middle of the screen, where Enter takes it.
        /// </summary>
        public void StartCaputre(int minSize, Size? size)
        {
            _minSize = minSize;
            _shot = Grab(CoverScreen(this));
            shotImage.Source = ImageUtils.BitmapToImageSource(_shot);
            screenRect.Rect = new Rect(0, 0, Width, Height);
            _preset = new Rect();
            if (size.HasValue)
            {
                double w = size.Value.Width * Width / _shot.Width;
                double h = size.Value.Height * Height / _shot.Height;
                _preset = new Rect((Width - w) / 2, (Height - h) / 2, w, h);
            }
            selRect.Rect = _preset;
            Show();
            Activate();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _start = e.GetPosition(this);
            CaptureMouse();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (_start.HasValue)
            {
                selRect.Rect = Rect.Intersect(new Rect(_start.Value, e.GetPosition(this)), screenRect.Rect);
            }
        }

        /// <summary>
        /// A selection too small (a click) brings back the offered one.
        /// </summary>
        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _start = null;
            ReleaseMouseCapture();
            if (!Caputre())
            {
                selRect.Rect = _preset;
            }
        }

        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Cancel();
            }
            else if (e.Key == Key.Enter)
            {
                Caputre();
            }
        }

        private bool Caputre()
        {
            Rect r = selRect.Rect;
            double f = _shot.Width / Width;
            SD.Rectangle area = new SD.Rectangle((int)(r.X * f), (int)(r.Y * f), (int)(r.Width * f), (int)(r.Height * f));
            if (area.Width < _minSize || area.Height < _minSize)
            {
                return false;
            }
            SD.Bitmap bmp = _shot.Clone(area, _shot.PixelFormat);
            End();
            ScreenCaputred?.Invoke(this, new ScreenCaputredEventArgs { Bitmap = bmp });
            return true;
        }

        private void Cancel()
        {
            End();
            ScreenCaputreCancelled?.Invoke(this, EventArgs.Empty);
        }

        private void End()
        {
            Hide();
            shotImage.Source = null;
            _shot.Dispose();
        }
    }
}
