using System;
using System.Collections.Generic;
using System.Linq;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using Nornevik.IXRIRA.ProVpn.UI.Properties;
using QUALAREN;
using QUALAREN.Diagnostics;
using QUALAREN.Exceptions;
using GARVELIN;
using Unity;
using ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	#region Classes

	/// <summary>
	/// Represents the controller used by "ViewSpeedGuideHistory".
	/// </summary>
	[Register("ViewSpeedGuideHistoryController")]
	public class ViewSpeedGuideHistoryController : ViewController, ISpeedTestResultDetailsTable
	{
		#region Fields

		private readonly IVpnClientEngine _vpnClientEngine;

		private readonly SpeedTestReportSource _historyDetailsSource;

		#endregion

		#region Constructors

		#region Instance Constructors

		/// <summary>
		/// Initializes an instance of the <see cref="ViewSpeedGuideHistoryController"/> class.
		/// </summary>
		/// <param name="handle">
		/// A pointer that was returned by an unmanaged call C/C++ code to one of Cocoa Frameworks binary library (.dylib).
		/// </param>
		public ViewSpeedGuideHistoryController(IntPtr handle) : base(handle) { }

		/// <summary>
		/// Initializes an instance of the <see cref="ViewSpeedGuideHistoryController"/> class.
		/// </summary>
		/// <param name="coder">
		/// The <see cref="NSCoder"/> containing the archived data.
		/// </param>
		/// <remarks>
		/// This constructor is required in some cases by the Cocoa framework.
		/// </remarks>
		[Export("initWithCoder:")]
		public ViewSpeedGuideHistoryController(NSCoder coder) : base(coder) { }

		/// <summary>
		/// Initializes an instance of the <see cref="ViewSpeedGuideHistoryController"/> class.
		/// </summary>
		/// <param name="vpnClientEngine">
		/// The <see cref="IVpnClientEngine"/> that the view controller uses to function.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The value of <paramref name="vpnClientEngine"/> is <c>null</c>.
		/// </exception>
		[InjectionConstructor]
		public ViewSpeedGuideHistoryController(IVpnClientEngine vpnClientEngine) : base("ViewSpeedGuideHistory", NSBundle.MainBundle)
		{
			if (vpnClientEngine == null)
				throw new ArgumentNullException("vpnClientEngine");

			_vpnClientEngine = vpnClientEngine;
			// The source keeps this controller to look up which column a cell belongs to, so it is
			// built only here and never in the handle or coder constructors, where it stays null.
			_historyDetailsSource = new SpeedTestReportSource(this);

			// The engine holds this handler, and with it the controller, for as long as the
			// service lives; nothing shown unsubscribes it.
			_vpnClientEngine.DiagnosticsService.SpeedTestResultSaved += DiagnosticsService_SpeedTestResultSaved;
		}

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Gets the typed version of the View property
		/// </summary>
		public new ViewSpeedGuideHistory View
		{
			get { return (ViewSpeedGuideHistory)base.View; }
		}

		/// <summary>
		/// Gets the test history details server title column.
		/// </summary>
		NSTableColumn ISpeedTestResultDetailsTable.ServerTitleColumn
		{
			get { return ServerTitleColumn; }
		}

		/// <summary>
		/// Gets the test history details ping column.
		/// </summary>
		NSTableColumn ISpeedTestResultDetailsTable.PingColumn
		{
			get { return PingColumn; }
		}

		/// <summary>
		/// Gets the test history details download speed column.
		/// </summary>
		NSTableColumn ISpeedTestResultDetailsTable.DownloadSpeedColumn
		{
			get { return DownloadSpeedColumn; }
		}

		/// <summary>
		/// Gets the test history details upload speed column.
		/// </summary>
		NSTableColumn ISpeedTestResultDetailsTable.UploadSpeedColumn
		{
			get { return UploadSpeedColumn; }
		}

		/// <summary>
		/// Gets the test history details score column.
		/// </summary>
		NSTableColumn ISpeedTestResultDetailsTable.ScoreColumn
		{
			get { return ScoreColumn; }
		}

		#endregion

		#region Outlets

		[Outlet]
		private NSTableColumn DownloadSpeedColumn { get; set; }

		[Outlet]
		private NSTableColumn PingColumn { get; set; }

		[Outlet]
		private NSTableColumn ScoreColumn { get; set; }

		[Outlet]
		private NSTableColumn ServerTitleColumn { get; set; }

		[Outlet]
		private NSTableView SpeedTestDetailsTable { get; set; }

		[Outlet]
		private NSButton SpeedTestHistoryClearButton { get; set; }

		[Outlet]
		private NSPopUpButton SpeedTestLogPopup { get; set; }

		[Outlet]
		private NSButton SpeedTestSaveButton { get; set; }

		[Outlet]
		private NSTableColumn UploadSpeedColumn { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Called after the controller's view is initialized by unmanaged code.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// Outlets are only connected once the nib has loaded, so wiring the table cannot
			// happen in the constructor.
			SpeedTestDetailsTable.DoubleClick += SpeedTestDetailsTable_DoubleClick;
			SpeedTestDetailsTable.Source = _historyDetailsSource;

			// Score descending is the starting sort; the source reads the table's sort state when
			// it is initialized, so this must come before the first reload.
			CocoaHelper.SortingEnable(SpeedTestDetailsTable);
			CocoaHelper.Sort(SpeedTestDetailsTable, ScoreColumn, SortDirection.Descending);

			// Runs after the source is attached so that the first load goes through the source and
			// is sorted the same way.
			TestHistoryReload();
		}

		/// <summary>
		/// Called when the speed test history information needs to be populated.
		/// </summary>
		public void TestHistoryReload()
		{
			// Order matters: the popup must be filled before the details load reads its selected
			// item, and both enable checks read the counts those steps leave behind.
			SpeedTestLogPopupPopulate();
			SpeedTestDetailsLoad();
			MasterEnableSet();
			DetailsEnableSet();
		}

		/// <summary>
		/// Called when a speed test result has been saved.
		/// </summary>
		/// <param name="sender">
		/// The source of the event.
		/// </param>
		/// <param name="e">
		/// An <see cref="EventArgs"/> that contains the event data.
		/// </param>
		private void DiagnosticsService_SpeedTestResultSaved(object sender, EventArgs e)
		{
			try
			{
				// This handler can be raised while the view is open, so it rebuilds the whole
				// list; any failure is routed to the exception manager instead of escaping into
				// the event source.
				TestHistoryReload();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Called when manager controls need to be enabled or disabled.
		/// </summary>
		private void MasterEnableSet()
		{
			// An empty history disables saving and clearing as well, since both act on the
			// selected popup item.
			if (SpeedTestLogPopup.Items().Length == 0)
			{
				SpeedTestLogPopup.Enabled = false;
				SpeedTestSaveButton.Enabled = false;
				SpeedTestHistoryClearButton.Enabled = false;
			}
			else
			{
				SpeedTestLogPopup.Enabled = true;
				SpeedTestSaveButton.Enabled = true;
				SpeedTestHistoryClearButton.Enabled = true;
			}
		}

		/// <summary>
		/// Called when details controls need to be enabled or disabled.
		/// </summary>
		private void DetailsEnableSet()
		{
			// The row count comes from the source, so a cleared source or a result with no servers
			// gives zero here and disables the table.
			if (SpeedTestDetailsTable.RowCount == 0)
			{
				SpeedTestDetailsTable.Enabled = false;
			}
			else
			{
				SpeedTestDetailsTable.Enabled = true;
			}
		}

		/// <summary>
		/// Populates the popup with speed tests.
		/// </summary>
		private void SpeedTestLogPopupPopulate()
		{
			// The popup is rebuilt from scratch on every reload, so the previous selection is not
			// kept and the newest entry ends up selected.
			SpeedTestLogPopup.Menu.RemoveAllItems();

			IEnumerable<SpeedTestResultLogInfo> items = _vpnClientEngine.DiagnosticsService.SpeedTestResultLogInfoGet();
			// Newest first, so after a rebuild the default selection is the most recent test.
			items = items.OrderByDescending(item => item.CreationDate);
			foreach (SpeedTestResultLogInfo item in items)
			{
				var menuItem = new SpeedTestResultLogItem(item);
				menuItem.Title = item.CreationDate.ToString(NSDateFormatterStyle.Short, NSDateFormatterStyle.Medium);
				SpeedTestLogPopup.Menu.AddItem(menuItem);
			}
		}

		/// <summary>
		/// Loads speed test details.
		/// </summary>
		private void SpeedTestDetailsLoad()
		{
			SpeedTestResult speedTestResult = SpeedTestResultGet();
			if (speedTestResult != null)
			{
				// Initialize also sorts by the table's current column, so rows keep the user's
				// chosen order when switching tests.
				_historyDetailsSource.Initialize(speedTestResult.ServerTestResults, SpeedTestDetailsTable);

				// Ping-only tests have no speed values, so those columns are hidden instead of
				// showing "not available" on every row.
				if (speedTestResult.SpeedTestType == SpeedTestType.PingOnly)
				{
					DownloadSpeedColumn.Hidden = true;
					UploadSpeedColumn.Hidden = true;
				}
				else
				{
					DownloadSpeedColumn.Hidden = false;
					UploadSpeedColumn.Hidden = false;
				}
			}
			else
			{
				// With no selection or a failed load the old rows are dropped; the column
				// visibility is left as it was.
				_historyDetailsSource.Clear();
			}

			SpeedTestDetailsTable.ReloadData();
		}

		/// <summary>
		/// Gets the speed test history item from the selected speed test result log item.
		/// </summary>
		private SpeedTestResult SpeedTestResultGet()
		{
			SpeedTestResult speedTestResult = null;

			// Null when the popup is empty; the method then returns null and the caller clears the
			// table.
			if (SpeedTestLogPopup.SelectedItem != null)
			{
				var logItem = (SpeedTestResultLogItem)SpeedTestLogPopup.SelectedItem;
				SpeedTestResultLogInfo speedTestResultLogInfo = logItem.SpeedTestResultLogInfo;

				try
				{
					speedTestResult = _vpnClientEngine.DiagnosticsService.SpeedTestResultGet(speedTestResultLogInfo.FilePath);
				}
				catch (EngineException ex)
				{
					ServiceLocator.MessageService.MessageShow(string.Format(Resources.SpeedTestDetailsLoadFailMessage, speedTestResultLogInfo.CreationDate.ToString()),
						Resources.SpeedTestDetailsLoadFailTitle);
					ServiceLocator.ExceptionManager.Handle(ex);
				}
			}

			return speedTestResult;
		}

		/// <summary>
		/// Called when the speed test save button is activated.
		/// </summary>
		/// <param name="sender">
		/// The <see cref="NSButton"/> that sent the message.
		/// </param>
		[Action("SpeedTestSaveButton_Activated:")]
		private async void SpeedTestSaveButton_Activated(NSButton sender)
		{
			try
			{
				if (this.SpeedTestLogPopup.SelectedItem == null)
					return;

				var logItem = (SpeedTestResultLogItem)SpeedTestLogPopup.SelectedItem;
				SpeedTestResultLogInfo speedTestResultLogItem = logItem.SpeedTestResultLogInfo;

				// Only a suggested name for the dialog; the user can still choose any path.
				string logFileName = Formatter.FileNameGenerate("IxriraSpeedTestReport", "log");

				SaveFileDialogResult dialogResult = await CocoaHelper.SaveFileDialogShow(logFileName);

				if (!dialogResult.IsCancelled)
				{
					// Overwrite is allowed because the save dialog has already asked the user to
					// confirm replacing an existing file.
					System.IO.File.Copy(speedTestResultLogItem.FilePath, dialogResult.FilePath, true);
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Called when the speed test history clear button is activated.
		/// </summary>
		/// <param name="sender">
		/// The <see cref="NSButton"/> that sent the message.
		/// </param>
		[Action("SpeedTestHistoryClearButton_Activated:")]
		void SpeedTestHistoryClearButton_Activated(NSButton sender)
		{
			try
			{
				DialogResult dialogResult = ServiceLocator.MessageService.MessageShow(Resources.SpeedTestHistoryClearMessage,
					Resources.SpeedTestHistoryClearTitle, MessageBoxButtons.YesNo);

				if (dialogResult == DialogResult.Yes)
				{
					_vpnClientEngine.DiagnosticsService.SpeedTestResultClear();
					// After clearing, the popup is empty, so the reload disables the save, clear
					// and table controls.
					TestHistoryReload();
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Called when the speed test popup is activated.
		/// </summary>
		/// <param name="sender">
		/// The <see cref="NSPopUpButton"/> that sent the message.
		/// </param>
		[Action("SpeedTestPopup_Activated:")]
		void SpeedTestPopup_Activated(NSPopUpButton sender)
		{
			try
			{
				SpeedTestDetailsLoad();
				// Master controls are not rechecked, because changing the selection does not
				// change how many history entries there are.
				DetailsEnableSet();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Called when double-clicked on a history details table row.
		/// </summary>
		/// <param name="sender">
		/// The source of the event.
		/// </param>
		/// <param name="e">
		/// An <see cref="EventArgs"/> that contains the event data.
		/// </param>
		private void SpeedTestDetailsTable_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				int clickedRow = SpeedTestDetailsTable.ClickedRow;

				// ClickedRow is -1 when the double-click lands on the header or on empty space
				// below the rows.
				if (clickedRow >= 0)
				{
					// The index is in the source's current sorted order, which is the same order
					// the table shows.
					SpeedTestReportItem reportItem = _historyDetailsSource.Items[clickedRow];
					string serverId = reportItem.ServerTestResult.ServerId;
					SpeedGuideHelper.ServerSelectTry(_vpnClientEngine.ServerService, serverId);
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Releases the outlets connected from the interface file.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (DownloadSpeedColumn != null)
			{
				DownloadSpeedColumn.Dispose();
				DownloadSpeedColumn = null;
			}

			if (PingColumn != null)
			{
				PingColumn.Dispose();
				PingColumn = null;
			}

			if (ScoreColumn != null)
			{
				ScoreColumn.Dispose();
				ScoreColumn = null;
			}

			if (ServerTitleColumn != null)
			{
				ServerTitleColumn.Dispose();
				ServerTitleColumn = null;
			}

			if (SpeedTestDetailsTable != null)
			{
				SpeedTestDetailsTable.Dispose();
				SpeedTestDetailsTable = null;
			}

			if (SpeedTestHistoryClearButton != null)
			{
				SpeedTestHistoryClearButton.Dispose();
				SpeedTestHistoryClearButton = null;
			}

			if (SpeedTestLogPopup != null)
			{
				SpeedTestLogPopup.Dispose();
				SpeedTestLogPopup = null;
			}

			if (SpeedTestSaveButton != null)
			{
				SpeedTestSaveButton.Dispose();
				SpeedTestSaveButton = null;
			}

			if (UploadSpeedColumn != null)
			{
				UploadSpeedColumn.Dispose();
				UploadSpeedColumn = null;
			}
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// Represents speed test result log menu item.
		/// </summary>
		private class SpeedTestResultLogItem : NSMenuItem
		{
			#region Fields

			private readonly SpeedTestResultLogInfo _speedTestResultLogInfo;

			#endregion

			#region Constructors

			/// <summary>
			/// Initializes an instance of the <see cref="SpeedTestResultLogItem"/> class.
			/// </summary>
			/// <param name="speedTestResultLogInfo">
			/// The speed test result log the menu item is for.
			/// </param>
			/// <exception cref="ArgumentNullException">
			/// The value of <paramref name="speedTestResultLogInfo"/> is null.
			/// </exception>
			public SpeedTestResultLogItem(SpeedTestResultLogInfo speedTestResultLogInfo)
			{
				if (speedTestResultLogInfo == null)
					throw new ArgumentNullException("speedTestResultLogInfo");

				_speedTestResultLogInfo = speedTestResultLogInfo;
			}

			#endregion

			#region Properties

			/// <summary>
			/// Gets the speed test result log the menu item is for.
			/// </summary>
			public SpeedTestResultLogInfo SpeedTestResultLogInfo
			{
				get { return _speedTestResultLogInfo; }
			}

			#endregion
		}

		#endregion
	}

	#endregion
}
