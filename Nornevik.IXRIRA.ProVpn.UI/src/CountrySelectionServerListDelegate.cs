/*
 * Supplies the cells of the country and server outline view. GetCell picks, for each column and
 * row, one of the cell prototypes held by the injected table: group rows get the group cells, leaf
 * rows get the server cells, and everything else gets EmptyCell. WillDisplayCell then fills the
 * server title cell with the row's flag image and title. Both methods cast the row object to
 * CountrySelectionServerListItem and pass any exception to the exception manager, so it does not
 * reach AppKit.
 */
using System;
using QUALAREN.Services;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using MonoMac.Foundation;
using QUALAREN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public class CountrySelectionServerListDelegate : NSOutlineViewDelegate
	{
        private readonly IServerService _serverService;
        /// <summary>
        /// Source of the column objects that GetCell compares by reference, and of the cell
        /// prototypes it returns.
        /// </summary>
        private readonly ICountrySelectionServerListTable _serverListTable;

        public CountrySelectionServerListDelegate(IServerService serverService, ICountrySelectionServerListTable serverListTable)
        {
            if (serverService == null)
            {
                throw new ArgumentNullException("serverService");
            }

            if (serverListTable == null)
            {
                throw new ArgumentNullException("serverListTable");
            }

            _serverService = serverService;
            _serverListTable = serverListTable;
        }

        public override MonoMac.AppKit.NSCell GetCell(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            // Stays null if the column matches none of the six known columns or the cast fails.
            NSCell value = null;

            try
            {
                var listItem = (CountrySelectionServerListItem)item;
                if (tableColumn == _serverListTable.GroupIsSelectedColumn)
                {
                    // The group selection cell appears only for groups flagged selectable; a
                    // country group with a single server is not selectable, so it gets EmptyCell
                    // here.
                    value = listItem.HasChildren && listItem.IsSelectable ? _serverListTable.GroupIsSelectedCell : _serverListTable.EmptyCell;
                }
                else if (tableColumn == _serverListTable.GroupIsIncludedToRandomColumn)
                {
                    // Country groups are includable, but the special Random group is not, so it
                    // gets EmptyCell.
                    value =  listItem.HasChildren && listItem.IsIncludableToRandom ? _serverListTable.GroupIsIncludedToRandomCell : _serverListTable.EmptyCell;
                }
                else if (tableColumn == _serverListTable.GroupTitleColumn)
                {
                    value =  listItem.HasChildren ? _serverListTable.GroupTitleCell : _serverListTable.EmptyCell;
                }
                else if (tableColumn == _serverListTable.ServerIsSelectedColumn)
                {
                    // Leaf rows, servers and selection modes alike, get the selection cell; groups
                    // leave this column blank.
                    value =  listItem.HasChildren ? _serverListTable.EmptyCell : _serverListTable.ServerIsSelectedCell;
                }
                else if (tableColumn == _serverListTable.ServerIsIncludedToRandomColumn)
                {
                    value = listItem.HasChildren ? _serverListTable.EmptyCell : (listItem.IsIncludableToRandom ? _serverListTable.ServerIsIncludedToRandomCell : _serverListTable.ServerIsSelectedCell);
                }
                else if (tableColumn == _serverListTable.ServerTitleColumn)
                {
                    value =  listItem.HasChildren ? _serverListTable.EmptyCell : _serverListTable.ServerTitleCell;
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }

            return value;
        }

        public override void WillDisplayCell(NSOutlineView outlineView, NSObject cell, NSTableColumn tableColumn, NSObject item)
        {
            try {
                var listItem = (CountrySelectionServerListItem)item;
                // Only leaf rows in the title column are changed; group rows and other columns
                // keep their cells as they are.
                if (tableColumn == _serverListTable.ServerTitleColumn && !listItem.HasChildren)
                {
                    var serverCell = (NSButtonCell)cell;
                    
                    // For a server this is its flag icon code; selection-mode rows supply their
                    // own fixed code.
                    serverCell.Image = ResourceManager.FlagImageGet(listItem.CountryCode);
                    // The alternate image is set to the same image so the flag shows in both
                    // button states.
                    serverCell.AlternateImage = serverCell.Image;

                    serverCell.Title = listItem.Title;
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
		}
    }
}
