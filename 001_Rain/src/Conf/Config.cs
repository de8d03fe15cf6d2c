using Rain.Definations;

namespace Rain.Conf
{
    /// <summary>
    /// Program settings, read from the appSettings of the program's App.config under these names.
    /// </summary>
    public static class Config
    {
        public static string SERVER_HOST;

        /// <summary>
        /// The classroom server's WebSocket address (RainMessager).
        /// </summary>
        public static string WS_HOST;

        public static int CONFIG_INDEX;

        public static int SERVER_INDEX;

        public static string PRODUCT_ID;

        public static string PRODUCT_VERSION;

        public static bool IS_DEBUG;

        public static bool SAVEFILEFORDEBUGLOG;

        public static LogLevel LOG_LEVEL;

        static Config()
        {
            Load();
        }

        internal static void Load()
        {
            SERVER_HOST = ConfigHelper.GetString(nameof(SERVER_HOST), null);
            WS_HOST = ConfigHelper.GetString(nameof(WS_HOST), null);
            CONFIG_INDEX = ConfigHelper.GetInt(nameof(CONFIG_INDEX), 0);
            SERVER_INDEX = ConfigHelper.GetInt(nameof(SERVER_INDEX), 0);
            PRODUCT_ID = ConfigHelper.GetString(nameof(PRODUCT_ID), null);
            PRODUCT_VERSION = ConfigHelper.GetString(nameof(PRODUCT_VERSION), null);
            IS_DEBUG = ConfigHelper.GetBool(nameof(IS_DEBUG));
            SAVEFILEFORDEBUGLOG = ConfigHelper.GetBool(nameof(SAVEFILEFORDEBUGLOG));
            LogLevel level;
            LOG_LEVEL = System.Enum.TryParse(ConfigHelper.GetString(nameof(LOG_LEVEL), null), true, out level) ? level : LogLevel.INFO;
        }
    }
}
