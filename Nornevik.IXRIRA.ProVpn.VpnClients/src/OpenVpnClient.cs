/*
 * Runs an external openvpn process for one VPN connection and turns its text output into client
 * events and manager messages. StartConnection writes a config file built from the supplied config
 * text plus management directives, then launches the bundled executable with redirected streams.
 * Each output line goes through the dispatcher into ProcessString. When the process announces its
 * management TCP listener, a socket and stream are opened, the stdout/stderr handlers are
 * detached, and later lines arrive from that stream instead. ProcessString answers hold and
 * credential prompts over the socket, counts connect failures and reports exit reasons, while
 * stopping sends a SIGTERM command there and waits for exit.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using QUALAREN;
using QUALAREN.Managers;
using Resources = QUALAREN;
using Nornevik.OSX.Util;
using Nornevik.OSX.Util.Networking;

namespace Nornevik.IXRIRA.ProVpn.VpnClients
{
  using System.Net;
  using System.Net.Sockets;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Timers;
  using MonoMac.Foundation;
  using Nornevik.OSX.Util;
  using Nornevik.OSX.Util.Networking;
  using ELDERIA;

  public class OpenVpnClient : VpnClient
  {
    /// <summary>
    /// Marker text for the peer-connection line; the text after it is trimmed and split at ':' to
    /// read the peer address.
    /// </summary>
    private const string STR_PEER_CONNECTION_INITIATED_WITH = "[server] Peer Connection Initiated with [AF_INET]";
    private const string OpenVpnExecutableName = "openvpn";
    private const string ProxyCredentialsFileName = "proxy-auth.txt";
    /// <summary>
    /// Starting point given to NetHelper.GetAvailableTcpPort when ConfigPrepare picks the
    /// management port written into the config.
    /// </summary>
    private const int OPENVPN_MANAGEMENT_PORT = 13010;
    private const string ConfigFileName = "openvpn.cfg";

    private const int maxManagementInterfaceRetries = 10;

    private readonly IDispatcher _dispatcher;
    /// <summary>
    /// Auto-reset handle that StartConnection sets at the end of both its completed and abandoned
    /// paths; StopConnection waits on it before stopping the process, so a stop waits for a running
    /// start to reach its end.
    /// </summary>
    private readonly EventWaitHandle _startConnectionCompleted;
    private readonly VpnClientManager _vpnClientManager;
    /// <summary>
    /// Replaced on each StartConnection; StopConnection cancels the current one, and
    /// StartConnection checks it right after launching the process.
    /// </summary>
    private CancellationTokenSource _cancellationSource;

    private Process _processOpenVpn;
    /// <summary>
    /// Set when this class itself ends the process (SIGTERM or auth failure);
    /// ProcessOpenVpnExitedHandle reads it to decide whether the exit counts as external.
    /// </summary>
    private bool _isClosedInternally;

    /// <summary>
    /// Created together with managementSocket when the management listener line is seen, and set
    /// back to null by ManagementSocketClose.
    /// </summary>
    private StringTcpStream managementStream;
    private Socket managementSocket;

    /// <summary>
    /// Stays -1 until ConfigPrepare picks a port and writes it into the management directive.
    /// </summary>
    private int _managementInterfacePort = -1;

    /// <summary>
    /// Counts "Waiting for TUN/TAP interface" lines; it resets when it reaches 3 and when
    /// initialization completes.
    /// </summary>
    private int _waitingForTunTapInterfaceMessageCounter;
    private int _retryCounter;

    private IConnectionInfo _vpnServerToConnect;
    
    private string _configData;

    private StartingProcessState _state;

    /// <summary>
    /// Set after the first no-buffer-space line, so later copies are neither forwarded nor reported
    /// to the manager again.
    /// </summary>
    private bool _isNoBufferSpaceAvailableReceived;

    /// <summary>
    /// Holds ProxyAuthenticationFailed once a proxy rejection line is seen; ProcessSigterm checks
    /// it to choose which exit message to report.
    /// </summary>
    private VPNClientMessage? _disconnectReason;

    /// <summary>
    /// Started is set during launch and stays set once ProcessNewStarted is added after it.
    /// </summary>
    [Flags]
    private enum StartingProcessState
    {
      Initial                 = 0x00,
      Started                 = 0x01,
      ProcessPreviousKilled   = 0x02,
      ProcessNewStarted       = 0x04
    };

    /// <summary>
    /// configData is stored unchanged and is only read later, when ConfigPrepare edits a copy of it
    /// on each start.
    /// </summary>
    public OpenVpnClient(VpnClientManager vpnClientManager, IDispatcher dispatcher, string configData)
    {
      if (null == vpnClientManager)
      {
        throw new ArgumentNullException("vpnClientManager");
      }

      if (null == dispatcher)
      {
        throw new ArgumentNullException("dispatcher");
      }

      // Starts unsignaled; the first set comes from StartConnection.
      _startConnectionCompleted = new EventWaitHandle(false, EventResetMode.AutoReset);
      _cancellationSource = new CancellationTokenSource();

      _vpnClientManager = vpnClientManager;
      _dispatcher = dispatcher;
      _configData = configData;
    }

    /// <summary>
    /// Returns true whatever the state of the process.
    /// </summary>
    public override bool IsOpenVpnServiceStopped
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Stops any process from a previous start, launches a new one and signals completion. The
    /// connection itself is reported later, through ProcessString, as output arrives.
    /// </summary>
    public override async Task StartConnection(Server server)
    {
      Logger.WriteLine(DebugSink.CommandLine, "OpenVPNClient.StartConnection(server = {0})", server);

      if (null == server)
      {
        throw new ArgumentNullException("server");
      }

      // A stop cancels only the connection it stops; each start gets a fresh source.
      _cancellationSource = new CancellationTokenSource();

      // A previous start leaves Started set, so its process is sent SIGTERM and awaited before a
      // new config and process replace it.
      if (0 != (_state & StartingProcessState.Started))
      {
        Logger.WriteLine(DebugSink.CommandLine,"OpenVPNClient.StartConnection(). Re-starting OpenVpn client. State = {0}", _state);

        await OpenVpnProcessStop();
      }

      // Plain assignment rather than OR, so ProcessNewStarted from the previous run is cleared.
      _state = StartingProcessState.Started;

      _vpnServerToConnect = server;

      // Synchronous: it returns once the process is launched and its asynchronous reads have
      // begun.
      OpenVpnProcessStart();

      // Catches a StopConnection that cancelled during the launch; the process just started is
      // asked to stop and the start is reported as cancelled.
      if (true == _cancellationSource.IsCancellationRequested)
      {
        Logger.WriteLine(DebugSink.CommandLine, "OpenVPNClient.StartConnection(). Abandoning connection request to server: {0}. OpenVPN process will be closed.", server.IpAddress);

        OnOutputReceived(new OutputReceivedEventArgs(string.Format("Abandoning connection request to server: {0}. OpenVPN process will be closed.", server.IpAddress)));

        OpenVpnProcessStop();

        Logger.WriteLine(DebugSink.CommandLine, "OpenVPNClient.StartConnection(). Request for connection to server: {0} was cancelled", server.IpAddress);

        OnConnectionCancelled(EventArgs.Empty);
        // Releases a StopConnection that is waiting on the handle.
        _startConnectionCompleted.Set();

        return;
      }

      // Added only on the normal path, so Started and ProcessNewStarted both set mark a start that
      // ran to its end.
      _state |= StartingProcessState.ProcessNewStarted;
      _startConnectionCompleted.Set();
    }

    /// <summary>
    /// Throws if no start was ever requested. Otherwise it cancels the current source, waits for
    /// StartConnection to signal, and then sends SIGTERM and waits for exit.
    /// </summary>
    public override async Task StopConnection()
    {
      Logger.WriteLine(DebugSink.CommandLine, "OpenVPNClient.StopConnection()");

      if (StartingProcessState.Initial == _state)
      {
        throw new InvalidOperationException("Open VPN client connection wasn't requested.");
      }

      _cancellationSource.Cancel();

      // WaitOne blocks a pool thread instead of the caller; the auto-reset handle is consumed by
      // this wait.
      await Task.Factory.StartNew(() => _startConnectionCompleted.WaitOne());

      await OpenVpnProcessStop();
    }

    /// <summary>
    /// Stops processes by executable name through ProcessManager, without using _processOpenVpn,
    /// and wraps its failure in a disconnect exception.
    /// </summary>
    public override async Task StopConnectionIfExists()
    {
      try
      {
        await ProcessManager.ProcessStop(OpenVpnExecutableName);
      }
      catch (ProcessManagerException processManagerException)
      {
        throw new QUALAREN.Exceptions.VpnClientDisconnectOperationException(processManagerException, "Open VPN");
      }
    }

    /// <summary>
    /// Order matters: ConfigPrepare also picks the management port, the file must be written before
    /// the process reads it, and output reading can only begin after Start.
    /// </summary>
    private void OpenVpnProcessStart()
    {
      string configPath = ConfigPathGet();
      string configData = ConfigPrepare(_vpnServerToConnect);
      ConfigSave(configPath, configData);

      _processOpenVpn = ProcessCreate(configPath);

      bool openVpnStarted = _processOpenVpn.Start();
      Logger.WriteLine(DebugSink.CommandLine, "openvpn started:" + openVpnStarted);

      // Output and error lines both go to Process_DataReceived until the management stream takes
      // over.
      _processOpenVpn.BeginOutputReadLine();
      _processOpenVpn.BeginErrorReadLine();

      _processOpenVpn.StandardInput.AutoFlush = true;
    }

    /// <summary>
    /// Does nothing if no process exists or it has already exited. The SIGTERM travels over the
    /// management socket, so it only reaches the process once ProcessString has connected that
    /// socket.
    /// </summary>
    private async Task OpenVpnProcessStop()
    {
      if (_processOpenVpn != null && !_processOpenVpn.HasExited)
      {
        _isClosedInternally = true;
        Logger.WriteLine(DebugSink.CommandLine, "sending signal SIGTERM");
        SendCommand("signal SIGTERM\n");
        // WaitForExit blocks, so it runs on a pool thread while the caller awaits it.
        await Task.Run(() => _processOpenVpn.WaitForExit());
      }
    }

    private string ConfigPathGet()
    {
      // The config sits in the app-managed data folder and is rewritten on every start.
      return System.IO.Path.Combine(ServiceLocator.EnvironmentManager.AppDataPathGet(AppDataManagementType.ManagedByApp), ConfigFileName);
    }

    private string ProxyCredentialsFilePathGet()
    {
      return System.IO.Path.Combine(ServiceLocator.EnvironmentManager.AppDataPathGet(AppDataManagementType.ManagedByApp), ProxyCredentialsFileName);
    }

    /// <summary>
    /// Removes three directives from the stored config and appends management directives.
    /// management-hold makes openvpn wait for a "hold release" command, and
    /// management-query-passwords sends credential prompts over the management socket, both handled
    /// in ProcessString. It then adds either connection blocks or one remote line.
    /// </summary>
    internal string ConfigPrepare(IConnectionInfo server)
    {
      if (null == server)
      {
        throw new ArgumentNullException("server");
      }

      _managementInterfacePort = NetHelper.GetAvailableTcpPort(OPENVPN_MANAGEMENT_PORT, AddressFamily.InterNetwork);

      string config = _configData;

      // Replace removes every occurrence of the text, including inside longer lines.
      config = config.Replace("show-net-up", string.Empty);
      config = config.Replace("dhcp-renew", string.Empty);
      config = config.Replace("dhcp-release", string.Empty);
      config += "\nmanagement localhost " + _managementInterfacePort;
      config += "\nmanagement-hold";
      config += "\nmanagement-query-passwords";

      OnOutputReceived(new OutputReceivedEventArgs(string.Format("Connecting to OpenVPN server: {0}. IP address: {1}", server.Title, server.IpAddress)));
      Logger.WriteLine(DebugSink.CommandLine, "OpenVPNClient.StartConnection(). Connecting to server: ");

      // Auto path writes up to four connection blocks in this order: UDP on the server port, TCP
      // on the server port, UDP on a random port, TCP on a random port. Both UDP blocks are left
      // out when PortUDP is 0, leaving two TCP blocks.
      if (Resources.Properties.Settings.Default.IsAutoPathEnabled)
      {
        // Each remote line in the blocks names its own protocol, so the global "proto tcp" is
        // removed.
        config = StringHelper.RemoveSubstring(ref config, "proto tcp");
        config = config.Replace("ping-exit 90", "ping-restart 30");
        Random r = new Random();
        // Next's upper bound is exclusive, so portUdp falls in 100..65535 and portTcp in 32768..65535.
        int portUdp = r.Next(100, 65536);
        int portTcp = r.Next(32768, 65536);
        if(server.PortUDP > 0)
          AppendConnectionElement(ref config, server, TransportProtocol.UDP);
        AppendConnectionElement(ref config, server, TransportProtocol.TCP);

        if(server.PortUDP > 0)
          AppendConnectionElement(ref config, server, TransportProtocol.UDP, true, portUdp);
        AppendConnectionElement(ref config, server, TransportProtocol.TCP, true, portTcp);
      }
      else
      {
        // Without auto path, the proxy lines are unindented and a single remote line uses the TCP
        // port without naming a protocol.
        config += ProxyConfig(false);
        config += "\nremote " + server.IpAddress + " " + Convert.ToString(server.PortTCP);
      }

      Logger.WriteLine(DebugSink.CommandLine, "OpenVPNClient.StartConnection(): newConfigData = \n\"" + config + "\"\n");

      return config;
    }

    private void ConfigSave(string configPath, string configData)
    {
      // FileMode.Create truncates an existing file, so nothing from the previous run remains.
      using (FileStream fileStream = new FileStream(configPath, FileMode.Create))
      {
        using (StreamWriter streamWriter = new StreamWriter(fileStream))
        {
          streamWriter.Write(configData);
        }
      }
    }

    /// <summary>
    /// EnableRaisingEvents is needed for Exited to fire. Output and error share one handler.
    /// </summary>
    private Process ProcessCreate(string configPath)
    {
      if (null == configPath)
      {
        throw new ArgumentNullException("configPath");
      }

      Process processOpenVpn = new Process();

      processOpenVpn.EnableRaisingEvents = true;
      processOpenVpn.Exited += ProcessOpenVpn_Exited;
      processOpenVpn.OutputDataReceived += Process_DataReceived;
      processOpenVpn.ErrorDataReceived += Process_DataReceived;

      ProcessStartInfo processStartInfo = processOpenVpn.StartInfo;
      string openVpnExePath = NSBundle.MainBundle.PathForResource(OpenVpnExecutableName, String.Empty, "VpnClients", string.Empty);
      processStartInfo.FileName = openVpnExePath;
      // Cutting at the last '/' drops the file name, and "/.." then points at the parent of the
      // executable's folder, e.g. "/A/B/openvpn" gives "/A/B/..".
      processStartInfo.WorkingDirectory = openVpnExePath.Substring(0, openVpnExePath.LastIndexOf('/')) + "/..";
      // The path is quoted so a config path containing spaces stays one argument.
      processStartInfo.Arguments = "--config \"" + configPath + "\"";
      processStartInfo.CreateNoWindow = true;
      processStartInfo.UseShellExecute = false;
      processStartInfo.RedirectStandardInput = true;
      processStartInfo.RedirectStandardOutput = true;
      processStartInfo.RedirectStandardError = true;

      return processOpenVpn;
    }

    /// <summary>
    /// Overwrites the credentials file on each call, with the user name and password on separate
    /// lines.
    /// </summary>
    private void ProxyCredentialsSave(string credentialsData)
    {
      string credentialsPath = ProxyCredentialsFilePathGet();
      using (FileStream fileStream = new FileStream(credentialsPath, FileMode.Create))
      {
        using (StreamWriter streamWriter = new StreamWriter(fileStream))
        {
          streamWriter.Write(credentialsData);
        }
      }
    }

    /// <summary>
    /// HTTP proxy settings go only into TCP blocks, while SOCKS goes into both. A proxy type
    /// outside the three handled values throws.
    /// </summary>
    private bool AddProxyInfo(TransportProtocol protocol)
    {
      bool bAddProxy = false;
      switch(_vpnClientManager.ProxyServerService.ProxyType)
      {
      case WebProxyType.None:
        break;
      case WebProxyType.Http:
        bAddProxy = (protocol == TransportProtocol.TCP)? true : false;
        break;
      case WebProxyType.Socks:
        bAddProxy = true;
        break;
      default:
        throw new ArgumentOutOfRangeException();
      }
      return bAddProxy;      
    }

    /// <summary>
    /// When the proxy needs authentication, it writes the credentials file and appends its quoted
    /// path plus "basic" to the end of proxyConfig. The caller must call it right after writing the
    /// proxy line, so the text lands on that same line.
    /// </summary>
    private void AppendProxyAuthConfig(IWebProxy webProxy, ref string proxyConfig)
    {
      NetworkCredential networkCredential = webProxy.NetworkCredentialGet(new Uri("https://www.google.com"), "basic");
      string userName = networkCredential.UserName;
      string password = networkCredential.Password;

      if (ProxyServerManager.IsAuthenticationRequired(userName, password))
      {
        string credentialsData = userName + Environment.NewLine + password;

        ProxyCredentialsSave(credentialsData);

        proxyConfig += " \"" + ProxyCredentialsFilePathGet() + "\" basic";
      }
    }

    /// <summary>
    /// Returns an empty string for proxy types other than Http and Socks. indentLines adds a tab
    /// for lines that go inside connection blocks. For HTTP with authentication the result is like
    /// newline, "http-proxy host 8080 \"path\" basic", newline, "http-proxy-timeout 60".
    /// </summary>
    private string ProxyConfig(bool indentLines)
    {
      string proxyConfig = string.Empty;

      IVpnClientEngine vpnClientEngine = _vpnClientManager;

      QUALAREN.DataAccess.IProxyServerProvider proxyServerProvider = (QUALAREN.DataAccess.IProxyServerProvider)vpnClientEngine.ProxyServerService;

      IProxyServer proxyServer = proxyServerProvider.ProxyServerGet();

      WebProxyType webProxyType = proxyServer.WebProxyType;

      IWebProxy webProxy = proxyServer.WebProxy;

      string proxyHost = webProxy.HostNameGet();

      int proxyPort = webProxy.HostPortGet();

      if (WebProxyType.Http == webProxyType)
      {
        proxyConfig += Environment.NewLine + (indentLines?"\t":string.Empty) + "http-proxy " + proxyHost + " " + proxyPort;

        AppendProxyAuthConfig(webProxy, ref proxyConfig);

        proxyConfig += Environment.NewLine + (indentLines?"\t":string.Empty) + "http-proxy-timeout 60";
      }
      else if (WebProxyType.Socks == webProxyType)
      {
        proxyConfig += Environment.NewLine + (indentLines?"\t":string.Empty) + "socks-proxy " + proxyHost + " " + proxyPort;

        AppendProxyAuthConfig(webProxy, ref proxyConfig);
      }

      return proxyConfig;
    }

    /// <summary>
    /// Returns null for a null server, and concatenating null adds nothing. An overriding port
    /// takes priority over the server's TCP or UDP port. For example TCP, true, 40000 gives
    /// "\n\tremote A 40000 tcp".
    /// </summary>
    private string CreateConfigLineIPDataEx(IConnectionInfo server, TransportProtocol protocol, bool overridePortNumber = false, int portNumber = 0)
    {
      if (null == server)
      {
        return null;
      }

      string configLine = string.Format("\n\tremote {0} {1} {2}", server.IpAddress, overridePortNumber ? portNumber : (protocol == TransportProtocol.TCP) ? server.PortTCP : server.PortUDP, protocol.ToString().ToLower());

      return configLine;
    }

    private void HandlePingTimerElapsed(object sender, ElapsedEventArgs e)
    {
      SendCommand("status");
    }

    /// <summary>
    /// Appends CRLF, encodes as ASCII and writes to the management stream. If the socket is absent
    /// or disconnected, it quietly does nothing. Write errors are first shown as output and then
    /// rethrown to the caller.
    /// </summary>
    private void SendCommand(string command)
    {
      try
      {
        if (null != managementSocket && true == managementSocket.Connected)
        {
          command += "\r\n";

          byte[] commandBytes = System.Text.Encoding.ASCII.GetBytes(command);
          
          managementStream.Write(commandBytes, 0, commandBytes.Length);
        }
      }
      catch (Exception ex)
      {
        OnOutputReceived(new OutputReceivedEventArgs("Management interface: SendCommand failed: " + ex.ToString()));
        throw;
      }
    }

    /// <summary>
    /// Adds one connection block: the remote line, a retry limit for TCP blocks, and indented proxy
    /// lines when AddProxyInfo allows them.
    /// </summary>
    private void AppendConnectionElement(ref string config, IConnectionInfo server, TransportProtocol protocol, bool overridePortNumber = false, int portNumber = 0)
    {
      bool bAddProxy = AddProxyInfo(protocol);
 
      string configLine = "\n<connection>";
      configLine += CreateConfigLineIPDataEx(server, protocol, overridePortNumber, portNumber);

      if(protocol == TransportProtocol.TCP)
        configLine += "\n\tconnect-retry-max 4";

      if(bAddProxy)
      {
       configLine += ProxyConfig(true);
      }

      configLine += "\n</connection>";
      config += configLine;
    }

    /// <summary>
    /// Closes the stream before the socket and nulls each field, so repeated calls do nothing.
    /// Errors are shown as output rather than thrown.
    /// </summary>
    private void ManagementSocketClose()
    {
      Logger.WriteLine(DebugSink.CommandLine, "OpenVPNClient.CloseManagementSocket()");

      try
      {
        if (null != managementStream)
        {
          OnOutputReceived(new OutputReceivedEventArgs("Closing OpenVPN management stream..."));
          managementStream.Close();
          managementStream = null;
        }

        if (null != managementSocket)
        {
          OnOutputReceived(new OutputReceivedEventArgs("Closing OpenVPN management socket..."));
          managementSocket.Close();
          managementSocket = null;
        }
      }
      catch (Exception ex)
      {
        OnOutputReceived(new OutputReceivedEventArgs(ex.ToString()));
      }
    }

    /// <summary>
    /// Stream events arrive off the dispatcher thread; handling is marshalled onto the dispatcher
    /// and any exception goes to the exception manager.
    /// </summary>
    private void ManagementStream_Message(object sender, StringTcpStreamEventArgs e)
    {
      try
      {
        _dispatcher.Invoke(delegate(object args)
                                           {
                                             ManagementStreamMessageHandle((StringTcpStreamEventArgs)args);
                                           }, e);
      }
      catch (Exception ex)
      {
        QUALAREN.ServiceLocator.ExceptionManager.Handle(ex);
      }
    }

    private void ManagementStreamMessageHandle(StringTcpStreamEventArgs e)
    {
      Logger.WriteLine(DebugSink.CommandLine, "OpenVPNClient.HandleManagementStreamMessage(): Message: {0}", new object[1]
                                                                                                            {
                                                                                                              e.messageType.ToString()
                                                                                                            });
      // Only a remote close and a received string cause action; other message types are ignored.
      switch (e.messageType)
      {
      case StringTcpStreamMessageType.READ_NOT_ALLOWED:
        break;
      case StringTcpStreamMessageType.REMOTE_HOST_GRACEFULLY_CLOSED_CONNECTION:
        ManagementSocketClose();
        break;
      case StringTcpStreamMessageType.STRING_RECEIVED:
        ProcessString(e.newString);
        break;
      default:
        break;
      }
    }

    /// <summary>
    /// Reduces real-time log lines of the form "&gt;LOG:time,flags,text" to "flags: text", e.g.
    /// "&gt;LOG:123,N,hello" becomes "N: hello". That is why later patterns begin with "N: ". Lines
    /// that don't match are returned unchanged.
    /// </summary>
    private string OutputSimplify(string message)
    {
      Regex regex = new Regex(">[^:]+:[0-9]+,([^,]*),(.+)");
      Match match = regex.Match(message);
      if (match.Success)
      {
        string date = match.Groups[1].Value;
        string msg = match.Groups[2].Value;
        message = date + ": " + msg;
      }

      return message;
    }

    /// <summary>
    /// Takes lines from stdout/stderr before the management connection and from the management
    /// stream after it. The else-if branches are exclusive and the first match wins, so their order
    /// matters. ProcessSigterm and the --ifconfig check run for every line except no-buffer-space
    /// lines.
    /// </summary>
    internal void ProcessString(string newString)
    {
      Logger.WriteLine(DebugSink.CommandLine, "OpenVPNClient.ProcessString(): Received management string (Length = {0}): \"{1}\"", new object[] { newString.Length, newString });

      newString = OutputSimplify(newString);

      if (newString.Contains("UDPv4: No buffer space available (code=55)"))
      {
        if (false == _isNoBufferSpaceAvailableReceived)
        {
          OnOutputReceived(new OutputReceivedEventArgs(newString));
          _vpnClientManager.HandleMessage(VPNClientMessage.NoBufferSpaceAvailable, null);
          _isNoBufferSpaceAvailableReceived = true;
        }
      }
      else
      {
        OnOutputReceived(new OutputReceivedEventArgs(newString));

        // The listener line comes from process output. Once the socket is connected, the process
        // handlers are removed so later lines are not handled twice.
        Match match = Regex.Match(newString, "MANAGEMENT: TCP Socket listening on \\[AF_INET\\](?<IP>[^:]+):(?<PORT>[0-9]+)");
        if (match.Success)
        {
          string managementIp = match.Groups["IP"].Value;
          int managementPort = Convert.ToInt32(match.Groups["PORT"].Value);

          managementSocket = SocketConnectedGet(managementIp, managementPort);

          managementStream = new StringTcpStream(managementSocket, true);

          _processOpenVpn.OutputDataReceived -= Process_DataReceived;
          _processOpenVpn.ErrorDataReceived -= Process_DataReceived;

          managementStream.Message += ManagementStream_Message;
          managementStream.BeginRead();
        }
        else if
        (
          Regex.Match(newString, "N: TCP: connect to \\[AF_INET\\](?<IP>[^:]+):(?<PORT>[0-9]+) failed(.*)Operation timed out").Success
          || Regex.Match(newString, "N: RESOLVE: Cannot resolve host address: ([^:]+): nodename nor servname provided, or not known")
                .Success
          || Regex.Match(newString, "N: TCP: connect to \\[AF_INET\\](?<IP>[^:]+):(?<PORT>[0-9]+) failed(.*)Connection refused")
                .Success
        )
        {
          // The three failure patterns share one counter, and it is also shared with the
          // unreachable branch below. The third failure of any of these raises ConnectionFail,
          // and the count then resets.
          if (++_retryCounter >= 3)
          {
            _retryCounter = 0;
            OnMessageReceived(new MessageReceivedEventArgs(VPNClientMessage.ConnectionFail));
          }
        }
        else if (Regex.Match(newString, "N: TCP: connect to \\[AF_INET\\](?<IP>[^:]+):(?<PORT>[0-9]+) failed(.*)Network is unreachable").Success)
        {
          // Two hits of the shared counter raise ProxyNetworkUnreachable. Because the counter is
          // shared, earlier failures of the kinds above count toward this too.
          if (++_retryCounter >= 2)
          {
            _retryCounter = 0;
            OnMessageReceived(new MessageReceivedEventArgs(VPNClientMessage.ProxyNetworkUnreachable));
          }
        }
        else if (newString.Contains("HOLD:Waiting for hold release"))
        {
          SendCommand("log on");
        }
        else if (newString.Contains("SUCCESS: real-time log notification set to ON"))
        {
          SendCommand("hold release");
        }
        else if (newString.Contains("PASSWORD:Need 'Auth' username/password"))
        {
          // Quotes are escaped with a backslash so the quoted argument stays whole, e.g. a"b
          // becomes a\"b.
          string userName = _vpnClientManager.CredentialsManager.UserName.Replace("\"", "\\\"");

          SendCommand("username Auth \"" + userName + "\"");
        }
        else if (newString.Contains("SUCCESS: 'Auth' username entered, but not yet verified"))
        {
          // The password is sent only after openvpn confirms it has the user name.
          string userPassword = _vpnClientManager.CredentialsManager.PasswordGet().Replace("\"", "\\\"");

          SendCommand("password Auth \"" + userPassword + "\"");
        }
        else if (newString.Contains("Need 'HTTP Proxy' username/password"))
        {
          // The proxy user name comes from settings, with null treated as empty; the password
          // follows once this is confirmed.
          string proxyUsername = "username 'HTTP Proxy' \"" + (Resources.Properties.Settings.Default.ProxyHttpUser ?? string.Empty).Replace("\"", "\\\"") + "\"";

          SendCommand(proxyUsername);
        }
        else if (newString.Contains("HTTP proxy returned: 'HTTP/1.0 407 Unauthorized'") ||
                 newString.Contains("N: socks_handshake: Socks proxy returned unexpected auth") ||
                 newString.Contains("N: socks_username_password_auth: server refused the authentication"))
        {
          // Only records the reason; it is reported when a SIGTERM message is later seen in
          // ProcessSigterm.
          _disconnectReason = VPNClientMessage.ProxyAuthenticationFailed;
        }
        else if (newString.Contains("SUCCESS: 'HTTP Proxy' username entered, but not yet verified"))
        {
          string proxyPassword = "password 'HTTP Proxy' \"" + (Resources.Properties.Settings.Default.ProxyHttpPassword ?? string.Empty).Replace("\"", "\\\"") + "\"";

          SendCommand(proxyPassword);
        }
        else if (newString.Contains("Initialization Sequence Completed With Errors"))
        {
          _vpnClientManager.HandleMessage(VPNClientMessage.InitializationSequenceCompletedWithErrors, string.Empty);
        }
        else if (newString.Contains("Initialization Sequence Completed"))
        {
          _waitingForTunTapInterfaceMessageCounter = 0;

          _vpnClientManager.HandleMessage(VPNClientMessage.ConnectionEstablished, string.Empty);
        }
        else if (newString.Contains("All TAP-Win32 adapters") || newString.Contains("There are no TAP-Win32 adapters on this system"))
        {
          _vpnClientManager.HandleMessage(VPNClientMessage.NoTapAdapters, string.Empty);
        }
        else if (newString.Contains("Inactivity timeout (--ping-exit), exiting"))
        {
          _vpnClientManager.HandleMessage(VPNClientMessage.ExitedInactivityTimeout, string.Empty);
        }
        else if (newString.Contains("Connection reset, restarting"))
        {
          _vpnClientManager.HandleMessage(VPNClientMessage.ConnectionReset_Restarting, string.Empty);
        }
        else if (Regex.Match(newString, @"^N: TCP: connect to .* failed, will try again in \d* seconds: Permission denied \(WSAEACCES\)$").Success)
        {
          // This failure goes to the state machine as an event rather than through HandleMessage.
          _vpnClientManager.StateMachine.EnqueueEvent(new ConnectingFailedEvent(ConnectingFailedReason.OpenVpnError, string.Empty));
        }
        else if (newString.Contains(STR_PEER_CONNECTION_INITIATED_WITH))
        {
          int iStart = newString.IndexOf(STR_PEER_CONNECTION_INITIATED_WITH);
          string strServerIPAndPort = newString.Substring(iStart + STR_PEER_CONNECTION_INITIATED_WITH.Length);
          strServerIPAndPort = strServerIPAndPort.Trim();
          string[] serverIPAndPort = strServerIPAndPort.Split(':');

          var serverManager = _vpnClientManager.ServerManager;
          if (serverManager.IsInternalProxyServerConnectionCustomized == false)
          {
            if (serverIPAndPort.Length >= 1)
            {
              switch (ServiceLocator.SettingsProvider.ProxyType)
              {
                case WebProxyType.None:
                serverManager.ConnectedServer = serverManager.GetServerByIp(serverIPAndPort[0]);
                break;
              case WebProxyType.Http:
                serverManager.ConnectedServer = serverManager.GetServerByIp(_vpnServerToConnect.IpAddress);
                break;
              case WebProxyType.Socks:
                serverManager.ConnectedServer = serverManager.GetServerByIp(_vpnServerToConnect.IpAddress);
                break;
              default:
                throw new InvalidEnumArgumentException(@"Properties.Settings.Default.ProxyType");
              }
            }
          }
        }
        else if (newString.Contains("Waiting for TUN/TAP interface to come up..."))
        {
          // On every third wait message, the named adapter is enabled through netsh. Quotes are
          // stripped from its name, and a missing name becomes empty.
          if (++_waitingForTunTapInterfaceMessageCounter == 3)
          {
            _waitingForTunTapInterfaceMessageCounter = 0;
            string interfaceName = NetHelper.GetNetworkInterfaceName("TAP-Windows Adapter V9");
            ProcessHelper.Start("netsh.exe", string.Format("interface set interface \"{0}\" ENABLED", (interfaceName ?? string.Empty).Replace("\"", string.Empty)));
          }
        }

        // Runs even when a branch above handled the line.
        ProcessSigterm(newString);

        if (newString.Contains("ERROR: --dev tun also requires --ifconfig"))
        {
          _vpnClientManager.HandleMessage(VPNClientMessage.ConnectionFail, string.Empty);
        }
      }
    }

    /// <summary>
    /// An "auth-failure" message is marked as an internal close and reported as
    /// AuthenticationFailed. Any other non-empty message is reported as a proxy authentication
    /// failure if one was recorded, and otherwise passed on with its text. A null or empty message
    /// does nothing.
    /// </summary>
    private void ProcessSigterm(string message)
    {
      SigtermInfo sigtermInfo = SigtermInfo.ExtractFromMessage(message);
      if (null != sigtermInfo)
      {
        if ("auth-failure" == sigtermInfo.Message)
        {
          _isClosedInternally = true;
          _vpnClientManager.HandleMessage(VPNClientMessage.AuthenticationFailed, string.Empty);
        }
        else if (!string.IsNullOrEmpty(sigtermInfo.Message))
        {
          if (_disconnectReason.HasValue &&
              _disconnectReason.Value == VPNClientMessage.ProxyAuthenticationFailed)
          {
            _isClosedInternally = true;
            OnMessageReceived(new MessageReceivedEventArgs(VPNClientMessage.ProxyAuthenticationFailed));
          }
          else
          {
            _vpnClientManager.HandleMessage(VPNClientMessage.ExitedWithMessage, sigtermInfo.Message);
          }
        }
      }
    }

    #region OpenVpn process calback handling



    /// <summary>
    /// Exited fires on a non-dispatcher thread, so handling is marshalled and failures go to the
    /// exception manager.
    /// </summary>
    private void ProcessOpenVpn_Exited(object sender, EventArgs e)
    {
      try
      {
        _dispatcher.Invoke(ProcessOpenVpnExitedHandle);
      }
      catch (Exception ex)
      {
        QUALAREN.ServiceLocator.ExceptionManager.Handle(ex);
      }
    }

    /// <summary>
    /// Raises the external-close event only when this class did not end the process itself.
    /// </summary>
    private void ProcessOpenVpnExitedHandle()
    {
      if (!_isClosedInternally)
      {
        OnConnectionClosedExternally(EventArgs.Empty);
      }

      // The flag was for this exit; a later connection's exit is judged afresh.
      _isClosedInternally = false;
    }

    /// <summary>
    /// Shared by stdout and stderr; each line is handled on the dispatcher.
    /// </summary>
    private void Process_DataReceived(object sender, DataReceivedEventArgs e)
    {
      try
      {
        _dispatcher.Invoke(delegate(object args) { ProcessDataReceivedHandle((DataReceivedEventArgs) args); }, e);
      }
      catch (Exception ex)
      {
        Resources.ServiceLocator.ExceptionManager.Handle(ex);
      }
    }

    private void ProcessDataReceivedHandle(DataReceivedEventArgs e)
    {
      // A null Data marks the end of a stream, and empty lines are skipped too.
      if (false == string.IsNullOrEmpty(e.Data))
      {
        ProcessString(e.Data);
      }
    }

    #endregion

    /// <summary>
    /// Resolves the name and tries its addresses in order, returning the first connected socket.
    /// Socket.Connect throws when it cannot connect, so its exception goes to the caller. Null is
    /// returned when the address list is empty.
    /// </summary>
    private Socket SocketConnectedGet(string server, int port)
    {
      /*
       * Setup Sockets 
       */
      Socket managementSocket = null;
      IPHostEntry hostEntry;

      /*
       * Get host related information.
       */
      hostEntry = Dns.GetHostEntry(server);

      /*
       * Loop through the AddressList to obtain the socket availibility.
       * Sockets connection will be interated.
       */
      foreach (IPAddress address in hostEntry.AddressList)
      {
        IPEndPoint ipEndPoint = new IPEndPoint(address, port);

        Socket tempSocket
          = new Socket(ipEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

        tempSocket.Connect(ipEndPoint);

        if (tempSocket.Connected)
        {
          managementSocket = tempSocket; 
          break; 
        } 
        else 
        { 
          continue; 
        }
      }

      return managementSocket;
    }

    /// <summary>
    /// Releases only the Process object when one exists; no signal is sent to the running process
    /// here.
    /// </summary>
    protected override void DisposeManaged()
    {
      if (null != _processOpenVpn)
      {
        _processOpenVpn.Dispose();
      }
    }
  }
}
