/*
 * Gathers information about the local system and network by running command-line tools in child
 * processes. One path runs a chain of commands asynchronously. DiagnosticsRun starts the first
 * command, and each exit, handled in CmdExitedSync, raises progress and starts the next, until the
 * chain ends or a cancel flag stops it; DiagnosticsCompleted reports the outcome. The other path
 * runs commands synchronously to build a text report of static and dynamic environment properties,
 * plus file listings and runtime details. Both paths share one StringBuilder: the output handlers
 * fill it under a lock, and whichever code reads the result empties it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Nornevik.OSX.Util;

namespace QUALAREN.Diagnostics
{
	/// <summary>
	/// There is a single instance, reached through Instance; the private constructor stops callers
	/// from creating others.
	/// </summary>
	public class EnvironmentDiagnosticsManager
	{
		/// <summary>
		/// This is volatile so that a thread which skips the lock in Instance sees a fully assigned
		/// reference.
		/// </summary>
		private static volatile EnvironmentDiagnosticsManager _instance;	
		/// <summary>
		/// Shared buffer for child process output; every access locks on the builder itself,
		/// because output events arrive on other threads.
		/// </summary>
		private StringBuilder _stringBuilderLog;
		/// <summary>
		/// DiagnosticsCancel sets this and CmdExitedSync reads it when the running command exits;
		/// it is volatile because the two can run on different threads.
		/// </summary>
		private volatile Boolean canceled;
		/// <summary>
		/// True between DiagnosticsStarted and DiagnosticsCompleted; it switches the line format
		/// used in Cmd_OutputReceived.
		/// </summary>
		private Boolean _diagnosticsRunning = false;
		
		/// <summary>
		/// Number of finished chain steps; CmdExitedSync uses it to choose which command starts
		/// next.
		/// </summary>
		private int diagnosticIndex = 0;
		/// <summary>
		/// Used only to name the command in the exit log message.
		/// </summary>
		private string lastDiagnosticCommand = string.Empty;

		/// <summary>
		/// Name and command for each property of the static report; the fetch methods store each
		/// command's output back into the property's Value.
		/// </summary>
		private List<EnvironmentProperty> _environmentPropertiesStatic;
		private List<EnvironmentProperty> _environmentPropertiesDynamic;

		/// <summary>
		/// The getter is private, so only the dynamic report reads it. It must be set before
		/// EnvironmentPropertiesDynamicReportGet runs; otherwise the resulting exception's message
		/// ends that report.
		/// </summary>
		public IProxyServerService ProxyServerService
		{
			private get;
			set;
		}
		
		/// <summary>
		/// Each event starts with an empty delegate, so raising it with no subscribers does not
		/// throw.
		/// </summary>
		public event EventHandler DiagnosticsStarted = delegate {};

		private void OnDiagnosticsStarted(EventArgs args)
		{
			// Set before the handlers run, so output captured from here on gets the "> " prefix.
			_diagnosticsRunning = true;
			this.DiagnosticsStarted(this, args);
		}

		public event EventHandler DiagnosticsStoppingStarted = delegate { };

		public event EventHandler<EventDiagnosticsCompletedArgs> DiagnosticsCompleted = delegate { };
		private void OnDiagnosticsCompleted(EventDiagnosticsCompletedArgs args)
		{
			_diagnosticsRunning = false;
			this.DiagnosticsCompleted(this, args);
		}

		public event EventHandler<LogMessageEventArgs> LogMessage = delegate{};
		private void OnLogMessage(LogMessageEventArgs args)
		{
			this.LogMessage(this,args);
		}

		public event EventHandler<UpdateProgressEventArgs> UpdateProgress = delegate { };
		private void OnUpdateProgress(UpdateProgressEventArgs args)
		{
			this.UpdateProgress(this, args);
		}
		
		/// <summary>
		/// Double-checked locking: the lock is taken only while no instance exists, and the second
		/// null test stops two threads that both saw null from each creating one.
		/// </summary>
		public static EnvironmentDiagnosticsManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_lockObject)
					{
						if (_instance == null)
						{
							_instance = new EnvironmentDiagnosticsManager();
						}
					}
				}

				return _instance;
			}
		}

		private EnvironmentDiagnosticsManager()
		{
			_stringBuilderLog = new StringBuilder();

			// Each of these commands runs once per static report, through RunShellCommandSync.
			_environmentPropertiesStatic = new List<EnvironmentProperty>
			{
				new EnvironmentProperty("Core OS name", @"uname", @"-s"),
				new EnvironmentProperty("Host network name (node name)", @"uname", @"-n"),

				new EnvironmentProperty("Core OS release version", @"uname", @"-r"),
				new EnvironmentProperty("Core OS release", @"uname", @"-v"),

				new EnvironmentProperty("Processor", @"uname", @"-p"),
				new EnvironmentProperty("Processor architecture", @"uname", @"-m"),

				new EnvironmentProperty("Software: ", @"system_profiler", @"SPSoftwareDataType"),
				new EnvironmentProperty("Hardware", @"system_profiler", @"SPHardwareDataType")
			};

			// Rerun on every dynamic report; the bash entries go through the shell so that the
			// pipe to grep works.
			_environmentPropertiesDynamic = new List<EnvironmentProperty>
			{
				new EnvironmentProperty("Network", @"system_profiler", @"SPNetworkDataType"),
				new EnvironmentProperty("AirPort", @"system_profiler", @"SPAirPortDataType"),
				new EnvironmentProperty("Firewall", @"system_profiler", @"SPFirewallDataType"),
				new EnvironmentProperty("Network location", @"system_profiler", @"SPNetworkLocationDataType"),

				new EnvironmentProperty("Tun/Tap kernel extensions (kextstat)", @"/bin/bash",  @"-c ""kextstat | grep -e tun -e tap"""),
				new EnvironmentProperty("Tun kernel extension (Extensions)", @"/bin/bash",  @"-c ""ls /Library/Extensions | grep -e tun.kext"""),
				new EnvironmentProperty("Tap kernel extension (Extensions)", @"/bin/bash",  @"-c ""ls /Library/Extensions | grep -e tap.kext"""),
				new EnvironmentProperty("Tun kernel extension (StartupItems)", @"/bin/bash", @"-c ""ls /Library/StartupItems | grep -e tun"""),
				new EnvironmentProperty("Tap kernel extension (StartupItems)", @"/bin/bash", @"-c ""ls /Library/StartupItems | grep -e tap"""),

				new EnvironmentProperty("Network interfaces", @"ifconfig", @"-a"),

				new EnvironmentProperty("Routing table (IPv4 only)", @"netstat", @"-nr -f inet")
			};
		}
		
		/// <summary>
		/// Starts the chain and returns at once. The first command is netstat -nr, and
		/// CmdExitedSync chooses each later step. Resetting the index and the flag here lets a
		/// finished or canceled run start again.
		/// </summary>
		public void DiagnosticsRun()
		{
			OnDiagnosticsStarted(EventArgs.Empty);

			diagnosticIndex = 0;
			canceled = false;

			RunDiagnosticCommandAsync(@"netstat", "-nr");
		}

		/// <summary>
		/// This only raises the flag. The command already running is not stopped, and the run ends
		/// with Canceled once that command exits.
		/// </summary>
		public void DiagnosticsCancel()
		{
			DiagnosticsStoppingStarted(this, EventArgs.Empty);
			canceled = true;
		}

		/// <summary>
		/// Runs every static and dynamic command synchronously, so it blocks until all of them have
		/// exited.
		/// </summary>
		public String EnvironmentReportGet()
		{
			return EnvironmentPropertiesStaticReportGet() + Environment.NewLine + EnvironmentPropertiesDynamicReportGet();
		}

		public String EnvironmentPropertiesStaticReportGet()
		{
			string text = string.Empty;

			// A failure stops the listing, and the exception message is appended to the text built
			// so far.
			try
			{
				EnvironmentPropertiesStaticFetch();

				foreach (EnvironmentProperty property in _environmentPropertiesStatic)
				{
					text += Environment.NewLine + SystemPropertyReportGenerate(property);
				}
			}
			catch (Exception ex)
			{
				text += ex.Message;
			}

			return text;
		}

		public String EnvironmentPropertiesDynamicReportGet()
		{
			string text = string.Empty;

			try
			{
				EnvironmentPropertiesDynamicFetch();

				foreach (EnvironmentProperty property in _environmentPropertiesDynamic)
				{
					text += Environment.NewLine + SystemPropertyReportGenerate(property);
				}

				// The extra sections follow the property lines in this fixed order.
				text += Environment.NewLine + ProxySettingsReportCreate();
				
				text += Environment.NewLine + OpenVpnReportCreate();

				text += Environment.NewLine + PPPDProxyReportCreate();

				text += Environment.NewLine + PPPDReportCreate();

				text += Environment.NewLine + IXRIRAHelperReportCreate();

				text += Environment.NewLine + MonoReportCreate();
			}
			catch (Exception ex)
			{
				text += ex.Message;
			}

			return text;
		}
		
		/// <summary>
		/// Runs one chain step. If starting the command throws, there is no exit to wait for and
		/// the chain would stall, so a one-shot 500 ms timer calls CmdExitedSync instead and the
		/// run moves on to the next step.
		/// </summary>
		private void RunDiagnosticCommandAsync(String command, String args)
		{
			lastDiagnosticCommand = command+" "+args;

			try
			{
				RunShellCommandAsync(command, args);
			}
			catch (Exception ex)
			{
				OnLogMessage(new LogMessageEventArgs(command + " failed: " + ex.Message));

				var timer = new System.Timers.Timer (500);
				// FALSE: will Raise the Elapsed event only once
				timer.AutoReset= false;
				timer.Elapsed += CmdExitedTimer;
				timer.Start ();
			}
		}

		/// <summary>
		/// Starts the process and returns without waiting. Output lines reach Cmd_OutputReceived on
		/// other threads, and CmdExitedSync runs as a continuation of a task that waits for the
		/// process to exit.
		/// </summary>
		private void RunShellCommandAsync(String command, String args)
		{
			OnLogMessage(new LogMessageEventArgs("Running "+command + " " + args + " ..."));

			Process commandProcess = new Process();
			commandProcess.EnableRaisingEvents = true;
			commandProcess.OutputDataReceived += Cmd_OutputReceived;
			commandProcess.ErrorDataReceived += Cmd_OutputReceived;

			ProcessStartInfo commandStartInfo = commandProcess.StartInfo;
			commandStartInfo.FileName = command;
			commandStartInfo.Arguments = args;

			commandStartInfo.CreateNoWindow = true;
			commandStartInfo.UseShellExecute = false;
			commandStartInfo.RedirectStandardInput = true;
			commandStartInfo.RedirectStandardOutput = true;
			commandStartInfo.RedirectStandardError = true;

			// Throwing here lets RunDiagnosticCommandAsync fall back to the timer.
			Boolean started = commandProcess.Start();
			
			if ( !started )
			{
				throw new Exception(String.Format("Failed to start process {0}", command));
			}

			// Clearing after the start drops output left from an earlier command. Reading begins
			// only with the next lines, so none of this process's output is lost.
			lock (_stringBuilderLog) { _stringBuilderLog.Clear(); }

			commandProcess.BeginOutputReadLine();
			commandProcess.BeginErrorReadLine();

			TaskHelper.ContinueWith (Task.Factory.StartNew (() => commandProcess.WaitForExit ()), CmdExitedSync);
		}

		/// <summary>
		/// Blocks until the process exits and returns its stdout and stderr lines as one string.
		/// </summary>
		private string RunShellCommandSync(String command, String args)
		{
			string report = String.Empty;

			lock (_stringBuilderLog) { _stringBuilderLog.Clear(); }

			Process commandProcess = new Process();
			commandProcess.EnableRaisingEvents = true;
			commandProcess.OutputDataReceived += Cmd_OutputReceived;
			commandProcess.ErrorDataReceived += Cmd_OutputReceived;

			ProcessStartInfo commandStartInfo = commandProcess.StartInfo;
			commandStartInfo.FileName = command;
			commandStartInfo.Arguments = args;

			commandStartInfo.CreateNoWindow = true;
			commandStartInfo.UseShellExecute = false;
			commandStartInfo.RedirectStandardInput = true;
			commandStartInfo.RedirectStandardOutput = true;
			commandStartInfo.RedirectStandardError = true;

			Boolean started = commandProcess.Start();
			if ( !started )
			{
				throw new Exception(String.Format("Failed to start process {0}", command));
			}

			lock (_stringBuilderLog) { _stringBuilderLog.Clear(); }

			commandProcess.BeginOutputReadLine();
			commandProcess.BeginErrorReadLine();

			// WaitForExit with no timeout also waits for the redirected streams to reach end of
			// file, so the buffer holds every line when it is read.
			commandProcess.WaitForExit();

			lock (_stringBuilderLog)
			{
				report = _stringBuilderLog.ToString();
				_stringBuilderLog.Clear();
			}

			return report;
		}
 
		/// <summary>
		/// Runs after each chain step exits, either from the task continuation or, after a start
		/// failure, from the timer through the dispatcher. It logs the captured output, then either
		/// ends a canceled run or advances the index and starts the next step.
		/// </summary>
		private void CmdExitedSync()
		{
			string output;
			lock (_stringBuilderLog)
			{
				output = this._stringBuilderLog.ToString();
				this._stringBuilderLog.Clear();
			}
			OnLogMessage(new LogMessageEventArgs(output));

			OnLogMessage (new LogMessageEventArgs ("Diagnostics: " + lastDiagnosticCommand + " exited"));

			// Cancel takes effect only here, between steps.
			if (canceled)
			{
				diagnosticIndex = 0;
				ServiceLocator.Dispatcher.Invoke (() => 
				{
					OnDiagnosticsCompleted(new EventDiagnosticsCompletedArgs(DiagnosticsCompletionStatus.Canceled));
				});
				return;
			}

			diagnosticIndex++;
			// Fixed number of steps after the first netstat; it is sent as the total with each
			// progress update.
			int diagnosticsCount = 8;
			OnUpdateProgress(new UpdateProgressEventArgs(diagnosticIndex, diagnosticsCount));

			// Example: after the first netstat exits, the index becomes 1, progress reports 1 of 8
			// and nslookup runs. After the ifconfig started at index 8 exits, the index passes 8,
			// and the default branch resets it and reports Success.
			switch (diagnosticIndex)
			{
				case 1:
					RunDiagnosticCommandAsync(@"nslookup", @"www.redhat.com");
					break;
				case 2:
					RunDiagnosticCommandAsync(@"ping", @"-c 5 edge-node.example");
					break;
				case 3:
					RunDiagnosticCommandAsync(@"ping", @"-c 5 relay.tunnel-provider.example");
					break;
				case 4:
					RunDiagnosticCommandAsync(@"ping", @"-c 5 google.com");
					break;
				case 5:
					PacketRouteTrace(@"edge-node.example");
					break;
				case 6:
					PacketRouteTrace(@"relay.tunnel-provider.example");
					break;
				case 7:
					// The trace target comes from application settings rather than being fixed in
					// code.
					PacketRouteTrace(Properties.Settings.Default.DiagnosticsTraceRouteAddress);
					break;
				case 8:
					RunDiagnosticCommandAsync(@"ifconfig", String.Empty);
					break;
				default:
					diagnosticIndex = 0;
					OnDiagnosticsCompleted(new EventDiagnosticsCompletedArgs(DiagnosticsCompletionStatus.Success));
					break;
			}
		}

		/// <summary>
		/// The host is quoted so that traceroute receives it as one argument; -I makes traceroute
		/// send ICMP echo probes.
		/// </summary>
		private void PacketRouteTrace(String domain)
		{
			RunDiagnosticCommandAsync(@"traceroute", String.Format(@"-I ""{0}""", domain));
		}

		private void CmdExitedTimer(object sender, ElapsedEventArgs e)
		{
			ServiceLocator.Dispatcher.Invoke (CmdExitedSync);
		}

		/// <summary>
		/// Handles both stdout and stderr of every process, so the two streams are interleaved in
		/// arrival order. Null and empty lines are dropped; null marks the end of a stream.
		/// </summary>
		void Cmd_OutputReceived(object o, DataReceivedEventArgs e) 
		{
			if (String.IsNullOrEmpty(e.Data))
			{
				return;
			}
			
			lock (_stringBuilderLog)
			{
				// During a run, each line starts on a new line with a "> " prefix. Otherwise lines
				// are joined by newlines with none before the first, so "a" then "b" gives "a",
				// newline, "b".
				if (_diagnosticsRunning)
				{
					_stringBuilderLog.Append(Environment.NewLine + "> " + e.Data);
				}
				else
				{
					if (_stringBuilderLog.Length > 0)
					{
						_stringBuilderLog.Append(Environment.NewLine + e.Data);
					}
					else
					{
						_stringBuilderLog.Append(e.Data);
					}
				}
			}
		}

		/// <summary>
		/// Stores each command's output in its property. An exception ends the loop silently, and
		/// the remaining properties are not refreshed.
		/// </summary>
		private void EnvironmentPropertiesStaticFetch()
		{
			try
			{
				foreach (EnvironmentProperty property in _environmentPropertiesStatic)
				{
					property.Value = RunShellCommandSync(property.CommandName, property.CommandArgs);
				}
			}
			catch (Exception)
			{
			}
		}

		private void EnvironmentPropertiesDynamicFetch()
		{
			try
			{
				foreach (EnvironmentProperty property in _environmentPropertiesDynamic)
				{
					property.Value = RunShellCommandSync(property.CommandName, property.CommandArgs);
				}
			}
			catch (Exception)
			{
			}
		}
		
		private String SystemPropertyReportGenerate(EnvironmentProperty property)
		{
			return "\t" + property.Name + ": " + property.Value;
		}

		/// <summary>
		/// Lists the openvpn path inside the bundle resources. An error from ls arrives through the
		/// stderr handler, so a missing file shows up as text in the report rather than as an
		/// exception.
		/// </summary>
		private String OpenVpnReportCreate()
		{
			String text = "openvpn: ";
			
			try
			{
				var amPath = FileManager.MainBundleResourcePathGet();
				var ovpnPath = Path.Combine(amPath, @"VpnClients", @"openvpn");
				text += Environment.NewLine + RunShellCommandSync(@"ls", @"-la """ + ovpnPath + @"""");
				
			}
			catch (Exception ex)
			{
				text += ex.Message;
			}

			return text;
		}

		private String PPPDProxyReportCreate()
		{
			String text = "PPPDProxy: ";

			try
			{
				var amPath = FileManager.MainBundleResourcePathGet();
				var pppdProxyPath = Path.Combine(amPath, @"VpnClients", @"PPPDProxy.APP", @"Contents", @"MacOS", @"PPPDProxy");
				text += Environment.NewLine + RunShellCommandSync("ls", @"-la """ + pppdProxyPath + @"""");
			}
			catch (Exception ex)
			{
				text += ex.Message;
			}

			return text;
		}

		/// <summary>
		/// This path is fixed, so no bundle lookup is needed.
		/// </summary>
		private String PPPDReportCreate()
		{
			String text = "pppd: ";

			try
			{
				text += Environment.NewLine + RunShellCommandSync("ls", @"-la /usr/sbin/pppd");
			}
			catch (Exception ex)
			{
				text += ex.Message;
			}

			return text;
		}

		private String IXRIRAHelperReportCreate()
		{
			String text = "IXRIRAHelper: ";

			try
			{
				var amPath = FileManager.MainBundleResourcePathGet();
				var ixriraPath = Path.Combine(amPath, @"Applications", @"IXRIRAHelper.app", @"Contents", @"MacOS", @"IXRIRAHelper");
				text += Environment.NewLine + RunShellCommandSync("ls", @"-la """ + ixriraPath + @"""");
			}
			catch (Exception ex)
			{
				text += ex.Message;
			}

			return text;
		}

		private String MonoRuntimeEnvironmentVariableValueGet()
		{
			String text = String.Empty;

			try
			{
				text = ProcessManager.CurrentProcessInfoGet("MONO_RUNTIME");
			}
			catch (Exception ex)
			{
				text = ex.Message;
			}

			return text;
		}

		/// <summary>
		/// Calls the runtime's non-public static GetDisplayName through reflection. It returns
		/// empty when the Mono.Runtime type or the method is absent.
		/// </summary>
		private String MonoRuntimeVersionGet()
		{
			String text = String.Empty;

			Type type = Type.GetType("Mono.Runtime");
			if (type != null)
			{
				var method = type.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static);
				if (method != null)
				{
					text = (string)method.Invoke(null, null);
				}
			}

			return text;
		}

		private String MonoReportCreate()
		{
			String text = "Mono framework: ";

			try
			{
				String mrev = MonoRuntimeEnvironmentVariableValueGet();
				text += Environment.NewLine + "MONO_RUNTIME environment variable value (available only if Mono framework has been installed separately): " + mrev;

				String mver = MonoRuntimeVersionGet();
				text += Environment.NewLine + "Mono runtime version: " + mver;
			}
			catch (Exception ex)
			{
				text += ex.Message;
			}

			return text;
		}

		private String ProxySettingsReportCreate()
		{
			return ProxyServerService.GetProxySettingsReport();
		}

		/// <summary>
		/// Lock target used while Instance creates the object; as a static field initializer, it is
		/// set before Instance is first read.
		/// </summary>
		private static object _lockObject = new object();
	}
}
