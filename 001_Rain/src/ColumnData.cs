using System.Windows.Media;

namespace Rain
{
    /// <summary>
    /// One column of the answer chart. Value is the count; HeightScale, PrecisionD, Precision and
    /// PrecisionStrLen are filled in by the chart when it lays the column out.
    /// </summary>
    public class ColumnData
    {
        public string Name { get; set; }

        public string Descript { get; set; }

        public double Value { get; set; }

        public int Total { get; set; }

        public bool IsHighlight { get; set; }

        public bool ShowPrecision { get; set; }

        public bool ShowPercent { get; set; }

        public bool ShowTotalLayer { get; set; }

        public bool SingleChar { get; set; }

        public double HeightScale { get; set; }

        public double PrecisionD { get; set; }

        public string Precision { get; set; }

        public double PrecisionStrLen { get; set; }

        public Color HightlightColor { get; set; }

        public Color VTextColor { get; set; }

        public Color ColTextColor { get; set; }

        private Color? _color;

        /// <summary>
        /// The column's own colour; unless set, the colour it is highlighted in.
        /// </summary>
        public Color Color
        {
            get { return _color ?? HightlightColor; }
            set { _color = value; }
        }
    }
}
