/*
 * Checks Utils.PostJSON and Utils.ReportCollectNow against a local HttpListener that answers with
 * scripted replies, and also checks Utils.ContainsPicExtension. Each test starts Serve before
 * making the call, then waits on the serving task to be sure every scripted reply was used. Every
 * request is logged as method, path and query, content type and body, so the tests can check what
 * was actually sent.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Rain.Data;
using Xunit;
using Utils = RainClassroom.Utils;

namespace RainClassroom.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one at a time, which matters here because these tests
    /// share the listener and the static server host setting.
    /// </summary>
    [Collection("ServerHost")]
    public class UtilsTests : LocalServerTest
    {
        // Answers the next requests, one reply (status, body) each.
        private Task Serve(params (int status, string body)[] replies)
        {
            // Runs on a worker thread because GetContext blocks until a request arrives. Replies
            // are used in order, one per request, and the task ends after the last one.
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
                    // Closing the response completes it, so the client's call can return.
                    ctx.Response.Close();
                }
            });
        }

        [Fact]
        public void PostJSONSendsJsonToTheServerHostAndReturnsTheReply()
        {
            Task served = Serve((200, "{\"OK\":true}"));
            // Only a path is given, yet the request reaches the local listener, so PostJSON
            // prefixes the configured server host.
            CallRet ret = Utils.PostJSON("/api/end_lesson", new { lesson_id = 5 }, 5000);
            Assert.True(served.Wait(5000));

            Assert.True(ret.OK);
            Assert.Equal(HttpStatusCode.OK, ret.StatusCode);
            Assert.Equal("{\"OK\":true}", ret.Response);
            Assert.StartsWith("POST /api/end_lesson application/json", requests[0]);
            // The anonymous object is sent as compact JSON, with its property name kept as
            // written.
            Assert.EndsWith(" {\"lesson_id\":5}", requests[0]);
        }

        [Fact]
        public void AnErrorStatusFailsOnceAndLeavesTheReplyReadable()
        {
            Task served = Serve((400, "{\"msg\":\"bad\"}"));
            CallRet ret = Utils.PostJSON("/api/lesson/pc_check_permission", new { }, 5000);
            Assert.True(served.Wait(5000));

            Assert.False(ret.OK);
            Assert.Equal(HttpStatusCode.BadRequest, ret.StatusCode);
            // The error comes back as a WebException whose response body is still readable. The
            // single logged request shows the 400 was not retried by default.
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
            // With the two extra arguments, the 500 reply leads to one more request. That
            // request's success leaves no exception on the result.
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
            // Nothing answers on loopback port 1, so the connection fails and the exception is
            // returned on the result, not thrown.
            Rain.Conf.Config.SERVER_HOST = "http://127.0.0.1:1";
            CallRet ret = Utils.PostJSON("/api/x", new { }, 5000);

            Assert.False(ret.OK);
            Assert.IsType<WebException>(ret.Exception);
        }

        [Fact]
        public void ReportCollectNowPostsTheReportAtOnce()
        {
            Task served = Serve((200, "{}"));
            // The report goes out as a POST whose JSON body holds the type number and the message
            // text as content.
            Utils.ReportCollectNow("StartUp UI thread exception: boom", 3);
            Assert.True(served.Wait(5000));

            Assert.StartsWith("POST ", requests[0]);
            Assert.Contains("\"type\":3", requests[0]);
            Assert.Contains("\"content\":\"StartUp UI thread exception: boom\"", requests[0]);
        }

        /// <summary>
        /// Only the path's extension counts. A query after ? is ignored and case doesn't matter,
        /// while a bare word with no dot, or null, is not a picture.
        /// </summary>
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
    }
}
