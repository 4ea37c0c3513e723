/*
 * Event arguments that carry a host-name validity result to handlers; the value is set once at
 * construction and then exposed read-only.
 */
using QUALAREN.Managers;
using System;

namespace QUALAREN
{
    public class ProxyServerNameValidatedArgs : EventArgs
    {
        HostNameValueValidity _hostNameValueValidity;

        public ProxyServerNameValidatedArgs(HostNameValueValidity hostNameValueValidity)
        {
            _hostNameValueValidity = hostNameValueValidity;
        }

        public HostNameValueValidity HostNameValueValidity
        {
            get
            {
                return this._hostNameValueValidity;
            }
        }
    }
}
