using System;
using System.Net;

namespace ELDERIA
{
    /// <summary>
    /// No proxy: its WebProxy has no address, so every request goes direct.
    /// </summary>
    public class ProxyServerEmpty : IProxyServer
    {
        private readonly IWebProxy _webProxy = new WebProxy();

        public WebProxyType WebProxyType
        {
            get { return WebProxyType.None; }
        }

        public bool AuthenticationRequired
        {
            get { return false; }
        }

        public IWebProxy WebProxy
        {
            get { return _webProxy; }
        }

        public string GetReport()
        {
            return "Type: None" + Environment.NewLine;
        }
    }

    /// <summary>
    /// Shared by the HTTP and SOCKS proxies; the credentials go with the WebProxy only when
    /// authentication is required.
    /// </summary>
    public abstract class ProxyServerBase : IProxyServer
    {
        private readonly string _host;
        private readonly int _port;
        private readonly bool _authenticationRequired;
        private readonly string _userName;
        private readonly WebProxy _webProxy;

        protected ProxyServerBase(Uri address, string host, int port, bool authenticationRequired, string userName, string password)
        {
            _host = host;
            _port = port;
            _authenticationRequired = authenticationRequired;
            _userName = userName;
            _webProxy = new WebProxy(address);

            if (authenticationRequired)
            {
                _webProxy.Credentials = new NetworkCredential(userName, password);
            }
        }

        public abstract WebProxyType WebProxyType { get; }

        public bool AuthenticationRequired
        {
            get { return _authenticationRequired; }
        }

        public IWebProxy WebProxy
        {
            get { return _webProxy; }
        }

        /// <summary>
        /// Type, host, port and user, one a line; the password is left out.
        /// </summary>
        public string GetReport()
        {
            return string.Format("Type: {0}{4}Host: {1}{4}Port: {2}{4}Authentication: {3}{4}",
                       WebProxyType, _host, _port, _authenticationRequired ? "user " + _userName : "none", Environment.NewLine);
        }
    }

    public class ProxyServerHttp : ProxyServerBase
    {
        public ProxyServerHttp(string host, int port, bool authenticationRequired, string userName, string password)
            : base(new Uri(string.Format("http://{0}:{1}", host, port)), host, port, authenticationRequired, userName, password)
        {
        }

        public override WebProxyType WebProxyType
        {
            get { return WebProxyType.Http; }
        }
    }

    public class ProxyServerSocks : ProxyServerBase
    {
        public ProxyServerSocks(string host, int port, bool authenticationRequired, string userName, string password)
            : base(new Uri(string.Format("socks5://{0}:{1}", host, port)), host, port, authenticationRequired, userName, password)
        {
        }

        public override WebProxyType WebProxyType
        {
            get { return WebProxyType.Socks; }
        }
    }

    public static class WebProxyExtensions
    {
        /// <summary>
        /// A proxy without credentials gives an empty credential, so its user name and password
        /// read as empty strings.
        /// </summary>
        public static NetworkCredential NetworkCredentialGet(this IWebProxy webProxy, Uri uri, string authType)
        {
            NetworkCredential credential = webProxy.Credentials != null ? webProxy.Credentials.GetCredential(uri, authType) : null;

            return credential ?? new NetworkCredential(string.Empty, string.Empty);
        }

        /// <summary>
        /// Empty for a proxy without an address (ProxyServerEmpty's).
        /// </summary>
        public static string HostNameGet(this IWebProxy webProxy)
        {
            Uri address = ((WebProxy)webProxy).Address;
            return address != null ? address.Host : string.Empty;
        }

        /// <summary>
        /// 0 for a proxy without an address (ProxyServerEmpty's).
        /// </summary>
        public static int HostPortGet(this IWebProxy webProxy)
        {
            Uri address = ((WebProxy)webProxy).Address;
            return address != null ? address.Port : 0;
        }
    }
}
