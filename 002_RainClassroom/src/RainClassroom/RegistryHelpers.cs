using Microsoft.Win32;

namespace RainClassroom
{
    public static class RegistryHelpers
    {
        private const string KEY = @"SOFTWARE\RainClassroom";

        /// <summary>
        /// The "InstallPath" the installer wrote, for the current user first, then for the machine
        /// (32-bit view); null when there is none.
        /// </summary>
        public static string GetInstallPath()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY))
            {
                string path = key?.GetValue("InstallPath") as string;
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }
            }
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = hklm.OpenSubKey(KEY))
            {
                return key?.GetValue("InstallPath") as string;
            }
        }
    }
}
