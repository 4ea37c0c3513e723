/*
 * Defines the bit-flag sinks passed to Logger.WriteLine and a severity scale ordered from Verbose
 * to Critical.
 */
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
        File = 4,
        Client = 8,
        Debug = 16,
        DebugOutput = 32,
        Group1 = 64,
        SessionFlow = 128,
        NetFlow = 256,
        Warning = 512,
        Internal = 1024,
        UI = 2048,
        Vpn = 4096,
        StateMachine = 8192,
        CoreErrors = 16384,
        Progress = 32768,
        SibManager_BasicDebug = 65536,
        CommandLine = 131072,
        Error = 262144,
        Info = 524288,
        Local = 1048576,
        ViewControllerComponents = 2097152,
        /// <summary>
        /// Every bit from WinDbg to ViewControllerComponents: 2^22 - 1 = 4194303, so All includes
        /// each of the 22 sinks above.
        /// </summary>
        All = 4194303
    }

    public enum Severity
    {
        /// <summary>
        /// Values rise with seriousness, so comparing against Warning (2) selects Warning through
        /// Critical.
        /// </summary>
        Verbose = 0,
        Info = 1,
        Warning = 2,
        Exception = 3,
        Error = 4,
        Critical = 5
    }
}
