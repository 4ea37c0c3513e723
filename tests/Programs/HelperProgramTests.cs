/*
 * Runs the IXRIRAHelper program through ProgramRunner in a new temporary folder and checks its
 * exit code and output. One test starts a renamed copy of sleep, asks the helper to kill that name
 * with SIGTERM, and expects the copy to end and a log to appear in the working folder. The theory
 * checks that bad argument lists give their own exit codes and the usage text.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Nornevik.Tests.Programs
{
    public class HelperProgramTests
    {
        [Fact]
        public void KillAllEndsTheNamedProcessAndLogs()
        {
            string folder = Directory.CreateTempSubdirectory("ixrirahelper").FullName;
            string sleeper = Path.Combine(folder, "ixtsleeper");
            // The distinct name lets --killall match only this copy, not other sleep processes.
            File.Copy("/bin/sleep", sleeper);
            // Process.Start needs the execute bit on the copy.
            File.SetUnixFileMode(sleeper, UnixFileMode.UserRead | UnixFileMode.UserExecute);

            using (Process process = Process.Start(sleeper, "300"))
            {
                var result = ProgramRunner.Run("IXRIRAHelper", folder, "--killall", "ixtsleeper", "SIGTERM");

                // The helper's output is the failure message, so a failed run shows what it
                // printed.
                Assert.True(result.ExitCode == 0, result.Output);
                Assert.True(process.WaitForExit(10000));
                string log = Path.Combine(folder, string.Format("BelnoRen_{0:yyyy-MM-dd}.log", DateTime.Now));
                Assert.Contains("IXRIRA! Pro VPN log started", File.ReadAllText(log));
            }
        }

        [Theory]
        [InlineData(1, "--killall")]
        [InlineData(1, "--kextload")]
        [InlineData(1, "--sib-firewall-disable-selected", "a", "b")]
        [InlineData(2, "--unknown")]
        [InlineData(3, "--killall", "ixtsleeper", "SIGFOO")]
        public void WrongArgumentsExitWithTheirCodeAndUsage(int exitCode, params string[] args)
        {
            // The data gives 1 for wrong argument counts, 2 for an unknown option and 3 for an
            // unknown signal name.
            var result = ProgramRunner.Run("IXRIRAHelper", Directory.CreateTempSubdirectory("ixrirahelper").FullName, args);

            Assert.Equal(exitCode, result.ExitCode);
            Assert.Contains("Usage: belnoren", result.Output);
        }
    }
}
