/*
 * Runs one server through a ping, download and upload measurement, adding each result to a running
 * score and reporting every stage through events. TestStart raises ServerTestStarted and sends the
 * ping. Each stage's completion handler publishes its result and starts the next stage as a task,
 * so control passes through TestPingComplete, TestDownloadComplete and TestUploadComplete, and
 * ends in TestComplete, which raises ServerTestCompleted with the total. The stages share _server,
 * _score, _isCancelled and _testType, so Reset must come before TestStart for each run. A PingOnly
 * test stops after the ping, and Cancel makes the next handler jump straight to TestComplete.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ELDERIA;

namespace QUALAREN
{
    internal class ServerTesterNew
    {
        /// <summary>
        /// Outcome of one download or upload pass. The failure constructor leaves Bytes and
        /// ElapsedMilliseconds null, so callers read them only after checking IsSuccess.
        /// </summary>
        private class SpeedTestResult
        {
            private readonly bool _isSuccess;

            private readonly long? _bytes;

            private readonly long? _elapsedMilliseconds;

            public SpeedTestResult(bool isSuccess)
                : this(isSuccess, null, null)
            { }

            public SpeedTestResult(bool isSuccess, long? bytes, long? elapsedMilliseconds)
            {
                _isSuccess = isSuccess;
                _bytes = bytes;
                // A fast link can move a whole file within the same millisecond; that counts as 1 ms,
                // so the rates worked out from it never divide by zero.
                _elapsedMilliseconds = elapsedMilliseconds.HasValue ? Math.Max(elapsedMilliseconds.Value, 1) : (long?)null;
            }

            public bool IsSuccess
            {
                get { return _isSuccess; }
            }

            public long? Bytes
            {
                get { return _bytes; }
            }

            public long? ElapsedMilliseconds
            {
                get { return _elapsedMilliseconds; }
            }
        }

        #region Constants

        /// <summary>
        /// Name of the file in the log folder that collects the ping's output lines; Reset deletes
        /// it so each run starts with a fresh log.
        /// </summary>
        private const string PingFileName = "ping.log";

        private readonly string _logFilePath;

        private const int PingTestFailAttemptCountMax = 2;

        /// <summary>
        /// Echo count passed to each ping Send call.
        /// </summary>
        private const int PingTestCountPerIp = 3;

        /// <summary>
        /// Timeout in milliseconds for the ping, and also the base from which the ping score is
        /// taken.
        /// </summary>
        private const int PingTimeout = 1000;

        #endregion

        /// <summary>
        /// Ping implementation supplied by the caller; its output lines are copied to the log by
        /// PingSender_PingOutputReceivedAsync.
        /// </summary>
        private readonly IPing _pingSender;

        private Server _server;

        /// <summary>
        /// Running total across the stages, zeroed by TestStart and carried in each completed
        /// event.
        /// </summary>
        private int _score;

        /// <summary>
        /// Set by Cancel and cleared only by Reset. Each completion handler reads it, and so do the
        /// transfer loops between 1024-byte chunks.
        /// </summary>
        private bool _isCancelled;

        /// <summary>
        /// Set by Reset. PingOnly ends the run after the ping, Full lets each transfer repeat with
        /// a larger size, and other values run one short download and one short upload.
        /// </summary>
        private Diagnostics.SpeedTestType _testType;

        public ServerTesterNew(IPing ping)
        {
            _pingSender = ping;
            _logFilePath = Path.Combine(ServiceLocator.EnvironmentManager.LogLocalPathGet(), PingFileName);
        
            // Subscribed once for the tester's lifetime, so every ping this instance sends feeds
            // the same log file.
            _pingSender.PingOutputReceivedAsync += PingSender_PingOutputReceivedAsync;
        }

        public bool IsCancelled
        {
            get { return _isCancelled; }
        }

        public Diagnostics.SpeedTestType TestType
        {
            get { return _testType; }
        }

        public event EventHandler<ServerTestStartedEventArgs> ServerTestStarted;

        private void OnServerTestStarted(ServerTestStartedEventArgs args)
        {
            if (ServerTestStarted != null)
                ServerTestStarted(this, args);
        }

        public event EventHandler<ServerPingTestCompletedEventArgs> ServerPingTestCompleted;

        private void OnServerPingTestCompleted(ServerPingTestCompletedEventArgs args)
        {
            if (ServerPingTestCompleted != null)
                ServerPingTestCompleted(this, args);
        }

        /// <summary>
        /// Raised through the dispatcher whenever ToPercentage of the download fraction gives a new
        /// value, not for every block read.
        /// </summary>
        public event EventHandler<ServerDownloadTestProgressChangedEventArgs> ServerDownloadTestProgressChanged;

        private void OnServerDownloadTestProgressChanged(ServerDownloadTestProgressChangedEventArgs args)
        {
            if (ServerDownloadTestProgressChanged != null)
                ServerDownloadTestProgressChanged(this, args);
        }

        public event EventHandler<ServerSpeedTestCompletedEventArgs> ServerDownloadTestCompleted;

        private void OnServerDownloadTestCompleted(ServerSpeedTestCompletedEventArgs args)
        {
            if (ServerDownloadTestCompleted != null)
                ServerDownloadTestCompleted(this, args);
        }

        public event EventHandler<ServerUploadTestProgressChangedEventArgs> ServerUploadTestProgressChanged;

        private void OnServerUploadTestProgressChanged(ServerUploadTestProgressChangedEventArgs args)
        {
            if (ServerUploadTestProgressChanged != null)
                ServerUploadTestProgressChanged(this, args);
        }

        public event EventHandler<ServerSpeedTestCompletedEventArgs> ServerUploadTestCompleted;

        private void OnServerUploadTestCompleted(ServerSpeedTestCompletedEventArgs args)
        {
            if (ServerUploadTestCompleted != null)
                ServerUploadTestCompleted(this, args);
        }

        /// <summary>
        /// Raised once per run by TestComplete, also after a cancellation or a PingOnly run; the
        /// completed events of skipped stages are not raised.
        /// </summary>
        public event EventHandler<ServerTestCompletedEventArgs> ServerTestCompleted;

        private void OnServerTestCompleted(ServerTestCompletedEventArgs args)
        {
            if (ServerTestCompleted != null)
                ServerTestCompleted(this, args);
        }

        /// <summary>
        /// Prepares the next run: clears a previous Cancel, stores the test type and deletes the
        /// old ping log. TestStart does none of this, so skipping Reset keeps an earlier
        /// cancellation in effect.
        /// </summary>
        public void Reset(Diagnostics.SpeedTestType testType)
        {
            _isCancelled = false;
            _testType = testType;
            PingLogFileReset();
        }

        /// <summary>
        /// Starts a run against one server and returns once the ping has been handed to the ping
        /// sender. The later stages run in continuations, and their results arrive only through the
        /// events.
        /// </summary>
        public void TestStart(Server server)
        {
            if (server == null)
                throw new ArgumentNullException("server");

            _server = server;
            _score = 0;

            OnServerTestStarted(new ServerTestStartedEventArgs(_server));

            TestPing();
        }

        /// <summary>
        /// Only sets a flag. Running transfers stop at their next chunk, and the next completion
        /// handler raises ServerTestCompleted instead of starting another stage.
        /// </summary>
        public void Cancel()
        {
            _isCancelled = true;
        }

        #region Ping Test

        /// <summary>
        /// Appends each ping output line to the log inside a dispatcher call. A failed write is
        /// passed to the exception manager rather than thrown back into the ping sender.
        /// </summary>
        private void PingSender_PingOutputReceivedAsync(object sender, PingOutputReceivedEventArgs e)
        {
            ServiceLocator.Dispatcher.Invoke(() =>
            { 
                try
                {
                    File.AppendAllLines(_logFilePath, new[] { e.Data });
                }
                catch (Exception ex)
                {
                    ServiceLocator.ExceptionManager.Handle(ex, false);
                }
            });
        }

        private void PingLogFileReset()
        {
            if (File.Exists(_logFilePath))
                File.Delete(_logFilePath);
        }

        private void TestPing()
        {
            // Sends PingTestCountPerIp echoes with a PingTimeout of 1000 ms and hands the
            // resulting PingResult to TestPingComplete.
            TaskHelper.ContinueWith(_pingSender.Send(_server.IpAddress, PingTimeout, PingTestCountPerIp), TestPingComplete);
        }

        private void TestPingComplete(PingResult pingResult)
        {
            // A cancelled run skips the ping event and ends here.
            if (_isCancelled)
            {
                TestComplete();
                return;
            }

            ServerPingTestCompletedEventArgs args;

            switch (pingResult.PingResultType)
            {
                case PingResultType.Success:
                    // Faster replies score more. An average round trip of 40 ms adds 1000 - 40 =
                    // 960 points, and one of 1000 ms or slower adds 0.
                    _score += (int)Math.Max(PingTimeout - pingResult.AverageRoundtripTime.Value, 0L);

                    args = new ServerPingTestCompletedEventArgs(SpeedGuideTestResult.Success, null, pingResult.AverageRoundtripTime, _score);
                    break;
                // Timeout and error results add nothing to the score and carry no ping time.
                case PingResultType.Timeout:
                    args = new ServerPingTestCompletedEventArgs(SpeedGuideTestResult.TimeOut);
                    break;
                default:
                    args = new ServerPingTestCompletedEventArgs(SpeedGuideTestResult.Error);
                    break;
            }
            OnServerPingTestCompleted(args);

            // The ping event has already been raised before a PingOnly run ends here.
            if (_testType == Diagnostics.SpeedTestType.PingOnly)
            {
                TestComplete();
                return;
            }

            // The download runs as a separate task, and its SpeedTestResult is handed to
            // TestDownloadComplete.
            var testDownloadTask = Task.Factory.StartNew(TestDownload);
            TaskHelper.ContinueWith(testDownloadTask, TestDownloadComplete);
        }

        #endregion

        #region Download Test

        /// <summary>
        /// Times 100KB.bin first. For a Full test that finishes in under 5000 ms, the measured time
        /// picks a larger file through FileNameBestGet, and that second download becomes the
        /// result, so the first one only serves as a probe.
        /// </summary>
        private SpeedTestResult TestDownload()
        {
            var downloadFile = "100KB.bin";

            var downloadResult = Download(downloadFile);

            if (downloadResult.IsSuccess && downloadResult.ElapsedMilliseconds < 5000 && _testType == Diagnostics.SpeedTestType.Full)
            {
                downloadFile = string.Format("{0}.bin", FileNameBestGet(downloadResult.ElapsedMilliseconds.Value));
                downloadResult = Download(downloadFile);
            }

            return downloadResult;
        }

        private SpeedTestResult Download(string downloadFile)
        {
            // Files are fetched over plain HTTP from the payload path at the server's IP address.
            var requestUri = string.Format("http://{0}/payload/{1}", _server.IpAddress, downloadFile);

            WebRequest request = WebRequest.Create(requestUri);
            // The request is a POST with an empty form body and no proxy, and it gives up after
            // 3000 ms.
            request.Method = "POST";
            request.Proxy = null;
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = 0;
            request.Timeout = 3000;

            try
            {
                using (Stream postDataStream = request.GetRequestStream())
                {
                    Encoding encoding = Encoding.ASCII;
                    using (StreamWriter postDataWriter = new StreamWriter(postDataStream, encoding))
                    {
                        postDataWriter.Write(string.Empty);
                    }
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Any status other than 200 OK counts as a failure.
                    if (response.StatusCode != HttpStatusCode.OK)
                        return new SpeedTestResult(false);

                    long readBytes = 0;
                    byte[] buffer = new byte[1024];
                    int progress = 0;

                    using (Stream responseStream = response.GetResponseStream())
                    {
                        // Timing starts after the response headers have arrived, so it covers only
                        // reading the body.
                        Stopwatch sw = new Stopwatch();
                        int read;

                        sw.Start();
                        // Reads 1024-byte blocks until the body ends or Cancel is set. A cancelled
                        // read still returns success with the bytes read so far, which
                        // TestDownloadComplete ignores because it checks the flag first.
                        while (!_isCancelled && (read = responseStream.Read(buffer, 0, 1024)) > 0)
                        {
                            readBytes += read;
                            // Progress is the fraction of the announced ContentLength read so far;
                            // for example, 51200 of 102400 bytes gives 0.5.
                            double progressPercentage = (double)readBytes / response.ContentLength;

                            int progressPercentageInt = progressPercentage.ToPercentage();
                            if (progressPercentageInt != progress)
                            {
                                ServiceLocator.Dispatcher.Invoke(state =>
                                    OnServerDownloadTestProgressChanged((ServerDownloadTestProgressChangedEventArgs)state),
                                    new ServerDownloadTestProgressChangedEventArgs(downloadFile, progressPercentage));
                                progress = progressPercentageInt;
                            }
                        }

                        sw.Stop();

                        long elapsedMilliseconds = sw.ElapsedMilliseconds;

                        return new SpeedTestResult(true, readBytes, elapsedMilliseconds);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a timeout, is logged and reported as an unsuccessful
                // result rather than thrown.
                Logger.WriteLine(DebugSink.CoreErrors, ex.ToString());
                return new SpeedTestResult(false);
            }
        }

        /// <summary>
        /// Picks the download size for the second pass from the time the 100 KB file took.
        /// </summary>
        private string FileNameBestGet(long duration100KB)
        {
            const long bytesIn15Second = 100L * 1024 * 1000 * 15;

            // bps holds the bytes the measured rate would move in 15 seconds: 102400 bytes per
            // duration ms scaled to 15000 ms, which is 1,536,000,000 / duration.
            long bps = bytesIn15Second / duration100KB;

            string bestFileName;

            // For example, 500 ms gives 3,072,000, which is above 2,097,152 and not above
            // 5,242,880, so 5MB is chosen. 100 ms gives 15,360,000, which passes every limit, so
            // 20MB is chosen.
            if (bps <= 256000)
            {
                bestFileName = "250KB";
            }
            else if (bps <= 512000)
            {
                bestFileName = "500KB";
            }
            else if (bps <= 1048576)
            {
                bestFileName = "1MB";
            }
            else if (bps <= 2097152)
            {
                bestFileName = "2MB";
            }
            else if (bps <= 5242880)
            {
                bestFileName = "5MB";
            }
            else if (bps <= 10485760)
            {
                bestFileName = "10MB";
            }
            else
            {
                bestFileName = "20MB";
            }

            return bestFileName;
        }

        /// <summary>
        /// Turns the download into a rate and adds it to the score, then starts the upload stage
        /// whether or not the download succeeded.
        /// </summary>
        private void TestDownloadComplete(SpeedTestResult speedTestResult)
        {
            if (_isCancelled)
            {
                TestComplete();
                return;
            }

            ServerSpeedTestCompletedEventArgs args;

            if (speedTestResult.IsSuccess)
            {
                // ReSharper disable once PossibleInvalidOperationException
                long speed = 1000L * speedTestResult.Bytes.Value / speedTestResult.ElapsedMilliseconds.Value; //B/s
                // speed is in bytes per second, 1000 × bytes / ms; for example, 102400 bytes in
                // 250 ms gives 409600, which is added to the score as an int.
                _score += (int)speed;

                args = new ServerSpeedTestCompletedEventArgs(true, speed, _score);
            }
            else
            {
                args = new ServerSpeedTestCompletedEventArgs(false);
            }

            OnServerDownloadTestCompleted(args);

            // The upload runs in its own task like the download and reports to TestUploadComplete.
            var testUploadTask = Task.Factory.StartNew(TestUpload);
            TaskHelper.ContinueWith(testUploadTask, TestUploadComplete);
        }

        #endregion

        #region Upload Test

        /// <summary>
        /// Sends 64 KB first. For a Full test that takes under 5000 ms, the payload is resized to
        /// what the measured rate would send in about 8 seconds, and that second upload becomes the
        /// result.
        /// </summary>
        private SpeedTestResult TestUpload()
        {
            var bytes = 1024L * 64;
            var uploadResult = Upload(bytes);

            if (uploadResult.IsSuccess && uploadResult.ElapsedMilliseconds < 5000 && _testType == Diagnostics.SpeedTestType.Full)
            {
                // ReSharper disable once PossibleInvalidOperationException
                bytes = bytes * 8000 / uploadResult.ElapsedMilliseconds.Value;
                // For example, 65536 bytes in 200 ms gives 65536 × 8000 / 200 = 2,621,440 bytes
                // for the second upload.
                uploadResult = Upload(bytes);
            }

            return uploadResult;
        }

        /// <summary>
        /// Returns a new array of exactly bytes random values to use as the upload body.
        /// </summary>
        private byte[] GenerateTemporaryUploadData(long bytes)
        {
            byte[] uploadData = new byte[bytes];

            Random random = new Random();

            for (int i = 0; i < bytes; i++)
                uploadData[i] = (byte)random.Next(0,255);

            return uploadData;
        }

        private SpeedTestResult Upload(long bytes)
        {
            string requestString = "http://" + _server.IpAddress + "/upload/";

            // The body goes to the server's upload path as raw octets, with a declared length
            // equal to bytes.
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(requestString);
            httpWebRequest.Method = "POST";
            httpWebRequest.Proxy = null;
            httpWebRequest.ContentType = "application/octet-stream";
            httpWebRequest.ContentLength = bytes;
            // Uploads get 20000 ms, far longer than the 3000 ms download limit.
            httpWebRequest.Timeout = 20000;
            // With Expect100Continue off, the body is sent right away instead of waiting for a 100
            // Continue reply.
            httpWebRequest.ServicePoint.Expect100Continue = false;

            // The payload is filled before the stopwatch starts, so generating it is not counted
            // in the measured time.
            var uploadData = GenerateTemporaryUploadData(bytes);

            try
            {
                Stopwatch sw = new Stopwatch();

                using (Stream postDataStream = httpWebRequest.GetRequestStream())
                {
                    int uploadedBytes = 0;
                    int progress = 0;
                    long bytesLeft = bytes;

                    sw.Start();
                    // Writes the payload in 1024-byte chunks with a shorter last one, so 2500
                    // bytes go as 1024, 1024 and 452. Cancel stops the loop between chunks.
                    while (uploadedBytes < bytes && !_isCancelled)
                    {
                        int chunkSize = (int)Math.Min(1024, bytesLeft);
                        postDataStream.Write(uploadData, uploadedBytes, chunkSize);
                        uploadedBytes += chunkSize;
                        bytesLeft -= chunkSize;

                        double uploadProgress = (double)uploadedBytes / bytes;

                        int progressInt = uploadProgress.ToPercentage();
                        if (progressInt != progress)
                        {
                            ServiceLocator.Dispatcher.Invoke(state =>
                                OnServerUploadTestProgressChanged((ServerUploadTestProgressChangedEventArgs)state),
                                new ServerUploadTestProgressChangedEventArgs(bytes, uploadProgress));
                            progress = progressInt;
                        }
                    }
                }

                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    // The stopwatch runs until the server's response arrives, so the upload time
                    // covers the server's reply as well as the writes.
                    sw.Stop();

                    if (httpWebResponse.StatusCode != HttpStatusCode.OK)
                        return new SpeedTestResult(false);

                    // A success reports the planned size, bytes, together with the elapsed time.
                    return new SpeedTestResult(true, bytes, sw.ElapsedMilliseconds);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(DebugSink.CoreErrors, ex.ToString());
                return new SpeedTestResult(false);
            }
        }

        /// <summary>
        /// Unlike the earlier handlers, this one always ends the run. It publishes the upload
        /// result and score when the run is not cancelled, then calls TestComplete in both cases.
        /// </summary>
        private void TestUploadComplete(SpeedTestResult speedTestResult)
        {
            if (!_isCancelled)
            {
                ServerSpeedTestCompletedEventArgs args;

                if (speedTestResult.IsSuccess)
                {
                    // ReSharper disable once PossibleInvalidOperationException
                    long speed = 1000L * speedTestResult.Bytes.Value / speedTestResult.ElapsedMilliseconds.Value;//B/s
                    _score += (int)speed;

                    args = new ServerSpeedTestCompletedEventArgs(true, speed, _score);
                }
                else
                {
                    args = new ServerSpeedTestCompletedEventArgs(false);
                }

                OnServerUploadTestCompleted(args);
            }

            TestComplete();
        }

        #endregion

        /// <summary>
        /// Reports the final score; every completion handler reaches this as its last step.
        /// </summary>
        private void TestComplete()
        {
            OnServerTestCompleted(new ServerTestCompletedEventArgs(_score));
        }
    }

    /// <summary>
    /// Carries the server that a run is about to test; a null server is rejected.
    /// </summary>
    public class ServerTestStartedEventArgs : EventArgs
    {
        private readonly Server _server;

        public ServerTestStartedEventArgs(Server server)
        {
            if (server == null)
                throw new ArgumentNullException("server");

            _server = server;
        }

        public Server Server
        {
            get { return _server; }
        }
    }

    /// <summary>
    /// Result of the ping stage. The shorter constructors leave Message and PingMilliseconds null
    /// and Score 0, which is how timeouts and errors are reported.
    /// </summary>
    public class ServerPingTestCompletedEventArgs : EventArgs
    {
        private readonly SpeedGuideTestResult _testResult;

        private readonly string _message;

        private readonly long? _pingMilliseconds;

		private readonly int _score;

        public ServerPingTestCompletedEventArgs(SpeedGuideTestResult testResult)
            : this(testResult, null)
        {
        }

        public ServerPingTestCompletedEventArgs(SpeedGuideTestResult testResult, string message)
            : this(testResult, message, null, 0)
        {
        }

		public ServerPingTestCompletedEventArgs(SpeedGuideTestResult testResult, string message, long? pingMilliseconds, int score)
        {
            _testResult = testResult;
            _message = message;
            _pingMilliseconds = pingMilliseconds;
			_score = score;
        }

        public SpeedGuideTestResult TestResult
        {
            get { return _testResult; }
        }

        public string Message
        {
            get { return _message; }
        }

        public long? PingMilliseconds
        {
            get { return _pingMilliseconds; }
        }

		public int Score
		{
			get { return _score; }
		}
    }

    /// <summary>
    /// Download progress for one file. Progress is the fraction of the file read, such as 0.25
    /// after a quarter.
    /// </summary>
    public class ServerDownloadTestProgressChangedEventArgs : EventArgs
    {
        private readonly string _fileName;

        private readonly double _progress;

        public ServerDownloadTestProgressChangedEventArgs(string fileName, double progress)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            _fileName = fileName;
            _progress = progress;
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public double Progress
        {
            get { return _progress; }
        }
    }
}
