using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace RainUtils
{
    /// <summary>
    /// Port helpers of the local servers (add-in, Pot, Lordera).
    /// </summary>
    public static class TcpUtils
    {
        /// <summary>
        /// The first port from the given one on that no TCP listener uses yet.
        /// </summary>
        public static int GetNewPort(int port)
        {
            var used = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(e => e.Port).ToList();
            while (used.Contains(port))
            {
                port++;
            }
            return port;
        }

        /// <summary>
        /// Writes the port a local server listens on to %TEMP%\RainClassroom\fileName, where its
        /// client programs read it.
        /// </summary>
        public static void WritePort2File(int port, string fileName)
        {
            string dir = Path.Combine(Path.GetTempPath(), "RainClassroom");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, fileName), port.ToString());
        }
    }
}
