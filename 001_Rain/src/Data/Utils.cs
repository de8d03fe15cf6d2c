using Rain.Definations;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace Rain.Data
{
    public static class Utils
    {
        public static int BUFFERLENGTH = 8192;

        public static double RoundWithDecimalPlaces(double value, int decimals)
        {
            return Math.Round(value, decimals);
        }

        // Bytes received on a socket after the last message returned from it.
        private static Dictionary<Socket, List<byte>> _pending = new Dictionary<Socket, List<byte>>();

        /// <summary>
        /// Returns one message from the socket (UTF-8). With jsonMsg the bytes are cut after each
        /// whole JSON object, so objects sent back to back come out one per call and the rest is
        /// kept for the next call; otherwise whatever one receive brings is returned. Throws once
        /// the peer has closed the connection.
        /// </summary>
        public static string ReceiveData(Socket socket, bool jsonMsg, Action<string, LogLevel, string> log)
        {
            List<byte> pending;
            lock (_pending)
            {
                if (!_pending.TryGetValue(socket, out pending))
                {
                    _pending[socket] = pending = new List<byte>();
                }
            }

            byte[] buffer = new byte[BUFFERLENGTH];
            while (true)
            {
                if (jsonMsg)
                {
                    int end = JsonEnd(pending, log);
                    if (end > 0)
                    {
                        string msg = Encoding.UTF8.GetString(pending.GetRange(0, end).ToArray());
                        pending.RemoveRange(0, end);
                        return msg;
                    }
                }

                int count = socket.Receive(buffer);
                if (count == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                if (!jsonMsg)
                {
                    return Encoding.UTF8.GetString(buffer, 0, count);
                }
                pending.AddRange(new ArraySegment<byte>(buffer, 0, count));
            }
        }

        /// <summary>
        /// Drops what comes before the first '{' and returns the length of the object starting
        /// there (braces inside strings do not count), or -1 while it is incomplete.
        /// </summary>
        private static int JsonEnd(List<byte> data, Action<string, LogLevel, string> log)
        {
            int start = data.IndexOf((byte)'{');
            int skip = start < 0 ? data.Count : start;
            if (skip > 0)
            {
                string dropped = Encoding.UTF8.GetString(data.GetRange(0, skip).ToArray());
                if (dropped.Trim().Length > 0)
                {
                    log?.Invoke("Skip data outside of a message: " + dropped, LogLevel.DEBUG, null);
                }
                data.RemoveRange(0, skip);
            }

            int depth = 0;
            bool inString = false, escaped = false;
            for (int i = 0; i < data.Count; i++)
            {
                byte b = data[i];
                if (inString)
                {
                    if (escaped) escaped = false;
                    else if (b == '\\') escaped = true;
                    else if (b == '"') inString = false;
                }
                else if (b == '"') inString = true;
                else if (b == '{') depth++;
                else if (b == '}' && --depth == 0) return i + 1;
            }
            return -1;
        }

        /// <summary>
        /// Forgets what ReceiveData keeps for the socket; called when its connection is closed.
        /// </summary>
        public static void DropPendingData(Socket socket)
        {
            lock (_pending)
            {
                _pending.Remove(socket);
            }
        }
    }
}
