using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace ELDERIA
{
    /// <summary>
    /// Reads a connected socket line by line and raises Message for each line without its line
    /// end ("\n" or "\r\n"), on a pool thread. When the other side closes, or the read fails, it
    /// raises REMOTE_HOST_GRACEFULLY_CLOSED_CONNECTION once; after Close it raises nothing more.
    /// </summary>
    public class StringTcpStream
    {
        private readonly NetworkStream _stream;
        private readonly byte[] _buffer = new byte[4096];
        private readonly char[] _chars = new char[4096];
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
        private readonly StringBuilder _line = new StringBuilder();
        private volatile bool _isClosed;

        /// <summary>
        /// ownsSocket: Close closes the socket too.
        /// </summary>
        public StringTcpStream(Socket socket, bool ownsSocket)
        {
            _stream = new NetworkStream(socket, ownsSocket);
        }

        public event EventHandler<StringTcpStreamEventArgs> Message;

        /// <summary>
        /// Starts the reading loop. A stream that can't be read raises READ_NOT_ALLOWED instead.
        /// </summary>
        public async void BeginRead()
        {
            if (!_stream.CanRead)
            {
                OnMessage(new StringTcpStreamEventArgs(StringTcpStreamMessageType.READ_NOT_ALLOWED, null));
                return;
            }

            try
            {
                int count;
                while ((count = await _stream.ReadAsync(_buffer, 0, _buffer.Length)) > 0)
                {
                    LinesRaise(_decoder.GetChars(_buffer, 0, count, _chars, 0));
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }

            OnMessage(new StringTcpStreamEventArgs(StringTcpStreamMessageType.REMOTE_HOST_GRACEFULLY_CLOSED_CONNECTION, null));
        }

        public void Write(byte[] buffer, int offset, int size)
        {
            _stream.Write(buffer, offset, size);
        }

        public void Close()
        {
            _isClosed = true;
            _stream.Close();
        }

        private void LinesRaise(int charCount)
        {
            for (int i = 0; i < charCount; i++)
            {
                char c = _chars[i];
                if (c == '\n')
                {
                    OnMessage(new StringTcpStreamEventArgs(StringTcpStreamMessageType.STRING_RECEIVED, _line.ToString().TrimEnd('\r')));
                    _line.Clear();
                }
                else
                {
                    _line.Append(c);
                }
            }
        }

        protected virtual void OnMessage(StringTcpStreamEventArgs e)
        {
            if (Message != null && !_isClosed)
            {
                Message(this, e);
            }
        }
    }

    public class StringTcpStreamEventArgs : EventArgs
    {
        public readonly StringTcpStreamMessageType messageType;
        public readonly string newString;

        public StringTcpStreamEventArgs(StringTcpStreamMessageType messageType, string newString)
        {
            this.messageType = messageType;
            this.newString = newString;
        }
    }
}
