/*
 * Fetches account billing info, IP info, load-balancing info and static data over HTTP, and posts
 * PPTP credentials for authentication, each through a new IxriraHttpClient built from one shared
 * domain configuration. Most loads wrap the client's callback in a TaskCompletionSource, so the
 * caller gets a Task that completes once the response has been parsed into a TaskResult;
 * LoadIpInfo instead posts its result to the VPN client manager's state machine. The domain
 * configuration is read and validated once, in the static constructor. The loader is also handed
 * to every client as its abort collection, so AbortAllClients and PptpAuthenticationCancel can
 * stop requests in flight.
 */
using Nornevik.IXRIRA.ProVpn.Engine.Configuration;
using Nornevik.IXRIRA.ProVpn.Engine.DataAccess;
using QUALAREN.Exceptions;
using ELDERIA;
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace QUALAREN.DataAccess
{
    public class HttpDataLoader : IDataLoader, IAbortableCollection
    {
        /// <summary>
        /// Name of the optional user-level domain configuration file, looked up in the user-managed
        /// app data folder before the assembly's own .config file.
        /// </summary>
        private const string DataAccessConfigFileName = "DataAccess.config";

        /// <summary>
        /// Runs once before the type is first used; if loading or validation throws, the runtime
        /// wraps the error in a TypeInitializationException and every later use of the type fails
        /// with it.
        /// </summary>
        static HttpDataLoader()
        {
            _dataAccessDomains = DomainsConfigLoad();
        }

        #region Fields

        private readonly VpnClientManager _vpnClientManager;
        private readonly IProxyServerProvider _proxyServerProvider;
        /// <summary>
        /// Holds only the most recently created authentication client; each PptpAuthenticate call
        /// replaces it, so PptpAuthenticationCancel can reach only the latest request.
        /// </summary>
        private IxriraHttpClient _pptpAuthenticationClient;

        #endregion

        #region Constructors

        /// <summary>
        /// Both dependencies are required; every request method reads connection state, beta mode
        /// and the proxy from them at call time, not at construction.
        /// </summary>
        public HttpDataLoader(VpnClientManager vpnClientManager, IProxyServerProvider proxyServerProvider)
        {
            if (vpnClientManager == null)
            {
                throw new ArgumentNullException("vpnClientManager");
            }

            if (proxyServerProvider == null)
            {
                throw new ArgumentNullException("proxyServerProvider");
            }

            _vpnClientManager = vpnClientManager;
            _proxyServerProvider = proxyServerProvider;
            Console.WriteLine(string.Join(Environment.NewLine, System.Configuration.ConfigurationManager.AppSettings.AllKeys));
        }

        #endregion

        #region IDataLoader members

        /// <summary>
        /// The URL carries the user name and an MD5 hash of the password as path segments, so the
        /// plain password never appears in it; the task completes when BillingInfoLoadCompleted has
        /// parsed the reply.
        /// </summary>
        Task<TaskResult<DataTypes.BillingInfo>> IDataLoader.BillingInfoLoad(BillingInfoLoadArgs args, bool retryOnFail)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var completionSource = new TaskCompletionSource<TaskResult<DataTypes.BillingInfo>>();

            string url = string.Format("{0}/{1}/{2}",
                "https://DOMAIN_TO_BE_REPLACED/vpncontrol/accounts/info28",
                args.UserName,
                CryptoHelper.GenerateMD5Hash(args.Password));

            var client = new IxriraHttpClient(_dataAccessDomains,
                "LoadBillingInfo",
                response => completionSource.SetResult(BillingInfoLoadCompleted(response)),
                _vpnClientManager.Connected(),
                _vpnClientManager.CmdLineArgs.BetaMode,
                this);
            client.MessageArised += IxriraHttpClient_MessageArised;

            // With retryOnFail the count starts at 10, otherwise at the number of billing domains
            // for the current connection state; after the decrement, 10 becomes 9 and three
            // domains become 2.
            uint retryAttemptCount = retryOnFail ? RetryAttemptCount : _dataAccessDomains.DomainCount(IxriraVpnHttpRequestType.LoadBillingInfo, _vpnClientManager.Connected());
            retryAttemptCount--;

            // An empty string goes where PptpAuthenticate passes its form body.
            client.BeginObtainPage(url, _proxyServerProvider.ProxyServerGet(), string.Empty, retryAttemptCount);

            return completionSource.Task;
        }

        /// <summary>
        /// Fire-and-forget variant of the IP lookup: nothing is returned, and the outcome reaches
        /// the state machine through LoadIpInfoCompleted.
        /// </summary>
        public void LoadIpInfo()
        {
            Logger.WriteLine(DebugSink.SessionFlow, "HttpDataLoader.LoadIpInfo()");

            ServiceLocator.ClientLogger.WriteLine("Loading IP info...");

            // The t parameter is the current millisecond, 0 to 999, so consecutive requests
            // usually differ in their query string.
            string url = "https://DOMAIN_TO_BE_REPLACED/json/?t=" + DateTime.Now.Millisecond;
            // bind=1 is added only while connected and with the IsSIBEnabled setting on; either
            // condition false leaves the URL unchanged.
            if (_vpnClientManager.Connected() && Properties.Settings.Default.IsSIBEnabled)
            {
                url += "&bind=1";
            }

            var client = new IxriraHttpClient(_dataAccessDomains,
                "LoadIpInfo",
                LoadIpInfoCompleted,
                _vpnClientManager.Connected(),
                _vpnClientManager.CmdLineArgs.BetaMode,
                this);
            client.MessageArised += IxriraHttpClient_MessageArised;

            // A null retry count is passed here, unlike the task-based IP lookup, which computes
            // one.
            client.BeginObtainPage(url, _proxyServerProvider.ProxyServerGet(), string.Empty, null);
        }

        private void LoadIpInfoCompleted(HttpClientResponse<string> response)
        {
            // The task-based load's completion reads the response; a failed request or an
            // unreadable reply both give a failed event.
            TaskResult<IpInfo> result = IpInfoLoadCompleted(response);

            // Both the success flag and the possibly null IpInfo are forwarded, so the state
            // machine sees parse failures as failed loads.
            _vpnClientManager.StateMachine.EnqueueEvent(new LoadIpInfoCompletedEvent(result.IsSuccess, result.Result));
        }

        /// <summary>
        /// No retry count is given, and the task completes with whatever
        /// LoadLoadBalancingInfoCompleted builds from the binary reply.
        /// </summary>
        Task<TaskResult<LoadBalancingInfo>> IDataLoader.LoadBalancingInfoLoad()
        {
            Logger.WriteLine(DebugSink.SessionFlow, "HttpDataLoader.LoadLoadBalancingInfo()");

            var completionSource = new TaskCompletionSource<TaskResult<LoadBalancingInfo>>();

            const string url = "https://DOMAIN_TO_BE_REPLACED/clientapi/json-gz/load";

            var client = new IxriraHttpClient(_dataAccessDomains,
                "LoadLoadBalancingInfo",
                response => completionSource.SetResult(LoadLoadBalancingInfoCompleted(response)),
                _vpnClientManager.Connected(),
                _vpnClientManager.CmdLineArgs.BetaMode,
                this);
            client.MessageArised += IxriraHttpClient_MessageArised;

            // Binary content is requested because the reply is gzip-compressed JSON, decoded in
            // LoadLoadBalancingInfoCompleted.
            client.BeginObtainBinaryContent(url, _proxyServerProvider.ProxyServerGet(), null);

            return completionSource.Task;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "RSDN")]
        private TaskResult<LoadBalancingInfo> LoadLoadBalancingInfoCompleted(HttpClientResponse<byte[]> response)
        {
            LoadBalancingInfo loadBalancingInfo = null;
            // Success starts from the transport result and is cleared below if the body cannot be
            // decoded.
            bool isSuccess = response.IsSuccess;

            if (response.IsSuccess)
            {
                try
                {
                    // Decoding runs gzip decompression, then UTF-8 text, then JSON
                    // deserialization; a failure at any step lands in the catch.
                    byte[] decompressedBytes = GzipHelper.Decompress(response.Data);
                    string dataString = System.Text.Encoding.UTF8.GetString(decompressedBytes);
                    loadBalancingInfo = JsonHelper.Deserialize<LoadBalancingInfo>(dataString);
                }
                catch (Exception ex)
                {
                    ServiceLocator.ClientLogger.WriteLine("Failed to read load balancing info. Fail reason: {0}.", ex.Message);
                    // A decode failure gives a null result and a false flag, while the response's
                    // own exception is still passed on; the decode exception is only logged.
                    loadBalancingInfo = null;
                    isSuccess = false;
                }
            }

            return new TaskResult<LoadBalancingInfo>(loadBalancingInfo, isSuccess, response.Exception);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "RSDN")]
        Task<TaskResult<IpInfo>> IDataLoader.IpInfoLoadTaskGet(bool retryOnFail)
        {
            var completionSource = new TaskCompletionSource<TaskResult<IpInfo>>();

            Logger.WriteLine(DebugSink.SessionFlow, "HttpDataLoader.LoadIpInfo()");

            ServiceLocator.ClientLogger.WriteLine("Loading IP info...");

            string url = "https://DOMAIN_TO_BE_REPLACED/json/?t=" + DateTime.Now.Millisecond;
            if (_vpnClientManager.Connected() && Properties.Settings.Default.IsSIBEnabled)
            {
                url += "&bind=1";
            }

            var client = new IxriraHttpClient(_dataAccessDomains,
                "LoadIpInfo",
                response => completionSource.SetResult(IpInfoLoadCompleted(response)),
                _vpnClientManager.Connected(),
                _vpnClientManager.CmdLineArgs.BetaMode,
                this);
            client.MessageArised += IxriraHttpClient_MessageArised;

            // Same count rule as billing: 10 with retries, otherwise the number of IP domains for
            // the current state, then one less.
            uint retryAttemptCount = retryOnFail ? RetryAttemptCount : _dataAccessDomains.DomainCount(IxriraVpnHttpRequestType.LoadIpInfo, _vpnClientManager.Connected());
            retryAttemptCount--;

            client.BeginObtainPage(url, _proxyServerProvider.ProxyServerGet(), string.Empty, retryAttemptCount);

            return completionSource.Task;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "RSDN")]
        Task<TaskResult<StaticData>> IDataLoader.StaticDataLoad(bool retryOnFail)
        {
            Logger.WriteLine(DebugSink.SessionFlow, "HttpDataLoader.LoadStaticData()");

            ServiceLocator.ClientLogger.WriteLine("Loading static data...");

            var completionSource = new TaskCompletionSource<TaskResult<StaticData>>();

            const string url = "https://DOMAIN_TO_BE_REPLACED/clientapi/json-gz/all_osx";

            var client = new IxriraHttpClient(
                _dataAccessDomains,
                "LoadStaticData",
                response => completionSource.SetResult(StaticDataLoadCompleted(response)),
                _vpnClientManager.Connected(),
                _vpnClientManager.CmdLineArgs.BetaMode,
                this);
            client.MessageArised += IxriraHttpClient_MessageArised;

            // Same count rule as the other retrying loads, using the static-data domain count.
            uint retryAttemptCount = retryOnFail ? RetryAttemptCount : _dataAccessDomains.DomainCount(IxriraVpnHttpRequestType.LoadStaticData, _vpnClientManager.Connected());
            retryAttemptCount--;

            client.BeginObtainBinaryContent(url, _proxyServerProvider.ProxyServerGet(), retryAttemptCount);

            return completionSource.Task;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "RSDN")]
        Task<TaskResult<PptpAuthenticationResult>> IDataLoader.PptpAuthenticate(PptpAuthenticationArgs args)
        {
            var completionSource = new TaskCompletionSource<TaskResult<PptpAuthenticationResult>>();

            _pptpAuthenticationClient = new IxriraHttpClient(_dataAccessDomains,
                "VerifyLogin",
                response => completionSource.SetResult(new TaskResult<PptpAuthenticationResult>(new PptpAuthenticationResult(response.Data), response.IsSuccess, response.Exception)),
                _vpnClientManager.Connected(),
                _vpnClientManager.CmdLineArgs.BetaMode,
                this);
            _pptpAuthenticationClient.MessageArised += IxriraHttpClient_MessageArised;

            _pptpAuthenticationClient.BeginObtainPage("https://vpn-auth.example/pptpfetch/?ng=1",
                _proxyServerProvider.ProxyServerGet(), string.Format("u={0}&p={1}", Uri.EscapeDataString(args.UserName), Uri.EscapeDataString(args.Password)), null);

            return completionSource.Task;
        }

        /// <summary>
        /// Returns true whenever an authentication client has ever been created, even if its
        /// request already finished, because the field is never cleared.
        /// </summary>
        bool IDataLoader.PptpAuthenticationCancel()
        {
            bool result = false;

            if (_pptpAuthenticationClient != null)
            {
                _pptpAuthenticationClient.Abort();
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Aborts every client currently registered through the IAbortableCollection members below.
        /// </summary>
        void IDataLoader.AbortAllClients()
        {
            Logger.WriteLine(DebugSink.NetFlow, "HTTPClientCollection.AbortAllClients()");

            // The lock keeps Add and Remove from changing the list while it is being walked.
            lock (_locker)
            {
                foreach (IAbortable item in _activeHttpClients)
                {
                    item.Abort();
                }
            }
        }

        #endregion

        #region IAbortableCollection members

        /// <summary>
        /// Each client receives this loader at construction; registration is guarded by _locker so
        /// AbortAllClients sees a consistent list.
        /// </summary>
        void IAbortableCollection.Add(IAbortable httpClient)
        {
            if (httpClient == null)
            {
                throw new ArgumentNullException("instance");
            }

            lock (_locker)
            {
                _activeHttpClients.Add(httpClient);
                Logger.WriteLine(DebugSink.NetFlow, "Added new HTTPClient. Current number of HTTP clients: {0}", _activeHttpClients.Count);
            }
        }

        /// <summary>
        /// Removal uses the same lock; removing a client that is not in the list leaves it
        /// unchanged.
        /// </summary>
        void IAbortableCollection.Remove(IAbortable httpClient)
        {
            if (httpClient == null)
            {
                throw new ArgumentNullException("instance");
            }

            lock (_locker)
            {
                _activeHttpClients.Remove(httpClient);
                Logger.WriteLine(DebugSink.NetFlow, "Removed one HTTPClient. Current number of HTTP clients: {0}", _activeHttpClients.Count);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Shared handler for messages from every client this loader creates; the text is handed to
        /// the dispatcher so the client log is written through it, and any exception from that is
        /// passed to the exception manager instead of reaching the client.
        /// </summary>
        private void IxriraHttpClient_MessageArised(object sender, MessageArisedEventArgs e)
        {
            try
            {
                ServiceLocator.Dispatcher.Invoke(state =>
                {
                    ServiceLocator.ClientLogger.WriteLine((string)state);
                }, e.Message);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// Billing replies are line-based text rather than JSON, and the success flag is passed on
        /// unchanged, not downgraded by parsing.
        /// </summary>
        private TaskResult<DataTypes.BillingInfo> BillingInfoLoadCompleted(HttpClientResponse<string> response)
        {
            DataTypes.BillingInfo billingInfo = null;

            if (response.IsSuccess)
            {
                // Splitting on each of '\n' and '\r' separately keeps empty entries, so "a\r\nb"
                // yields "a", "" and "b".
                string[] strings = response.Data.Split(new[] { '\n', '\r' });

                if (!strings.IsNullOrEmpty())
                {
                    billingInfo = new DataTypes.BillingInfo(strings);
                }
            }

            return new TaskResult<DataTypes.BillingInfo>(billingInfo, response.IsSuccess, response.Exception);
        }

        /// <summary>
        /// Shared by both IP lookups; any exception during deserialization or field printing turns
        /// a transport success into a failed result with a null IpInfo.
        /// </summary>
        private TaskResult<IpInfo> IpInfoLoadCompleted(HttpClientResponse<string> response)
        {
            Logger.WriteLine(DebugSink.SessionFlow, "HttpDataLoader.LoadIpInfoCompleted()");

            IpInfo ipInfo = null;
            bool isSuccess = response.IsSuccess;

            if (response.IsSuccess)
            {
                try
                {
                    ipInfo = JsonHelper.Deserialize<IpInfo>(response.Data);
                    IpInfo.PrintFields(ipInfo);
                }
                catch (Exception ex)
                {
                    ServiceLocator.ClientLogger.WriteLine("Failed to read IP info. Fail reason: {0}.", ex.Message);
                    ipInfo = null;
                    isSuccess = false;
                }
            }

            return new TaskResult<IpInfo>(ipInfo, isSuccess, response.Exception);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "RSDN")]
        private TaskResult<StaticData> StaticDataLoadCompleted(HttpClientResponse<byte[]> response)
        {
            // Logs the transport outcome before decoding, then follows the same gzip, UTF-8 and
            // JSON steps as the load-balancing reply.
            Logger.WriteLine(DebugSink.SessionFlow, "HttpDataLoader.LoadStaticDataCompleted(). success = " + response.IsSuccess);

            StaticData staticData = null;
            bool isSuccess = response.IsSuccess;

            if (response.IsSuccess)
            {
                try
                {
                    byte[] decompressedBytes = GzipHelper.Decompress(response.Data);
                    string dataString = System.Text.Encoding.UTF8.GetString(decompressedBytes);
                    staticData = JsonHelper.Deserialize<StaticData>(dataString);
                }
                catch (Exception ex)
                {
                    ServiceLocator.ClientLogger.WriteLine("Failed to read static data. Fail reason: {0}.", ex.Message);
                    staticData = null;
                    isSuccess = false;
                }
            }

            return new TaskResult<StaticData>(staticData, isSuccess, response.Exception);
        }

        [SuppressMessage("Microsoft.Reliability", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static DataAccessDomains DomainsConfigLoad()
        {
            DataAccessDomains dataAccessDomains = null;

            // The method should not fail if there is no custom configuration.            
            try
            {
                // Errors here, including from resolving the app data path, are logged and
                // swallowed so the default configuration can still be used.
                string customConfigFilePath = Path.Combine(ServiceLocator.EnvironmentManager.AppDataPathGet(AppDataManagementType.ManagedByUser), DataAccessConfigFileName);
                dataAccessDomains = DomainsConfigLoad(customConfigFilePath);
            }
            catch (Exception ex)
            {
                ServiceLocator.ClientLogger.WriteLine("Failed to load custom data access domains configuration. Fail reason: {0}.", ex.Message);
            }

            if (dataAccessDomains != null)
            {
                ServiceLocator.ClientLogger.WriteLine("Custom data access domains configuration is loaded successfully.");
            }
            else
            {
                // The fallback is the configuration file beside the executing assembly; errors
                // from reading it are not caught and propagate out of the static constructor.
                string defaultConfigFilePath = Assembly.GetExecutingAssembly().Location + ".config";
                dataAccessDomains = DomainsConfigLoad(defaultConfigFilePath);
            }

            // Validation runs for both sources, so a null result from the fallback ends in an
            // EngineException.
            DomainsConfigValidate(dataAccessDomains);

            return dataAccessDomains;
        }

        /// <summary>
        /// Returns null when the file does not exist; otherwise reads the dataAccess section
        /// through a mapped configuration file.
        /// </summary>
        internal static DataAccessDomains DomainsConfigLoad(string configFilePath)
        {
            DataAccessDomains dataAccessDomains = null;

            if (File.Exists(configFilePath))
            {
                var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = configFilePath };
                System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                var dataAccessSection = config.GetSection("dataAccess") as DataAccessSection;
                dataAccessDomains = dataAccessSection.DataAccessDomains;
            }

            return dataAccessDomains;
        }

        /// <summary>
        /// Requires the DB, IP and SC domain collections to be present and each to list at least
        /// one domain for both the connected and the disconnected state, throwing an
        /// EngineException that names the first rule broken.
        /// </summary>
        internal static void DomainsConfigValidate(DataAccessDomains dataAccessDomains)
        {
            if (dataAccessDomains == null)
            {
                throw new EngineException("Data access domains configuration is null.");
            }

            if (dataAccessDomains.DB == null)
            {
                throw new EngineException("Data access DB domain collection is null.");
            }

            if (dataAccessDomains.IP == null)
            {
                throw new EngineException("Data access IP domain collection is null.");
            }

            if (dataAccessDomains.SC == null)
            {
                throw new EngineException("Data access SC domain collection is null.");
            }

            // The emptiness checks run only after all three collections are known to be non-null.
            if (!dataAccessDomains.DB.Connected().Any())
            {
                throw new EngineException("Data access DB domain collection for connected state is empty.");
            }

            if (!dataAccessDomains.DB.Disconnected().Any())
            {
                throw new EngineException("Data access DB domain collection for disconnected state is empty.");
            }

            if (!dataAccessDomains.IP.Connected().Any())
            {
                throw new EngineException("Data access IP domain collection for connected state is empty.");
            }

            if (!dataAccessDomains.IP.Disconnected().Any())
            {
                throw new EngineException("Data access IP domain collection for disconnected state is empty.");
            }

            if (!dataAccessDomains.SC.Connected().Any())
            {
                throw new EngineException("Data access SC domain collection for connected state is empty.");
            }

            if (!dataAccessDomains.SC.Disconnected().Any())
            {
                throw new EngineException("Data access SC domain collection for disconnected state is empty.");
            }
        }

        #endregion

        #region Fields
        /// <summary>
        /// Retry count used when a caller asks for retries, before the decrement applied in each
        /// load method.
        /// </summary>
        private const uint RetryAttemptCount = 10;
        /// <summary>
        /// Guards _activeHttpClients across Add, Remove and AbortAllClients.
        /// </summary>
        private readonly object _locker = new object();
        private List<IAbortable> _activeHttpClients = new List<IAbortable>();

        /// <summary>
        /// Shared by all instances and set once by the static constructor; every client reads its
        /// domains from here.
        /// </summary>
        private static DataAccessDomains _dataAccessDomains;
        #endregion
    }
}
