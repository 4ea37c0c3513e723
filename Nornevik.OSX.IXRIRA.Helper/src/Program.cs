/*
 * Command-line entry point of the helper: it sets up a dated log file, echoes its arguments, and
 * dispatches on the first argument. The targets are killall, kext loading or unloading, or one of
 * three firewall operations, each after checking the exact argument count it expects. Any failure
 * prints usage, logs the exception type, message and arguments, and is mapped to an exit status
 * passed to Environment.Exit.
 */
using System;
using System.IO;
using System.Linq;
using ELDERIA;

namespace Nornevik.OSX.IXRIRA.Helper {
    public static class Program {
        private const string LogFileName = "BelnoRen";

        public static void Main(string[] args) {
            LogConfigure();
            int returnStatus = 0;

            try {
                OutputWrite("BelnoRen args: ");
                int index = 0;

                foreach (string arg in args) {
                    OutputWrite(string.Format("arg[{0}] = \"{1}\"", index++, arg));
                }

                // An empty argument list is rejected here so that args[0] below cannot throw
                // IndexOutOfRangeException.
                if (args.Length < 1) {
                    throw new ProgramArgumentCountMismatchException();
                }

                switch (args[0]) {
                    case "--killall":
                        if (args.Length != 2 && args.Length != 3) {
                            throw new ProgramArgumentCountMismatchException();
                        }

                        // Two arguments means no signal, so killall uses its default. A third
                        // argument is the signal name, which KillAll checks against its list.
                        string signalName = (args.Length == 2) ? null : args[2];
                        ProcessManager.KillAll(args[1], signalName);
                        break;

                    case "--kextload":
                        if (args.Length != 2) {
                            throw new ProgramArgumentCountMismatchException();
                        }

                        KextManager.KextLoad(args[1]);
                        break;

                    case "--kextunload":
                        if (args.Length != 2) {
                            throw new ProgramArgumentCountMismatchException();
                        }

                        KextManager.KextUnload(args[1]);
                        break;

                    case "--sib-firewall-enable":
                        if (args.Length != 3) {
                            throw new ProgramArgumentCountMismatchException();
                        }

                        FirewallManager.Enable(args[1], args[2]);
                        break;

                    case "--sib-firewall-disable-selected":
                        if (args.Length != 4) {
                            throw new ProgramArgumentCountMismatchException();
                        }

                        FirewallManager.Disable(args[1], args[2], args[3]);
                        break;

                    case "--sib-firewall-disable-all":
                        if (args.Length != 3) {
                            throw new ProgramArgumentCountMismatchException();
                        }

                        FirewallManager.DisableAll(args[1], args[2]);
                        break;

                    default:
                        // An unknown command is routed to the exit status 2 branch below.
                        throw new ArgumentOutOfRangeException("command");
                }
            }
            catch (ProgramArgumentCountMismatchException ex) {
                // Catch order matters, because the specific types must precede Exception. Status 1
                // means a wrong argument count, and 2 means an unknown command or any other
                // ArgumentOutOfRangeException. Status 3 covers everything else, including the
                // ArgumentException for a bad signal name and setuid or setgid failures.
                ExceptionHandle(ex, args);
                returnStatus = 1;
            }
            catch (ArgumentOutOfRangeException ex) {
                ExceptionHandle(ex, args);
                returnStatus = 2;
            }
            catch (Exception ex) {
                ExceptionHandle(ex, args);
                returnStatus = 3;
            }

            Environment.Exit(returnStatus);
        }

        internal static void OutputWrite(string message) {
            Console.WriteLine(message);
        }

        internal static void ExceptionHandle(Exception ex, string[] args) {
            OutputWrite("Usage: belnoren " 		+ Environment.NewLine
                      + "\t[--killall <process_name> [<signal_name>]]" 		+ Environment.NewLine
                      + "\t[--kextload <kext_name>]" 		+ Environment.NewLine
                      + "\t[--kextunload <kext_name>]" 		+ Environment.NewLine
                      + "\t[--sib-firewall-enable ...]" 		+ Environment.NewLine
                      + "\t[--sib-firewall-disable-selected ...]" 		+ Environment.NewLine
                      + "\t[--sib-firewall-disable-all ...]");
            // The arguments are logged quoted and comma-separated, for example "--kextload",
            // "/x.kext".
            Logger.WriteLine(DebugSink.Error, string.Format("{0} caught. Message: {1}. Passed args: {2}.",
                            ex.GetType().Name, ex.Message, string.Join(", ", args.Select(item => string.Format("\"{0}\"", item)))));
        }

        internal static void LogConfigure() {
            // This yields BelnoRen_ followed by the current date. Because that name contains no
            // dot, ChangeExtension simply appends .log.
            string logName = string.Format("{0}_{1}", LogFileName, DateTime.Now.ToString("yyyy-MM-dd"));
            string logFilePath = Path.ChangeExtension(logName, "log");
            Logger.LogFileSet("IXRIRA! Pro VPN", logFilePath);
            // Trace is switched on for every run of the helper, not only on failure.
            Logger.EnableTrace(true);
        }
    }
}
