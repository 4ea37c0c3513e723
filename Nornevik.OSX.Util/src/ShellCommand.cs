/*
 * Runs an external program without a shell, collects its standard output into one string, and
 * raises events for each output line and for the exit. ExecuteAsync starts the process, reads
 * output asynchronously, waits for exit on a pool thread, then returns the accumulated text.
 * CommandArgument.Quote turns a value into one double-quoted process argument for argument strings
 * built elsewhere.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ELDERIA;

namespace Nornevik.OSX.Util
{
    public class ShellCommand
    {
        /// <summary>
        /// There is one builder per instance. Every ExecuteAsync on the same object appends to it,
        /// so a second call returns the output of both runs.
        /// </summary>
        System.Text.StringBuilder _stringBuilder;

        public ShellCommand()
        {
            _stringBuilder = new StringBuilder();
        }

        /// <summary>
        /// Raised once per non-empty output line, synchronously from the output handler.
        /// </summary>
        public event EventHandler<CommandOutputReceivedEventArgs> CommandOutputReceivedEvent;
        void OnCommandOutputReceivedEvent(CommandOutputReceivedEventArgs args)
        {
            if (CommandOutputReceivedEvent != null)
            {
                CommandOutputReceivedEvent(this, args);
            }
        }

        public event EventHandler CommandExitedEvent;
        void OnCommandExitedEvent()
        {
            if (CommandExitedEvent != null)
            {
                CommandExitedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns standard output with lines joined and no separators; blank lines are dropped.
        /// Standard error is redirected and read, but its output is discarded.
        /// </summary>
        public async Task<string> ExecuteAsync(string command, string args)
        {
            using (var process = new Process())
            {
                var psi = process.StartInfo;
                psi.RedirectStandardInput = true;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.FileName = command;
                psi.UseShellExecute = false;
                psi.Arguments = args;

                process.EnableRaisingEvents = true;
                process.Exited += HandleExited;
                // Only standard output has a handler. Standard error is read asynchronously as
                // well, but its lines go nowhere.
                process.OutputDataReceived += Cmd_OutputReceived;

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // WaitForExit runs on a pool thread so the caller is not blocked. The
                // parameterless overload also waits for redirected output to be fully delivered
                // before the builder is read.
                await Task.Factory.StartNew(() => process.WaitForExit());
            }

            return _stringBuilder.ToString();
        }

        void HandleExited(object sender, EventArgs e)
        {
            OnCommandExitedEvent();
        }

        void Cmd_OutputReceived(object o, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data))
            {
                return;
            }
            _stringBuilder.Append(e.Data);
            OnCommandOutputReceivedEvent(new CommandOutputReceivedEventArgs(e.Data));
        }
    }

    public class CommandOutputReceivedEventArgs : EventArgs
    {
        public CommandOutputReceivedEventArgs(string commandOutput)
        {
            if (commandOutput == null)
            {
                throw new ArgumentNullException("commandOutput");
            }
            this.CommandOutput = commandOutput;
        }

        public string CommandOutput { get; private set; }
    }

    internal static class CommandArgument
    {
        /// <summary>
        /// Wraps a value in double quotes so that it is passed as a single process argument.
        /// </summary>
        internal static string Quote(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Backslashes are doubled before quotes are escaped, so a\"b becomes "a\\\"b". Null or
            // empty input returns an empty string, which leaves no argument at all.
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
