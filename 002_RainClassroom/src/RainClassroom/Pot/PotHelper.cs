using Rain;
using Rain.Definations;
using RainUtils;
using System;

namespace RainClassroom.Pot
{
#if POT
    class PotHelper
    {

        private static string _potExePath;
        public static string PotExePath
        {
            get
            {
                if (string.IsNullOrEmpty(_potExePath))
                {
                    _potExePath = System.IO.Path.Combine(RainUtils.Utils.GetAssemblyPath(), "Pot", "UIPaint.exe");
                }
                return _potExePath;
            }
        }
        /// <summary>
        /// 是否有Pot相关文件。
        /// </summary>
        public static bool IsPotSupported
        {
            get 
            {
                return System.IO.File.Exists(PotExePath);
            }
        }
        public static int StartPotExe()
        {
            var curProc = RainUtils.ProcUtils.GetCurProc();
            if (curProc == null)
            {
                return -1;
            }
            try
            {
                Globals.ThisAddIn.log(string.Format(
                    "Start Pot Engine for this proc: Id = {0}, Handle = {1}, ProcessName = '{2}', HasExited = {3}.",
                    curProc.Id, curProc.Handle, curProc.ProcessName, curProc.HasExited
                    ), LogLevel.Info);
            }
            catch { }
            
            if (IsPotSupported)
            {
                string binPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RainClassroom", "Pot");
                try
                {
                    if (!System.IO.Directory.Exists(binPath))
                    {
                        System.IO.Directory.CreateDirectory(binPath);
                    }
                }
                catch { }
                RainUtils.Utils.Copy(System.IO.Path.GetDirectoryName(PotExePath), binPath, true);

                string tmpExe = System.IO.Path.GetFileName(RainClassroom.Pot.PotHelper.PotExePath);
                tmpExe = System.IO.Path.Combine(binPath, tmpExe);
                if (System.IO.File.Exists(tmpExe))
                {
                    try
                    {
                        string parm = string.Format("yuketang|{0}|0", curProc.Handle);

                        Globals.ThisAddIn.log("Pot FileName: " + tmpExe, LogLevel.Debug);
                        Globals.ThisAddIn.log("Pot Args: " + parm, LogLevel.Debug);

                        return Rain.WinApi.StartExe(tmpExe, parm);
                    }
                    catch (Exception eerr)
                    {
                        Globals.ThisAddIn.log("Start Pot Engine Failed. " + eerr.ToString(), LogLevel.Fatal);
                    }
                }
            }
            return 0;
        }

    }
#endif
}
