// ReSharper disable CanBeReplacedWithTryCastAndCheckForNull
// ReSharper disable RedundantCatchClause
// ReSharper disable once RedundantUsingDirective
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading.Tasks;
using MonoMac.Foundation;
using ELDERIA;
using System.Linq;
using System.Globalization;

namespace Nornevik.OSX.Util.Network
{
    /// <summary>
    /// Creates async ping tasks. Gets rountrip time average over the provided number of times.
    /// </summary>
    public class Ping : IPing
    {
        const string PingExecutablePath = "/sbin/ping";
        const string PingResponsePattern = @"(?<size>[^ ]+) bytes from (?<host>[^:]+): icmp_seq=(?<seq>[^ ]+) ttl=(?<ttl>[^ ]+) time=(?<time>[^ ]+) ms";
        /// <summary>
        /// A lost probe produces a timeout line carrying its sequence number. A host that cannot be
        /// resolved produces the unknown-host line, which arrives on standard error.
        /// </summary>
        const string PingTimeoutPattern = @"Request timeout for icmp_seq (?<seq>\d+)";
        const string PingUnknownHostPattern = @"ping: cannot resolve (?<host>[^:]+): Unknown host";
        const string PingResultTimeDecimalSeparator = ".";
        static readonly IFormatProvider _pingTimeFormatProvider;
        static readonly float _pingTestInterval;

        static Ping()
        {
            // The invariant culture is read-only, so it is cloned before its decimal separator is
            // set. The resulting provider both formats the -i argument and parses reply times.
            var id = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            id.NumberFormat.NumberDecimalSeparator = ".";
            _pingTimeFormatProvider = id;
            // The probe interval is fixed once, from the OS version string, and shared by every
            // instance.
            _pingTestInterval = PingTestIntervalGet();
        }

        /// <summary>
        /// The output handler fills these fields and Process_Exited reads them. Send does not clear
        /// them, so they accumulate across every Send made with the same instance.
        /// </summary>
        List<float> _roundtripTimes = new List<float>();
        List<Exception> _exceptions = new List<Exception>();
        TaskCompletionSource<PingResult> _pingTaskSource;
        /// <summary>
        /// Stays null until a recognised line arrives, and a null at exit is reported as
        /// PingResultType.Other.
        /// </summary>
        PingResultType? _pingResultType;

        public Ping()
        {
        }

        /// <summary>
        /// Raised for every non-null line from standard output or error, synchronously from the
        /// process handler and before that line is parsed.
        /// </summary>
        public event EventHandler<PingOutputReceivedEventArgs> PingOutputReceivedAsync;
        void OnPingOutputReceivedAsync(PingOutputReceivedEventArgs args)
        {
            if (PingOutputReceivedAsync != null)
                PingOutputReceivedAsync(this, args);
        }

        /// <summary>
        /// The returned task completes only when Process_Exited sets a result or exception on
        /// _pingTaskSource. The process is disposed after that await returns.
        /// </summary>
        public async Task<PingResult> Send(string host, int timeout, int times)
        {
            using (var process = new Process())
            {
                var startInfo = process.StartInfo;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.FileName = PingExecutablePath;
                startInfo.RedirectStandardInput = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;

                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                // Timeout is in milliseconds, as -W takes it. Anything up to 500 becomes 1000, so
                // 300 gives "-W 1000" and 2500 gives "-W 2500". The interval is written with '.',
                // so 0.1 gives "-i 0.1" whatever the user's locale is.
                startInfo.Arguments = string.Format(
                 _pingTimeFormatProvider,
                 "-i {0} -W {1} -c {2} {3}",
                 _pingTestInterval,
                 timeout > 500 ? timeout : 1000,
                 times,
                 CommandArgument.Quote(host)
                 );

                process.EnableRaisingEvents = true;
                process.OutputDataReceived += Process_OutputDataReceived;
                // An unknown host is reported on standard error.
                process.ErrorDataReceived += Process_OutputDataReceived;
                process.Exited += Process_Exited;

                // Created before Start so that the Exited handler always has a source to complete.
                _pingTaskSource = new TaskCompletionSource<PingResult>();

                process.Start();
                // Asynchronous line reading can begin only after Start. Without these calls no
                // lines would reach the handler.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                return await _pingTaskSource.Task;
            }
        }

        static float PingTestIntervalGet()
        {
            float result;
            var osVersion = NSProcessInfo.ProcessInfo.OperatingSystemVersionString;
            // Versions 10.9 and 10.10 use a 0.1 s interval between probes, and any other version
            // string uses 1 s.
            if (osVersion.StartsWith("Version 10.9") || osVersion.StartsWith("Version 10.10"))
            {
                result = 0.1f;
            }
            else
            {
                result = 1;
            }
            return result;
        }

        void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                if (e.Data != null)
                {
                    OnPingOutputReceivedAsync(new PingOutputReceivedEventArgs(e.Data));

                    // Once Timeout or UnknownHost is recorded, later lines still go to listeners
                    // but are no longer parsed, so their times are ignored. A Success can still be
                    // replaced: reply, reply, timeout gives Timeout with the average of the two
                    // replies.
                    if (_pingResultType.HasValue && _pingResultType != PingResultType.Success)
                    {
                        return;
                    }

                    if (Regex.IsMatch(e.Data, PingTimeoutPattern))
                    {
                        _pingResultType = PingResultType.Timeout;
                    }
                    else if (Regex.IsMatch(e.Data, PingUnknownHostPattern))
                    {
                        _pingResultType = PingResultType.UnknownHost;
                    }
                    else
                    {
                        var match = Regex.Match(e.Data, PingResponsePattern);
                        if (match.Success)
                        {
                            _pingResultType = PingResultType.Success;
                            var strTime = match.Groups["time"].Value;
                            var pingTime = PingTimeParse(strTime);
                            _roundtripTimes.Add(pingTime);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Parse failures are collected rather than thrown here. They become an
                // AggregateException when the process exits.
                _exceptions.Add(ex);
            }
        }

        float PingTimeParse(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            float result;
            // Accepts a sign, an exponent and surrounding spaces, with '.' as the separator
            // whatever the locale, so "12.345" gives 12.345f.
            var preParseSucceded = float.TryParse(value, NumberStyles.AllowDecimalPoint
               | NumberStyles.AllowLeadingWhite
               | NumberStyles.AllowTrailingWhite
               | NumberStyles.AllowLeadingSign
               | NumberStyles.AllowExponent, _pingTimeFormatProvider, out result);

            if (!preParseSucceded)
            {
                throw new InvalidOperationException(string.Format("Cannot parse \"{0}\" string into float.", value));
            }
            return result;
        }

        void Process_Exited(object sender, EventArgs e)
        {
            try
            {
                // Waiting again lets the asynchronous output reach its end, so every line has been
                // parsed before the result is computed.
                ((Process)sender).WaitForExit();

                if (_exceptions.Count > 0)
                {
                    var exception = new AggregateException(_exceptions);
                    _pingTaskSource.SetException(exception);
                }
                else
                {
                    // The cast to long truncates the average, so times 12.4 and 13.5 average 12.95
                    // and report 12. With no replies the time is null.
                    var pingResult = new PingResult(
                     _pingResultType.HasValue ? _pingResultType.Value : PingResultType.Other,
                     _roundtripTimes.Count > 0 ? (long?)_roundtripTimes.Average() : null);
                    _pingTaskSource.SetResult(pingResult);
                }

            }
            catch (Exception ex)
            {
                // Any failure while building the result faults the task, so Send does not wait
                // forever.
                _pingTaskSource.SetException(ex);
            }
        }
    }
}
