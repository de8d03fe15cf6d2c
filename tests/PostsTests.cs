/*
 * The tests run PostManager and SubjQuesManager against a listener task that answers a set number
 * of requests, wraps each reply in a Status 200 envelope and records "path body" for the asserts.
 * PostManager reports a requested post through PostAdded, which sets the done event. It is
 * expected to load further pages only when DataShow is set. The reply functions choose a page by
 * reading the request body, so one task can serve several pages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rain;
using Xunit;

namespace RainClassroom.Tests
{
    /// <summary>
    /// Post paging, the post word cloud's counts and the subjective replies against a local
    /// stand-in of the classroom server.
    /// </summary>
    [Collection("ServerHost")]
    public class PostsTests : LocalServerTest
    {
        private readonly RainUser user = new RainUser { UserID = 7, Auth = "tok" };

        // Answers count requests with the reply for "path body".
        private Task Serve(int count, Func<string, string> reply)
        {
            return Task.Run(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    string request;
                    using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                    {
                        request = ctx.Request.Url.AbsolutePath + " " + reader.ReadToEnd();
                    }
                    // The listener task and the test thread both use requests, so each add is made
                    // under its lock.
                    lock (requests)
                    {
                        requests.Add(request);
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes("{\"Status\":200,\"Data\":" + reply(request) + "}");
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            });
        }

        private static string Page(int pages, params int[] ids)
        {
            // For example, Page(2, 5, 4) gives num_pages 2 and a posts_list with IDs 5 and 4.
            return "{\"num_pages\":" + pages + ",\"HasText\":true,\"posts_list\":[" + string.Join(",", ids.Select(id => "{\"ID\":" + id + "}")) + "]}";
        }

        private PostManager Manager(out List<int> added, out ManualResetEventSlim done)
        {
            // The 5 passed to the constructor is sent as lesson_id.
            PostManager pm = new PostManager(5) { User = user, DataShow = true };
            List<int> list = added = new List<int>();
            ManualResetEventSlim ev = done = new ManualResetEventSlim();
            pm.PostAdded += id => { list.Add(id); ev.Set(); };
            return pm;
        }

        [Fact]
        public void PagesLoadInOrderAndThePostAskedForIsReportedOnceListed()
        {
            PostManager pm = Manager(out List<int> added, out ManualResetEventSlim done);
            bool hasText = false;
            pm.HasAnyTextChanged += v => hasText = v;
            // Page 1 holds posts 5 and 4 and page 2 holds post 3, so post 3 is reported only after
            // the second page arrives, at list index 2.
            Task served = Serve(2, r => r.Contains("\"page\":1") ? Page(2, 5, 4) : Page(2, 3));
            pm.GetPostList(3);
            Assert.True(done.Wait(5000));
            Assert.True(served.Wait(5000));

            Assert.Equal(new[] { 3 }, added);
            Assert.Equal(new[] { 5, 4, 3 }, pm.PostList.Select(p => p.ID));
            Assert.Equal(2, pm.GetSelectedIndex(3));
            Assert.True(hasText);
            Assert.StartsWith("/api/post/page-list ", requests[0]);
            Assert.Contains("\"user_id\":7", requests[0]);
            Assert.Contains("\"lesson_id\":5", requests[0]);
        }

        [Fact]
        public void ReloadingPutsNewPostsInPlaceWithoutDuplicates()
        {
            PostManager pm = Manager(out List<int> added, out ManualResetEventSlim done);
            Task served = Serve(1, r => Page(1, 4, 2));
            pm.GetPostList(4);
            Assert.True(done.Wait(5000));
            done.Reset();
            // The second load returns 5, 4, 3, 2, 1 over the earlier 4 and 2. Posts 5, 3 and 1
            // must be inserted in place, and 4 and 2 must not be repeated.
            served = Serve(1, r => Page(1, 5, 4, 3, 2, 1));
            pm.GetPostList(9);
            Assert.True(done.Wait(5000));

            Assert.Equal(new[] { 5, 4, 3, 2, 1 }, pm.PostList.Select(p => p.ID));
            // A post that is not found is still reported, when the pages are done.
            Assert.Equal(new[] { 4, 9 }, added);
        }

        [Fact]
        public void AHiddenListStopsAfterTheFirstPage()
        {
            PostManager pm = Manager(out List<int> added, out ManualResetEventSlim done);
            pm.DataShow = false;
            // The reply says num_pages is 3, yet with DataShow off only one request is made.
            Task served = Serve(1, r => Page(3, 6));
            pm.GetPostList(1);
            Assert.True(done.Wait(5000));

            Assert.Single(requests);
            Assert.Equal(new[] { 6 }, pm.PostList.Select(p => p.ID));
        }

        [Fact]
        public void WordCountsComeWithTheWordCloud()
        {
            PostManager pm = new PostManager(5) { User = user };
            Task served = Serve(1, r => "{\"wordle_list\":[{\"word\":\"rain\",\"num\":4},{\"word\":\"sun\",\"num\":1}]}");
            // GetPostWordle is expected to return only after its reply, since requests[0] is read
            // without waiting for the listener task.
            var words = pm.GetPostWordle();

            Assert.StartsWith("/api/post/wordle ", requests[0]);
            Assert.Equal(new[] { "rain", "sun" }, words.Select(w => w.Text));
            Assert.Equal(4, pm.GetWorldeCount("rain"));
            // A word that is not in the cloud counts 0.
            Assert.Equal(0, pm.GetWorldeCount("snow"));
        }

        [Fact]
        public void RepliesAreAddedOnceAndARefreshStartsOver()
        {
            SubjQuesManager sqm = new SubjQuesManager(5, 8) { User = user };
            // Only three requests are answered: the two loads and the refresh. Looking up a reply
            // and marking it as sent are therefore expected to make no request.
            Task served = Serve(3, r => "{\"num_pages\":1,\"ShowProfile\":true,\"replies_list\":[{\"ID\":1},{\"ID\":2}]}");
            sqm.GetReplyList(false);
            // Both loads return IDs 1 and 2, and the second load adds neither of them again.
            sqm.GetReplyList(false);
            Assert.Equal(new[] { 1, 2 }, sqm.ReplyList.Select(r => r.ID));
            Assert.True(sqm.ShowProfile);
            Assert.Contains("\"problem_id\":8", requests[0]);

            sqm.GetReplyInfo(2, false);
            Assert.Same(sqm.ReplyList[1], sqm.ReplyItem);
            sqm.SubjReplySend(2, true);
            Assert.True(sqm.ReplyList[1].IsSend);
            Assert.Equal(2, requests.Count);

            sqm.GetReplyList(true);
            // The refreshed entry for reply 2 carries no IsSend mark, so the mark set above was
            // held only in the old entry.
            Assert.False(sqm.ReplyList[1].IsSend);
            Assert.True(served.Wait(5000));
        }
    }
}
