using System;
using System.Diagnostics;
using System.IO;

namespace RainUtils
{
    public static class ProcUtils
    {
        public static Process GetCurProc()
        {
            return Process.GetCurrentProcess();
        }

        /// <summary>
        /// The working set of p in bytes; info describes its memory, threads and handles.
        /// </summary>
        public static long GetProcSetSize(Process p, out string info)
        {
            p.Refresh();
            long size = p.WorkingSet64;
            info = string.Format("Process {0}({1}): WorkingSet={2}, PrivateMemory={3}, VirtualMemory={4}, Threads={5}, Handles={6}",
                p.ProcessName, p.Id, size, p.PrivateMemorySize64, p.VirtualMemorySize64, p.Threads.Count, p.HandleCount);
            return size;
        }

        /// <summary>
        /// True while a process with this id runs.
        /// </summary>
        public static bool HasProc(int pid)
        {
            try
            {
                using (Process p = Process.GetProcessById(pid))
                {
                    return !p.HasExited;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Kills every process of that program name (".exe" may be given).
        /// </summary>
        public static void KillProc(string exeName)
        {
            KillProcs(exeName, -1, false, false);
        }

        /// <summary>
        /// Kills the processes of that program name in the current user's session, except exceptPid;
        /// with wait, returns once they have ended.
        /// </summary>
        public static void KillProcessAsUser(string exeName, int exceptPid, bool wait)
        {
            KillProcs(exeName, exceptPid, true, wait);
        }

        private static void KillProcs(string exeName, int exceptPid, bool sameSession, bool wait)
        {
            int session = Process.GetCurrentProcess().SessionId;
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)))
            {
                try
                {
                    if (p.Id != exceptPid && (!sameSession || p.SessionId == session))
                    {
                        p.Kill();
                        if (wait)
                        {
                            p.WaitForExit();
                        }
                    }
                }
                catch
                { }
                finally
                {
                    p.Dispose();
                }
            }
        }
    }
}
