/*
 * A leaf row that stands for one ServerSelectionMode rather than a server. It reports itself
 * selected when the server service's current mode equals its own, and selecting it sets that mode
 * on the service. Its title is computed once from the mode.
 */
using QUALAREN;
using QUALAREN.Services;
using System;
using System.Collections.ObjectModel;
using ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class CountrySelectionServerListItemSelectionMode : CountrySelectionServerListItem
    {
        /// <summary>
        /// The mode this row compares against and sets; it is fixed for the row's lifetime.
        /// </summary>
        private readonly ServerSelectionMode _serverSelectionMode;

        private readonly string _title;

        public CountrySelectionServerListItemSelectionMode(ServerSelectionMode serverSelectionMode)
        {
            _serverSelectionMode = serverSelectionMode;
            _title = serverSelectionMode.ToTitle();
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
                // Not includable, so this row never joins the random pool.
                return false;
            }
        }

        public override bool IsFilterable
        {
            get
            {
                return false;
            }
        }

        public override bool IsIncludedToRandom
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override string Id
        {
            get
            {
                return null;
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
                // Fixed code passed as the flag key when the delegate draws this row's title cell.
                return "un";
            }
        }

        public override bool HasChildren
        {
            get
            {
                // As a leaf, this row receives the server-side cells in GetCell.
                return false;
            }
        }

        public override ReadOnlyCollection<CountrySelectionServerListItem> Children
        {
            get
            {
                // Null rather than empty, so code that walks children should check HasChildren
                // first.
                return null;
            }
        }

        public override bool IsSelectedGet(IServerService serverService)
        {
            // For example, the Random row reads true only while the service mode is Random; the
            // Manual and RandomCustom rows then read false.
            return serverService.ServerSelectionMode == _serverSelectionMode;
        }

        public override void Select(IServerService serverService)
        {
            serverService.ServerSelectionModeSet(_serverSelectionMode);
        }

        public override void IncludeToRandom()
        {
            throw new NotImplementedException();
        }
    }
}
