/*
 * Holds a zoom and pan state: ZoomScale starting at 1, a Zoomed flag, and X and Y offsets starting
 * at 0; no setter ties Zoomed to the scale, so callers keep them in step.
 */
namespace Rain
{
    public class TransformVM : BaseVM
    {
        private double _zoomScale = 1;
        public double ZoomScale { get { return _zoomScale; } set { Set(ref _zoomScale, value); } }
        private bool _zoomed;
        public bool Zoomed { get { return _zoomed; } set { Set(ref _zoomed, value); } }
        private double _translateX;
        public double TranslateX { get { return _translateX; } set { Set(ref _translateX, value); } }
        private double _translateY;
        public double TranslateY { get { return _translateY; } set { Set(ref _translateY, value); } }
    }
}
