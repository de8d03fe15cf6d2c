/*
 * StartSpeedTest runs at most one test at a time, on a background thread. The test POSTs 512 KiB
 * of random bytes to the server host and times the request until the reply arrives. Running and
 * the shared _request let StopSpeedTest, called from another thread, abort the request in flight.
 * The abort then throws in the worker, which keeps the previous result because Running is already
 * false.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;

namespace RainClassroom
{
    /// <summary>
    /// Network speed test of the live dialogs: times an upload to the classroom server.
    /// LastSpeedTestResult is in kbit/s, -9999 before any test and -1 when the test failed.
    /// </summary>
    public static class PerformanceEvaluatorHelper
    {
        private const int UPLOADBYTES = 512 * 1024;
        private static HttpWebRequest _request;

        public static float LastSpeedTestResult = -9999;
        public static bool Running { get; private set; }

        public static void StartSpeedTest()
        {
            if (Running) return;
            Running = true;
            new Thread(() =>
            {
                try
                {
                    var request = _request = (HttpWebRequest)WebRequest.Create(Rain.Conf.Config.SERVER_HOST);
                    request.Method = "POST";
                    request.ContentType = "application/octet-stream";
                    request.Timeout = 30000;
                    var data = new byte[UPLOADBYTES];
                    new Random().NextBytes(data);
                    var watch = Stopwatch.StartNew();
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    // Any answer counts: the upload is done once the server replies.
                    try
                    {
                        request.GetResponse().Close();
                    }
                    catch (WebException ex) when (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                    }
                    // For example, 512 KiB is 4096 kbit, so a test taking 2 seconds gives 2048
                    // kbit/s. The time also includes connecting and waiting for the reply.
                    LastSpeedTestResult = (float)(UPLOADBYTES * 8 / 1024.0 / watch.Elapsed.TotalSeconds);
                }
                catch
                {
                    if (Running) LastSpeedTestResult = -1;
                }
                finally
                {
                    _request = null;
                    Running = false;
                }
            })
            { IsBackground = true }.Start();
        }

        public static void StopSpeedTest()
        {
            Running = false;
            _request?.Abort();
        }
    }
}
