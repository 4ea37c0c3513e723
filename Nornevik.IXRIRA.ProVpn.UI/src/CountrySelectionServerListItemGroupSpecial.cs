/*
 * Builds the fixed top group titled with the Random resource string, whose three children are the
 * server selection modes. The group itself has no Id or flag, is not selectable, includable or
 * filterable, and never reports itself selected. The list delegate therefore gives it empty cells
 * in the group selection and random columns, and only its children switch the mode.
 */
using QUALAREN;
using QUALAREN.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class CountrySelectionServerListItemGroupSpecial : CountrySelectionServerListItem
    {
        private readonly string _title;

        private readonly ReadOnlyCollection<CountrySelectionServerListItem> _children;

        public CountrySelectionServerListItemGroupSpecial()
        {
            // The title is read from resources once, at construction.
            _title = Properties.Resources.Random;

            // Children are listed in display order: Manual, Random, RandomCustom.
            _children = new CountrySelectionServerListItem[]
            {
                new CountrySelectionServerListItemSelectionMode(ServerSelectionMode.Manual),
                new CountrySelectionServerListItemSelectionMode(ServerSelectionMode.Random),
                new CountrySelectionServerListItemSelectionMode(ServerSelectionMode.RandomCustom)
            }.Cast<CountrySelectionServerListItem>().ToReadOnly();
        }

        public override bool IsSelectable
        {
            get
            {
                // Makes GetCell return EmptyCell for this row in the group selection column.
                return false;
            }
        }

        public override bool IsIncludableToRandom
        {
            get
            {
                // Makes GetCell return EmptyCell for this row in the group random column.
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
                // Null because the row stands for no server group.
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
                return null;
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
            // Always false, so selection state shows only on the mode rows beneath it.
            return false;
        }

        public override void Select(IServerService serverService)
        {
            throw new NotImplementedException();
        }

        public override void IncludeToRandom()
        {
        }
    }
}
