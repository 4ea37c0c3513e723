/*
 * Supplies an AppKit table with rows for a list of servers, each showing a checkbox, a flagged
 * name and a distance. ServerListUpdate rebuilds the rows sorted by distance. It first captures
 * the ids of checked servers, then re-checks the matching servers in the new list; before any list
 * exists, the ten nearest servers are checked instead. Each item's IsSelectedChanged is routed to
 * SelectionChanged, except during SelectionChange, which sets all rows under a suppression flag
 * and then raises the event once.
 */
using QUALAREN;
using MonoMac.AppKit;
using MonoMac.Foundation;
using ELDERIA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class SpeedGuideServerListSource : NSTableViewSource
    {
        /// <summary>
        /// True while SelectionChange sets every row, so per-item changes raise no SelectionChanged
        /// events meanwhile.
        /// </summary>
        bool _isSelectionChangedSuppressed;
        bool _isFirstTimeLoad = true;
        /// <summary>
        /// Null until the first ServerListUpdate; GetRowCount and ServerSelectionGet treat null as
        /// "no list yet".
        /// </summary>
        ReadOnlyCollection<SpeedGuideServerListItem> _servers;

        public SpeedGuideServerListSource ()
        {
        }

        public ReadOnlyCollection<SpeedGuideServerListItem> Servers
        {
            get
            { 
                return _servers;
            }
        }

        public event EventHandler SelectionChanged;

        void OnSelectionChanged(EventArgs args)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, args);
            }
        }

        /// <summary>
        /// Returns zero rows before the first update, so the table asks for no items while the list
        /// is null.
        /// </summary>
        public override int GetRowCount (NSTableView tableView)
        {
            int count = 0;

            if (Servers != null)
            {
                count = Servers.Count;
            }

            return count;
        }

        /// <summary>
        /// Columns are matched by identifier, and any other column gets null. Distance becomes
        /// text, for example 12 becomes "12 km".
        /// </summary>
        public override NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            NSObject result = null;
            SpeedGuideServerListItem item = Servers [row];

            if (tableColumn.Identifier == "IsSelected")
            {
                result = item.IsSelected ? new NSNumber (1) : new NSNumber (0);
            }
            else if (tableColumn.Identifier == "Name")
            {
                result = new NSString (item.Server.Title);
            }
            else if (tableColumn.Identifier == "Distance")
            {
                result = new NSString (string.Format ("{0} km", item.Server.DistanceKm));
            }

            return result;
        }

        /// <summary>
        /// Only the checkbox column is written back; the table passes the new state as an NSNumber,
        /// whose BoolValue goes straight to the item.
        /// </summary>
        public override void SetObjectValue (NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, int row)
        {
            if (tableColumn.Identifier == "IsSelected")
            {
                NSNumber isSelected = (NSNumber)theObject;
                SpeedGuideServerListItem item = Servers [row];
                item.IsSelected = isSelected.BoolValue;
            }
        }

        public override void WillDisplayCell (NSTableView tableView, NSObject cell, NSTableColumn tableColumn, int row)
        {
            if (tableColumn.Identifier == "Name") 
            {
                SpeedGuideServerListItem item = Servers [row];
                NSButtonCell buttonCell = (NSButtonCell)cell;

                buttonCell.Image = ResourceManager.FlagImageGet (item.Server.FlagIconCode);
                // Both images are the same flag, so the button shows its flag in either state.
                buttonCell.AlternateImage = buttonCell.Image;
                buttonCell.Title = item.Server.Title;
            }
        }

        public void ServerListUpdate(IEnumerable <ServerBase> servers)
        {
            if (servers == null)
            {
                throw new ArgumentNullException("servers");
            }

            // Must run before _servers is replaced, because the previous selection is read from
            // the current rows.
            string[] selection = ServerSelectionGet (servers);

            // Every call creates fresh items, each subscribed to this source, and orders them by
            // ascending distance.
            _servers = servers
                .Select(SpeedGuideServerListItemCreate)
                .OrderBy(item => item.Server.DistanceKm)
                .ToReadOnly ();

            // Ids with no matching server in the new list are skipped.
            ServerSelectionSet (selection);
        }

        public void SelectionChange (bool isSelected)
        {
            if (Servers != null)
            {
                _isSelectionChangedSuppressed = true;

                foreach (SpeedGuideServerListItem item in Servers)
                {
                    item.IsSelected = isSelected;
                }

                _isSelectionChangedSuppressed = false;
                // Raised once after the loop, even if no row actually changed state.
                OnSelectionChanged (EventArgs.Empty);
            }
        }

        string[] ServerSelectionGet (IEnumerable<ServerBase> servers)
        {
            IEnumerable<ServerBase> selection;

            // On first load, the ten nearest servers are checked, or all of them if there are
            // fewer than ten.
            if (Servers == null)
            {
                selection = servers
                    .OrderBy (item => item.DistanceKm)
                    .Take (10);
            }
            else
            {
                selection = Servers
                    .Where (item => item.IsSelected)
                    .Select (item => item.Server);
            }

            // Selection is carried by connection id so that it survives replacing the item
            // objects.
            return selection
                .Select (item => item.ConnectionInfoGet().Id)
                .ToArray ();
        }

        void ServerSelectionSet (IEnumerable<string> serverIds)
        {
            foreach (string serverId in serverIds)
            {
                // Only the first matching row is checked for each id.
                SpeedGuideServerListItem item = Servers.FirstOrDefault (serverItem => serverItem.Server.EqualsOrContents (serverId));

                if (item != null)
                {
                    item.IsSelected = true;
                }
            }
        }

        SpeedGuideServerListItem SpeedGuideServerListItemCreate (ServerBase server)
        {
            if (server == null)
            {
                throw new ArgumentNullException ("server");
            }

            SpeedGuideServerListItem result = new SpeedGuideServerListItem (server);
            // This subscription ties each row's checkbox to the source's SelectionChanged event.
            result.IsSelectedChanged += ServerListItem_IsSelectedChanged;

            return result;
        }

        void ServerListItem_IsSelectedChanged (object sender, EventArgs e)
        {
            // Exceptions from subscribers go to the exception manager instead of propagating back
            // into the code that changed the item.
            try
            {
                if (_isSelectionChangedSuppressed == false)
                {
                    OnSelectionChanged (EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle (ex);
            }
        }
    }
}
