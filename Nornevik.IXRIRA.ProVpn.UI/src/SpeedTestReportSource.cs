using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Nornevik.IXRIRA.ProVpn.UI.Properties;
using QUALAREN;
using QUALAREN.Diagnostics;
using ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	#region Classes

	/// <summary>
	/// Represents the source for speed test result details table.
	/// </summary>
	public class SpeedTestReportSource : NSTableViewSource
	{
		#region Fields

		private readonly ISpeedTestResultDetailsTable _table;

		/// <summary>
		/// The order the rows arrived in; every sort starts again from this, so flipping direction
		/// does not build on the previous sort.
		/// </summary>
		private IEnumerable<SpeedTestReportItem> _itemsOriginalOrder;

		private ReadOnlyCollection<SpeedTestReportItem> _items;

		#endregion

		#region Constructors

		#region Instance Constructors

		/// <summary>
		/// Initializes an instance of the <see cref="SpeedTestReportSource"/> class.
		/// </summary>
		/// <param name="table">
		/// The <see cref="ISpeedTestResultDetailsTable"/> that this source is used for.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The value of <paramref name="table"/> is <c>null</c>.
		/// </exception>
		public SpeedTestReportSource(ISpeedTestResultDetailsTable table)
		{
			if (table == null)
				throw new ArgumentNullException("table");

			_table = table;
		}

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Gets the items in the details table.
		/// </summary>
		public ReadOnlyCollection<SpeedTestReportItem> Items
		{
			get { return _items; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Initializes the source with the specified speed test server test results to be displayed in a particular table.
		/// </summary>
		/// <param name="serverTestResults">
		/// An array of <see cref="ServerTestResult"/> ordered as desired to display in the details table.
		/// </param>
		/// <param name="tableView">
		/// The <see cref="NSTableView"/> that will display the test results.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The value of <paramref name="serverTestResults"/> is <c>null</c>.
		/// </exception>
		public void Initialize(ServerTestResult[] serverTestResults, NSTableView tableView)
		{
			if (serverTestResults == null)
				throw new ArgumentNullException("serverTestResults");

			// The report items are built once here, so each sort only reorders them and never
			// reformats values.
			_items = serverTestResults.Select(item => new SpeedTestReportItem(item)).ToReadOnly();
			_itemsOriginalOrder = _items;

			Sort(tableView);
		}

		/// <summary>
		/// Clears the items.
		/// </summary>
		public void Clear()
		{
			// Also leaves Items null, so callers must check it before indexing.
			_items = null;
		}

		#region NSTableViewSource Members

		/// <summary>
		/// Returns the number of rows managed by this source.
		/// </summary>
		/// <param name="tableView">
		/// An <see cref="NSTableView"/> object requesting the information.
		/// </param>
		/// <returns>
		/// The number of items, or zero if there are none.
		/// </returns>
		public override int GetRowCount(NSTableView tableView)
		{
			int count = 0;

			if (_items != null)
				count = _items.Count;

			return count;
		}

		/// <summary>
		/// Called by the table view to determine the value to be displayed for the specified cell.
		/// </summary>
		/// <param name="tableView">
		/// The <see cref="NSTableView"/> object requesting the cell.
		/// </param>
		/// <param name="tableColumn">
		/// A <see cref="NSTableColumn"/> object identifying the table column containing the cell.
		/// </param>
		/// <param name="row">
		/// The index of the row containing the cell.
		/// </param>
		/// <returns>
		/// An <see cref="NSObject"/> to be displayed for the specified cell.
		/// </returns>
		public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, int row)
		{
			NSObject nsObject = null;
			// Server title cells return null here; their text and flag are set in WillDisplayCell
			// instead.
			SpeedTestReportItem reportItem = _items[row];

			if (tableColumn == _table.PingColumn)
			{
				nsObject = reportItem.PingMilliseconds.ToNsObject();
			}
			else if (tableColumn == _table.DownloadSpeedColumn)
			{
				nsObject = reportItem.DownloadSpeed.ToNsObject();
			}
			else if (tableColumn == _table.UploadSpeedColumn)
			{
				nsObject = reportItem.UploadSpeed.ToNsObject();
			}
			else if (tableColumn == _table.ScoreColumn)
			{
				nsObject = reportItem.Score.ToNsObject();
			}

			return nsObject;
		}

		/// <summary>
		/// Occurs after the cell is customized, but before the cell is displayed.
		/// </summary>
		/// <param name="tableView">
		/// An <see cref="NSTableView"/> object identifying the table managing the item.
		/// </param>
		/// <param name="cell">
		/// A cell object that is about to be displayed.
		/// </param>
		/// <param name="tableColumn">
		/// An <see cref="NSTableColumn"/> object identifying the column the cell is located in.
		/// </param>
		/// <param name="row">
		/// The index of the row containing the cell.
		/// </param>
		public override void WillDisplayCell(NSTableView tableView, NSObject cell, NSTableColumn tableColumn, int row)
		{
			try
			{
				if (tableColumn == _table.ServerTitleColumn)
				{
					SpeedTestReportItem reportItem = _items[row];
					// The server title column is expected to use a button cell; any other cell
					// type throws and is only logged.
					var buttonCell = (NSButtonCell)cell;
					buttonCell.Image = ResourceManager.FlagImageGet(reportItem.ServerTestResult.CountryCode);
					// The same flag is set for the pressed state so the image does not change when
					// the cell is clicked.
					buttonCell.AlternateImage = buttonCell.Image;
					buttonCell.Title = reportItem.ServerTestResult.ServerId;
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Called when the sort descriptors of the table view have changed.
		/// </summary>
		/// <param name="tableView">
		/// The <see cref="NSTableView"/> using the descriptor.
		/// </param>
		/// <param name="oldDescriptors">
		/// The old sort descriptors.
		/// </param>
		public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
		{
			try
			{
				Sort(tableView);
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		private void Sort(NSTableView tableView)
		{
			if (_items != null)
			{
				NSTableColumn sortedColumn = CocoaHelper.SortedColumnGet(tableView);
				if (sortedColumn != null)
				{
					bool sortedColumnContained = true;
					IEnumerable<SpeedTestReportItem> itemsOrdered = _itemsOriginalOrder;
					if (sortedColumn == _table.ServerTitleColumn)
					{
						// Sorting uses the raw result values rather than the formatted strings, so
						// "10 MB/s" still sorts after "9 MB/s".
						itemsOrdered = itemsOrdered.OrderBy(item => item.ServerTestResult.ServerId);
					}
					else if (sortedColumn == _table.PingColumn)
					{
						itemsOrdered = itemsOrdered.OrderBy(item => item.ServerTestResult.PingMilliseconds);
					}
					else if (sortedColumn == _table.DownloadSpeedColumn)
					{
						// Results with no speed sort first ascending, since OrderBy puts null
						// before any value.
						itemsOrdered = itemsOrdered.OrderBy(item => item.ServerTestResult.DownloadSpeed);
					}
					else if (sortedColumn == _table.UploadSpeedColumn)
					{
						itemsOrdered = itemsOrdered.OrderBy(item => item.ServerTestResult.UploadSpeed);
					}
					else if (sortedColumn == _table.ScoreColumn)
					{
						itemsOrdered = itemsOrdered.OrderBy(item => item.ServerTestResult.Score);
					}
					else
					{
						// Unknown columns leave the current order and skip the reload.
						sortedColumnContained = false;
					}

					if (sortedColumnContained)
					{
						// No direction on the table is treated as ascending.
						SortDirection ascendingOrder = CocoaHelper.SortDirectionGet(tableView) ?? SortDirection.Ascending;
						if (ascendingOrder == SortDirection.Descending)
							itemsOrdered = itemsOrdered.Reverse();

						_items = itemsOrdered.ToReadOnly();
						tableView.ReloadData();
					}
				}
			}
		}

		#endregion

		#endregion
	}

	/// <summary>
	/// Represents speed test report item.
	/// </summary>
	public class SpeedTestReportItem
	{
		#region Fields

		private readonly ServerTestResult _serverTestResult;

		private readonly string _pingMilliseconds;

		private readonly string _downloadSpeed;

		private readonly string _uploadSpeed;

		private readonly string _score;

		#endregion

		#region Constructors

		#region Instance Constructors

		/// <summary>
		/// Initializes an instance of the <see cref="SpeedTestReportItem"/> class
		/// </summary>
		/// <param name="serverTestResult">
		/// Server test result.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The value of <paramref name="serverTestResult"/> is <c>null</c>.
		/// </exception>
		public SpeedTestReportItem(ServerTestResult serverTestResult)
		{
			if (serverTestResult == null)
				throw new ArgumentNullException("serverTestResult");

			_serverTestResult = serverTestResult;
			// All display strings are formatted once at construction, so the item does not follow
			// later changes to the result.
			_pingMilliseconds = Formatter.PingDisplayValueGet(serverTestResult.PingResult, serverTestResult.PingMilliseconds);
			_downloadSpeed = serverTestResult.DownloadSpeed != null
				? string.Format(Resources.PerSecond, Formatter.BytesToString(serverTestResult.DownloadSpeed.Value))
				: Resources.NotAvailable;
			_uploadSpeed = serverTestResult.UploadSpeed != null ? string.Format(Resources.PerSecond, Formatter.BytesToString(serverTestResult.UploadSpeed.Value)) : Resources.NotAvailable;
			// Score is shown without any number format, while sorting still uses the numeric
			// value.
			_score = serverTestResult.Score.ToString();
		}

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// The server test result which the report item is based upon.
		/// </summary>
		public ServerTestResult ServerTestResult
		{
			get { return _serverTestResult; }
		}

		/// <summary>
		/// Gets the ping milliseconds value.
		/// </summary>
		public string PingMilliseconds
		{
			get { return _pingMilliseconds; }
		}

		/// <summary>
		/// Gets the download speed value.
		/// </summary>
		public string DownloadSpeed
		{
			get { return _downloadSpeed; }
		}

		/// <summary>
		/// Gets the upload speed value.
		/// </summary>
		public string UploadSpeed
		{
			get { return _uploadSpeed; }
		}

		/// <summary>
		/// Gets the score value.
		/// </summary>
		public string Score
		{
			get { return _score; }
		}

		#endregion
	}

	#endregion
}
