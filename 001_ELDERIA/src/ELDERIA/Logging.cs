using System;

namespace ELDERIA
{
    /// <summary>
    /// Powers of two, so sinks combine, e.g. Console | File = 6.
    /// </summary>
    [Flags]
    public enum DebugSink
    {
        WinDbg = 1,
        Console = 2,
        File = 4
    }

    public enum Severity
    {
        Verbose = 0,
        Info = 1,
        Warning = 2,
        Exception = 3,
        Error = 4,
        Critical = 5
    }
}
