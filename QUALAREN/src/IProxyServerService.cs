/*
 * Contract for proxy settings. A proxy type sits beside separate HTTP and SOCKS groups, each with
 * server, port, user, password and an authentication-required flag, all readable and writable.
 * Each of these eleven settings has its own change event. GetProxySettingsReport returns the
 * settings as a string.
 */
using ELDERIA;

namespace QUALAREN
{
    public interface IProxyServerService
    {
        WebProxyType ProxyType { get; set; }
        string ProxyHttpServer { get; set; }
        int ProxyHttpPort { get; set; }
        string ProxyHttpUser { get; set; }
        string ProxyHttpPassword { get; set; }
        bool ProxyHttpAuthenticationRequired { get; set; }
        string ProxySocksServer { get; set; }
        int ProxySocksPort { get; set; }
        string ProxySocksUser { get; set; }
        string ProxySocksPassword { get; set; }
        bool ProxySocksAuthenticationRequired { get; set; }

        string GetProxySettingsReport();

        event System.EventHandler ProxyTypeChanged;
        /// <summary>
        /// Uses ProxyServerNameValidatedEventHandler rather than a plain EventHandler, so handlers
        /// receive ProxyServerNameValidatedArgs for the HTTP server name. ProxySocksServerValidated
        /// does the same for SOCKS.
        /// </summary>
        event ProxyServerNameValidatedEventHandler ProxyHttpServerValidated;
        event System.EventHandler ProxyHttpServerChanged;
        event System.EventHandler ProxyHttpPortChanged;
        event System.EventHandler ProxyHttpUserChanged;
        event System.EventHandler ProxyHttpPasswordChanged;
        event System.EventHandler ProxyHttpAuthenticationChanged;
        event ProxyServerNameValidatedEventHandler ProxySocksServerValidated;
        event System.EventHandler ProxySocksServerChanged;
        event System.EventHandler ProxySocksPortChanged;
        event System.EventHandler ProxySocksUserChanged;
        event System.EventHandler ProxySocksPasswordChanged;
        event System.EventHandler ProxySocksAuthenticationChanged;
    }
}
