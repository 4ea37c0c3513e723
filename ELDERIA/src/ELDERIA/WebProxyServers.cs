/*
 * Proxy abstractions. IProxyDetails holds editable settings, while IProxyServer exposes a ready
 * IWebProxy that HttpClient hands to its handler; a null proxy means a direct connection.
 * ProxyType and WebProxyType are separate enums with matching numbers.
 */
using System.Net;

namespace ELDERIA
{
    public interface IProxyDetails
    {
        ProxyType ProxyType { get; set; }
        string FullProxyAddress { get; set; }
        string ProxyAddress { get; set; }
        int ProxyPort { get; set; }
        string ProxyUserName { get; set; }
        string ProxyPassword { get; set; }
    }

    public interface IProxyServer
    {
        WebProxyType WebProxyType { get; }
        bool AuthenticationRequired { get; }
        IWebProxy WebProxy { get; }
        string GetReport();
    }

    public enum ProxyType
    {
        None = 0,
        Proxy = 1,
        Socks = 2
    }

    public enum WebProxyType
    {
        None = 0,
        Http = 1,
        Socks = 2
    }
}
