using System;
using System.Windows.Controls;
using Rain.Definations;

namespace Rain
{
    /// <summary>
    /// The danmaku flying over the slide on its canvas (declared for the overlay; the flying comes with the danmaku).
    /// </summary>
    public class DanmakuManager
    {
        private readonly Canvas canvas;
        private readonly double width;
        private readonly bool topDown;
        private readonly Func<double> hScale;
        private readonly Func<double> speedRatio;
        private readonly Action<string, LogLevel, string> log;

        public DanmakuManager(Canvas canvas, double width, bool topDown, Func<double> hScale, Func<double> speedRatio, Action<string, LogLevel, string> log)
        {
            this.canvas = canvas;
            this.width = width;
            this.topDown = topDown;
            this.hScale = hScale;
            this.speedRatio = speedRatio;
            this.log = log;
        }

        public bool ShowAnim { get; set; } = true;

        public void Shoot(string text, bool showAlways)
        {
        }

        public void ClearInLine()
        {
        }

        public void ReleaseShoot()
        {
        }
    }
}
