using RainClassroom.Pot;

namespace Rain
{
    /// <summary>
    /// One point of a pen-board stroke in overlay coordinates: position, contact size, pressure,
    /// time (ticks) and the touch unit it came from.
    /// </summary>
    public class StrokePoint
    {
        public double x;
        public double y;
        public double w;
        public double h;
        public double p;
        public long ts;
        [Newtonsoft.Json.JsonIgnore]
        public PotServer.TDU tdu;

        public StrokePoint(double x, double y, double w, double h, double p, long ts, PotServer.TDU tdu)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
            this.p = p;
            this.ts = ts;
            this.tdu = tdu;
        }
    }
}
