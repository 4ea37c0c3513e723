using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static ELDERIA.Extensions;

namespace QUALAREN
{
    /// <summary>
    /// Base for a server provider that stands for a set of servers: subclasses fill Servers, and
    /// listeners learn of changes through ServersChanged.
    /// </summary>
    public abstract class GroupBase : ServerProviderBase
    {
        public GroupBase(string id, string title) : base(id, title) { }

        public abstract string FlagIconCode { get; }

        public abstract void ServerListChange(IEnumerable<Server> servers);
        public abstract ReadOnlyCollection<ServerBase> ServerAllGet();

        ReadOnlyCollection<ServerBase> _servers;
        public ReadOnlyCollection<ServerBase> Servers
        {
            get
            {
                // Lazily swaps a null field for an empty list, so readers of Servers never see
                // null, even after null was assigned.
                if (_servers == null)
                {
                    _servers = new ServerBase[0].ToReadOnly();
                }
                return _servers;
            }
            protected set
            {
                // This is a reference comparison, so a new list with the same contents still
                // raises ServersChanged.
                if (_servers != value)
                {
                    // Assigning null while IsNullOrEmpty holds for the current list is dropped
                    // without an event.
                    if (value == null && _servers.IsNullOrEmpty())
                    {
                        return;
                    }
                    _servers = value;
                    OnServersChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler ServersChanged;

        protected void OnServersChanged(EventArgs args)
        {
            if (ServersChanged != null)
            {
                ServersChanged(this, args);
            }
        }

        public int GetServerCount(ServerProtocolType protocols)
        {
            // Counts servers sharing at least one flag with the mask: with Protocols 2, mask 3
            // gives 2 & 3 = 2 and counts it, mask 4 gives 0 and skips it.
            return Servers.Where(server => (server.Protocols & protocols) > 0).Count();
        }

        /// <summary>
        /// A group connects through one of its servers, picked at random as ServerManager picks
        /// from a selected group; an empty group gives null.
        /// </summary>
        public override Server ConnectionInfoGet()
        {
            // Reading Servers once makes Count and the indexer use the same list.
            var servers = Servers;
            return servers.Count == 0 ? null : servers[_random.Next(servers.Count)].ConnectionInfoGet();
        }

        /// <summary>
        /// One Random is shared by every group; Next(count) returns an index from 0 to count - 1.
        /// </summary>
        private static readonly Random _random = new Random();
    }
}
