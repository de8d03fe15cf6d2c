using System;
using System.IO;
using System.Reflection;

namespace RainUtils
{
    public static class Utils
    {
        /// <summary>
        /// %LocalAppData%\RainClassroom\Logs, created when missing.
        /// </summary>
        public static string GetLogDirectory()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RainClassroom", "Logs");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string GetLogFilePath(string fileName)
        {
            return Path.Combine(GetLogDirectory(), fileName);
        }

        /// <summary>
        /// The folder of the program's assembly.
        /// </summary>
        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Copies the folder with its subfolders into destDir; existing files are replaced only with
        /// overwrite.
        /// </summary>
        public static void Copy(string sourceDir, string destDir, bool overwrite)
        {
            Directory.CreateDirectory(destDir);
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string dest = Path.Combine(destDir, Path.GetFileName(file));
                if (overwrite || !File.Exists(dest))
                {
                    File.Copy(file, dest, true);
                }
            }
            foreach (string dir in Directory.GetDirectories(sourceDir))
            {
                Copy(dir, Path.Combine(destDir, Path.GetFileName(dir)), overwrite);
            }
        }
    }
}
