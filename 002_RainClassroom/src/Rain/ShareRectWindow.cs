using System.Drawing;
using System.Windows.Forms;

namespace Rain
{
    /// <summary>
    /// A red frame around the area being shared in a meeting. The inside is transparent to the mouse and the eye.
    /// </summary>
    public class ShareRectWindow : Form
    {
        private const int Frame = 3;

        public ShareRectWindow()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.Red;
            TransparencyKey = Color.Magenta;
        }

        public void ShowRect(Rectangle rect)
        {
            Bounds = Rectangle.Inflate(rect, Frame, Frame);
            if (!Visible)
                Show();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Brush b = new SolidBrush(TransparencyKey))
                e.Graphics.FillRectangle(b, Frame, Frame, Width - 2 * Frame, Height - 2 * Frame);
        }
    }
}
