/*
 * Exposes the running WPF application cast to App, or null.
 */
namespace RainClassroom
{
    internal static class Globals
    {
        internal static App ThisAddIn => System.Windows.Application.Current as App;
    }
}
