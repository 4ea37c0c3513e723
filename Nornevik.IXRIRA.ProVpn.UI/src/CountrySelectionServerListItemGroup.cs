/*
 * Represents one country group in the server outline. It wraps a GroupBase, builds a leaf item for
 * each of the group's servers in the constructor, and reports the group row as selectable only
 * when it has more than one server. Selection goes through the server service by the group's Id.
 * The included-to-random flag is derived from the children and pushed down to them.
 */
using QUALAREN;
using QUALAREN.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class CountrySelectionServerListItemGroup : CountrySelectionServerListItem
    {
        private readonly GroupBase _serverGroup;

        private readonly ReadOnlyCollection<CountrySelectionServerListItem> _children;
        public CountrySelectionServerListItemGroup(GroupBase serverGroup, 
            Func<ServerBase, string> serverTitleGetter)
        {
            if (serverGroup == null)
            {
                throw new ArgumentNullException("serverGroup");
            }

            if (serverTitleGetter == null)
            {
                throw new ArgumentNullException("serverTitleGetter");
            }

            _serverGroup = serverGroup;

            // Children are built here from the group's servers, each titled by the caller's
            // getter; Cast widens the element type to the base item class.
            _children = serverGroup.Servers
                .Select(item => new CountrySelectionServerListItemServer(item, serverTitleGetter.Invoke(item))).Cast<CountrySelectionServerListItem>().ToReadOnly();
        }

        public override bool IsSelectable
        {
            get
            {
                // With zero or one server the group row is not selectable; for example, a group of
                // one server is chosen through its server row.
                return Children.Count > 1;
            }
        }

        public override bool IsIncludableToRandom
        {
            get
            {
                return true;
            }
        }
        
        public override bool IsFilterable
        {
            get
            {
                return true;
            }
        }

        public override bool IsIncludedToRandom
        {
            get
            {
                // True if any child is included: with three servers of which one is included, the
                // group reads true; an empty group reads false.
                return Children.Any(item => item.IsIncludedToRandom);
            }
            set
            {
                // Writes through to each server's own flag, so setting false on that group clears
                // all three.
                foreach (var item in Children)
                {
                    item.IsIncludedToRandom = value;
                }
            }
        }

        public override string Id
        {
            get
            {
                return _serverGroup.Id;
            }
        }

        public override string Title
        {
            get
            {
                return _serverGroup.Title;
            }
        }

        public override string CountryCode
        {
            get
            {
                return _serverGroup.FlagIconCode;
            }
        }

        public override bool HasChildren
        {
            get
            {
                return true;
            }
        }

        public override ReadOnlyCollection<CountrySelectionServerListItem> Children
        {
            get
            {
                return _children;
            }
        }

        public override bool IsSelectedGet(IServerService serverService)
        {
            // Selected when the service's selected provider has this group's Id; if no provider is
            // selected, the group is not selected.
            return serverService.ServerProviderSelected != null && serverService.ServerProviderSelected.Id == Id;
        }

        public override void Select(IServerService serverService)
        {
            // Selects by group Id, the same key IsSelectedGet compares against.
            serverService.ServerSelect(Id);
        }

        public override void IncludeToRandom()
        {
        }
    }
}
