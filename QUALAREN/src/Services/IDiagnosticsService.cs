/*
 * Contract for speed tests. SpeedTestStart takes servers and a SpeedTestType, and progress comes
 * back through events: session start, per-server ping, download and upload progress and results,
 * then test and session completion. Further calls cancel a run and list, read by file path or
 * clear saved results.
 */
using System;
using System.Collections.ObjectModel;
using QUALAREN.Diagnostics;

namespace QUALAREN.Services
{
    public interface IDiagnosticsService
    {
        event EventHandler<ServerTestSessionStartedEventArgs> ServerTestSessionStarted;

        event EventHandler<ServerPingTestCompletedEventArgs> ServerPingTestCompleted;

        event EventHandler<ServerDownloadTestProgressChangedEventArgs> ServerDownloadTestProgressChanged;

        /// <summary>
        /// Download and upload completion share ServerSpeedTestCompletedEventArgs, so a handler
        /// attached to both can't tell them apart by argument type.
        /// </summary>
        event EventHandler<ServerSpeedTestCompletedEventArgs> ServerDownloadTestCompleted;

        event EventHandler<ServerUploadTestProgressChangedEventArgs> ServerUploadTestProgressChanged;

        event EventHandler<ServerSpeedTestCompletedEventArgs> ServerUploadTestCompleted;

        event EventHandler<ServerTestCompletedEventArgs> ServerTestCompleted;

        event EventHandler<ServerTestSessionCompletedEventArgs> ServerTestSessionCompleted;

        event EventHandler SpeedTestResultSaved;

        void SpeedTestStart(ReadOnlyCollection<Server> servers, SpeedTestType speedTestType);

        void SpeedTestCancel();

        SpeedTestResultLogInfo[] SpeedTestResultLogInfoGet();

        SpeedTestResult SpeedTestResultGet(string filePath);

        void SpeedTestResultClear();
    }
}
