using System;
using System.Configuration;
using Rain.Definations;

namespace Rain.Conf
{
    public static class ConfigHelper
    {
        /// <summary>
        /// The indexes the program runs with, sent to the add-ins when the config index changes.
        /// </summary>
        public static string CurConfigIndexesStr
        {
            get { return Config.CONFIG_INDEX + "," + Config.SERVER_INDEX; }
        }

        /// <summary>
        /// Reads the settings again (the user's settings may have changed them since start) and
        /// logs what is in effect.
        /// </summary>
        public static void InitConfig(Action<string, LogLevel, string> log)
        {
            try
            {
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception ex)
            {
                log("Refresh appSettings failed. " + ex.Message, LogLevel.ERROR, null);
            }
            Config.Load();
            FuncStatus.Load();
            log("ServerHost      = " + Config.SERVER_HOST, LogLevel.IMPORTANT, null);
            log("LogLevel        = " + Config.LOG_LEVEL, LogLevel.IMPORTANT, null);
        }

        internal static string GetString(string key, string defaultValue)
        {
            try
            {
                return ConfigurationManager.AppSettings[key] ?? defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        internal static int GetInt(string key, int defaultValue)
        {
            int value;
            return int.TryParse(GetString(key, null), out value) ? value : defaultValue;
        }

        internal static bool GetBool(string key)
        {
            bool value;
            return bool.TryParse(GetString(key, null), out value) && value;
        }
    }
}
