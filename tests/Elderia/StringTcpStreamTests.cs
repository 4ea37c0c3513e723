/*
 * Feeds a StringTcpStream raw bytes over a loopback TCP pair and checks the events it raises. It
 * must raise whole lines with their endings removed, however the bytes were split, and then one
 * notice that the far end closed. Events are collected into a BlockingCollection from the stream's
 * handler and taken with a ten-second wait, so the test fails rather than hangs. Commands go out
 * through the same stream to the other socket.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ELDERIA;
using Xunit;

namespace Nornevik.Tests.Elderia
{
    public class StringTcpStreamTests
    {
        [Fact]
        public void LinesArriveWholeThenTheCloseIsReported()
        {
            // With port 0 the system picks a free port, and the listener is stopped once it has
            // produced the accepted socket.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var managementSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            managementSocket.Connect((IPEndPoint)listener.LocalEndpoint);
            Socket openVpnSide = listener.AcceptSocket();
            listener.Stop();

            var messages = new BlockingCollection<StringTcpStreamEventArgs>();
            var stream = new StringTcpStream(managementSocket, true);
            // The handler is attached before BeginRead, so no event from the first read can be
            // missed.
            stream.Message += (sender, e) => messages.Add(e);
            stream.BeginRead();

            // Line ends split across writes, "\r\n" and "\n" alike, as OpenVPN's management
            // interface sends them.
            openVpnSide.Send(Encoding.UTF8.GetBytes(">INFO:OpenVPN Management Interface\r\n>HOLD:Waiting for hold rel"));
            // This send ends with a lone \r and the next one brings its \n, so the reader has to
            // carry a split \r\n across reads; an extra empty line would make the close check
            // below fail.
            openVpnSide.Send(Encoding.UTF8.GetBytes("ease\nSUCCESS: ok\r"));
            openVpnSide.Send(Encoding.UTF8.GetBytes("\n"));

            byte[] command = Encoding.ASCII.GetBytes("hold release\n");
            stream.Write(command, 0, command.Length);
            var received = new byte[64];
            // Receive returns the byte count, so only the bytes actually read are decoded, and the
            // whole 13-byte command is expected in one Receive.
            Assert.Equal("hold release\n", Encoding.ASCII.GetString(received, 0, openVpnSide.Receive(received)));

            // The close is sent only after all three lines, and the assertion after the loop
            // expects it to be the fourth event.
            openVpnSide.Shutdown(SocketShutdown.Both);
            openVpnSide.Close();

            foreach (string expected in new[] { ">INFO:OpenVPN Management Interface", ">HOLD:Waiting for hold release", "SUCCESS: ok" })
            {
                StringTcpStreamEventArgs e = Next(messages);
                Assert.Equal(StringTcpStreamMessageType.STRING_RECEIVED, e.messageType);
                Assert.Equal(expected, e.newString);
            }

            Assert.Equal(StringTcpStreamMessageType.REMOTE_HOST_GRACEFULLY_CLOSED_CONNECTION, Next(messages).messageType);
            stream.Close();
        }

        static StringTcpStreamEventArgs Next(BlockingCollection<StringTcpStreamEventArgs> messages)
        {
            StringTcpStreamEventArgs e;
            // A missed event fails here with "no message" after ten seconds instead of blocking
            // the test.
            Assert.True(messages.TryTake(out e, TimeSpan.FromSeconds(10)), "no message");
            return e;
        }
    }
}
