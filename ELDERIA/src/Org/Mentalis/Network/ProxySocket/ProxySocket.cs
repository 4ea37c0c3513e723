/*
 * Proxy kinds, plus a handshake-completion callback that receives an Exception.
 */
namespace Org.Mentalis.Network.ProxySocket
{
    public enum ProxyTypes
    {
        None,
        Socks4,
        Socks5
    }

    internal delegate void HandShakeComplete(System.Exception error);
}
