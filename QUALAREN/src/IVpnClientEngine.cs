using QUALAREN.Services;

namespace QUALAREN
{
    /// <summary>
    /// An interface to the client engine.
    /// </summary>
    public interface IVpnClientEngine
    {
        #region Properties
        /// <summary>
        /// Service objects; valid only between Initialize and Terminate.
        /// </summary>
        IDiagnosticsService DiagnosticsService { get; }

        IEnvironmentDiagnosticsService EnvironmentDiagnosticsService { get; }

        IServerService ServerService { get; }

        IProfileService ProfileService { get; }

        IVpnClientService VpnClientService { get; }

        ISibService SIBService { get; }

        IStateTransitionNotifier StateTransitionNotifier { get; }

        IVpnClientManager VpnClientManager { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Has to be called prior all the other members are accessed.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Has to be called when all members have been accessed. 
        /// </summary>
        void Terminate();
        #endregion

        /// <summary>
        /// Proxy settings service; subject to the same Initialize and Terminate lifetime as the
        /// other services.
        /// </summary>
        IProxyServerService ProxyServerService { get; }
        
    }
}
