/*
 * Manages the culture of the RainData resources. The host registers callbacks through Initialize
 * to read and write the saved language setting. ChangeCulture normalizes the requested name, saves
 * it when it differs from the saved value, then applies it. ApplyCulture turns ConfigCultureName
 * (or, when that is empty, a parent LCID) into a CultureInfo, maps it to one of the two supported
 * cultures and sets the resource culture, raising CultureChanged on change. Exceptions in these
 * steps are caught and not rethrown.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Rain
{
    public static class ResourcesManager
    {
        internal const string LANGUAGE_CONFIGKEY = "LANGUAGE";

        public const string LANGUAGE_CONFIGVALUE_ZH_CN = "zh-CN";

        public const string LANGUAGE_CONFIGVALUE_EN_US = "en-US";

        public static bool CultureLogged = false;

        public static string ConfigCultureName = "";

        public static event ReadLanguageConfigHandler OnReadLanguageConfig;

        public static event WriteLanguageConfigHandler OnWriteLanguageConfig;

        public static event EventHandler CultureChanged;

        public static CultureInfo CurrentResourcesCulture
        {
            get
            {
                return RainData.Properties.Resources.Culture;
            }
        }

        /// <summary>
        /// The culture resources are looked up in by default: the applied one, or null for the
        /// thread's UI culture.
        /// </summary>
        public static CultureInfo DefaultCultureInfo
        {
            get
            {
                return RainData.Properties.Resources.Culture;
            }
        }

        public static string CurrentUsedCultureName
        {
            get
            {
                if (RainData.Properties.Resources.Culture != null)
                {
                    return RainData.Properties.Resources.Culture.Name;
                }
                // Until a resource culture has been set, resources are looked up in the thread's
                // UI culture, so its name is reported instead.
                return CultureInfo.CurrentUICulture.Name;
            }
        }

        public delegate string ReadLanguageConfigHandler();

        public delegate void WriteLanguageConfigHandler(string cultureName);

        /// <summary>
        /// Adds the callbacks to the events instead of replacing them, so calling Initialize twice
        /// with the same delegates runs each twice. Null arguments are skipped.
        /// </summary>
        public static void Initialize(ReadLanguageConfigHandler ReadLanguageConfig, WriteLanguageConfigHandler WriteLanguageConfig)
        {
            if (ReadLanguageConfig != null)
            {
                OnReadLanguageConfig += ReadLanguageConfig;
            }
            if (WriteLanguageConfig != null)
            {
                OnWriteLanguageConfig += WriteLanguageConfig;
            }
        }

        public static void ChangeCulture(string cultureName)
        {
            try
            {
                // Normalized first so the saved value is always zh-CN or en-US: "ZH-cn" and
                // "zh-CHS" become zh-CN, and "fr-FR" becomes en-US.
                cultureName = AdjustCultureName(cultureName);
                try
                {
                    if (OnReadLanguageConfig != null)
                    {
                        // Refreshes the cached name from the saved setting. If reading throws, the
                        // previous ConfigCultureName is kept and compared instead.
                        ConfigCultureName = OnReadLanguageConfig();
                    }
                }
                catch
                {
                }
                // Ordinal, case-sensitive compare. The cached name is updated even when the write
                // callback throws, so ApplyCulture still uses the requested culture.
                if (!string.Equals(ConfigCultureName, cultureName))
                {
                    try
                    {
                        if (OnWriteLanguageConfig != null)
                        {
                            OnWriteLanguageConfig(cultureName);
                        }
                    }
                    catch
                    {
                    }
                    ConfigCultureName = cultureName;
                }
            }
            catch
            {
            }
            // Runs even if the steps above failed, applying whatever ConfigCultureName holds at
            // that point.
            ApplyCulture();
            LogCultureRequired(true);
        }

        /// <summary>
        /// parentLCID is used only when no culture name is configured. With the default of -1 and
        /// no configured name, cultureInfo stays null.
        /// </summary>
        public static void ApplyCulture(int parentLCID = -1)
        {
            CultureInfo cultureInfo = null;
            try
            {
                if (string.IsNullOrEmpty(ConfigCultureName))
                {
                    if (parentLCID > 0)
                    {
                        cultureInfo = CultureInfo.GetCultureInfo(parentLCID);
                    }
                }
                else
                {
                    cultureInfo = CultureInfo.GetCultureInfo(ConfigCultureName);
                }
                if (cultureInfo != null)
                {
                    string cultureName = AdjustCultureName(cultureInfo.Name);
                    // A culture outside the two supported ones is replaced, so a configured
                    // "de-DE" is applied as en-US.
                    if (!string.Equals(cultureName, cultureInfo.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        cultureInfo = CultureInfo.GetCultureInfo(cultureName);
                    }
                }
            }
            catch
            {
                // Any lookup failure, such as an unknown name, leaves cultureInfo null, and the
                // next block applies that as a reset to the thread's UI culture.
                cultureInfo = null;
            }
            try
            {
                // Both set and different: switch and notify. Both set and equal: nothing happens.
                // Either one null: assign the new value, which may be null, and notify, even when
                // both were already null.
                if (RainData.Properties.Resources.Culture != null && cultureInfo != null)
                {
                    if (!RainData.Properties.Resources.Culture.Equals(cultureInfo))
                    {
                        RainData.Properties.Resources.Culture = cultureInfo;
                        if (CultureChanged != null)
                        {
                            // Raised with a null sender and null arguments; handlers get no
                            // details of the change.
                            CultureChanged(null, null);
                        }
                    }
                }
                else if (RainData.Properties.Resources.Culture == null || cultureInfo == null)
                {
                    RainData.Properties.Resources.Culture = cultureInfo;

                    if (CultureChanged != null)
                    {
                        CultureChanged(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
        }

        public static void LogCultureRequired(bool forced = false)
        {
            if (CultureLogged == false || forced == true)
            {
            }
        }

        /// <summary>
        /// Only zh-CN in any case and zh-CHS map to zh-CN. Null and every other name, including
        /// zh-TW, give en-US.
        /// </summary>
        public static string AdjustCultureName(string cultureName)
        {
            if (cultureName != null)
            {
                if (string.Equals(cultureName, LANGUAGE_CONFIGVALUE_ZH_CN, StringComparison.OrdinalIgnoreCase))
                {
                    return LANGUAGE_CONFIGVALUE_ZH_CN;
                }
                if (string.Equals(cultureName, "zh-CHS", StringComparison.OrdinalIgnoreCase))
                {
                    return LANGUAGE_CONFIGVALUE_ZH_CN;
                }
            }
            return LANGUAGE_CONFIGVALUE_EN_US;
        }

        /// <summary>
        /// Looks up the name in the RainData resources, using Resources.Culture when set and the
        /// thread's UI culture otherwise. Returns null for an unknown name.
        /// </summary>
        public static string GetString(string name)
        {
            return RainData.Properties.Resources.ResourceManager.GetString(name);
        }

        public static object GetObject(string name)
        {
            return RainData.Properties.Resources.ResourceManager.GetObject(name);
        }
    }
}
