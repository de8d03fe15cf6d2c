namespace Rain.Conf
{
    /// <summary>
    /// Features of this product variant, read from appSettings under these names; a missing
    /// setting turns the feature off.
    /// </summary>
    public static class FuncStatus
    {
        public static bool CloseExeWithoutClient;

        public static bool SwitchRain;

        public static bool HDLive;

        public static bool ScreenRecording;

        public static bool IsWhiteBoardSupported;

        public static bool IsLorderaSupported;

        /// <summary>
        /// Not a setting: no local setting may grant the board's free trial, so the board's
        /// permission check applies.
        /// </summary>
        public static readonly bool FreeTrialForBoard = false;

        static FuncStatus()
        {
            Load();
        }

        internal static void Load()
        {
            CloseExeWithoutClient = ConfigHelper.GetBool(nameof(CloseExeWithoutClient));
            SwitchRain = ConfigHelper.GetBool(nameof(SwitchRain));
            HDLive = ConfigHelper.GetBool(nameof(HDLive));
            ScreenRecording = ConfigHelper.GetBool(nameof(ScreenRecording));
            IsWhiteBoardSupported = ConfigHelper.GetBool(nameof(IsWhiteBoardSupported));
            IsLorderaSupported = ConfigHelper.GetBool(nameof(IsLorderaSupported));
        }
    }
}
