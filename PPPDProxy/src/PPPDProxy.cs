/*
 * Runs macOS pppd as a PPTP client and stops it again. Connect validates its three strings and
 * switches the process to the user and group IDs held in PermissionsManager. It then starts
 * /usr/sbin/pppd with a built command line, writes the password to pppd's standard input and
 * blocks until pppd exits, logging each output line and a text for the exit code. Disconnect sets
 * the same IDs, runs sudo killall pppd and waits for it to finish. Each call starts its own
 * process, and no state is kept between calls.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.ComponentModel;

namespace PPPDProxy
{
	public class PPPDProxy
	{
		/// <summary>
		/// The index is the pppd exit status: element n describes code n, so the order must follow
		/// pppd's numbering from 0 to 25.
		/// </summary>
		readonly string[] pppdExitCodeMessages = new[]
		{
			//0
			"Pppd has detached, or otherwise the connection was successfully established and terminated  at the peer's request.",
			//1
			"An immediately fatal error of some kind occurred, such as an essential system call failing, or running out of virtual memory.",
			//2
			"An error was detected in processing the options given, such as two mutually exclusive  options being used.",
			//3
			"Pppd is not setuid-root and the invoking user is not root.",
			//4
			"The  kernel does not support PPP, for example, the PPP kernel driver is not included or cannot be loaded.",
			//5
			"Pppd terminated because it was sent a SIGINT, SIGTERM or SIGHUP signal.",
			//6
			"The serial port could not be locked.",
			//7
			"The serial port could not be opened.",
			//8
			"The connect script failed (returned a non-zero exit status).",
			//9
			"The command specified as the argument to the pty option could not be run.",
			//10
			"The PPP negotiation failed, that is, it didn't reach the point where at least one network pro-tocol protocol (e.g. IP) was running.",
			//11
			"The peer system failed (or refused) to authenticate itself.",
			//12
			"The link was established successfully and terminated because it was idle.",
			//13
			"The  link  was  established  successfully  and  terminated  because the connect time limit was reached.",
			//14
			"Callback was negotiated and an incoming call should arrive shortly.",
			//15
			"The link was terminated because the peer is not responding to echo requests.",
			//16
			"The link was terminated by the modem hanging up.",
			//17
			"The PPP negotiation failed because serial loopback was detected.",
			//18
			"The init script failed (returned a non-zero exit status).",
			//19
			"We failed to authenticate ourselves to the peer.",
			//20
			"Terminal failed",
			//21
			"Device error",
			//22
			"Traffic limit",
			//23
			"Peer not authorized",
			//24
			"CNID authentication failed",
			//25
			"Peer unreachable"
		};




		public PPPDProxy()
		{
		}

		/// <summary>
		/// Blocks for the whole session and returns only after pppd exits. It throws if an argument
		/// is empty, if an ID change fails or if pppd cannot start.
		/// </summary>
		public void Connect(string remoteAddress, string userName, string password)
		{
			Logger.WriteLine("PPPDProxy.Connect()");

			ConnectArgumentsCheck(remoteAddress, userName, password);

			// Runs before pppd is spawned, so the child process inherits these IDs.
			PermissionsManager.PermissionsSet(PermissionsManager.UIDRoot, PermissionsManager.GIDWheel);

			ConnectImpl(remoteAddress, userName, password);
		}

		public void Disconnect()
		{
			Logger.WriteLine("PPPDProxy.Disconnect()");

			PermissionsManager.PermissionsSet(PermissionsManager.UIDRoot, PermissionsManager.GIDWheel);

			DisconnectImpl();
		}

		/// <summary>
		/// Checks run in parameter order, so the first bad value is the one named in the exception.
		/// </summary>
		private void ConnectArgumentsCheck(string remoteAddress, string userName, string password)
		{
			remoteAddress.ThrowExceptionIfNUllOrEmpty("remoteAddress");

			userName.ThrowExceptionIfNUllOrEmpty("userName");

			password.ThrowExceptionIfNUllOrEmpty("password");
		}

		private void ConnectImpl(string remoteAddress, string userName, string password)
		{
			Logger.WriteLine("PPPDProxy.ConnectImpl()");

			Process pppd = new Process();
			// Both streams share one handler, so stderr and stdout lines end up in the same log
			// with nothing to tell them apart.
			pppd.OutputDataReceived += PppdOutputReceived;
			pppd.ErrorDataReceived += PppdOutputReceived;

			//---------------------------------------------------------------------------------------------
			// MAC OS X
			ProcessStartInfo startInfo = pppd.StartInfo;
			startInfo.FileName = "/usr/sbin/pppd";
			startInfo.Arguments = PPPPArgumentsCreate(remoteAddress, userName);;

			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			// Input carries the password as an options file (file /dev/stdin) and is then closed, so
			// no process listing shows the password and pppd cannot block waiting for a terminal.
			startInfo.RedirectStandardInput = true;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;

			Logger.WriteLine("Starting pppd...");
			bool started = pppd.Start();
			Logger.WriteLine("After Starting pppd...");

			if (started)
			{
				Logger.WriteLine("pppd started");
				// The password is sent as a pppd options line. Backslashes are doubled first, then
				// quotes are escaped, so a"b becomes password "a\"b". Swapping the two Replace
				// calls would also double the backslash added before each quote.
				pppd.StandardInput.WriteLine("password \"" + password.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
				// Closing input gives pppd end of file on /dev/stdin, so it stops reading options
				// there.
				pppd.StandardInput.Close();
				// Asynchronous reading must start before WaitForExit; otherwise a full output pipe
				// could stall pppd.
				pppd.BeginOutputReadLine();
				pppd.BeginErrorReadLine();

				Logger.WriteLine("Waiting for pppd process to terminate...");
				// With nodetach among the arguments, pppd stays in the foreground, so this wait
				// lasts for the whole connection.
				pppd.WaitForExit();

				// Refresh discards cached process information before ExitCode is read.
				pppd.Refresh();
				int exitCode = pppd.ExitCode;
				Logger.WriteLine(string.Format("pppd process return code: {0}. Description: {1}", exitCode.ToString(), PppdExitCode2Description(exitCode)));

			}

			else
			{
				Logger.WriteLine("pppd failed to start");
				throw new Exception(string.Format("Failed to start process \"{0}\"", "/usr/sbin/pppd"));
			}
		}

		/// <summary>
		/// Builds the pppd command line; only the address and the user name vary, and each is
		/// quoted by QuoteArgument. The file /dev/stdin option makes pppd read more options from
		/// standard input, where ConnectImpl writes the password line. The logfd 1 option sends
		/// pppd's log to standard output, which PppdOutputReceived relays.
		/// </summary>
		string PPPPArgumentsCreate(string remoteAddress, string userName)
		{
			//---------------------------------------------------------------------------------------------
			// MAC OS X
			string arguments = string.Format("serviceid 5BE14D3A-7B94-4704-ADE0-9883B189199E debug logfile /tmp/ppp.log plugin /System/Library/SystemConfiguration/PPPController.bundle/Contents/PlugIns/PPPDialogs.ppp plugin pptp.ppp remoteaddress {0} redialcount 1 redialtimer 5 idle 1800 mru 1500 mtu 1448 receive-all novj 0:0 noipdefault ipcp-accept-local ipcp-accept-remote user {1} file /dev/stdin hide-password noaskpassword looplocal defaultroute usepeerdns mppe-128 nodetach logfd 1", QuoteArgument(remoteAddress), QuoteArgument(userName));

			return arguments;
		}

		/// <summary>
		/// Wraps a value in quotes as one argument, using the backslash-and-quote convention.
		/// Backslashes matter only when they come before a quote or the closing quote; null becomes
		/// an empty quoted argument.
		/// </summary>
		static string QuoteArgument(string value)
		{
			if (value == null)
				return "\"\"";

			StringBuilder builder = new StringBuilder("\"");
			// Counts a pending run of backslashes; they are written only once the next character
			// shows whether they come before a quote.
			int backslashes = 0;

			foreach (char c in value)
			{
				if (c == '\\')
				{
					++backslashes;
					continue;
				}

				if (c == '"')
				{
					// A run of n backslashes becomes 2n+1: each is doubled to stay literal, and
					// one more escapes the quote. For example, a\"b yields "a\\\"b".
					builder.Append('\\', backslashes * 2 + 1);
					builder.Append('"');
				}

				else
				{
					// Backslashes not followed by a quote are literal and are copied unchanged.
					builder.Append('\\', backslashes);
					builder.Append(c);
				}

				backslashes = 0;
			}

			// A trailing run is doubled so that the closing quote is not escaped: c:\ becomes
			// "c:\\".
			builder.Append('\\', backslashes * 2);
			builder.Append('"');

			return builder.ToString();
		}

		string PppdExitCode2Description(int exitCode)
		{
			string exitCodeDescription = "Unknown description";

			// Codes outside 0 to 25, including negative ones, keep the default text.
			if (exitCode >= 0 && exitCode < pppdExitCodeMessages.Length)
			{
				exitCodeDescription = pppdExitCodeMessages[exitCode];
			}

			return exitCodeDescription;
		}

		/// <summary>
		/// Stops every process named pppd through sudo killall, not only one started here. It waits
		/// for killall to exit but not for pppd itself.
		/// </summary>
		void DisconnectImpl()
		{
			Process sudo = new Process();
			sudo.OutputDataReceived += SudoOutputReceived;
			sudo.ErrorDataReceived += SudoOutputReceived;

			ProcessStartInfo startInfo = sudo.StartInfo;
			startInfo.FileName = "/usr/bin/sudo";
			startInfo.Arguments = "killall pppd";

			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardInput = true;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;

			bool started = sudo.Start();

			if (started)
			{
				sudo.BeginOutputReadLine();
				sudo.BeginErrorReadLine();

				Logger.WriteLine("Waiting for sudo process to terminate...");
				sudo.WaitForExit();
			}

			else
			{
				throw new Exception(string.Format("Failed to start process \"{0}\"", "/usr/bin/sudo"));
			}
		}

		/// <summary>
		/// Raised asynchronously. Empty lines and the null sent at end of stream are dropped.
		/// </summary>
		private void PppdOutputReceived(object o, DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Data))
			{
				Logger.WriteLine(e.Data);
			}
		}

		private void SudoOutputReceived(object o, DataReceivedEventArgs e)
		{
			// Logs a marker for every callback, including the final null one, before the content.
			Logger.WriteLine("PPPDProxy.SudoOutputReceived()");

			if (!string.IsNullOrEmpty(e.Data))
			{
				Logger.WriteLine(e.Data);
			}
		}
	}
}
