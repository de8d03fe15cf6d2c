using NAudio.Wave;

namespace RainUtils
{
    public static class SoundDevice
    {
        /// <summary>
        /// True when at least one audio output device is present.
        /// </summary>
        public static bool IsSoundCardInstalled()
        {
            return WaveOut.DeviceCount > 0;
        }
    }
}
