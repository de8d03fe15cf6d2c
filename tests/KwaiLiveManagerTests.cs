/*
 * The tests drive KwaiLiveManager through a subclass whose backend hooks return fixed data or
 * record what they were given, so only the agent link is real. Every error the manager raises
 * through ErrorOccurred is queued and read with a 5-second limit. Status is polled because it can
 * reach Living after PrepareLive's task has completed. The constructor's callback yields the
 * agent's port, and the permission test counts calls to it to show that it is never reached when
 * the backend refuses.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using fenrelin.live.agent;
using RainClassroom.Live;
using Xunit;
using LiveStatus = RainClassroom.Live.LiveStatus;

namespace RainClassroom.Tests
{
    /// <summary>
    /// The live manager against the stand-in agent over loopback; the classroom server's part is
    /// answered here instead of over HTTP.
    /// </summary>
    public class KwaiLiveManagerTests
    {
        class Manager : KwaiLiveManager
        {
            /// <summary>
            /// Token and PrepareError are set per test. An empty token is expected to be refused by
            /// the agent, and a PrepareError that is set is thrown from PrepareBackend in place of
            /// an answer.
            /// </summary>
            public string Token = "token";
            public Exception PrepareError;
            public string StartedStream;
            public int Stopped;
            public readonly BlockingCollectionOf<(ErrorType, Exception)> Errors = new BlockingCollectionOf<(ErrorType, Exception)>();

            public Manager(Func<int> startAgent) : base(startAgent)
            {
                // Subscribing in the constructor catches errors raised during the very first
                // PrepareLive.
                ErrorOccurred += (e, ex) => Errors.Add((e, ex));
            }

            protected override Task<(CSSetContext, CSStartLive)> PrepareBackend(LiveType type)
            {
                if (PrepareError != null) throw PrepareError;
                // The tests later expect StartBackend to receive this BizId as the stream name.
                return Task.FromResult((new CSSetContext { AppId = "app", BizId = "P/42-1/0", UserId = 7, AppToken = Token, StreamType = type.ExternalRepresentation() }, new CSStartLive { Extra1 = "1.0-P" }));
            }

            protected override Task StartBackend(string streamName, LiveType type)
            {
                StartedStream = streamName;
                return Task.CompletedTask;
            }

            protected override Task StopBackend()
            {
                Stopped++;
                return Task.CompletedTask;
            }
        }

        class BlockingCollectionOf<T> : System.Collections.Concurrent.BlockingCollection<T>
        {
            public T Next()
            {
                // The 5-second wait turns a missing report into a test failure instead of a hang.
                Assert.True(TryTake(out T item, 5000), "nothing reported");
                return item;
            }
        }

        static void WaitFor(Func<bool> condition)
        {
            // This polls up to 250 times, 20 ms apart, which is about 5 seconds. The final Assert
            // checks the condition once more, so a timeout fails the test.
            for (int i = 0; i < 250 && !condition(); i++) Thread.Sleep(20);
            Assert.True(condition());
        }

        static async Task<Manager> Living(FenrelinAgent agent)
        {
            var manager = new Manager(() => agent.Port);
            await manager.PrepareLive(LiveType.Video);
            WaitFor(() => manager.Status == LiveStatus.Living);
            return manager;
        }

        [Fact]
        public async Task PrepareStartsTheLiveThroughTheAgent()
        {
            using (var agent = new FenrelinAgent())
            {
                var manager = await Living(agent);
                Assert.Equal("P/42-1/0", manager.StartedStream);
                Assert.Empty(manager.Errors);
            }
        }

        [Fact]
        public async Task SwitchMutedFollowsTheAgent()
        {
            using (var agent = new FenrelinAgent())
            {
                var manager = await Living(agent);
                await manager.SwitchMuted(true);
                Assert.True(manager.AllMuted);
                await manager.SwitchMuted(false);
                Assert.False(manager.AllMuted);
            }
        }

        [Fact]
        public async Task StopPushEndsAgentAndServerSession()
        {
            using (var agent = new FenrelinAgent())
            {
                var manager = await Living(agent);
                await manager.StopPush();
                Assert.Equal(LiveStatus.None, manager.Status);
                Assert.Equal(1, manager.Stopped);
                Assert.Empty(manager.Errors);
            }
        }

        [Fact]
        public async Task DroppedLinkWhileLivingIsReported()
        {
            using (var agent = new FenrelinAgent())
            {
                var manager = await Living(agent);
                // Disposing the agent closes its side of the link while the manager is Living.
                agent.Dispose();
                var (error, ex) = manager.Errors.Next();
                Assert.Equal(ErrorType.LiveBroken_KwaiKeptCrashing, error);
                Assert.IsType<FenrelinIPCException>(ex);
                Assert.Equal(LiveStatus.None, manager.Status);
            }
        }

        [Fact]
        public async Task UnreachableAgentFailsThePreparation()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The port is released before use, so nothing listens there and connecting to the
            // agent fails.
            listener.Stop();
            var manager = new Manager(() => port);
            await manager.PrepareLive(LiveType.Audio);
            var (error, ex) = manager.Errors.Next();
            Assert.Equal(ErrorType.PrepareFailed_Kwai, error);
            Assert.IsType<FenrelinIPCException>(ex);
            Assert.Equal(LiveStatus.None, manager.Status);
        }

        [Fact]
        public async Task RefusedTokenFailsThePreparationOnce()
        {
            using (var agent = new FenrelinAgent())
            {
                var manager = new Manager(() => agent.Port) { Token = "" };
                await manager.PrepareLive(LiveType.Video);
                Assert.Equal(ErrorType.PrepareFailed_Kwai, manager.Errors.Next().Item1);
                Assert.Equal(LiveStatus.None, manager.Status);
                // The refusal must not be reported a second time within 200 ms.
                Assert.False(manager.Errors.TryTake(out _, 200));
            }
        }

        [Fact]
        public async Task RefusedPermissionIsThrownAndNothingStarts()
        {
            int started = 0;
            // The port callback counts its calls. The permission refusal must leave PrepareLive as
            // an exception before the agent is ever started.
            var manager = new Manager(() => { started++; return 1; }) { PrepareError = new LiveClientNoPermissionException("no") };
            await Assert.ThrowsAsync<LiveClientNoPermissionException>(() => manager.PrepareLive(LiveType.Video));
            Assert.Equal(LiveStatus.None, manager.Status);
            Assert.Equal(0, started);
        }

        [Fact]
        public async Task ServerFailureDuringPreparationIsABackendError()
        {
            // Any other LiveClientException from the backend must be reported through
            // ErrorOccurred, not thrown, since the await above has no exception check.
            var manager = new Manager(() => 1) { PrepareError = new LiveClientException("500") };
            await manager.PrepareLive(LiveType.Video);
            Assert.Equal(ErrorType.PrepareFailed_Backend, manager.Errors.Next().Item1);
        }
    }
}
