/*
 * Logger exposing its full text, a change event, its file path, and line writers with optional
 * format arguments.
 */
using System;

namespace QUALAREN
{
    public interface IClientLogger
    {
        string Log { get; }

        event EventHandler LogChanged;

        string LogFilePathGet();

        void WriteLine(string message);

        void WriteLine(string message, params object[] args);
    }
}
