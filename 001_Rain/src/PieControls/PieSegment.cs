using System.Windows.Media;

namespace Rain.PieControls
{
    /// <summary>
    /// One slice of a pie chart.
    /// </summary>
    public class PieSegment
    {
        public string Name { get; set; }

        public double Value { get; set; }

        public Color Color { get; set; }
    }
}
