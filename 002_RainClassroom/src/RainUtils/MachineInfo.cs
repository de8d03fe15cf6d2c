/*
 * Gathers operating system and runtime facts for diagnostics. MachineInfoStr builds them into one
 * semicolon-separated key=value line on first read and then returns the cached string.
 */
using System;
using Microsoft.Win32;

namespace RainUtils
{
    public static class MachineInfo
    {
        private static string _machineInfoStr;

        /// <summary>
        /// The Windows product name from the registry, else the runtime's description of the OS.
        /// </summary>
        public static string GetOSCaption()
        {
            // Any failure reading the registry, such as denied access, is swallowed and falls back
            // to the runtime string; a missing key or an empty value falls back the same way.
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    string name = key?.GetValue("ProductName") as string;
                    if (!string.IsNullOrEmpty(name))
                    {
                        return name;
                    }
                }
            }
            catch
            { }
            return Environment.OSVersion.VersionString;
        }

        public static string GetOSVersion()
        {
            // Environment.OSVersion can report an older version than the installed Windows when
            // the application has no compatibility manifest.
            return Environment.OSVersion.Version.ToString();
        }

        /// <summary>
        /// One line describing this machine, gathered once, for reports.
        /// </summary>
        public static string MachineInfoStr
        {
            get
            {
                if (_machineInfoStr == null)
                {
                    _machineInfoStr = string.Format("OSCaption={0}; OSVersion={1}; OSx64={2}; Processx64={3}; Processors={4}; CLR={5}",
                        GetOSCaption(), GetOSVersion(), Environment.Is64BitOperatingSystem, Environment.Is64BitProcess,
                        Environment.ProcessorCount, Environment.Version);
                }
                return _machineInfoStr;
            }
        }
    }
}
