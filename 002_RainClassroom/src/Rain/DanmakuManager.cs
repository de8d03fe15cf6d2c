using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Rain.Definations;

namespace Rain
{
    /// <summary>
    /// The danmaku flying over the slide on its canvas, from the right edge to the left, one line
    /// each. A comment waits in line until a line is free, i.e. the comment before it on that line
    /// has fully come in.
    /// </summary>
    public class DanmakuManager
    {
        private const double FONT_SIZE = 28d;   // at the normal height; hScale scales it
        private const double SPEED = 160d;      // pixels a second at SpeedRatio 1
        private const double GAP = 40d;         // between two comments on a line
        private readonly Canvas canvas;
        private readonly double width;
        private readonly bool topDown;
        private readonly Func<double> hScale;
        private readonly Func<double> speedRatio;
        private readonly Action<string, LogLevel, string> log;
        private readonly Queue<string> inLine = new Queue<string>();
        private readonly List<DateTime> lineFree = new List<DateTime>();
        private readonly DispatcherTimer timer;

        /// <summary>
        /// topDown fills the free lines from the top, else from the bottom.
        /// </summary>
        public DanmakuManager(Canvas canvas, double width, bool topDown, Func<double> hScale, Func<double> speedRatio, Action<string, LogLevel, string> log)
        {
            this.canvas = canvas;
            this.width = width;
            this.topDown = topDown;
            this.hScale = hScale;
            this.speedRatio = speedRatio;
            this.log = log;
            timer = new DispatcherTimer(DispatcherPriority.Normal, canvas.Dispatcher) { Interval = TimeSpan.FromMilliseconds(200) };
            timer.Tick += (s, e) => ShootInLine(false);
        }

        /// <summary>
        /// Off, only the comments shot with showAlways fly.
        /// </summary>
        public bool ShowAnim { get; set; } = true;

        public void Shoot(string text, bool showAlways)
        {
            if (ShowAnim || showAlways)
            {
                inLine.Enqueue(text);
                ShootInLine(false);
            }
        }

        /// <summary>
        /// Drops the comments waiting in line; the lines count as free again.
        /// </summary>
        public void ClearInLine()
        {
            inLine.Clear();
            lineFree.Clear();
            timer.Stop();
        }

        /// <summary>
        /// Lets all the waiting comments fly at once, each on the line that frees first.
        /// </summary>
        public void ReleaseShoot()
        {
            ShootInLine(true);
        }

        private void ShootInLine(bool all)
        {
            int line;
            while (inLine.Count > 0 && (line = FreeLine(all)) >= 0)
            {
                Fly(inLine.Dequeue(), line);
            }
            timer.IsEnabled = inLine.Count > 0;
        }

        /// <summary>
        /// The line free longest, or -1 when none is free and any is false.
        /// </summary>
        private int FreeLine(bool any)
        {
            int count = Math.Max(1, (int)(canvas.ActualHeight / (FONT_SIZE * 1.5 * hScale())));
            while (lineFree.Count < count)
            {
                lineFree.Add(DateTime.MinValue);
            }
            int best = -1;
            for (int i = 0; i < count; i++)
            {
                int l = topDown ? i : count - 1 - i;
                if (best < 0 || lineFree[l] < lineFree[best])
                {
                    best = l;
                }
            }
            return any || lineFree[best] <= DateTime.Now ? best : -1;
        }

        private void Fly(string text, int line)
        {
            try
            {
                double scale = hScale();
                double speed = SPEED * scale * speedRatio();
                TextBlock tb = new TextBlock { Text = text, FontSize = FONT_SIZE * scale, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double w = tb.DesiredSize.Width;
                TranslateTransform tt = new TranslateTransform(width, 0d);
                tb.RenderTransform = tt;
                Canvas.SetTop(tb, line * FONT_SIZE * 1.5 * scale);
                canvas.Children.Add(tb);
                lineFree[line] = DateTime.Now.AddSeconds((w + GAP * scale) / speed);
                DoubleAnimation anim = new DoubleAnimation(width, -w, TimeSpan.FromSeconds((width + w) / speed));
                anim.Completed += (s, e) => canvas.Children.Remove(tb);
                tt.BeginAnimation(TranslateTransform.XProperty, anim);
            }
            catch (Exception ex)
            {
                log("Shoot danmaku failed. " + ex.Message, LogLevel.ERROR, null);
            }
        }
    }
}
