/*
 * Exposes a VPN client's original and new IP address and geolocation, plus their change
 * notifications, by forwarding everything to a shared VpnClientManager. The class keeps no copies
 * of these values: each property read or write and each event subscription goes straight to the
 * manager. Its constructor rejects a null manager or state machine and passes the service provider
 * getter on to ServiceBase.
 */
using System;

namespace QUALAREN.Services
{
    internal class VpnClientService : ServiceBase, IVpnClientService
    {
        private readonly VpnClientManager _vpnClientManager;
        private readonly StateMachine.IStateMachine _stateMachine;

        public VpnClientService(
            VpnClientManager vpnClientManager,
            StateMachine.IStateMachine stateMachine,
            Func<IServiceProvider> serviceProviderGetter)
            : base(serviceProviderGetter)
        {
            // The base constructor has already run with serviceProviderGetter by the time these
            // checks throw, so a null argument still fails construction before any field is
            // assigned.
            if (vpnClientManager == null)
            {
                throw new ArgumentNullException("vpnClientManager");
            }

            if (stateMachine == null)
            {
                throw new ArgumentNullException("stateMachine");
            }

            _vpnClientManager = vpnClientManager;
            _stateMachine = stateMachine;
        }

        #region properties

        /// <summary>
        /// Properties have no backing field, so a value set here replaces the manager's value for
        /// every other holder of that same manager instance.
        /// </summary>
        public IpAddressInfo IpAddressOriginal
        {
            get
            {
                return _vpnClientManager.IpAddressOriginal;
            }
            set
            {
                _vpnClientManager.IpAddressOriginal = value;
            }
        }

        public IpAddressInfo IpAddressNew
        {
            get
            {
                return _vpnClientManager.IpAddressNew;
            }
            set
            {
                _vpnClientManager.IpAddressNew = value;
            }
        }

        public GeoLocationInfo GeoLocationOriginal
        {
            get
            {
                return _vpnClientManager.GeoLocationOriginal;
            }
            set
            {
                _vpnClientManager.GeoLocationOriginal = value;
            }
        }

        public GeoLocationInfo GeoLocationNew
        {
            get
            {
                return _vpnClientManager.GeoLocationNew;
            }
            set
            {
                _vpnClientManager.GeoLocationNew = value;
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Custom add and remove attach handlers directly to the manager's event, so this class
        /// stores no handler list and never raises the event itself. Unsubscribing works only with
        /// the same delegate instance that was added.
        /// </summary>
        public event EventHandler IpAddressOriginalChanged
        {
            add
            {
                _vpnClientManager.IpAddressOriginalChanged += value;
            }
            remove
            {
                _vpnClientManager.IpAddressOriginalChanged -= value;
            }
        }

        public event EventHandler IpAddressNewChanged
        {
            add
            {
                _vpnClientManager.IpAddressNewChanged += value;
            }
            remove
            {
                _vpnClientManager.IpAddressNewChanged -= value;
            }
        }

        public event EventHandler GeoLocationOriginalChanged
        {
            add
            {
                _vpnClientManager.GeoLocationOriginalChanged += value;
            }
            remove
            {
                _vpnClientManager.GeoLocationOriginalChanged -= value;
            }
        }

        public event EventHandler GeoLocationNewChanged
        {
            add
            {
                _vpnClientManager.GeoLocationNewChanged += value;
            }
            remove
            {
                _vpnClientManager.GeoLocationNewChanged -= value;
            }
        }

        #endregion
    }
}
