/*
 * Exercises the macOS utility helpers directly: ping results for loopback and for a name that does
 * not resolve, TCP port probing and search, interface lookup, shell command output handling, and
 * the per-user folder paths. The test classes share no state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ELDERIA;
using Nornevik.OSX.Util;
using Nornevik.OSX.Util.Network;
using Nornevik.OSX.Util.Networking;
using Xunit;

namespace Nornevik.Tests.OsxUtil
{
    public class PingTests
    {
        [Fact]
        public async Task SendToLoopbackSucceedsWithAnAverage_UnknownHostReported()
        {
            var result = await new Ping().Send("127.0.0.1", 1000, 3);

            Assert.Equal(PingResultType.Success, result.PingResultType);
            // Success alone is not enough; the average round-trip time must also be filled in.
            Assert.True(result.AverageRoundtripTime.HasValue);

            // A host that does not resolve: ping says so on standard error.
            Assert.Equal(PingResultType.UnknownHost, (await new Ping().Send("nosuchhost.invalid", 1000, 3)).PingResultType);
        }
    }

    public class NetHelperTests
    {
        [Fact]
        public void GetAvailableTcpPortSkipsAHeldPort()
        {
            // Port 0 lets the operating system choose a free port, so the held port is known only
            // once the listener has started.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int heldPort = ((IPEndPoint)listener.LocalEndpoint).Port;

                Assert.False(NetHelper.TcpPortAvailableCheck(heldPort));
                // With the start port held, the search must return a higher port, which shows that
                // it searches upward from its start.
                Assert.True(NetHelper.GetAvailableTcpPort(heldPort, AddressFamily.InterNetwork) > heldPort);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void GetNetworkInterfaceNameFindsByDescription()
        {
            // Looking up the loopback interface by its description returns its name "lo", and a
            // description that no interface has gives null.
            Assert.Equal("lo", NetHelper.GetNetworkInterfaceName("lo"));
            Assert.Null(NetHelper.GetNetworkInterfaceName("TAP-Windows Adapter V9"));
        }
    }

    public class ShellCommandTests
    {
        [Fact]
        public async Task ExecuteAsyncReturnsTheOutputLinesJoinedWithoutBlankOnes()
        {
            // printf writes "one", an empty line and "two"; the blank line is dropped and the rest
            // are joined with no separator, giving "onetwo".
            string output = await new ShellCommand().ExecuteAsync("/usr/bin/printf", "\"one\\n\\ntwo\\n\"");

            Assert.Equal("onetwo", output);

            // A command that writes more to standard error than a pipe holds still ends.
            Task<string> noisy = new ShellCommand().ExecuteAsync("/bin/sh", "-c \"head -c 200000 /dev/zero >&2; echo done\"");
            // The bounded Wait turns a hang into a failed assertion rather than a stuck run, and
            // the result must hold only the standard output line "done".
            Assert.True(noisy.Wait(TimeSpan.FromSeconds(30)), "the command hung on its standard error");
            Assert.Equal("done", noisy.Result);
        }
    }

    public class FileManagerTests
    {
        [Fact]
        public void FoldersLieUnderHome()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            // Every path is built from the user profile folder, so the test holds for any home
            // directory; only the system Applications folder is absolute.
            Assert.Equal(Path.Combine(home, "Library/Application Support"), FileManager.UserApplicationSupportPathGet());
            Assert.Equal(Path.Combine(home, "Documents"), FileManager.UserDocumentsPathGet());
            Assert.Equal(Path.Combine(home, "Library/Logs"), FileManager.UserLogPathGet());
            Assert.Equal("/Applications", FileManager.SystemApplicationsDirectory);
        }
    }
}
