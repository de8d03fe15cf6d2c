/*
 * Each test starts Serve, which takes one request from the shared local listener on a worker task,
 * records the request's path and body, and answers with the given status and body. The test then
 * calls RainUser.PM and waits for that task. The class is in the ServerHost collection, so xUnit
 * never runs it in parallel with the other classes that use the same listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Rain;
using Rain.Conf;
using Xunit;

namespace RainClassroom.Tests
{
    /// <summary>
    /// The teacher's quiz directory (RainUser.PM) against a local stand-in of the classroom server.
    /// </summary>
    [Collection("ServerHost")]
    public class PaperQuizManagerTests : LocalServerTest
    {
        private readonly RainUser user = new RainUser { UserID = 7, Auth = "tok" };

        private Task Serve(int status, string body)
        {
            return Task.Run(() =>
            {
                HttpListenerContext ctx = listener.GetContext();
                using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                {
                    requests.Add(ctx.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            });
        }

        /// <summary>
        /// The directory holds one folder, one paper, and a quiz already sent from that paper (the
        /// same Paper_id 11, with Quiz_id 90), in that order.
        /// </summary>
        private const string Directory = "{\"Status\":200,\"Data\":[" +
            "{\"Direct_id\":3,\"Title\":\"Unit 1\",\"IsFolder\":true}," +
            "{\"Direct_id\":0,\"Paper_id\":11,\"Title\":\"Test A\",\"IsPaper\":true}," +
            "{\"Direct_id\":0,\"Paper_id\":11,\"Quiz_id\":90,\"Title\":\"Test A\",\"PublishTime\":\"2024-03-01 08:30:00\"}]}";

        [Fact]
        public void TheRootOfTheDirectoryComesFromTheServer()
        {
            Task served = Serve(200, Directory);
            user.PM.GetPaperQuizDirectory();
            Assert.True(served.Wait(5000));

            Assert.StartsWith("/api/quiz/paper_directory_pc ", requests[0]);
            Assert.Contains("\"user_id\":7", requests[0]);
            Assert.Contains("\"direct_id\":0", requests[0]);
            Assert.Equal(3, user.PM.PathList.Count);
            Assert.True(user.PM.PathList[0].IsFolder);
            // The publish-time string is read with the same clock values and no zone shift.
            Assert.Equal(new DateTime(2024, 3, 1, 8, 30, 0), user.PM.PathList[2].LocalPublishTime);
        }

        [Fact]
        public void AFailedRequestLeavesTheFolderEmpty()
        {
            Task served = Serve(200, Directory);
            user.PM.UpdatePaperQuizDirectory(3);
            Assert.True(served.Wait(5000));
            // The second request gets a 500 with an empty body, and the list the folder had from
            // the first request must then be emptied, not kept.
            served = Serve(500, "");
            user.PM.UpdatePaperQuizDirectory(3);
            Assert.True(served.Wait(5000));

            Assert.Contains("\"direct_id\":3", requests[1]);
            Assert.Empty(user.PM.PaperQuizList);
        }

        [Fact]
        public void ASentQuizIsListedOnceBeforeItsPaperAndCanBeCollected()
        {
            Task served = Serve(200, Directory);
            user.PM.GetPaperQuizDirectory();
            Assert.True(served.Wait(5000));

            var quiz = new QuizNew { Quiz_id = 91, Paper_id = 11, Title = "Test A", PublishTime = "2024-03-01 09:00:00" };
            user.PM.QuizSended(quiz);
            // Sending the same quiz twice adds it once, giving four entries and not five.
            user.PM.QuizSended(quiz);
            user.PM.QuizCollected(91);

            Assert.Equal(4, user.PM.PathList.Count);
            // The new quiz goes in at index 1, after the folder and before its paper, which moves
            // to index 2. Quiz 90, now at index 3, stays uncollected, because QuizCollected(91)
            // marks only the new quiz.
            PaperQuizInfo added = user.PM.PathList[1];
            Assert.Equal(91, added.Quiz_id);
            Assert.False(added.IsPaper);
            Assert.True(added.IsCollected);
            Assert.Equal(new DateTime(2024, 3, 1, 9, 0, 0), added.LocalPublishTime);
            Assert.True(user.PM.PathList[2].IsPaper);
            Assert.False(user.PM.PathList[3].IsCollected);
        }
    }
}
