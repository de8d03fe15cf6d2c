using System;
using System.Drawing;
using System.Windows.Forms;

namespace RainClassroom
{
    /// <summary>
    /// Level meter of the live dialogs: a row of segments, lit in proportion to a 0-100 level.
    /// </summary>
    public class VolumeBar : Control
    {
        private int _level;
        private int _segments = 8;
        private bool _input = true;

        public VolumeBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Called from the audio threads; input levels are drawn green, output levels blue.
        /// </summary>
        public void Repaint(int level, int segments, bool input)
        {
            _level = Math.Max(0, Math.Min(100, level));
            _segments = Math.Max(1, segments);
            _input = input;
            if (IsHandleCreated) BeginInvoke((Action)Invalidate);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int lit = (_level * _segments + 99) / 100;
            float w = (float)Width / _segments;
            using (var on = new SolidBrush(_input ? Color.FromArgb(76, 175, 80) : Color.FromArgb(33, 150, 243)))
            using (var off = new SolidBrush(Color.FromArgb(220, 220, 220)))
            {
                for (int i = 0; i < _segments; i++)
                {
                    e.Graphics.FillRectangle(i < lit ? on : off, i * w + 1, 0, w - 2, Height);
                }
            }
        }
    }
}
