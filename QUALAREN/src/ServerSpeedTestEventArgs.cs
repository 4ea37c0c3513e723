/*
 * Read-only payloads for speed-test events: a completed test with a success flag and optional
 * speed and score, upload progress with a byte count and progress value, and a single score for a
 * completed server test. Each value is set once in the constructor and exposed through getters
 * only.
 */
using System;

namespace QUALAREN
{
    public class ServerSpeedTestCompletedEventArgs : EventArgs
    {
        private readonly bool _isSiccess;
        private readonly long? _speed;
        private readonly int? _score;

        /// <summary>
        /// Chains to the full constructor with both values null, so handlers must check HasValue on
        /// Speed and Score before reading them.
        /// </summary>
        public ServerSpeedTestCompletedEventArgs(bool isSuccess)
            : this(isSuccess, null, null)
        { 
            // empty
        }

        public ServerSpeedTestCompletedEventArgs(bool isSuccess, long? speed, int? score)
        {
            _isSiccess = isSuccess;
            _speed = speed;
            _score = score;
        }

        public bool IsSuccess { get { return _isSiccess; } }

        public long? Speed { get { return _speed; } }

        public int? Score { get { return _score; } }
    }

    public class ServerUploadTestProgressChangedEventArgs : EventArgs
    {
        private readonly long _bytesUploading;
        private readonly double _progress;

        public ServerUploadTestProgressChangedEventArgs(long bytesUploading, double progress)
        {
            _bytesUploading = bytesUploading;
            _progress = progress;
        }

        public long BytesUploading
        {
            get { return _bytesUploading; }
        }

        public double Progress
        {
            get { return _progress; }
        }
    }

    public class ServerTestCompletedEventArgs : EventArgs
    {
        private readonly int _score;

        public ServerTestCompletedEventArgs(int score)
        {
            _score = score;
        }

        public int Score
        {
            get { return _score; }
        }
    }
}
