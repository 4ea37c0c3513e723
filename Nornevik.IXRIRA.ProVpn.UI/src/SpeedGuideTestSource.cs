/*
 * Backs the speed-guide NSTableView with one row per server. Initialize wraps each server in a
 * list item and keeps that order as the original list. Each sort starts from the original order
 * and replaces ServerListItems, which the row callbacks index by row number. Callbacks read
 * display values from the items, so values set on the items appear after the next reload.
 * Exceptions inside callbacks reach the exception manager through the dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using QUALAREN;
using MonoMac.AppKit;
using MonoMac.Foundation;
using System.Collections.Generic;
using System.Linq;
using ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public class SpeedGuideTestSource: NSTableViewSource
	{
		/// <summary>
		/// Two successful rows are ordered by ping. In every other case rows are ordered by the
		/// numeric order of TestResult, so, for example, a Success row and an Error row are ordered
		/// by enum value, not by ping.
		/// </summary>
		private class PingValueComparer: IComparer<SpeedGuideTestServerListItem>
		{
			public int Compare(SpeedGuideTestServerListItem x, SpeedGuideTestServerListItem y)
			{
				return x.TestResult == SpeedGuideTestResult.Success && y.TestResult == SpeedGuideTestResult.Success
					? x.PingValue.Value.CompareTo(y.PingValue.Value)
					: x.TestResult.CompareTo(y.TestResult);
			}
		}
		
		private readonly ISpeedGuideTestServerListTable _serverListTable;
		
		public SpeedGuideTestSource(ISpeedGuideTestServerListTable serverListTable)
		{
			#region validation
			
			if (serverListTable == null)
			{
				throw new ArgumentNullException("serverListTable");
			}
			
			#endregion
			
			_serverListTable = serverListTable;
		}
		
		public ReadOnlyCollection<SpeedGuideTestServerListItem> ServerListItems { get; private set; }
		
		#region Initialization
		/// <summary>
		/// The order from Initialize; every sort starts from this list, while ServerListItems holds
		/// the order currently shown.
		/// </summary>
		private ReadOnlyCollection<SpeedGuideTestServerListItem> _originalServerListItems;
		
		public void Initialize(ReadOnlyCollection<Server> servers)
		{
			#region validation
			
			if (servers == null)
			{
				throw new ArgumentNullException("servers");
			}
			
			#endregion
			
			_originalServerListItems = servers
				.Select(item => new SpeedGuideTestServerListItem(item))
					.ToReadOnly();
			// Both members refer to the same collection until the first sort.
			ServerListItems = _originalServerListItems;
		}
		
		#endregion // Initialization

		#region NSTableViewSource Members
		
		public override int GetRowCount(NSTableView tableView)
		{
			int result = default(int);
			
			try
			{
				if(this.ServerListItems != null)
				{
					result = this.ServerListItems.Count;
				}
			}
			catch (Exception exception)
			{
				ServiceLocator.Dispatcher.Invoke(() => ServiceLocator.ExceptionManager.Handle(exception));
			}
			
			return result;
		}
		
		public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, int row)
		{
			NSObject result = null;
			
			try
			{
				// The row number indexes the current sorted order, not the original one.
				SpeedGuideTestServerListItem itemValue = this.ServerListItems[row];
				
				if(tableColumn == _serverListTable.PingColumn)
				{
					result = itemValue.PingDisplayValue.ToNsObject();
				}
				else if(tableColumn == _serverListTable.DownloadSpeedColumn)
				{
					result = itemValue.DownloadDisplayValue.ToNsObject();
				}
				else if(tableColumn == _serverListTable.UploadSpeedColumn)
				{
					result = itemValue.UploadDisplayValue.ToNsObject();
				}
				else if(tableColumn == _serverListTable.ScoreColumn)
				{
					result = itemValue.ScoreDisplayValue.ToNsObject();
				}
			}
			catch (Exception exception)
			{
				ServiceLocator.Dispatcher.Invoke(() => ServiceLocator.ExceptionManager.Handle(exception));
			}
			
			return result;
		}
		
		public override void WillDisplayCell(NSTableView tableView, NSObject cell, NSTableColumn tableColumn, int row)
		{
			try
			{
				SpeedGuideTestServerListItem itemValue = this.ServerListItems[row];
				
				if(tableColumn == _serverListTable.ServerNameColumn)
				{
					// The server-name cell is used as an NSButtonCell showing the flag and the
					// title. Reusing the image as AlternateImage keeps the flag the same in the
					// cell's alternate state.
					NSButtonCell nsButtonCell = (NSButtonCell)cell;
					
					string flagIconCode = itemValue.Server.FlagIconCode;
					
					nsButtonCell.Image = ResourceManager.FlagImageGet(flagIconCode);
					nsButtonCell.AlternateImage = nsButtonCell.Image;
					nsButtonCell.Title = itemValue.Server.Title;
				}
				else if(tableColumn == _serverListTable.DownloadSpeedColumn)
				{
				}
				else if(tableColumn == _serverListTable.UploadSpeedColumn)
				{
				}
			}
			catch (Exception exception)
			{
				ServiceLocator.Dispatcher.Invoke(() => ServiceLocator.ExceptionManager.Handle(exception));
			}
		}
		
		public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
		{
			try
			{
				NSTableColumn sortedColumn = CocoaHelper.SortedColumnGet(tableView);
				
				if (sortedColumn != null)
				{
					bool isSortable = true;
					
					// Starting from the original order means ties keep their Initialize order
					// rather than the previous sort's order, because OrderBy is stable.
					IEnumerable<SpeedGuideTestServerListItem> orderedServerListItems = _originalServerListItems;
					
					if(sortedColumn == _serverListTable.ServerNameColumn)
					{
						orderedServerListItems = orderedServerListItems.OrderBy(item => item.Server.Title);
					}
					else if(sortedColumn == _serverListTable.PingColumn)
					{
						orderedServerListItems = orderedServerListItems.OrderBy(item => item, new PingValueComparer());
					}
					else if(sortedColumn == _serverListTable.DownloadSpeedColumn)
					{
						// Nullable speeds: null sorts before any value when ascending.
						orderedServerListItems = orderedServerListItems.OrderBy(item => item.DownloadSpeedValue);
					}
					else if(sortedColumn == _serverListTable.UploadSpeedColumn)
					{
						orderedServerListItems = orderedServerListItems.OrderBy(item => item.UploadSpeedValue);
					}
					else if(sortedColumn == _serverListTable.ScoreColumn)
					{
						orderedServerListItems = orderedServerListItems.OrderBy(item => item.ScoreValue);
					}
					else
					{
						// A column with no sort rule keeps the current order and skips the reload.
						isSortable = false;
					}
					
					if (isSortable)
					{
						// When the helper returns no direction, the sort is ascending.
						var sortDirection = CocoaHelper.SortDirectionGet(tableView) ?? SortDirection.Ascending;
						
						if (sortDirection == SortDirection.Descending)
						{
							// Descending reverses the ascending result, so ties also come out in
							// reverse Initialize order.
							orderedServerListItems = orderedServerListItems.Reverse();
						}
						
						// Replaces the displayed order; _originalServerListItems is left
						// unchanged.
						ServerListItems = orderedServerListItems.ToReadOnly();
						
						tableView.ReloadData();
					}
				}
			}
			catch(Exception exception)
			{
				ServiceLocator.Dispatcher.Invoke(() => ServiceLocator.ExceptionManager.Handle(exception));
			}
		}
		
		#endregion
	}
}
