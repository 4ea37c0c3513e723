using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ELDERIA;
using GARVELIN;
using QUALAREN;
using QUALAREN.DataAccess;
using QUALAREN.DataTypes;
using QUALAREN.Managers;
using QUALAREN.Properties;
using QUALAREN.StateMachine;
using MonoMac.Foundation;
using VpnClientDiscoverer = Nornevik.IXRIRA.ProVpn.UI.VpnClientDiscoverer;
using Nornevik.OSX.IXRIRA.ProVpn.Engine;
using Nornevik.OSX.Util.Network;
using Xunit;

namespace Nornevik.Tests.Engine
{
    /// <summary>
    /// The engine's tests run one at a time and alone (they share ServiceLocator, the stand-ins and
    /// the machine's openvpn and pppd processes, which the engine stops by name).
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    /// <summary>
    /// Fills ServiceLocator once per test process as the app's MainClass does, with the engine's own
    /// ClientLogger and small doubles for what needs the Cocoa main loop or a screen, starts the
    /// stand-ins (stubs/start.sh) and gives the app-data folder of this process a DataAccess.config:
    /// a dead domain (127.0.0.9, where nothing listens) before the stand-in API on 127.0.0.1 while
    /// disconnected, the VPN server's tunnel address 10.8.0.1 while connected.
    /// </summary>
    public static class EngineEnvironment
    {
        public const string DeadDomain = "127.0.0.9";
        static readonly object _lock = new object();
        public static readonly MessageServiceDouble Messages = new MessageServiceDouble();
        public static string AppDataPath { get; private set; }

        /// <summary>
        /// The working tree's root (the folder that holds stubs/).
        /// </summary>
        public static string RootPath
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "stubs", "start.sh")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>
        /// The stand-in API's data, read on every request (stubs/start.sh's RUN_DIR).
        /// </summary>
        public static string StubsDataPath
        {
            get
            {
                string runDir = Environment.GetEnvironmentVariable("IXRIRA_STUBS_RUN");
                if (string.IsNullOrEmpty(runDir))
                    runDir = Path.Combine(Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR") ?? "/tmp", "ixrira-stubs");
                return Path.Combine(runDir, "data.json");
            }
        }

        public static void Ensure()
        {
            lock (_lock)
            {
                if (ServiceLocator.EnvironmentManager != null)
                    return;

                StubsRun("start.sh");
                AppDataPath = Path.Combine(Path.GetTempPath(), "engine-tests-" + Environment.ProcessId);
                Directory.CreateDirectory(AppDataPath);
                File.WriteAllText(Path.Combine(AppDataPath, "DataAccess.config"), DataAccessConfig(DataAccessList(DeadDomain, "127.0.0.1", "10.8.0.1")));

                ServiceLocator.ApplicationInfoSet(new ApplicationInfoDouble());
                ServiceLocator.DispatcherSet(new MainLoopDispatcher());
                ServiceLocator.EnvironmentManagerSet(new EnvironmentManagerDouble(AppDataPath));
                ServiceLocator.ClientLoggerSet(new ClientLogger());
                ServiceLocator.ExceptionManagerSet(new ExceptionManagerDouble());
                ServiceLocator.MessageServiceSet(Messages);
            }
        }

        /// <summary>
        /// The settings a quiet start needs: nothing connects, changes or asks by itself; random
        /// server, OpenVPN, no proxy (and none filled in), no stored login.
        /// </summary>
        public static void SettingsReset()
        {
            Settings settings = Settings.Default;
            settings.IsAutoConnect = false;
            settings.IsIpCycleEnabled = false;
            settings.IsAutoPathEnabled = false;
            settings.IsLoginInfoSaved = false;
            settings.ShowWarningNoConnection = false;
            settings.UpdateNotificationSuppressed = false;
            settings.ProxyType = WebProxyType.None;
            settings.ProxyHttpServer = settings.ProxySocksServer = string.Empty;
            settings.ProxyHttpUser = settings.ProxyHttpPassword = settings.ProxySocksUser = settings.ProxySocksPassword = string.Empty;
            settings.ProxyHttpAuthenticationRequired = settings.ProxySocksAuthenticationRequired = false;
            settings.ServerSelectionMode = ServerSelectionMode.Random;
            settings.VpnClientSelected = Constants.VpnClientNames.OpenVpn;
        }

        /// <summary>
        /// The engine as AppDelegate.VpnClientManagerCreate builds it: the app's VpnClientDiscoverer
        /// (the real OpenVpnClient and PPTPClient), ApplicationHelper, Ping, SibManagerCore and
        /// SibPersistenceHelper. Settings are reset first (SettingsReset).
        /// </summary>
        public static VpnClientManager ManagerCreate(IVPNClientGUI gui = null)
        {
            Ensure();
            SettingsReset();
            var cmdLineArgs = new CmdLineArgs { BetaMode = false, Minimized = false, NotifyIfRunning = false };
            var manager = new VpnClientManager(null, ServiceLocator.SettingsProvider, 2 * 60 * 60 * 1000, 15, cmdLineArgs,
                new VpnClientDiscoverer(), new ApplicationHelper(), new Ping(),
                new SibManagerCore(NSBundle.MainBundle), new SibPersistenceHelper(ServiceLocator.SettingsProvider));
            manager.VpnClientGuiSet(gui ?? new GuiDouble());
            return manager;
        }

        /// <summary>
        /// ManagerCreate with a StateLog attached, the VPN client selected and, given a user name,
        /// the login filled in, loaded (StartupLoad) until Disconnected.
        /// </summary>
        public static VpnClientManager LoadedManagerCreate(out StateLog log, string userName = null, string password = null, string vpnClient = Constants.VpnClientNames.OpenVpn)
        {
            var manager = ManagerCreate();
            log = new StateLog(manager);
            manager.VpnClientSelected = vpnClient;
            if (userName != null)
            {
                manager.CredentialsManager.UserName = userName;
                manager.CredentialsManager.PasswordSet(password);
            }
            manager.StartupLoad();
            log.Wait("Disconnected", 1, 30000);
            return manager;
        }

        /// <summary>
        /// Asks the engine to terminate and waits for Terminated, then disposes it.
        /// </summary>
        public static void Terminate(VpnClientManager manager)
        {
            bool terminated = false;
            manager.Terminated += (s, e) => terminated = true;
            manager.Terminate();
            WaitFor(() => terminated, "Terminated", 30000);
            manager.Dispose();
        }

        /// <summary>
        /// Runs a script of stubs/ (start.sh, stop.sh) and fails the test when it fails.
        /// </summary>
        public static void StubsRun(string script, string arguments = "")
        {
            var psi = new ProcessStartInfo("bash", "\"" + Path.Combine(RootPath, "stubs", script) + "\" " + arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var process = Process.Start(psi))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> error = process.StandardError.ReadToEndAsync();
                Assert.True(process.WaitForExit(300000), script + " timed out");
                Assert.True(process.ExitCode == 0, script + " failed: " + output.Result + error.Result);
            }
        }

