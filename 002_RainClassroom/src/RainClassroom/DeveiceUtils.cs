using System;
using System.Collections;
using System.Diagnostics;

namespace RainClassroom
{
    public static class DeveiceUtils
    {
        /// <summary>
        /// Lists the DirectShow capture devices of a kind as DsDevice items, as ffmpeg sees them
        /// ("-list_devices true -f dshow"); error is set when the listing failed.
        /// </summary>
        public static void GetDevicesOfCat(DeviceEnum cat, out ArrayList devices, out string error)
        {
            devices = new ArrayList();
            error = null;
            try
            {
                var psi = new ProcessStartInfo(Config.Instance.FFmpegPath, "-hide_banner -list_devices true -f dshow -i dummy")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true
                };
                string kind = cat == DeviceEnum.VideoInputDevice ? "video" : "audio";
                string section = null;
                using (var p = Process.Start(psi))
                {
                    string line;
                    while ((line = p.StandardError.ReadLine()) != null)
                    {
                        // Older builds head each kind with "DirectShow video devices", newer ones
                        // end each device line with "(video)" or "(audio)".
                        if (line.Contains("DirectShow video devices")) section = "video";
                        else if (line.Contains("DirectShow audio devices")) section = "audio";
                        int q1 = line.IndexOf('"'), q2 = line.LastIndexOf('"');
                        if (q1 < 0 || q2 <= q1 || line.Contains("Alternative name")) continue;
                        if (line.EndsWith("(" + kind + ")") || section == kind && !line.TrimEnd().EndsWith(")"))
                        {
                            devices.Add(new DsDevice { Name = line.Substring(q1 + 1, q2 - q1 - 1) });
                        }
                    }
                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
        }
    }
}
