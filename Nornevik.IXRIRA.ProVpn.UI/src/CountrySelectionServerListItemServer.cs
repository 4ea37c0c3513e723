/*
 * A leaf row for one ServerBase. It keeps the display title supplied by its group and derives
 * filter words once from the server's own title. It reads and writes the included-to-random flag
 * directly on the server object, so the group row's setter changes the underlying servers.
 * Selection and the selected check both use the server's Id.
 */
using QUALAREN;
using QUALAREN.Services;
using System;
using System.Collections.ObjectModel;
using ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class CountrySelectionServerListItemServer : CountrySelectionServerListItem
    {
        private readonly ServerBase _server;

        private readonly string _title;

        private readonly ReadOnlyCollection<string> _filterWords;
        
        /// <summary>
        /// Both arguments are required; a null server or title throws.
        /// </summary>
        public CountrySelectionServerListItemServer(ServerBase server, string title)
        {
            if (server == null)
            {
                throw new ArgumentNullException("serverGroup");
            }

            if (title == null)
            {
                throw new ArgumentNullException("titleGetter");
            }

            _server = server;
            _title = title;
            // Filter words come from server.Title, not from the display title passed in, so
            // filtering matches the server's own name.
            _filterWords = StringHelper.FilterWordsGet(server.Title);
        }

        public override bool IsSelectable
        {
            get
            {
                return true;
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
                // Reads live from the server, so changes made elsewhere show up on the next read.
                return _server.IsIncludedToRandom;
            }
            set
            {
                _server.IsIncludedToRandom = value;
            }
        }

        public override string Id
        {
            get
            {
                return _server.Id;
            }
        }

        public override string Title
        {
            get
            {
                return _title;
            }
        }

        public override string CountryCode
        {
            get
            {
                return _server.FlagIconCode;
            }
        }

        public override bool HasChildren
        {
            get
            {
                return false;
            }
        }

        public override ReadOnlyCollection<CountrySelectionServerListItem> Children
        {
            get
            {
                // Null instead of an empty collection, matching HasChildren being false.
                return null;
            }
        }

        public override ReadOnlyCollection<string> FilterWords
        {
            get
            {
                return _filterWords;
            }
        }

        public override bool IsSelectedGet(IServerService serverService)
        {
            // Selected when the service's selected provider has this server's Id, compared by
            // string equality.
            return serverService.ServerProviderSelected != null && serverService.ServerProviderSelected.Id == Id;
        }

        public override void Select(IServerService serverService)
        {
            serverService.ServerSelect(Id);
        }

        public override void IncludeToRandom()
        {
        }
    }
}
