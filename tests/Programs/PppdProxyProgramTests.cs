/*
 * Checks that PPPDProxy, given a wrong argument list, prints its usage and exits with that case's
 * code: 1 for none, 2 for bad -connect lists, 5 for -reconnect.
 */
using Xunit;

namespace Nornevik.Tests.Programs
{
    public class PppdProxyProgramTests
    {
        [Theory]
        [InlineData(1)]
        [InlineData(2, "-connect", "127.0.0.2")]
        [InlineData(2, "-connect", "127.0.0.2", "user", "extra")]
        [InlineData(5, "-reconnect")]
        public void WrongArgumentsExitWithTheirCode(int exitCode, params string[] args)
        {
            var result = ProgramRunner.Run("PPPDProxy", null, args);

            Assert.Equal(exitCode, result.ExitCode);
            Assert.Contains("Usage: pppdproxy", result.Output);
        }
    }
}
