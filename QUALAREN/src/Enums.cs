using System.Xml.Serialization;

namespace QUALAREN
{
    /// <summary>
    /// VPN connection failed reason
    /// </summary>
    public enum ConnectionFailedReason
    {
        /// <summary>
        /// Proxy authentication failed
        /// </summary>
        ProxyAuthenticationFailed = 1,
        /// <summary>
        /// Proxy connection timeout
        /// </summary>
        ProxyConnectionTimeout,
        /// <summary>
        /// Proxy network unreachable
        /// </summary>
        ProxyNetworkUnreachable
    }

    /// <summary>
    /// Connecting failed reason
    /// </summary>
    public enum ConnectingFailedReason
    {
        /// <summary>
        /// Unknown failed reason
        /// </summary>
        Unknown,

        /// <summary>
        /// OpenVPN error
        /// </summary>
        OpenVpnError,

        /// <summary>
        /// Not authenticated
        /// </summary>
        NotAuthenticated
    }

    /// <summary>
    /// Defines how the data should be managed so a user won't lose his configuration
    /// applying HMAP upgrades
    /// </summary>
    public enum AppDataManagementType
    {
        /// <summary>
        /// Data managed by user and provided by outside application
        /// </summary>
        ManagedByUser = 1,

        /// <summary>
        /// Data managed by application and may be overwritten while upgrading HMAP
        /// </summary>
        ManagedByApp
    }
}
