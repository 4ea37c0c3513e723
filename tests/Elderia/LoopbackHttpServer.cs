/*
 * Accepts TCP connections on a free loopback port and serves each one on its own task. It reads
 * the head up to the blank line, reads as many more bytes as Content-Length names, and queues the
 * whole request text. It then writes a fixed 200 response and closes the connection. Tests Take
 * from Requests to wait for a request to arrive. Dispose stops the listener, which ends the accept
 * loop.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Nornevik.Tests.Elderia
{
    /// <summary>
    /// A minimal HTTP/1.1 server on 127.0.0.1 that records each request (head and body) and answers
    /// 200 with the given body, or never answers when Silent is set.
    /// </summary>
    sealed class LoopbackHttpServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, which is read back through Port.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly byte[] _responseBody;

        public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();
        public bool Silent;

        public LoopbackHttpServer(byte[] responseBody)
        {
            _responseBody = responseBody;
            _listener.Start();
            // The listener is started before the accept loop, and the loop's task is not awaited.
            Task.Run(AcceptLoop);
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public string Url(string path)
        {
            return string.Format("http://127.0.0.1:{0}{1}", Port, path);
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    // AcceptTcpClientAsync throws once Dispose stops the listener, and returning
                    // here ends the loop.
                    return;
                }

                // Each connection is served separately, so a Silent one does not block the next
                // accept.
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                var received = new StringBuilder();
                var buffer = new byte[8192];
                int headEnd;
                // The text received so far is searched again after each read, so a head split over
                // several reads is still found. A connection that closes before the blank line is
                // dropped without being recorded.
                while ((headEnd = received.ToString().IndexOf("\r\n\r\n", StringComparison.Ordinal)) < 0)
                {
                    int count = await stream.ReadAsync(buffer, 0, buffer.Length);
                    if (count == 0)
                        return;
                    // ASCII decoding gives one char per byte, so the character lengths checked
                    // below match byte counts.
                    received.Append(Encoding.ASCII.GetString(buffer, 0, count));
                }

                string head = received.ToString(0, headEnd);
                int contentLength = 0;
                foreach (string line in head.Split("\r\n"))
                {
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        contentLength = int.Parse(line.Substring(15).Trim());
                }

                // For example, headEnd 100 and Content-Length 13 need 117 characters, since the 4
                // count the blank line. Reading stops early if the peer closes.
                while (received.Length < headEnd + 4 + contentLength)
                {
                    int count = await stream.ReadAsync(buffer, 0, buffer.Length);
                    if (count == 0)
                        break;
                    received.Append(Encoding.ASCII.GetString(buffer, 0, count));
                }

                Requests.Add(received.ToString());

                if (Silent)
                {
                    // Holds the connection open for 30 seconds with no reply, then closes it.
                    await Task.Delay(TimeSpan.FromSeconds(30));
                    return;
                }

                byte[] header = Encoding.ASCII.GetBytes(string.Format(
                    "HTTP/1.1 200 OK\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", _responseBody.Length));
                await stream.WriteAsync(header, 0, header.Length);
                await stream.WriteAsync(_responseBody, 0, _responseBody.Length);
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
