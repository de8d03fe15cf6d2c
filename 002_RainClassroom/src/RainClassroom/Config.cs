using System.IO;

namespace RainClassroom
{
    /// <summary>
    /// Paths of the live dialogs' outside tools.
    /// </summary>
    public class Config
    {
        public static readonly Config Instance = new Config();

        /// <summary>
        /// ffmpeg.exe in the ffmpeg folder of the install folder; fixff.cmd lies beside it.
        /// </summary>
        public string FFmpegPath = Path.Combine(RainUtils.Utils.GetAssemblyPath(), "ffmpeg", "ffmpeg.exe");
    }
}
