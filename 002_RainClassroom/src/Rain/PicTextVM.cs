/*
 * Abstract base holding the view state for one item: which content exists and which is shown,
 * whether sending is allowed, and a zoom, rotation and translation with flags for its scale
 * limits. All fields are independent; no setter clamps ZoomScale or updates MinScaleEnable and
 * MaxScaleEnable, so callers must keep them in step.
 */
namespace Rain
{
    /// <summary>
    /// A picture or text the viewer can zoom, turn and drag, and send to the students.
    /// </summary>
    public abstract class PicTextVM : BaseVM
    {
        private int _iD;
        public int ID { get { return _iD; } set { Set(ref _iD, value); } }
        private bool _hasPic;
        public bool HasPic { get { return _hasPic; } set { Set(ref _hasPic, value); } }
        private bool _hasText;
        public bool HasText { get { return _hasText; } set { Set(ref _hasText, value); } }
        private bool _showPic;
        public bool ShowPic { get { return _showPic; } set { Set(ref _showPic, value); } }
        private bool _sendEnable;
        public bool SendEnable { get { return _sendEnable; } set { Set(ref _sendEnable, value); } }
        /// <summary>
        /// Starts at 1, the identity scale, so an untouched item is shown unscaled, while the angle
        /// and offsets start at 0.
        /// </summary>
        private double _zoomScale = 1;
        public double ZoomScale { get { return _zoomScale; } set { Set(ref _zoomScale, value); } }
        private double _rotateAngle;
        public double RotateAngle { get { return _rotateAngle; } set { Set(ref _rotateAngle, value); } }
        private bool _minScaleEnable;
        public bool MinScaleEnable { get { return _minScaleEnable; } set { Set(ref _minScaleEnable, value); } }
        private bool _maxScaleEnable;
        public bool MaxScaleEnable { get { return _maxScaleEnable; } set { Set(ref _maxScaleEnable, value); } }
        private double _translateX;
        public double TranslateX { get { return _translateX; } set { Set(ref _translateX, value); } }
        private double _translateY;
        public double TranslateY { get { return _translateY; } set { Set(ref _translateY, value); } }
    }
}
