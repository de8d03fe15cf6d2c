using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace RainClassroom.Tests
{
    /// <summary>
    /// A local stand-in of the classroom server on a free loopback port, with Config.SERVER_HOST
    /// pointed at it. Test classes deriving from it share the "ServerHost" collection.
    /// </summary>
    public abstract class LocalServerTest : IDisposable
    {
        protected readonly HttpListener listener = new HttpListener();
        protected readonly string host;
        protected readonly List<string> requests = new List<string>();

        protected LocalServerTest()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            host = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(host + "/");
            listener.Start();
            Rain.Conf.Config.SERVER_HOST = host;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
