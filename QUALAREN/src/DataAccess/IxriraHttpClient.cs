/*
 * Wraps an HttpClient so that each request carries a shared User-Agent and a set of query flags,
 * and is sent to a domain picked in turn from a list. Each public constructor creates the inner
 * client and subscribes to its message and user-agent events. The message event is re-raised as
 * this assembly's own type, and the user-agent event is answered here. BeginObtainPage and
 * BeginObtainBinaryContent pass AdjustURL inside HttpRequestParams. AdjustURL maps the location
 * string to a request type, substitutes a domain from the connected or disconnected list, and
 * appends the flags. The connected flag fixed at construction picks that list and also decides
 * whether the caller's proxy is replaced by ProxyServerEmpty.
 */
using System;
using QUALAREN.Properties;
using ELDERIA;
using Nornevik.Util;
using System.Linq;
using Nornevik.IXRIRA.ProVpn.Engine.DataAccess;
using Nornevik.IXRIRA.ProVpn.Engine.Configuration;

namespace QUALAREN.DataAccess
{
    public class IxriraHttpClient
    {
        /// <summary>
        /// Built once in the static constructor and given to every instance's inner client through
        /// the UserAgentInitialize event.
        /// </summary>
        private static readonly string UserAgent;

        private readonly HttpClient _httpClient;
        private readonly DataAccessDomains _dataAccessDomains;
        private readonly bool _betaMode;
        /// <summary>
        /// Fixed per instance. When true, domains come from the Connected() list and any proxy
        /// passed to the Begin methods is replaced by ProxyServerEmpty.
        /// </summary>
        private readonly bool _connected;
        /// <summary>
        /// Round-robin positions into the disconnected and connected domain lists. They are kept
        /// separately so that each list rotates on its own. DomainGet advances them and they are
        /// reset only by wrap-around, so the rotation carries on across requests made by this
        /// instance.
        /// </summary>
        private int _indexDomainDisconnected;
        private int _indexDomainConnected;

        static IxriraHttpClient()
        {
            // Produces "Product/Version (OSName OSVersion; Architecture)" once per process, before
            // any instance exists, and then writes it to the client log.
            UserAgent = string.Format("{0}/{1} ({2} {3}; {4})", 
                ServiceLocator.ApplicationInfo.ProductName, 
                ServiceLocator.ApplicationInfo.ProductVersion, 
                ServiceLocator.EnvironmentManager.OperatingSystemName,
                ServiceLocator.EnvironmentManager.OperatingSystemVersion,
                ServiceLocator.EnvironmentManager.OperatingSystemArchitecture);

            ServiceLocator.ClientLogger.WriteLine(Resources.HttpRequestUserAgentValue, UserAgent);
        }

        private IxriraHttpClient(DataAccessDomains dataAccessDomains, bool connected, bool betaMode)
        {
            Validator.AssertNotNull(dataAccessDomains, "dataAccessDomains");

            _dataAccessDomains = dataAccessDomains;
            _connected = connected;
            _betaMode = betaMode;
        }

        public IxriraHttpClient(DataAccessDomains dataAccessDomains, string location, Action<HttpClientResponse<string>> pageCompleteDelegate, bool connected, bool betaMode, IAbortableCollection httpClientCollection)
            : this(dataAccessDomains, connected, betaMode)
        {
            _httpClient = new HttpClient(location, pageCompleteDelegate, httpClientCollection);
            HttpClientEventHandleRegister();
        }

        public IxriraHttpClient(DataAccessDomains dataAccessDomains, string location, Action<HttpClientResponse<byte[]>> binContentCompleteDelegate, bool connected, bool betaMode, IAbortableCollection httpClientCollection)
            : this(dataAccessDomains, connected, betaMode)
        {
            _httpClient = new HttpClient(location, binContentCompleteDelegate, httpClientCollection);
            HttpClientEventHandleRegister();
        }

        public string ResponseBodyHTTPContent
        {
            get
            {
                return _httpClient.ResponseBodyHTTPContent;
            }
        }

        public byte[] ResponseBodyBinaryContent
        {
            get
            {
                return _httpClient.ResponseBodyBinaryContent;
            }
        }

        public event EventHandler<MessageArisedEventArgs> MessageArised;
        protected virtual void OnMessageArised(MessageArisedEventArgs args)
        {
            if (MessageArised != null)
            {
                MessageArised(this, args);
            }
        }

        /// <summary>
        /// Each public constructor calls this right after creating _httpClient, because the
        /// subscriptions attach to that instance.
        /// </summary>
        private void HttpClientEventHandleRegister()
        {
            _httpClient.MessageArised += HttpClient_MessageArised;
            _httpClient.UserAgentInitialize += HttpClient_UserAgentInitialize;
        }

        /// <summary>
        /// Re-raises the inner client's message as this assembly's MessageArisedEventArgs. Any
        /// exception from building the args or from a subscriber is passed to ExceptionManager
        /// instead of reaching the inner client that raised the event.
        /// </summary>
        private void HttpClient_MessageArised(object sender, ELDERIA.MessageArisedEventArgs e)
        {
            try
            {
                OnMessageArised(new MessageArisedEventArgs(e.Message));
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }    
        }

