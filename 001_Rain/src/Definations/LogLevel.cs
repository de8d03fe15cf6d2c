namespace Rain.Definations
{
    /// <summary>
    /// Ordered from least to most important: log writes an entry when its level is >= Config.LOG_LEVEL.
    /// Both spellings of a level share one value.
    /// </summary>
    public enum LogLevel
    {
        Development,
        DEBUG,
        Debug = DEBUG,
        INFO,
        Info = INFO,
        NORMAL,
        ACTION,
        PROMPT,
        Warning,
        Warn = Warning,
        IMPORTANT,
        High,
        ERROR,
        Error = ERROR,
        Fatal,
        FORCE
    }
}
