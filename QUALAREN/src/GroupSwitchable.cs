/*
 * Keeps one set of servers in three prepared views and publishes one of them through the base
 * Servers collection on request. ServerListChange rebuilds all three caches: servers sorted by
 * title, aggregates keyed by Address, and aggregates keyed by Address plus location id. It leaves
 * Servers alone, so ServerViewChange must follow it for a new list to show. Before any list
 * arrives, the three lazy getters return empty collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ELDERIA;

namespace QUALAREN {
    public class GroupSwitchable : GroupBase {
        private ReadOnlyCollection<Server> _serverServers;

        private ReadOnlyCollection<ServerAggregate> _locationServers;

        private ReadOnlyCollection<ServerAggregate> _cityServers;

        private readonly String _countryCode;

        /// <summary>
        /// The base receives a prefixed title and the bare title. countryCode may be null, in which
        /// case CountryCode falls back to the first server.
        /// </summary>
        public GroupSwitchable(String title, String countryCode) : base("Random " + title, title)
        {
            _countryCode = countryCode;
        }

        public override String FlagIconCode
        {
            get
            {
                String flagIconCode = null;

                // Reads the currently published view, so the flag comes from the first server or
                // aggregate that ServerViewChange selected, and is null while that view is empty.
                if (!Servers.IsNullOrEmpty())
                    flagIconCode = Servers.First().FlagIconCode;

                return flagIconCode;
            }
        }

        public ReadOnlyCollection<Server> ServerServers
        {
            get
            {
                // Empty until ServerListChange runs. Later calls return the same cached
                // collection.
                if (_serverServers == null)
                    _serverServers = new Server[0].ToReadOnly();

                return _serverServers;
            }
        }

        private ReadOnlyCollection<ServerAggregate> LocationServers
        {
            get
            {
                if (_locationServers == null)
                    _locationServers = new ServerAggregate[0].ToReadOnly();

                return _locationServers;
            }
        }

        private ReadOnlyCollection<ServerAggregate> CityServers
        {
            get
            {
                if (_cityServers == null)
                    _cityServers = new ServerAggregate[0].ToReadOnly();

                return _cityServers;
            }
        }

        public String CountryCode
        {
            get
            {
                String countryCode = _countryCode;

                // With no explicit code, the flag code of the first server in title order stands
                // in. The result is null when no servers are loaded.
                if (countryCode == null)
                {
                    var server = ServerServers.FirstOrDefault();

                    if (server != null)
                        countryCode = server.FlagIconCode;
                }

                return countryCode;
            }
        }

        public void ServerViewChange(ServerViewMode serverViewMode)
        {
            IEnumerable<ServerBase> sourceEnum;

            switch (serverViewMode)
            {
                case ServerViewMode.Server:
                    sourceEnum = ServerServers.Cast<ServerBase>();
                    break;

                case ServerViewMode.Location:
                    sourceEnum = LocationServers.Cast<ServerBase>();
                    break;

                case ServerViewMode.City:
                    sourceEnum = CityServers.Cast<ServerBase>();
                    break;

                default:
                    // Any mode other than the three handled ones throws, leaving Servers
                    // unchanged.
                    throw new NotImplementedException();
            }

            Servers = sourceEnum.ToReadOnly();
        }

        public override void ServerListChange(IEnumerable<Server> servers)
        {
            // Both groupings are built from the title-sorted list, so servers inside each
            // aggregate keep title order.
            _serverServers = servers.OrderBy(server => server.Title).ToReadOnly();
            _cityServers = ServerGroupByCity(_serverServers).OrderBy(group => group.Title).ToReadOnly();
            _locationServers = ServerGroupByLocation(_serverServers).OrderBy(group => group.Title).ToReadOnly();
        }

        /// <summary>
        /// Lists individual servers first, then location aggregates, then city aggregates,
        /// whichever view is currently published.
        /// </summary>
        public override ReadOnlyCollection<ServerBase> ServerAllGet()
        {
            return ServerServers.Cast<ServerBase>()
                .Concat(LocationServers.Cast<ServerBase>())
                .Concat(CityServers.Cast<ServerBase>())
                .ToReadOnly();
        }

        private static IEnumerable<ServerAggregate> ServerGroupByCity(IEnumerable<Server> servers)
        {
            return servers
                .GroupBy(server => server.Address, server => server)
                .OrderBy(serverGroup => serverGroup.Key)
                .Select(serverGroup => new ServerAggregate(serverGroup.Key, serverGroup));
        }

        private static IEnumerable<ServerAggregate> ServerGroupByLocation(IEnumerable<Server> servers)
        {
            // Address Paris with LocationId 12 gives the key Paris (LOC 12). An empty or null id
            // gives just Paris, so such servers share a group with any others at that address that
            // lack an id.
            Func<Server, String> keySelector = (server) =>
            {
                String locationName = server.Address;

                if (!String.IsNullOrEmpty(server.LocationId))
                    locationName += String.Format(" (LOC {0})", server.LocationId);

                return locationName;
            };

            return servers
                .GroupBy(server => keySelector(server), server => server)
                .Select(serverGroup => new ServerAggregate(serverGroup.Key, serverGroup));
        }
    }
}
