/*
 * Keeps a running log of timestamped messages, both appended to a log file in the user-managed app
 * data folder and held in memory for display. Each WriteLine prefixes the current time, appends
 * the line to the file, then adds it to an in-memory buffer that is capped by line count and
 * raises LogChanged. The Log property turns that buffer into a string only after it has changed.
 * The constructor reads ServiceLocator.ApplicationInfo and ServiceLocator.EnvironmentManager, so
 * both must be registered before a logger is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ELDERIA;

namespace QUALAREN
{
    public class ClientLogger : IClientLogger
    {
        /// <summary>
        /// Holds the displayed lines joined by single LF characters, with no trailing LF.
        /// </summary>
        private readonly StringBuilder _log = new StringBuilder();
        /// <summary>
        /// Cached text of the buffer, rebuilt lazily by the Log getter.
        /// </summary>
        private string _logText;
        /// <summary>
        /// Starts true so the first read of Log builds the cached text.
        /// </summary>
        private bool _logUpdated = true;

        /// <summary>
        /// Deletes the previous run's log file, so each instance starts a fresh file, then writes
        /// the opening line.
        /// </summary>
        public ClientLogger()
        {
            File.Delete(LogFilePathGet());
            WriteLine("Reporting started for {0} {1}", ServiceLocator.ApplicationInfo.ProductName, ServiceLocator.ApplicationInfo.ProductVersion);
        }

        #region IClientLogger Members

        private static readonly char[] _delimiterNewLine = new[] { '\n' };

        public string Log
        {
            get
            {
                // Rebuilds the string only when LogCache has marked the buffer dirty since the
                // last read.
                if (_logUpdated)
                {
                    _logUpdated = false;
                    _logText = _log.ToString();
                }
                return _logText;
            } 
           
        }

        public event EventHandler LogChanged;

        private void OnLogChanged(EventArgs args)
        {
            if (LogChanged != null)
            {
                LogChanged(this, args);
            }
        }  

        public void WriteLine(string message)
        {
            // For example, "connected" becomes the current date and time, two spaces, then
            // "connected".
            message = String.Format("{0}  {1}", DateTime.Now.ToString(), message);

            // The file is written before the in-memory buffer, so LogChanged handlers run after
            // the line is already on disk.
            FileWrite(message);
            LogCache(message);
        }

        public void WriteLine(string message, params object[] args)
        {
            WriteLine(String.Format(message, args));
        }

        public String LogFilePathGet()
        {
            // Path.Combine joins the app data folder and the file name, so both the constructor
            // and FileWrite use the same file.
            return Path.Combine(ServiceLocator.EnvironmentManager.AppDataPathGet(AppDataManagementType.ManagedByUser), "ixrira.log");
        }

        #endregion

        private void FileWrite(string message)
        {
            try
            {
                // The file is opened and closed on every call, and failures are logged as warnings
                // instead of thrown, so logging continues in memory.
                File.AppendAllLines(LogFilePathGet(), new[] { message });
            }
            catch (Exception ex)
            {
                Logger.WriteLine(DebugSink.Warning, "ViewDashboard.WriteLog() caught exception: " + ex.Message);
            }
        }

        private void LogCache(string message)
        {
            // Marks the cached Log text stale before the buffer changes.
            _logUpdated = true;

            // Incorporate a CR/LF into a single LF for logging window rendering
            if (message.Contains(Environment.NewLine))
            {
                message = message.Replace(Environment.NewLine, "\n");
            }
            // An LF is added only between lines, which keeps the no-trailing-LF rule.
            if (_log.Length > 0)
            {
                _log.Append("\n");
            }
            _log.Append(message);
            LogTruncate(Constants.LogLineCountMax);

            OnLogChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Splits the whole buffer on every call, and once the count goes over the limit it keeps
        /// only the newest half.
        /// </summary>
        private void LogTruncate(int maxLineCount)
        {
            var lines = _log.ToString().Split(_delimiterNewLine);
            if (lines.Length > maxLineCount)
            {
                _log.Remove(0, _log.Length);

                // With maxLineCount 1000 and 1001 lines, this starts at index 1001 - 500 = 501 and
                // keeps the last 500 lines.
                for (int lineNumber = lines.Length - maxLineCount / 2; lineNumber < lines.Length; lineNumber++)
                {
                    _log.Append(lines[lineNumber] + "\n");
                }

                // Remove the extra LF
                _log.Remove(_log.Length - 1, 1);
            }
        }
    }
}
