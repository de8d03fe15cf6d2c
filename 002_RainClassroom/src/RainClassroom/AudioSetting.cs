/*
 * Holds two string settings, audio_filter and audio, as plain settable properties.
 */
namespace RainClassroom {
  public class AudioSetting {
    public string audio_filter { get; set; }
    public string audio { get; set; }
  }
}
