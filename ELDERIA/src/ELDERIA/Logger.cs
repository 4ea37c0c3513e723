using System;
using System.Diagnostics;
using System.IO;

namespace ELDERIA
{
    /// <summary>
    /// Writes each line to the console's error stream (standard output stays the program's own) and,
    /// once LogFileSet is called, appends it to that file too.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lockObject = new object();
        private static string _logFilePath;
        private static bool _isTraceEnabled;

        public static DebugSink Debug
        {
            get { return DebugSink.Debug; }
        }

        public static void LogFileSet(string productName, string logFilePath)
        {
            lock (_lockObject)
            {
                _logFilePath = logFilePath;
            }

            WriteLine(DebugSink.File, "{0} log started: {1}", productName, Path.GetFullPath(logFilePath));
        }

        /// <summary>
        /// Also hands each line to System.Diagnostics.Trace while enabled.
        /// </summary>
        public static void EnableTrace(bool enable)
        {
            _isTraceEnabled = enable;
        }

        public static void WriteLine(DebugSink sink, string format, params object[] args)
        {
            string message = (args == null || args.Length == 0) ? format : string.Format(format, args);
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, sink, message);

            lock (_lockObject)
            {
                Console.Error.WriteLine(line);

                if (_isTraceEnabled)
                {
                    Trace.WriteLine(line);
                }

                if (_logFilePath != null)
                {
                    try
                    {
                        File.AppendAllText(_logFilePath, line + Environment.NewLine);
                    }
                    catch (IOException)
                    {
                        // A log file that can't be written must not stop the program.
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
        }
    }
}
