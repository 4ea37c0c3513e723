/*
 * Immutable event data for the start of a session, carrying the server list and the test type. The
 * list must not be null, and because the manager builds these args first, a null list fails here
 * before any session state changes.
 */
using System;
using System.Collections.ObjectModel;

namespace QUALAREN.Diagnostics
{
    public class ServerTestSessionStartedEventArgs : EventArgs
    {
        private readonly ReadOnlyCollection<Server> _servers;
        private readonly SpeedTestType _speedTestType;

        public ServerTestSessionStartedEventArgs(ReadOnlyCollection<Server> servers, SpeedTestType speedTestType)
        {
            if (servers == null)
            {
                throw new ArgumentNullException("servers");
            }

            _servers = servers;
            _speedTestType = speedTestType;
        }

        public ReadOnlyCollection<Server> Servers
        {
            get
            {
                return _servers;
            }
        }

        public SpeedTestType SpeedTestType
        {
            get
            {
                return _speedTestType;
            }
        }
    }
}
