/*
 * Two socket paths are exercised over loopback. Rain.Data.Utils.ReceiveData cuts a TCP byte stream
 * into one JSON object per call, however the bytes fall across writes. AppServer.SendWait sends a
 * request to an add-in connection and returns only the message that carries the same msgid, while
 * other incoming messages go to the dispatch callback. The second test finds the server's port by
 * reading addinport.config under the temp folder after Initialize.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace RainClassroom.Tests
{
    public class AppServerTests
    {
        static void Pair(out Socket client, out Socket server)
        {
            // Port 0 lets the system pick a free port. The listener is stopped after one accept
            // because only the accepted socket is used, and stopping the listener leaves that
            // connection open.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            server = listener.AcceptSocket();
            listener.Stop();
        }

        [Fact]
        public void ReceiveDataReturnsOneJsonObjectPerCall()
        {
            Pair(out Socket client, out Socket server);
            using (client)
            using (server)
            {
                // Two objects in one write, braces inside a string, then one object split inside a
                // multi-byte character.
                client.Send(Encoding.UTF8.GetBytes("{\"a\":{\"b\":\"}{\\\"\"}}\r\n{\"c\":1}{\"d\":\"课"));
                Assert.Equal("{\"a\":{\"b\":\"}{\\\"\"}}", Rain.Data.Utils.ReceiveData(server, true, null));
                // The CRLF after the first object is not part of this result, so whitespace
                // between objects is skipped.
                Assert.Equal("{\"c\":1}", Rain.Data.Utils.ReceiveData(server, true, null));
                client.Send(Encoding.UTF8.GetBytes("堂\"}"));
                // This call has to wait for the later write and join both pieces into one object.
                Assert.Equal("{\"d\":\"课堂\"}", Rain.Data.Utils.ReceiveData(server, true, null));

                client.Shutdown(SocketShutdown.Send);
                // Once the peer has shut down its sending side, a read throws instead of returning
                // an empty result.
                Assert.Throws<SocketException>(() => Rain.Data.Utils.ReceiveData(server, true, null));
                Rain.Data.Utils.DropPendingData(server);
            }
        }

        [Fact]
        public void SendWaitReturnsTheReplyWithItsMsgIdAndDispatchesTheRest()
        {
            var dispatched = new BlockingCollection<string>();
            var appServer = new AppServer((text, level, file) => { }, (endPoint, msg) => dispatched.Add(msg));
            Assert.True(appServer.Initialize());
            string portFile = Path.Combine(Path.GetTempPath(), "RainClassroom", "addinport.config");
            using (var addin = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                addin.Connect(IPAddress.Loopback, int.Parse(File.ReadAllText(portFile)));
                // SendWait addresses the connection by this string, which is the add-in's local
                // endpoint as the server sees its peer.
                string endPoint = addin.LocalEndPoint.ToString();
                addin.Send(Encoding.UTF8.GetBytes("{\"action\":\"hello\"}"));
                // Waiting until the hello is dispatched shows that the server has accepted this
                // connection and is reading it before SendWait targets it.
                Assert.True(dispatched.TryTake(out _, 5000));
                // The add-in answers the request with its msgid, after an unrelated message.
                Task.Run(() =>
                {
                    string id = (string)Newtonsoft.Json.Linq.JObject.Parse(Rain.Data.Utils.ReceiveData(addin, true, null))["msgid"];
                    // The message with msgid 999 arrives first; it must be dispatched and not
                    // taken as the reply.
                    addin.Send(Encoding.UTF8.GetBytes("{\"action\":\"blackpage\",\"msgid\":999}{\"msgid\":" + id + ",\"aWidth\":800}"));
                });

                int msgID = AppServer.NewMsgID();
                string reply = appServer.SendWait(msgID, endPoint, new { action = "resetwndarea", msgid = msgID }, 5000);

                Assert.Equal("{\"msgid\":" + msgID + ",\"aWidth\":800}", reply);
                Assert.True(dispatched.TryTake(out string other, 5000));
                Assert.Contains("blackpage", other);
                // An endpoint with no open connection gives null.
                Assert.Null(appServer.SendWait(AppServer.NewMsgID(), "127.0.0.1:1", new { }, 100));
            }
            appServer.CloseServer();
        }
    }
}