        /// <summary>
        /// The processes with this exact name.
        /// </summary>
        public static int ProcessCount(string name)
        {
            return Process.GetProcessesByName(name).Length;
        }

        public static string DataAccessList(string disconnectedFirst, string disconnectedSecond, string connected)
        {
            return "<add domain=\"" + disconnectedFirst + "\" appState=\"Disconnected\"/><add domain=\"" + disconnectedSecond
                + "\" appState=\"Disconnected\"/><add domain=\"" + connected + "\" appState=\"Connected\"/>";
        }

        public static string DataAccessConfig(string list)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><configSections>"
                + "<section name=\"dataAccess\" type=\"Nornevik.IXRIRA.ProVpn.Engine.Configuration.DataAccessSection, QUALAREN\"/>"
                + "</configSections><dataAccess><dataAccessDomains><db>" + list + "</db><ip>" + list + "</ip><sc>" + list
                + "</sc></dataAccessDomains></dataAccess></configuration>";
        }

        /// <summary>
        /// Waits until the condition holds, failing the test after the timeout.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "Timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// The states a manager enters, in order, from its StateTransitionNotifier.
    /// </summary>
    public class StateLog
    {
        readonly ConcurrentQueue<string> _states = new ConcurrentQueue<string>();

        public StateLog(VpnClientManager manager)
        {
            IStateTransitionNotifier n = manager.StateTransitionNotifier;
            n.LoadingStateEntered += (s, e) => _states.Enqueue("Loading");
            n.LoadingFailedStateEntered += (s, e) => _states.Enqueue("LoadingFailed");
            n.DisconnectedStateEntered += (s, e) => _states.Enqueue("Disconnected");
            n.DisconnectedWaitingStateEntered += (s, e) => _states.Enqueue("DisconnectedWaiting");
            n.AuthenticationStateEntered += (s, e) => _states.Enqueue("Authentication");
            n.ConnectingStateEntered += (s, e) => _states.Enqueue("Connecting");
            n.ConnectedStateEntered += (s, e) => _states.Enqueue("Connected");
            n.DisconnectingStateEntered += (s, e) => _states.Enqueue("Disconnecting");
            n.TerminalStateEntered += (s, e) => _states.Enqueue("Terminal");
        }

        public string[] States
        {
            get { return _states.ToArray(); }
        }

        /// <summary>
        /// Waits until the state has been entered count times.
        /// </summary>
        public void Wait(string state, int count = 1, int timeoutMs = 10000)
        {
            EngineEnvironment.WaitFor(() => _states.Count(s => s == state) >= count,
                state + " #" + count + " (states: " + string.Join(",", _states) + ")", timeoutMs);
        }
    }

    /// <summary>
    /// Stands in for the app's Dispatcher, which posts to the Cocoa main loop that only
    /// NSApplication.Main runs: one thread runs the posted work in order, and Invoke returns before
    /// the work runs.
    /// </summary>
    class MainLoopDispatcher : IDispatcher
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public MainLoopDispatcher()
        {
            new Thread(() =>
            {
                foreach (Action action in _queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { ServiceLocator.ExceptionManager.Handle(e); }
                }
            }) { IsBackground = true, Name = "Main loop" }.Start();
        }

        public void Invoke(Action action) { _queue.Add(action); }
        public void Invoke(Action<object> action, object args) { _queue.Add(() => action(args)); }
    }

    /// <summary>
    /// Stands in for the app's ExceptionManager, which opens the error-report window: drops them.
    /// </summary>
    class ExceptionManagerDouble : IExceptionManager
    {
        public void Handle(object exceptionObject) { }
        public void Handle(object exceptionObject, bool closeApp) { Handle(exceptionObject); }
    }

    /// <summary>
    /// The app's ApplicationInfo is internal to Nornevik.IXRIRA.ProVpn.UI; the same values as its Info.plist.
    /// </summary>
    class ApplicationInfoDouble : IApplicationInfo
    {
        public IApplicationArgs Arguments { get { return null; } }
        public string CompanyName { get { return "Nornevik"; } }
        public string ProductName { get { return "IXRIRA! Pro VPN"; } }
        public string ProductVersion { get { return "1.0.0"; } }
    }

    /// <summary>
    /// The app's EnvironmentManager keeps app data in the user's own folder, which the running app
    /// shares; a test process keeps its DataAccess.config, openvpn.cfg and log in a folder of its own.
    /// </summary>
    class EnvironmentManagerDouble : IEnvironmentManager
    {
        readonly string _appDataPath;
        public EnvironmentManagerDouble(string appDataPath) { _appDataPath = appDataPath; }
        public string OperatingSystemName { get { return "Linux"; } }
        public string OperatingSystemVersion { get { return "1"; } }
        public string OperatingSystemArchitecture { get { return "x64"; } }
        public string Platform { get { return "linux"; } }
        public string AppDataPathGet(AppDataManagementType managementType) { return _appDataPath; }
        public void OpenLink(string url) { }
        public void AppExit() { }
        public string LogLocalPathGet() { return _appDataPath; }
    }

    /// <summary>
    /// Stands in for the app's MessageService (alerts and windows): answers every question as a user
    /// pressing OK or Yes would (no to the update), and keeps what was shown.
    /// </summary>
    public class MessageServiceDouble : IMessageService
    {
        public readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string>();
        public int LoginFailedCount;

        public void LoginFailed(bool showPasswordReminder) { Interlocked.Increment(ref LoginFailedCount); Shown.Enqueue("LoginFailed"); }
        public DialogResult MessageShow(string message) { Shown.Enqueue(message); return DialogResult.OK; }
        public void AccountNotificationShow(ProfileInfo profileInfo) { Shown.Enqueue("Account " + profileInfo.Username); }
        public DialogResult MessageShow(string message, string title) { return MessageShow(message); }
        public DialogResult MessageShow(string message, string title, MessageBoxButtons button) { return MessageShow(message); }
        public DialogResult MessageShow(string message, string title, MessageBoxButtons button, MessageBoxIcon icon) { return MessageShow(message); }
        public DialogResult MessageShowModal(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon) { return MessageShow(message); }
        public void NotificationShow(string title, string message) { Shown.Enqueue(message); }
        public void NotificationRemoveAll() { }
        public LoadBalanceAskResult LoadBalanceAsk(LoadBalanceAskArgs args) { return new LoadBalanceAskResult(true, false); }
        public MessageBoxExResult MessageWithTimerShow(string message, string title) { Shown.Enqueue(message); return new MessageBoxExResult(DialogResult.OK, false); }
        public MessageBoxExResult MessageWithTimerShow(string message, string title, MessageBoxButtons button) { return MessageWithTimerShow(message, title); }
        public UpdateNotificationResult UpdateNotificationShow(string versionAvailable, string urlChangeLog, string urlDownload, int suppressionDayCount, bool willBeClosedAfterConfirm)
        {
            Shown.Enqueue("Update " + versionAvailable);
            return new UpdateNotificationResult(false, false);
        }
    }

    class GuiDouble : IVPNClientGUI
    {
        public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
        public void FrontEvent() { }
        public void ShowBalloon(string text, bool bError) { Messages.Enqueue(text); }
        public DialogResult ShowMessageBox(string message, string title) { Messages.Enqueue(message); return DialogResult.OK; }
        public DialogResult ShowMessageBox(string message, string title, MessageBoxButtons button) { Messages.Enqueue(message); return DialogResult.OK; }
        public DialogResult ShowMessageBox(string message, string title, MessageBoxButtons button, MessageBoxIcon icon) { Messages.Enqueue(message); return DialogResult.OK; }
        public void BeginShowMessageBox(string message, string title, MessageBoxButtons button, MessageBoxIcon icon) { Messages.Enqueue(message); }
        public void SetMinimizeAfterConnect(bool minimize) { }
        public void SetInterfaceIP(string ip) { }
        public void SetNewIPCountry(string ip, string country, string countryCode, string serverTitle, string flagIconCode) { }
        public void SetOriginalIPCountry(string strIP, string strCountry, string strCountryCode) { }
        public void FocusUsername() { }
        public void FocusPassword() { }
        public void SetHardClose(bool set) { }
        public void CloseForm() { }
        public void UpdateProtocol() { }
        public void UpdateLoginID() { }
        public void UpdateLoginKey() { }
        public DialogResult AskUserDisconnect() { return DialogResult.OK; }
        public DialogResult AskUserDisconnectReconnect() { return DialogResult.OK; }
        public DialogResult ShowLoginDialog() { return DialogResult.Cancel; }
        public void FreezeViewDisconnected() { }
        public void EnableConnectButton(bool enable) { }
        public void BeginAuthentication(bool autoAuthenticate = true) { }
        public void EnableTestButtons(bool enable) { }
        public void RenameTestButtons(bool verifying) { }
        public void ShowThrobber(bool show) { }
        public void EnableDiagnosticsButton(bool enable) { }
        public void SetDiagnosticsButtonText(string text) { }
        public void UpdateDisconnectedWaitingStateLabel(string text) { }
        public void ShowScheduledIPAddressChangeWarning(bool show) { }
    }

    /// <summary>
    /// A VPN client that reports a made connection at once, as OpenVpnClient does when OpenVPN
    /// prints "Initialization Sequence Completed", and a passed login check as PPTPClient does.
    /// </summary>
    class VpnClientDouble : VpnClient
    {
        readonly VpnClientManager _vpnClientManager;

        public VpnClientDouble(VpnClientManager vpnClientManager) { _vpnClientManager = vpnClientManager; }
        public override bool IsOpenVpnServiceStopped { get { return true; } }

        public override Task StartConnection(Server server)
        {
            return Task.Run(() => _vpnClientManager.HandleMessage(VPNClientMessage.ConnectionEstablished, string.Empty));
        }

        public override Task StopConnection() { return Task.Delay(10); }

        public override Task StopConnectionIfExists() { return Task.CompletedTask; }

        public override void AuthenticateUser()
        {
            _vpnClientManager.StateMachine.EnqueueEvent(new PPTPAuthenticationCompletedEvent(true, PPTPAuthenticationCompletiondReason.PPTPAuthenticationSuccess, string.Empty));
        }
    }

    class VpnClientDiscovererDouble : IVpnClientDiscoverer
    {
        public ReadOnlyCollection<VpnClientInfo> Discover(VpnClientManager vpnClientManager, IDataLoader dataLoader)
        {
            return new[]
            {
                new VpnClientInfo(Constants.VpnClientNames.OpenVpn, () => new VpnClientDouble(vpnClientManager)),
                new VpnClientInfo(Constants.VpnClientNames.Pptp, () => new VpnClientDouble(vpnClientManager))
            }.ToReadOnly();
        }
    }

    class ApplicationHelperDouble : IApplicationHelper
    {
        public Task<Application[]> InstalledBrowsersGet() { return Task.FromResult(new Application[0]); }
        public Application ApplicationFromPathGet(string appFullPath) { throw new NotSupportedException(); }
    }

    class PingDouble : IPing
    {
        public event EventHandler<PingOutputReceivedEventArgs> PingOutputReceivedAsync;
        public Task<PingResult> Send(string host, int timeout, int times) { throw new NotSupportedException(); }
    }

    class SibManagerCoreDouble : ISibManagerCore
    {
        public Task SibEnableAsync(Application[] applications) { return Task.CompletedTask; }
        public Task SibDisableAsync() { return Task.CompletedTask; }
        public Task ApplicationRangeSibEnableAsync(bool enable, Application[] applications) { return Task.CompletedTask; }
    }

    class SibPersistenceHelperDouble : ISibPersistenceHelper
    {
        public ReadOnlyCollection<Application> ApplicationsLoad() { return new Application[0].ToReadOnly(); }
        public void ApplicationsSave(ReadOnlyCollection<Application> applications) { }
    }
}
