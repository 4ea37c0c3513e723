/*
 * Event data for the diagnostics manager: a log line to show, and the current step's position
 * against the step count. Both types are immutable, and their constructors reject a null message
 * or negative numbers, though zero is accepted.
 */
using System;
using QUALAREN;

namespace QUALAREN.Diagnostics
{
	public class LogMessageEventArgs : EventArgs
	{
		private readonly string _message;

		public LogMessageEventArgs(string message)
		{
			// A null message is refused so that Message can be read without a null check.
			if (message == null) throw new ArgumentNullException("message");

			_message = message;
		}

		public string Message
		{
			get { return _message; }
		}
	}

	public class UpdateProgressEventArgs : EventArgs
	{
		private readonly int _diagnosticIndex;
		private readonly int _diagnosticsCount;

		public UpdateProgressEventArgs(int diagnosticIndex, int diagnosticsCount)
		{
			if (diagnosticIndex < 0)
			{
				throw new ArgumentException ("Diagnostic index value cannot be less then zero.");
			}

			if (diagnosticsCount < 0)
			{
				throw new ArgumentException ("Diagnostics count value cannot be less then zero.");
			}

			_diagnosticIndex = diagnosticIndex;
			_diagnosticsCount = diagnosticsCount;
		}

		public int DiagnosticIndex
		{
			get { return _diagnosticIndex; }
		}

		public int DiagnosticsCount
		{
			get { return _diagnosticsCount; }
		}
	}
}
