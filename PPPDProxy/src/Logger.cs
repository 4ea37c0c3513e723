/*
 * Writes log lines either to standard output or, after RedirectOutputToFile(true), to a log file
 * in the user's Library/Logs folder. A single lock serialises writers, so lines from the process
 * output callbacks and from the main thread do not interleave.
 */
using System.IO;
using System;

namespace PPPDProxy
{
	public static class Logger
	{
		private static volatile bool _redirectToFile = false;
		private static string _logFileFullPath = null;
		private static readonly object _lockObject = new object();

		public static void RedirectOutputToFile(bool redirect)
		{
			_redirectToFile = redirect;

			if(_redirectToFile)
			{
				string homeDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

				string logDirectory = Path.Combine(homeDirectory, "Library", "Logs", "Sample Tunnel Client");
				_logFileFullPath = Path.Combine(logDirectory, "PPPDProxy.log");
			}

			else
			{
				_logFileFullPath = null;
			}
		}

		public static void WriteLine(string logMessage)
		{
			lock (_lockObject)
			{
				if (_redirectToFile)
				{
					// Thrown when the flag is on but no path is set; RedirectOutputToFile sets
					// both together.
					if (string.IsNullOrEmpty(_logFileFullPath))
						throw new Exception("Unable to create FileStream. Path to log file is null or empty string.");

					// The file is opened and closed for each line, so every message is flushed at
					// once. FileMode.Append creates a missing file but not its directory.
					using (FileStream fileStream = new FileStream(_logFileFullPath, FileMode.Append))
					{
						using (StreamWriter writer = new StreamWriter(fileStream))
						{
							writer.WriteLine(logMessage);
						}
					}
				}

				else
				{
					Console.WriteLine(logMessage);
				}
			}
		}
	}
}
