/*
 * Pairs a name shown to the user with a factory delegate that creates a VPN client; both are
 * required, and a null for either is rejected.
 */
using System;

namespace QUALAREN
{
    public class VpnClientInfo
    {
        private readonly string _displayName;

        private readonly Func<VpnClient> _vpnClientInstantiator;

        public VpnClientInfo(string displayName, Func<VpnClient> vpnClientInstantiator)
        {
            if (displayName == null)
                throw new ArgumentNullException("displayName");

            if (vpnClientInstantiator == null)
                throw new ArgumentNullException("vpnClientInstantiator");

            _displayName = displayName;
            _vpnClientInstantiator = vpnClientInstantiator;
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        /// The delegate is stored but never invoked here; callers decide when to create a client
        /// from it.
        /// </summary>
        public Func<VpnClient> VpnClientInstantiator
        {
            get { return _vpnClientInstantiator; }
        }
    }
}
