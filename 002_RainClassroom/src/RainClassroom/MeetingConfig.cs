namespace RainClassroom
{
    /// <summary>
    /// The server's settings for a meeting of the active lesson: the RTC engine's app name and version, the
    /// CDN live ids, and the channel to join with its keys.
    /// </summary>
    public class MeetingConfig
    {
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string BIZID { get; set; }
        public string LiveAPPID { get; set; }
        public string Token { get; set; }
        public string ChannelId { get; set; }
        public string PrivateMapKey { get; set; }
    }
}
