using Newtonsoft.Json;

namespace Rain.Data.Conf
{
    /// <summary>
    /// Pen board settings. _Device holds what the board reported (-1 until it has), _Display what
    /// the teacher chose; a setting not chosen shows the board's value.
    /// </summary>
    public class BoardConfig
    {
        public int PotBtnType_Device { get; set; } = -1;

        public int PotFrameAngle_Device { get; set; } = -1;

        public int PotEraserThreshold_Device { get; set; } = -1;

        public int PotPenSize_Device { get; set; } = -1;

        private int? _btnType, _frameAngle, _eraserThreshold, _penSize;

        public int PotBtnType_Display
        {
            get { return _btnType ?? PotBtnType_Device; }
            set { _btnType = value; }
        }

        public int PotFrameAngle_Display
        {
            get { return _frameAngle ?? PotFrameAngle_Device; }
            set { _frameAngle = value; }
        }

        public int PotEraserThreshold_Display
        {
            get { return _eraserThreshold ?? PotEraserThreshold_Device; }
            set { _eraserThreshold = value; }
        }

        public int PotPenSize_Display
        {
            get { return _penSize ?? PotPenSize_Device; }
            set { _penSize = value; }
        }

        /// <summary>
        /// True while a chosen setting differs from the board's.
        /// </summary>
        [JsonIgnore]
        public bool IsModifying
        {
            get
            {
                int a, b, c, d;
                GetModifyJsonParams(out a, out b, out c, out d);
                return a >= 0 || b >= 0 || c >= 0 || d >= 0;
            }
        }

        /// <summary>
        /// Back to the defaults: rectangle buttons, frame at the bottom left, eraser threshold 12,
        /// pen size 4.
        /// </summary>
        public void Reset()
        {
            _btnType = 0;
            _frameAngle = 0;
            _eraserThreshold = 12;
            _penSize = 4;
        }

        /// <summary>
        /// Each chosen setting that the board does not have yet, in the order button type, frame
        /// angle, eraser threshold, pen size; -1 for one that needs no change.
        /// </summary>
        public void GetModifyJsonParams(out int btnType, out int frameAngle, out int eraserThreshold, out int penSize)
        {
            btnType = Modified(_btnType, PotBtnType_Device);
            frameAngle = Modified(_frameAngle, PotFrameAngle_Device);
            eraserThreshold = Modified(_eraserThreshold, PotEraserThreshold_Device);
            penSize = Modified(_penSize, PotPenSize_Device);
        }

        private static int Modified(int? chosen, int device)
        {
            return chosen.HasValue && chosen.Value >= 0 && chosen.Value != device ? chosen.Value : -1;
        }
    }
}