        private void HttpClient_UserAgentInitialize(object sender, UserAgentInitializeEventArgs e)
        {
            try
            {
                e.UserAgent = UserAgent;
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }

        /// <summary>
        /// Adds flags in a fixed order: beta=1 only in beta mode, then platform, ver, osver and
        /// tls=true, each through HttpClient.AddNewFlag.
        /// </summary>
        private string AppendFlags(string url)
        {
            if (_betaMode)
            {
                url = HttpClient.AddNewFlag(url, "beta=1");
            }

            url = HttpClient.AddNewFlag(url, string.Format("platform={0}", ServiceLocator.EnvironmentManager.Platform));
            url = HttpClient.AddNewFlag(url, string.Format("ver={0}", ServiceLocator.ApplicationInfo.ProductVersion));
            url = HttpClient.AddNewFlag(url, string.Format("osver={0}", ServiceLocator.EnvironmentManager.OperatingSystemVersion));
            url = HttpClient.AddNewFlag(url, "tls=true");

            return url;
        }

        /// <summary>
        /// The location text is parsed as an IxriraVpnHttpRequestType name, and a failed parse
        /// becomes Undefined and takes the default branch. LoadIpInfo, LoadLoadBalancingInfo,
        /// LoadBillingInfo and LoadStaticData take a domain from the IP, SC, DB and SC lists
        /// respectively. VerifyLogin and all other types keep the URL as given. Every branch
        /// appends the flags.
        /// </summary>
        private string AdjustURL(string urlOriginal, int retryCount, string location)
        {
            Logger.WriteLine(DebugSink.Group1, "HTTPClient.AdjustURL(): Connected = " + _connected);

            IxriraVpnHttpRequestType requestVpnType;
            bool success = Enum.TryParse(location, out requestVpnType);
            if (!success)
            {
                requestVpnType = IxriraVpnHttpRequestType.Undefined;
            }

            string url = string.Empty;
            switch (requestVpnType)
            {
                case IxriraVpnHttpRequestType.LoadIpInfo:
                    url = UrlActualGet(_dataAccessDomains.IP, urlOriginal);

                    url = AppendFlags(url);
                    break;
                case IxriraVpnHttpRequestType.LoadLoadBalancingInfo:
                    url = UrlActualGet(_dataAccessDomains.SC, urlOriginal);

                    url = AppendFlags(url);
                    break;
                case IxriraVpnHttpRequestType.LoadBillingInfo:
                    url = UrlActualGet(_dataAccessDomains.DB, urlOriginal);

                    url = AppendFlags(url);
                    break;
                case IxriraVpnHttpRequestType.LoadStaticData:
                    url = UrlActualGet(_dataAccessDomains.SC, urlOriginal);

                    url = AppendFlags(url);
                    break;

                case IxriraVpnHttpRequestType.VerifyLogin:
                    url = urlOriginal;
                    url = AppendFlags(url);
                    break;

                default:
                    url = urlOriginal;
                    url = AppendFlags(url);
                    break;
            }

            return url;
        }

        /// <summary>
        /// Takes the next domain from the list that matches _connected and substitutes it for the
        /// DOMAIN_TO_BE_REPLACED placeholder. A URL without the placeholder comes back unchanged,
        /// though the rotation still advances.
        /// </summary>
        private string UrlActualGet(System.Collections.Generic.IEnumerable<DataAccessDomain> domains, string urlOriginal)
        {
            string domainName;
            if (_connected)
            {
                domainName = DomainGet(domains.Connected(), ref _indexDomainConnected);
            }
            else
            {
                domainName = DomainGet(domains.Disconnected(), ref _indexDomainDisconnected);
            }

            return urlOriginal.Replace("DOMAIN_TO_BE_REPLACED", domainName);
        }

        /// <summary>
        /// Returns the element at index, then advances index by ref and wraps it to 0 at the end.
        /// With three domains and index 2, it returns the third domain, and index becomes 3 and
        /// then 0. An empty list makes ElementAt throw ArgumentOutOfRangeException.
        /// </summary>
        private string DomainGet(System.Collections.Generic.IEnumerable<DataAccessDomain> domains, ref int index)
        {
            var element = domains.ElementAt(index);
            index++;

            if (index == domains.Count())
            {
                index = 0;
            }

            return element.Domain;
        }

        public void BeginObtainPage(string url, IProxyServer proxyServer, string parameters = "", uint? retryAttemptCount = null)
        {
            // When connected, the caller's proxy is ignored in favour of ProxyServerEmpty.
            var proxyServerActual = _connected ? new ProxyServerEmpty() : proxyServer;

            // A null retryAttemptCount defaults to 10, and AdjustURL travels with the request
            // parameters.
            var request = new HttpRequestParams(url, proxyServerActual, parameters, retryAttemptCount.HasValue ? retryAttemptCount.Value : 10, 5, 10, AdjustURL);
            _httpClient.BeginObtainPage(request);
        }

        public void BeginObtainBinaryContent(string url, IProxyServer proxyServer, uint? retryAttemptCount = null)
        {
            var proxyServerActual = _connected ? new ProxyServerEmpty() : proxyServer;

            // Same as BeginObtainPage, but with no parameters and with 10 instead of 5 as the
            // sixth HttpRequestParams argument.
            var request = new HttpRequestParams(url, proxyServerActual, string.Empty, retryAttemptCount.HasValue ? retryAttemptCount.Value : 10, 10, 10, AdjustURL);
            _httpClient.BeginObtainBinaryContent(request);
        }

        public void Abort()
        {
            _httpClient.Abort();
        }
    }

    /// <summary>
    /// Own message event type so callers of this client need not reference ELDERIA's type;
    /// the message must not be null.
    /// </summary>
    public class MessageArisedEventArgs : EventArgs
    {
        private readonly string _message;

        public MessageArisedEventArgs(string message)
        {
            Validator.AssertNotNull(message, "message");
            _message = message;
        }

        public string Message
        {
            get { return _message; }
        }
    }
}
