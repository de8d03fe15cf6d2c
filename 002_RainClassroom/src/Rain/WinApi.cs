using System.Diagnostics;
using System.IO;

namespace Rain
{
    public static class WinApi
    {
        /// <summary>
        /// Starts a program in its own folder and returns its process id.
        /// </summary>
        public static int StartExe(string exe, string args)
        {
            using (var proc = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) }))
            {
                return proc.Id;
            }
        }
    }
}
