namespace RainClassroom
{
    /// <summary>
    /// What the encoder pushes: a screen area or a camera, size, bitrate and frame rate.
    /// </summary>
    public class LiveSetting
    {
        public bool IsScreen;
        public bool IsVideo;
        public bool IsMute;
        public int OffsetX;
        public int OffsetY;
        public int Width;
        public int Heigth;
        /// <summary>
        /// Width of the pushed picture; its height follows Ratio.
        /// </summary>
        public int Resolution;
        public float Ratio;
        public string Rate;
        public string fps;
    }
}
