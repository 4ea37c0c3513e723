/*
 * Feeds the country-selection NSOutlineView from a two-level tree of rows. ServerListUpdate builds
 * a special group first, followed by one group per non-empty server group; the outline view then
 * pulls counts, children, expandability and cell values through the overrides. Filter and these
 * callbacks share the rows' IsVisible flags, so child counts and child indexes are both taken over
 * visible rows only and stay consistent. Checkbox edits go back through the rows to the server
 * service and reload the whole view. Exceptions inside callbacks are passed to the exception
 * manager, and a default value is returned instead.
 */
using System;
using System.Collections.ObjectModel;
using QUALAREN;
using QUALAREN.Services;
using MonoMac.AppKit;
using MonoMac.Foundation;
using System.Collections.Generic;
using System.Linq;
using ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public class CountrySelectionServerListSource: NSOutlineViewDataSource
	{
		private readonly IServerService _serverService;
		private readonly ICountrySelectionServerListTable _serverListTable;
		
		public CountrySelectionServerListSource(IServerService serverService, ICountrySelectionServerListTable serverListTable)
		{
			#region validation
			
			if (serverService == null)
			{
				throw new ArgumentNullException("vpnClientEngine");
			}
			
			if (serverListTable == null)
			{
				throw new ArgumentNullException("serverListTable");
			}
			
			#endregion
			
			_serverService = serverService;
			_serverListTable = serverListTable;
			
			// The random-inclusion columns start hidden, but GetObjectValue and SetObjectValue
			// still serve them if they are shown.
			_serverListTable.GroupIsIncludedToRandomColumn.Hidden = true;
			_serverListTable.ServerIsIncludedToRandomColumn.Hidden = true;
		}	
		
		/// <summary>
		/// Null until ServerListUpdate first runs; until then the counting callbacks report no rows
		/// and DisclosureChange and Filter do nothing.
		/// </summary>
		private ReadOnlyCollection<CountrySelectionServerListItem> ServerListItems { get; set; }
		
		#region Methods	
		
		public void ServerListUpdate(IEnumerable<GroupBase> serverGroups)
		{
			#region validation
			
			if (serverGroups == null)
			{
				throw new ArgumentNullException("serverGroups");
			}
			
			#endregion
			
			// Groups whose server list is null or empty are dropped. Each kept group gets the
			// title formatter chosen by ServerTitleGetterGet.
			var groupItems = serverGroups
				.Where(item => !item.Servers.IsNullOrEmpty())
					.Select(item => new CountrySelectionServerListItemGroup(item, ServerTitleGetterGet(item))).Cast<CountrySelectionServerListItem>();
			
			// The special group always comes first, so it sits at index 0 among the visible
			// top-level rows whenever it is visible.
			CountrySelectionServerListItem[] specialGroupItems = new CountrySelectionServerListItem[] { new CountrySelectionServerListItemGroupSpecial() };
			
			// The rows are newly built, so the result of an earlier Filter call does not carry
			// over; call Filter again to reapply text.
			ServerListItems = specialGroupItems.Concat(groupItems).ToReadOnly();
		}
		
		public void DisclosureChange(NSOutlineView outlineView, bool expand)
		{
			#region validation
			
			if (outlineView == null)
			{
				throw new ArgumentNullException("outlineView");
			}
			
			#endregion
			
			if (this.ServerListItems != null)
			{
				// Expand or collapse is chosen once and then applied to each top-level row; child
				// rows are not expanded or collapsed directly.
				Action<NSOutlineView, NSObject> handler;
				
				if (expand)
				{
					handler = (view, item) => view.ExpandItem(item);
				}
				else
				{
					handler = (view, item) => view.CollapseItem(item);
				}
				
				foreach (var item in this.ServerListItems)
				{
					handler(outlineView, item);
				}
			}
		}
		
		public void Filter(string filterText)
		{
			if (this.ServerListItems != null)
			{
				// Null or empty text clears the filter. Whitespace-only text trims to an empty
				// string, which is not null, so it still goes through FilterWordsGet.
				filterText = string.IsNullOrEmpty(filterText) ? null : filterText.Trim();
				
				Func<CountrySelectionServerListItem, IEnumerable<string>, bool> serverListItemFilter;
				IEnumerable<string> filterWords = null;
				
				if (filterText != null)
				{
					filterWords = filterText.FilterWordsGet();
					serverListItemFilter = ServerFilter;
				}
				else
				{
					// With no filter text, every server row is made visible again.
					serverListItemFilter = (server, filterWordsArg) => true;
				}
				
				foreach (var groupListItem in this.ServerListItems)
				{
					foreach (var serverListItem in groupListItem.Children)
					{
						serverListItem.IsVisible = serverListItemFilter(serverListItem, filterWords);
					}
					
					// A group shows only while at least one child is visible, so a group with no
					// children is hidden by any call, including one with empty text.
					groupListItem.IsVisible = groupListItem.Children.Any(item => item.IsVisible);
				}
			}
		}
				
		#region NSOutlineViewSource
		
		/// <summary>
		/// A null item is the root and gets the number of visible groups. Otherwise the count is
		/// the group's visible children, or zero when Children is null.
		/// </summary>
		public override int GetChildrenCount(NSOutlineView outlineView, NSObject item)
		{
			var result = default(int);
			
			try
			{
				if (this.ServerListItems != null)
				{
					if (item == null)
					{
						result = ServerListItems.Where(serverListItem => serverListItem.IsVisible).Count();
					}
					else
					{
						var serverListGroupItem = (CountrySelectionServerListItem)item;
	
						if (serverListGroupItem.Children != null)
						{
							result = serverListGroupItem.Children.Where(serverListItem => serverListItem.IsVisible).Count();
						}
					}
				}
			}
			catch(Exception exception)
			{
				ServiceLocator.ExceptionManager.Handle(exception);
			}
			
			return result;
		}
		
		public override NSObject GetChild(NSOutlineView outlineView, int childIndex, NSObject item)
		{
			CountrySelectionServerListItem result = null;
			
			try
			{
				if (item == null)
				{
					// The index counts visible rows only, matching GetChildrenCount. For example,
					// with groups A (hidden), B and C, index 1 returns C.
					result = ServerListItems.Where(serverListItem => serverListItem.IsVisible).ElementAt(childIndex);
				}
				else
				{
					var serverListGroupItem = (CountrySelectionServerListItem)item;
					
					if (serverListGroupItem.Children != null)
					{
						result = serverListGroupItem.Children.Where(server => server.IsVisible).ElementAt(childIndex);
					}
				}
			}
			catch(Exception exception)
			{
				ServiceLocator.ExceptionManager.Handle(exception);
			}
			 
			return result;
		}
		
		public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
		{
			var result = false;
			
			try
			{
				if (item != null)
				{
					var serverListGroupItem = (CountrySelectionServerListItem)item;
					// The root is never expandable here; any other row expands whenever
					// HasChildren is true.
					result = serverListGroupItem.HasChildren;
				}
			}
			catch(Exception exception)
			{
				ServiceLocator.ExceptionManager.Handle(exception);
			}
			
			return result;
		}
		
		public override NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			NSObject result = null;
			
			try
			{
				// Group and server columns share the same rows. Group columns yield a value only
				// for rows with children, and server columns only for rows without, so each row
				// fills one set of cells and leaves the other null.
				var serverListItem = (CountrySelectionServerListItem)item;
	
				if (tableColumn == _serverListTable.GroupIsSelectedColumn)
				{
					if (serverListItem.HasChildren && serverListItem.IsSelectable)
					{
						result = serverListItem.IsSelectedGet(_serverService).ToNumber();
					}
				}
				else if (tableColumn == _serverListTable.GroupIsIncludedToRandomColumn)
				{
					if (serverListItem.HasChildren && serverListItem.IsIncludableToRandom)
					{
						result = serverListItem.IsIncludedToRandom.ToNumber();
					}
				}
				else if (tableColumn == _serverListTable.GroupTitleColumn)
				{
					result = serverListItem.HasChildren ? new NSString(serverListItem.Title) : null;
				}
				else if (tableColumn == _serverListTable.ServerIsSelectedColumn)
				{
					if (!serverListItem.HasChildren && serverListItem.IsSelectable)
					{
						result = serverListItem.IsSelectedGet(_serverService).ToNumber();
					}
				}
				else if (tableColumn == _serverListTable.ServerIsIncludedToRandomColumn)
				{
					if (!serverListItem.HasChildren)
					{
						// For servers that cannot be included in the random choice, this column
						// shows the selection state instead.
						result = serverListItem.IsIncludableToRandom
							? serverListItem.IsIncludedToRandom.ToNumber()
							: (NSNumber)serverListItem.IsSelectedGet(_serverService);
					}
				}
				else if (tableColumn == _serverListTable.ServerTitleColumn)
				{
				}
			}
			catch(Exception exception)
			{
				ServiceLocator.ExceptionManager.Handle(exception);
			}
			
			return result;
		}
		
		public override void SetObjectValue(NSOutlineView outlineView, NSObject theObject, NSTableColumn tableColumn, NSObject item)
		{
			try
			{
				var serverListItem = (CountrySelectionServerListItem)item;
				
				if (tableColumn == _serverListTable.GroupIsSelectedColumn || tableColumn == _serverListTable.ServerIsSelectedColumn)
				{
					// Only a checked value selects the row; an unchecked value is ignored. The
					// full reload lets every row re-read IsSelectedGet.
					var isSelected = ((NSNumber)theObject).BoolValue;
					
					if (isSelected)
					{
						serverListItem.Select(_serverService);
						outlineView.ReloadData();
					}
					
				}
				else if (tableColumn == _serverListTable.GroupIsIncludedToRandomColumn || tableColumn == _serverListTable.ServerIsIncludedToRandomColumn)
				{
					var includeToRandom = ((NSNumber)theObject).BoolValue;
					
					if (serverListItem.IsIncludableToRandom)
					{
						serverListItem.IsIncludedToRandom = includeToRandom;
					}
					else
					{
						// Rows that cannot join the random set treat this checkbox as a select
						// action, matching what GetObjectValue shows there. The checked value is
						// ignored, so either toggle selects the row.
						serverListItem.Select(_serverService);
					}
					outlineView.ReloadData();
				}
			}
			catch(Exception exception)
			{
				ServiceLocator.ExceptionManager.Handle(exception);
			}
		}
		
		#endregion
		#endregion // Methods
		
		#region Internal Mechanics

		/// <summary>
		/// The geo-closest group shows distance, the fastest-ping group shows ping, and any other
		/// group shows the plain title. When the server-load argument is set, the chosen getter is
		/// wrapped to produce "&lt;title&gt; - &lt;load&gt;", with the load text from
		/// Formatter.PercentageToString.
		/// </summary>
		private Func<ServerBase, string> ServerTitleGetterGet(GroupBase group)
		{
			Func<ServerBase, string> originalServerTitleGetter;
			
			if (group == _serverService.GroupGeoClosest)
			{
				originalServerTitleGetter = Server.TitleWithDistanceGet;
			}
			else if (group == _serverService.GroupFastestPing)
			{
				originalServerTitleGetter = Server.TitleWithPingGet;
			}
			else
			{
				originalServerTitleGetter = server => server.Title;
			}

			if (ServiceLocator.ApplicationInfo.Arguments.IsServerLoadVisible)
			{
				// The chosen getter is copied to its own local so the lambda below calls it.
				// Capturing originalServerTitleGetter itself would make the lambda call itself
				// after the reassignment.
				Func<ServerBase, string> innerServerTitleGetter = originalServerTitleGetter;
				
				originalServerTitleGetter = server => String.Format("{0} - {1}", 
				                                                    innerServerTitleGetter(server),
				                                                    Formatter.PercentageToString(server.LoadPercentage));
			}
			
			return originalServerTitleGetter;
		}
		
		private bool ServerFilter(CountrySelectionServerListItem serverListItem, IEnumerable<string> filterWords)
		{
			#region validation
			
			if (filterWords == null)
			{
				throw new ArgumentNullException("filterWords");
			}
			
			if (serverListItem == null)
			{
				throw new ArgumentNullException("serverListItem");
			}
			
			#endregion
			
			bool result = true;
			
			if (serverListItem.FilterWords != null)
			{
				// A row matches only if every filter word is a prefix of at least one of its
				// words. For example, {"united","states"} matches "uni sta" but not "kingdom". An
				// empty word list matches everything. string.StartsWith here is case- and
				// culture-sensitive.
				result = filterWords.All(filterWord => serverListItem.FilterWords.Any(target => target.StartsWith(filterWord)));
			}
			
			return result;
		}
		
		#endregion // Internal Mechanics
	}
}
