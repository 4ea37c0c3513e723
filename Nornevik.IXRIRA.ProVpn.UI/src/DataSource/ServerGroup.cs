/*
 * Wraps a GroupBase as a server list item: its servers are wrapped into Server objects once, at
 * construction, and the id and title are read from the group. A group is selectable only when it
 * holds two or more servers, and it never has a flag icon.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using QUALAREN;
using ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI.DataSource
{
    public class ServerGroup : ServerListItem
    {
        readonly GroupBase _serverGroup;
        readonly bool _isSelectable;
        readonly ReadOnlyCollection<Server> _servers;

        public ServerGroup(GroupBase serverGroup)
        {
            if (serverGroup == null) throw new ArgumentNullException("serverGroup");

            _serverGroup = serverGroup;
            _servers = serverGroup.Servers.ToReadOnlyOrEmpty(item => new Server(item));
            // Skip(1).Any() is true only with at least two servers. One server or none gives
            // false.
            _isSelectable = Servers.Skip(1).Any();
        }

        public override string Id
        {
            get { return _serverGroup.Id; }
        }

        public override string Title
        {
            get { return _serverGroup.Title; }
        }

        public override string FlagIconCode
        {
            get { return null; }
        }

        public override bool IsSelectable
        {
            get { return _isSelectable; }
        }

        public ReadOnlyCollection<Server> Servers
        {
            get { return _servers; }
        }

        public bool IsVisible { get; set; }
    }
}
