/*
 * Runs a speed-test session over a list of servers one at a time, records each server's ping,
 * download, upload and score, and saves the finished session as a JSON log file. SpeedTestStart
 * raises the session-started event, stores an enumerator over the servers, clears the collected
 * results and resets the tester, then SpeedTest starts the first server. The manager handles the
 * tester's events itself: a server start appends a new result, the ping, download and upload
 * completions fill in the last result, and a server completion records the score and moves on to
 * the next server. When the servers run out or the tester is cancelled, ServerTestSessionCompleted
 * is raised, and the manager's own handler writes the log unless the session was cancelled.
 * Separate methods list, read and delete the saved logs.
 */
using System;
using System.Collections.Generic;
using ELDERIA;
using System.IO;
using System.Collections.ObjectModel;
using QUALAREN.Exceptions;
using System.Linq;
using System.Runtime.Serialization;

namespace QUALAREN.Diagnostics
{
    /// <summary>
    /// The enumerator and result list are per-session state shared between SpeedTestStart and the
    /// event handlers, so only one session is tracked at a time; starting another replaces the
    /// enumerator and clears the list.
    /// </summary>
    internal class DiagnosticsManager
    {
        private const string SpeedTestLogFolder = "SpeedTestLogs";
        private const String SpeedTestLogFileExtension = "log";

        /// <summary>
        /// Computed once in the static constructor as the SpeedTestLogs subfolder of the
        /// app-managed data path; every read, write and delete of logs goes through it.
        /// </summary>
        private static readonly string _speedTestLogFolderPath;

        private readonly ServerTesterNew _serverTester;

        /// <summary>
        /// Null until SpeedTestStart assigns it; SpeedTest advances it by one server per call.
        /// </summary>
        private IEnumerator<Server> _serverEnumerator;
        /// <summary>
        /// One entry per server started in the current session, in start order; the handlers always
        /// update the last entry, so they depend on one server finishing before the next starts.
        /// </summary>
        private List<ServerTestResult> _serverTestResults;

        static DiagnosticsManager()
        {
            _speedTestLogFolderPath = Path.Combine(
                ServiceLocator.EnvironmentManager.AppDataPathGet(AppDataManagementType.ManagedByApp),
                SpeedTestLogFolder
            );
        }

        public DiagnosticsManager(IPing ping)
        {
            _serverTester = new ServerTesterNew(ping);
            _serverTestResults = new List<ServerTestResult>();

            // Hooks the manager's own handlers before outside code can subscribe, so on the
            // field-like ServerTestSessionCompleted event the log is saved before outside handlers
            // run.
            ServerTesterSubscribe();
        }

        #region Events

        public event EventHandler<ServerTestSessionStartedEventArgs> ServerTestSessionStarted;

