using System.Collections.Generic;

namespace Rain
{
    /// <summary>
    /// The open piece of a pen-board stroke waiting for upload: its points, start (ms since 1970),
    /// duration (ms) and whether it writes or erases.
    /// </summary>
    public class StrokeS
    {
        public List<StrokePoint> collection { get; set; } = new List<StrokePoint>();
        public long dt;
        public long duration;
        public string action;
    }
}
