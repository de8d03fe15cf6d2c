using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Rain.Data;

namespace Rain
{
    public delegate void WordleWordEventHandler(string word);
    public delegate void WordleEventHandler();

    /// <summary>
    /// The word cloud of the overlay. Font sizes run from MIN_FONT for the rarest word to MAX_FONT
    /// for the most frequent; the most frequent word sits in the middle and each next one at the
    /// first place along a spiral out from there where it overlaps no word placed before. A word
    /// that finds no place inside is left out. Laid out again when the size changes.
    /// </summary>
    public class WordleCanvas : Canvas
    {
        private const double MIN_FONT = 14;
        private const double MAX_FONT = 72;

        private static readonly Brush[] Colors = { Brushes.White, Brushes.Gold, Brushes.LightSkyBlue, Brushes.LightGreen, Brushes.Orange, Brushes.Pink };

        private List<IWord> words = new List<IWord>();

        public event WordleWordEventHandler OnMouseOver;
        public event WordleWordEventHandler OnLeftBtnClick;
        public event WordleEventHandler OnMouseLeaveItem;
        public event WordleEventHandler OnDataComplete;

        public void SetData(IEnumerable<IWord> data)
        {
            words = data.OrderByDescending(w => w.Occurrences).ToList();
            Layout();
            OnDataComplete?.Invoke();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Layout();
        }

        private void Layout()
        {
            Children.Clear();
            if (words.Count == 0 || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }
            int max = words[0].Occurrences;
            int min = words[words.Count - 1].Occurrences;
            List<Rect> placed = new List<Rect>();
            for (int i = 0; i < words.Count; i++)
            {
                string text = words[i].Text;
                TextBlock tb = new TextBlock
                {
                    Text = text,
                    FontSize = max == min ? MAX_FONT : MIN_FONT + (MAX_FONT - MIN_FONT) * (words[i].Occurrences - min) / (max - min),
                    Foreground = Colors[i % Colors.Length],
                    Background = Brushes.Transparent,
                    Cursor = Cursors.Hand
                };
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Size size = tb.DesiredSize;
                // Archimedean spiral, 2 units further out per radian, flattened to the canvas' shape.
                for (double t = 0; 2 * t <= Math.Max(ActualWidth, ActualHeight); t += 0.1)
                {
                    Rect r = new Rect(ActualWidth / 2 + 2 * t * Math.Cos(t) - size.Width / 2,
                        ActualHeight / 2 + 2 * t * Math.Sin(t) * ActualHeight / ActualWidth - size.Height / 2, size.Width, size.Height);
                    if (r.Left >= 0 && r.Top >= 0 && r.Right <= ActualWidth && r.Bottom <= ActualHeight && !placed.Any(p => p.IntersectsWith(r)))
                    {
                        placed.Add(r);
                        SetLeft(tb, r.Left);
                        SetTop(tb, r.Top);
                        tb.MouseEnter += (s, e) => OnMouseOver?.Invoke(text);
                        tb.MouseLeave += (s, e) => OnMouseLeaveItem?.Invoke();
                        tb.MouseLeftButtonDown += (s, e) => OnLeftBtnClick?.Invoke(text);
                        Children.Add(tb);
                        break;
                    }
                }
            }
        }
    }
}