        private void OnServerTestSessionStarted(ServerTestSessionStartedEventArgs args)
        {
            EventHandler<ServerTestSessionStartedEventArgs> handler = ServerTestSessionStarted;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// This and the other forwarding events add and remove handlers directly on the tester, so
        /// outside subscribers are attached to the tester's events and are not held by this class.
        /// </summary>
        public event EventHandler<ServerTestStartedEventArgs>  ServerTestStarted
        {
            add
            {
                _serverTester.ServerTestStarted += value;
            }
            remove
            {
                _serverTester.ServerTestStarted -= value;
            }
        }

        public event EventHandler<ServerPingTestCompletedEventArgs> ServerPingTestCompleted
        {
            add
            {
                _serverTester.ServerPingTestCompleted += value;
            }
            remove
            {
                _serverTester.ServerPingTestCompleted -= value;
            }
        }

        public event EventHandler<ServerDownloadTestProgressChangedEventArgs> ServerDownloadTestProgressChanged
        {
            add
            {
                _serverTester.ServerDownloadTestProgressChanged += value;
            }
            remove
            {
                _serverTester.ServerDownloadTestProgressChanged -= value;
            }
        }

        public event EventHandler<ServerSpeedTestCompletedEventArgs> ServerDownloadTestCompleted
        {
            add
            {
                _serverTester.ServerDownloadTestCompleted += value;
            }
            remove
            {
                _serverTester.ServerDownloadTestCompleted -= value;
            }
        }

        public event EventHandler<ServerUploadTestProgressChangedEventArgs> ServerUploadTestProgressChanged
        {
            add
            {
                _serverTester.ServerUploadTestProgressChanged += value;
            }
            remove
            {
                _serverTester.ServerUploadTestProgressChanged -= value;
            }
        }

        public event EventHandler<ServerSpeedTestCompletedEventArgs> ServerUploadTestCompleted
        {
            add
            {
                _serverTester.ServerUploadTestCompleted += value;
            }
            remove
            {
                _serverTester.ServerUploadTestCompleted -= value;
            }
        }

        public event EventHandler<ServerTestCompletedEventArgs> ServerTestCompleted
        {
            add
            {
                _serverTester.ServerTestCompleted += value;
            }
            remove
            {
                _serverTester.ServerTestCompleted -= value;
            }
        }

        /// <summary>
        /// Raised by SpeedTest when the server list is exhausted or the tester reports
        /// cancellation; the args carry that cancellation flag.
        /// </summary>
        public event EventHandler<ServerTestSessionCompletedEventArgs> ServerTestSessionCompleted;

        /// <summary>
        /// Raises ServerTestSessionCompleted, copying the delegate first so a handler removed in
        /// between cannot cause a call on null.
        /// </summary>
        private void OnServerSpeedTestCompleted(ServerTestSessionCompletedEventArgs args)
        {
            EventHandler<ServerTestSessionCompletedEventArgs> handler = ServerTestSessionCompleted;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Raised only after a non-cancelled session's log file has been written.
        /// </summary>
        public event EventHandler SpeedTestResultSaved;

        private void OnSpeedTestResultSaved(EventArgs args)
        {
            EventHandler handler = SpeedTestResultSaved;
            if (handler != null)
            {
                handler(this, args);
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// A null servers collection throws ArgumentNullException from the session-started args
        /// before any state changes. The results list is cleared and the tester reset before
        /// SpeedTest starts the first server, so this session's handlers never see the previous
        /// session's entries. An empty collection goes straight to session completed, which saves a
        /// log with no server results unless the tester reports cancellation.
        /// </summary>
        public void SpeedTestStart(ReadOnlyCollection<Server> servers, SpeedTestType speedTestType)
        {
            OnServerTestSessionStarted(new ServerTestSessionStartedEventArgs(servers, speedTestType));

            _serverEnumerator = servers.GetEnumerator();

            _serverTestResults.Clear();
            _serverTester.Reset(speedTestType);
            SpeedTest();
        }

        /// <summary>
        /// Only asks the tester to cancel; the session ends once SpeedTest runs again and sees
        /// IsCancelled, and the session-completed handler then skips saving.
        /// </summary>
        public void SpeedTestCancel()
        {
            _serverTester.Cancel();
        }

        /// <summary>
        /// Each .log file directly in the log folder is fully deserialized just to read its
        /// SpeedTestTime, which is converted to local time and used as the creation date instead of
        /// the file's own timestamp. A missing folder gives an empty array. A file failing with
        /// SerializationException is reported to the exception manager and left out; other
        /// exceptions, such as I/O errors, are not caught. The order follows Directory.GetFiles,
        /// which guarantees no sorting.
        /// </summary>
        public SpeedTestResultLogInfo[] SpeedTestResultLogInfoGet()
        {
            if (!Directory.Exists(_speedTestLogFolderPath))
            {
                return new SpeedTestResultLogInfo[0];
            }

            List<SpeedTestResultLogInfo> logs = new List<SpeedTestResultLogInfo>();
            string[] logFilePaths = Directory.GetFiles(
                _speedTestLogFolderPath,
                string.Format("*.{0}", SpeedTestLogFileExtension),
                SearchOption.TopDirectoryOnly
            );

            foreach (string filePath in logFilePaths)
            {
                SpeedTestResult log = null;
                using (StreamReader reader = File.OpenText(filePath))
                {
                    try
                    {
                        log = JsonHelper.Deserialize<SpeedTestResult>(reader);
                    }
                    catch (SerializationException e)
                    {
                        ServiceLocator.ExceptionManager.Handle(
                            new EngineInternalException(
                                string.Format("Can't deserialize content of file at \"{0}\".", filePath),
                                e
                            )
                        );
                    }
                }
                if (log != null)
                {
                    logs.Add(new SpeedTestResultLogInfo(filePath, log.SpeedTestTime.ToLocalTime()));
                }
            }

            return logs.ToArray();
        }

        /// <summary>
        /// Unlike the listing method, this does not swallow a deserialization failure; it rethrows
        /// it as EngineInternalException with the original as inner exception, and a missing file
        /// throws the same type.
        /// </summary>
        public SpeedTestResult SpeedTestResultGet(String filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            if (!File.Exists(filePath))
            {
                throw new EngineInternalException(string.Format("File at path \"{0}\" is not found.", filePath));
            }

            SpeedTestResult testResult;
            using (StreamReader reader = File.OpenText(filePath))
            {
                try
                {
                    testResult = JsonHelper.Deserialize<SpeedTestResult>(reader);
                }
                catch (SerializationException e)
                {
                    throw new EngineInternalException(
                        string.Format("Can't deserialize content of file at \"{0}\".", filePath),
                        e
                    );
                }
            }

            return testResult;
        }

        /// <summary>
        /// Deletes the whole log folder recursively, including any non-log files in it;
        /// TestResultSave creates it again on the next saved session.
        /// </summary>
        public void SpeedTestResultClear()
        {
            if (Directory.Exists(_speedTestLogFolderPath))
            {
                Directory.Delete(_speedTestLogFolderPath, true);
            }
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Subscribes through the public events, so the first five reach the tester through the
        /// forwarding accessors and the last one goes to this class's own event.
        /// </summary>
        private void ServerTesterSubscribe()
        {
            ServerTestStarted += new EventHandler<ServerTestStartedEventArgs>(DiagnosticsManager_ServerTestStarted);
            ServerPingTestCompleted += new EventHandler<ServerPingTestCompletedEventArgs>(DiagnosticsManager_PingTestCompleted);
            ServerDownloadTestCompleted += new EventHandler<ServerSpeedTestCompletedEventArgs>(DiagnosticsManager_DownloadTestCompleted);
            ServerUploadTestCompleted += new EventHandler<ServerSpeedTestCompletedEventArgs>(DiagnosticsManager_UploadTestCompleted);
            ServerTestCompleted += new EventHandler<ServerTestCompletedEventArgs>(DiagnosticsManager_ServerTestCompleted);
            ServerTestSessionCompleted += new EventHandler<ServerTestSessionCompletedEventArgs>(DiagnosticsManager_ServerTestSessionCompleted);
        }

        /// <summary>
        /// Starts the result entry that the later handlers fill in through Last(); any error, such
        /// as a null server in the args, goes to the exception manager and does not propagate into
        /// the tester.
        /// </summary>
        private void DiagnosticsManager_ServerTestStarted(object sender, ServerTestStartedEventArgs e)
        {
            try
            {
                _serverTestResults.Add(
                    new ServerTestResult
                    {
                        ServerId = e.Server.Id,
                        CountryCode = e.Server.FlagIconCode
                    }
                );
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }

        /// <summary>
        /// Last() throws InvalidOperationException if no server has started yet; like any other
        /// error it is handed to the exception manager and the value is dropped.
        /// </summary>
        private void DiagnosticsManager_PingTestCompleted(object sender, ServerPingTestCompletedEventArgs e)
        {
            try
            {
                ServerTestResult serverTestResult = _serverTestResults.Last();
                serverTestResult.PingMilliseconds = e.PingMilliseconds;
                serverTestResult.PingResult = e.TestResult;
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }

        private void DiagnosticsManager_DownloadTestCompleted(object sender, ServerSpeedTestCompletedEventArgs e)
        {
            try
            {
                _serverTestResults.Last().DownloadSpeed = e.Speed;
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }

        private void DiagnosticsManager_UploadTestCompleted(object sender, ServerSpeedTestCompletedEventArgs e)
        {
            try
            {
                _serverTestResults.Last().UploadSpeed = e.Speed;
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }

        /// <summary>
        /// Recording the score and calling SpeedTest here is what moves the session forward: each
        /// finished server starts the next, and after the last one SpeedTest raises session
        /// completed. If setting the score throws, SpeedTest is not called and the session does not
        /// advance.
        /// </summary>
        private void DiagnosticsManager_ServerTestCompleted(object sender, ServerTestCompletedEventArgs e)
        {
            try
            {
                _serverTestResults.Last().Score = e.Score;
                SpeedTest();
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }

        /// <summary>
        /// Runs at every session end but saves only when the tester is not cancelled. ToArray
        /// copies the results, so a later SpeedTestStart clearing the list does not change the
        /// saved data. If saving throws, the error is reported and SpeedTestResultSaved is not
        /// raised.
        /// </summary>
        private void DiagnosticsManager_ServerTestSessionCompleted(object sender, EventArgs e)
        {
            try
            {
                if (!_serverTester.IsCancelled)
                {
                    SpeedTestResult speedTestResults = new SpeedTestResult();
                    speedTestResults.SpeedTestType = _serverTester.TestType;
                    // Stored in UTC; the log listing converts it to local time for display.
                    speedTestResults.SpeedTestTime = DateTime.UtcNow;
                    speedTestResults.ServerTestResults = _serverTestResults.ToArray();
                    TestResultSave(speedTestResults);
                    OnSpeedTestResultSaved(EventArgs.Empty);
                }
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }

        /// <summary>
        /// Called first from SpeedTestStart and then from each server-completed handler. It starts
        /// the next server unless the list is exhausted or the tester is cancelled; in either of
        /// those cases it raises session completed with the tester's current cancellation flag.
        /// </summary>
        private void SpeedTest()
        {
            if (_serverEnumerator.MoveNext() && !_serverTester.IsCancelled)
            {
                _serverTester.TestStart(_serverEnumerator.Current);
            }
            else
            {
                OnServerSpeedTestCompleted(new ServerTestSessionCompletedEventArgs(_serverTester.IsCancelled));
            }
        }

        /// <summary>
        /// Each session gets its own file, named by a new GUID plus the log extension (a GUID
        /// string becomes that string followed by .log), so each save writes a new file. The folder
        /// is created on first use.
        /// </summary>
        private void TestResultSave(SpeedTestResult speedTestResult)
        {
            if (!Directory.Exists(_speedTestLogFolderPath))
            {
                Directory.CreateDirectory(_speedTestLogFolderPath);
            }

            string filePath = Path.Combine(
                _speedTestLogFolderPath,
                Path.ChangeExtension(Guid.NewGuid().ToString(), SpeedTestLogFileExtension)
            );

            using (var writer = File.CreateText(filePath))
            {
                JsonHelper.Serialize(speedTestResult, writer, true);
            }
        }

        #endregion
    }
}
