/*
 * Renders a pie from whatever PieSegment items sit in Data. OnDataChanged moves the
 * CollectionChanged subscription from the old collection to the new one, and both it and every
 * later change call Draw, which clears and rebuilds all slices and legend entries from scratch.
 * Each slice sweeps its share of the total times 360 degrees, laid clockwise from the top.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Rain.PieControls
{
    /// <summary>
    /// Draws its Data (PieSegment items) as slices with a legend, and redraws when the collection changes.
    /// </summary>
    public partial class PieChart : UserControl
    {
        /// <summary>
        /// The callback passes only collections that raise CollectionChanged; a plain IEnumerable
        /// is still drawn once, but later edits to it are not seen.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(IEnumerable), typeof(PieChart),
            new PropertyMetadata(null, (d, e) => ((PieChart)d).OnDataChanged(e.OldValue as INotifyCollectionChanged, e.NewValue as INotifyCollectionChanged)));

        public PieChart()
        {
            InitializeComponent();
        }

        public IEnumerable Data
        {
            get { return (IEnumerable)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        private void OnDataChanged(INotifyCollectionChanged oldData, INotifyCollectionChanged newData)
        {
            if (oldData != null)
            {
                oldData.CollectionChanged -= Data_CollectionChanged;
            }
            if (newData != null)
            {
                newData.CollectionChanged += Data_CollectionChanged;
            }
            Draw();
        }

        private void Data_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Draw();
        }

        private void Draw()
        {
            pie.Children.Clear();
            legend.Children.Clear();
            var segments = Data == null ? new PieSegment[0] : Data.OfType<PieSegment>().ToArray();
            double total = segments.Sum(s => s.Value);
            double r = pie.Width / 2, angle = 0;
            foreach (var s in segments)
            {
                var brush = new SolidColorBrush(s.Color);
                legend.Children.Add(new TextBlock { Text = s.Name + "  " + s.Value, Foreground = brush, FontSize = 16 });
                // The legend entry is added first, so zero or negative values still list every
                // segment but draw no slice; the total check also keeps zero from being a divisor.
                if (total <= 0 || s.Value <= 0)
                {
                    continue;
                }
                // Example: values 1 and 3 give total 4, so the first slice sweeps 90 degrees from
                // 0 and the second 270 from 90, where 270 > 180 sets the large-arc flag.
                double sweep = 360 * s.Value / total;
                Shape slice;
                // An arc cannot end on its own start point, so a segment holding the whole total
                // is drawn as a full circle instead.
                if (sweep >= 360)
                {
                    slice = new Ellipse { Width = 2 * r, Height = 2 * r };
                }
                else
                {
                    var fig = new PathFigure { StartPoint = new Point(r, r), IsClosed = true };
                    fig.Segments.Add(new LineSegment(PointAt(r, angle), true));
                    fig.Segments.Add(new ArcSegment(PointAt(r, angle + sweep), new Size(r, r), 0, sweep > 180, SweepDirection.Clockwise, true));
                    slice = new Path { Data = new PathGeometry(new[] { fig }) };
                }
                slice.Fill = brush;
                slice.ToolTip = s.Name;
                pie.Children.Add(slice);
                angle += sweep;
            }
        }

        private static Point PointAt(double r, double angle)
        {
            // Subtracting 90 puts angle 0 at the top; with screen y growing downward, angle 90
            // lands at (2r, r), the right edge.
            double rad = (angle - 90) * Math.PI / 180;
            return new Point(r + r * Math.Cos(rad), r + r * Math.Sin(rad));
        }
    }
}
