using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Rain.Conf;
using Rain.Data;
using RainUtils;
using Xunit;
using Utils = RainClassroom.Utils;

namespace RainClassroom.Tests
{
    [Collection("ServerHost")]
    public class UtilsTests : LocalServerTest
    {
        // Answers the next requests, one reply (status, body) each.
        private Task Serve(params (int status, string body)[] replies)
        {
            return Task.Run(() =>
            {
                foreach (var reply in replies)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                    {
                        requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + ctx.Request.ContentType + " " + reader.ReadToEnd());
                    }
                    byte[] body = Encoding.UTF8.GetBytes(reply.body);
                    ctx.Response.StatusCode = reply.status;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
        }

        [Fact]
        public void PostJSONSendsJsonToTheServerHostAndReturnsTheReply()
        {
            Task served = Serve((200, "{\"OK\":true}"));
            CallRet ret = Utils.PostJSON("/api/end_lesson", new { lesson_id = 5 }, 5000);
            Assert.True(served.Wait(5000));

            Assert.True(ret.OK);
            Assert.Equal(HttpStatusCode.OK, ret.StatusCode);
            Assert.Equal("{\"OK\":true}", ret.Response);
            Assert.StartsWith("POST /api/end_lesson application/json", requests[0]);
            Assert.EndsWith(" {\"lesson_id\":5}", requests[0]);
        }

        [Fact]
        public void GetJSONGoesToTheHostGiven()
        {
            string server = Rain.Conf.Config.SERVER_HOST;
            Rain.Conf.Config.SERVER_HOST = "http://127.0.0.1:1";
            Task served = Serve((200, "[]"));
            CallRet ret = Utils.GetJSON("/api/XTVideoInfo?id=3", 5000, 0, 0, server);
            Assert.True(served.Wait(5000));

            Assert.True(ret.OK);
            Assert.Equal("[]", ret.Response);
            Assert.StartsWith("GET /api/XTVideoInfo?id=3 ", requests[0]);
        }

        [Fact]
        public void AnErrorStatusFailsOnceAndLeavesTheReplyReadable()
        {
            Task served = Serve((400, "{\"msg\":\"bad\"}"));
            CallRet ret = Utils.PostJSON("/api/lesson/pc_check_permission", new { }, 5000);
            Assert.True(served.Wait(5000));

            Assert.False(ret.OK);
            Assert.Equal(HttpStatusCode.BadRequest, ret.StatusCode);
            WebException ex = Assert.IsType<WebException>(ret.Exception);
            using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
            {
                Assert.Equal("{\"msg\":\"bad\"}", reader.ReadToEnd());
            }
            Assert.Single(requests);
        }

        [Fact]
        public void AFailedCallIsTriedAgain()
        {
            Task served = Serve((500, ""), (200, "done"));
            CallRet ret = Utils.PostJSON("/api/x", new { }, 5000, 1, 10);
            Assert.True(served.Wait(5000));

            Assert.True(ret.OK);
            Assert.Null(ret.Exception);
            Assert.Equal("done", ret.Response);
            Assert.Equal(2, requests.Count);
        }

        [Fact]
        public void AnUnreachableServerGivesTheException()
        {
            Rain.Conf.Config.SERVER_HOST = "http://127.0.0.1:1";
            CallRet ret = Utils.PostJSON("/api/x", new { }, 5000);

            Assert.False(ret.OK);
            Assert.IsType<WebException>(ret.Exception);
        }

        [Fact]
        public void ReportCollectNowPostsTheReportAtOnce()
        {
            Task served = Serve((200, "{}"));
            Utils.ReportCollectNow("StartUp UI thread exception: boom", 3);
            Assert.True(served.Wait(5000));

            Assert.StartsWith("POST ", requests[0]);
            Assert.Contains("\"type\":3", requests[0]);
            Assert.Contains("\"content\":\"StartUp UI thread exception: boom\"", requests[0]);
        }

        [Theory]
        [InlineData("http://a.b/c/d.PNG?x=1.txt", true)]
        [InlineData("d.jpeg", true)]
        [InlineData("d.txt", false)]
        [InlineData("png", false)]
        [InlineData(null, false)]
        public void PicturesAreKnownByTheirExtension(string path, bool expected)
        {
            Assert.Equal(expected, Utils.ContainsPicExtension(path));
        }

        [Fact]
        public void TimeStempCountsMillisecondsSince1970()
        {
            Assert.Equal(1500L, Utils.GetTimeStemp(new DateTime(1970, 1, 1, 0, 0, 1, 500, DateTimeKind.Utc)));
        }

        [Fact]
        public void MachineInfoDescribesTheSystem()
        {
            Assert.False(string.IsNullOrEmpty(MachineInfo.GetOSCaption()));
            Assert.Contains("OSVersion=" + MachineInfo.GetOSVersion() + ";", MachineInfo.MachineInfoStr);
        }

        [Fact]
        public void ProcSetSizeIsTheWorkingSet()
        {
            Process self = ProcUtils.GetCurProc();
            long size = ProcUtils.GetProcSetSize(self, out string info);

            Assert.True(size > 0);
            Assert.Contains("(" + self.Id + ")", info);
            Assert.True(ProcUtils.HasProc(self.Id));
        }

        [Fact]
        public void KillProcessAsUserSparesTheProcessExcepted()
        {
            if (!File.Exists("/bin/sleep"))
            {
                return;
            }
            string name = "rcsleep" + new Random().Next(100000, 999999);
            string exe = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", exe, true);
            Process.Start("chmod", "+x " + exe).WaitForExit();
            Process kept = Process.Start(exe, "30");
            Process killed = Process.Start(exe, "30");
            try
            {
                ProcUtils.KillProcessAsUser(name + ".exe", kept.Id, true);

                Assert.True(killed.WaitForExit(5000));
                Assert.False(ProcUtils.HasProc(killed.Id));
                Assert.True(ProcUtils.HasProc(kept.Id));
            }
            finally
            {
                foreach (Process p in new[] { kept, killed })
                {
                    if (!p.HasExited)
                    {
                        p.Kill();
                    }
                }
                File.Delete(exe);
            }
        }
    }
}
