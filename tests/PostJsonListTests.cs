/*
 * The test holds the lock on PostJsonList's private outgoing list, which it reaches by reflection.
 * This keeps the sender blocked after it has sent the first message and is waiting for the list
 * again. The second message is added inside that window and must still be sent.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using RainClassroom.Pot;
using Xunit;

namespace RainClassroom.Tests
{
    [Collection("ServerHost")]
    public class PostJsonListTests : LocalServerTest
    {
        [Fact]
        public void AMessageAddedWhileTheSenderWaitsForTheListIsStillSent()
        {
            var paths = new BlockingCollection<string>();
            Task.Run(() =>
            {
                while (true)
                {
                    var ctx = listener.GetContext();
                    paths.Add(ctx.Request.Url.AbsolutePath);
                    ctx.Response.Close();
                }
            });
            using (var list = new PostJsonList())
            {
                object outList = typeof(PostJsonList).GetField("_msgOutList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
                FieldInfo seek = typeof(PostJsonList).GetField("_sendSeek", BindingFlags.NonPublic | BindingFlags.Instance);
                lock (outList)
                {
                    list.SendAdd("/first", new { });
                    Assert.True(paths.TryTake(out string first, 5000));
                    Assert.Equal("/first", first);
                    // A _sendSeek above 0 shows that the first message has been passed on. The
                    // sleep gives the sender time to block on the held lock.
                    SpinWait.SpinUntil(() => (int)seek.GetValue(list) > 0, 5000);
                    Thread.Sleep(100);
                    list.SendAdd("/second", new { });
                }
                Assert.True(paths.TryTake(out string second, 5000));
                Assert.Equal("/second", second);
            }
        }
    }
}
