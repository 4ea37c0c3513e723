using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ELDERIA;
using GARVELIN;
using QUALAREN;
using QUALAREN.DataAccess;
using QUALAREN.DataTypes;
using QUALAREN.Managers;
using QUALAREN.StateMachine;
using Xunit;

namespace Nornevik.Tests.Engine
{
    /// <summary>
    /// Fills ServiceLocator once per test process with small doubles of what the UI gives the
    /// engine. The app-data folder gets a DataAccess.config whose domains are a closed port on
    /// 127.0.0.1, so every data request fails at once and nothing leaves this machine.
    /// </summary>
    public static class EngineEnvironment
    {
        static readonly object _lock = new object();
        public static readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<object> Exceptions = new ConcurrentQueue<object>();
        public static string AppDataPath { get; private set; }

        public static void Ensure()
        {
            lock (_lock)
            {
                if (ServiceLocator.EnvironmentManager != null)
                {
                    AppDataPath = AppDataPath ?? ServiceLocator.EnvironmentManager.AppDataPathGet(AppDataManagementType.ManagedByUser);
                    return;
                }

                AppDataPath = Path.Combine(Path.GetTempPath(), "engine-tests-" + Environment.ProcessId);
                Directory.CreateDirectory(AppDataPath);
                File.WriteAllText(Path.Combine(AppDataPath, "DataAccess.config"), DataAccessConfig("127.0.0.1:" + ClosedPortGet()));

                ServiceLocator.DispatcherSet(new InlineDispatcher());
                ServiceLocator.ExceptionManagerSet(new ExceptionManagerDouble());
                ServiceLocator.MessageServiceSet(new MessageServiceDouble());
                ServiceLocator.ClientLoggerSet(new ClientLoggerDouble());
                ServiceLocator.ApplicationInfoSet(new ApplicationInfoDouble());
                ServiceLocator.EnvironmentManagerSet(new EnvironmentManagerDouble(AppDataPath));
            }
        }

        static int ClosedPortGet()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string DataAccessConfig(string domain)
        {
            string list = "<add domain=\"" + domain + "\" appState=\"Any\"/>";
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

    class InlineDispatcher : IDispatcher
    {
        public void Invoke(Action action) { action(); }
        public void Invoke(Action<object> action, object args) { action(args); }
    }

    class ExceptionManagerDouble : IExceptionManager
    {
        public void Handle(object exceptionObject) { EngineEnvironment.Exceptions.Enqueue(exceptionObject); }
        public void Handle(object exceptionObject, bool closeApp) { Handle(exceptionObject); }
    }

    class ClientLoggerDouble : IClientLogger
    {
        public string Log { get { return string.Join("\n", EngineEnvironment.Log); } }
        public event EventHandler LogChanged;
        public string LogFilePathGet() { return Path.Combine(EngineEnvironment.AppDataPath, "ixrira.log"); }
        public void WriteLine(string message) { EngineEnvironment.Log.Enqueue(message); }
        public void WriteLine(string message, params object[] args) { WriteLine(string.Format(message, args)); }
    }

    class ApplicationInfoDouble : IApplicationInfo
    {
        public IApplicationArgs Arguments { get { return null; } }
        public string CompanyName { get { return "Nornevik"; } }
        public string ProductName { get { return "IXRIRA"; } }
        public string ProductVersion { get { return "1.0.0"; } }
    }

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
    /// Answers every question as a user pressing OK or Yes would.
    /// </summary>
    class MessageServiceDouble : IMessageService
    {
        public void LoginFailed(bool showPasswordReminder) { }
        public DialogResult MessageShow(string message) { return DialogResult.OK; }
        public void AccountNotificationShow(ProfileInfo profileInfo) { }
        public DialogResult MessageShow(string message, string title) { return DialogResult.OK; }
        public DialogResult MessageShow(string message, string title, MessageBoxButtons button) { return DialogResult.OK; }
        public DialogResult MessageShow(string message, string title, MessageBoxButtons button, MessageBoxIcon icon) { return DialogResult.OK; }
        public DialogResult MessageShowModal(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon) { return DialogResult.OK; }
        public void NotificationShow(string title, string message) { }
        public void NotificationRemoveAll() { }
        public LoadBalanceAskResult LoadBalanceAsk(LoadBalanceAskArgs args) { return new LoadBalanceAskResult(true, false); }
        public MessageBoxExResult MessageWithTimerShow(string message, string title) { return new MessageBoxExResult(DialogResult.OK, false); }
        public MessageBoxExResult MessageWithTimerShow(string message, string title, MessageBoxButtons button) { return new MessageBoxExResult(DialogResult.OK, false); }
        public UpdateNotificationResult UpdateNotificationShow(string versionAvailable, string urlChangeLog, string urlDownload, int suppressionDayCount, bool willBeClosedAfterConfirm) { return new UpdateNotificationResult(false, false); }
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
        public static int StopsIfExists;
        public static Server LastServer;

        public VpnClientDouble(VpnClientManager vpnClientManager) { _vpnClientManager = vpnClientManager; }
        public override bool IsOpenVpnServiceStopped { get { return true; } }

        public override Task StartConnection(Server server)
        {
            LastServer = server;
            return Task.Run(() => _vpnClientManager.HandleMessage(VPNClientMessage.ConnectionEstablished, string.Empty));
        }

        public override Task StopConnection() { return Task.Delay(10); }

        public override Task StopConnectionIfExists()
        {
            Interlocked.Increment(ref StopsIfExists);
            return Task.CompletedTask;
        }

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
