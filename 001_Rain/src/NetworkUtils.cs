using System.Runtime.InteropServices;

namespace Rain
{
    public static class NetworkUtils
    {
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int flags, int reserved);

        /// <summary>
        /// Asks Windows whether the machine is connected to the internet.
        /// </summary>
        public static bool CheckInternet()
        {
            int flags;
            return InternetGetConnectedState(out flags, 0);
        }
    }
}
