namespace RainClassroom
{
    /// <summary>
    /// A DirectShow capture device, by the name ffmpeg opens it with.
    /// </summary>
    public class DsDevice
    {
        public string Name { get; set; }
    }
}
