/*
 * Runs a speed test over a list of servers in a Cocoa window and fills a table with each server's
 * ping, download, upload and score as diagnostics events arrive. TestStart loads the servers into
 * the table source and resets the counters. Each diagnostics handler then writes into the row at
 * _serverIndex, and the per-server completion event moves to the next row. When the session ends,
 * a cancelled run closes the window; otherwise the successful ping results are saved, the table
 * becomes sortable by score, and double-clicking a row raises ServerSelected. While a test is
 * running, any close request becomes a cancel, and the window only closes after the
 * session-completed event arrives.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using QUALAREN;
using QUALAREN.Diagnostics;
using QUALAREN.Services;
using MonoMac.AppKit;
using MonoMac.Foundation;
using ELDERIA;
using Nornevik.IXRIRA.ProVpn.UI.Properties;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	/// <summary>
	/// Registers the class under this Objective-C name so the nib can create and bind it.
	/// </summary>
	[Register("SpeedGuideTestWindowController")]
	public class SpeedGuideTestWindowController : NSWindowController, ISpeedGuideTestServerListTable
	{
		private readonly IVpnClientEngine _vpnClientEngine;
		private readonly SpeedGuideTestSource _source;
		/// <summary>
		/// Row of the server being tested now. Every result handler writes to this row, so the
		/// service must report servers in the same order as the list given to TestStart.
		/// </summary>
		private int _serverIndex;
		private SpeedTestType _testType;
		/// <summary>
		/// Set by TestCancel. It is read only when the session completes, to decide between closing
		/// the window and keeping the results.
		/// </summary>
		private bool _isCancelled;
		/// <summary>
		/// True once the session-completed event has arrived. Until then, Close cancels the test
		/// instead of closing, and double-clicks are ignored.
		/// </summary>
		private bool _isCompleted;
		/// <summary>
		/// Built in code rather than loaded from the nib. It is exposed only through
		/// ISpeedGuideTestServerListTable.ProgressIndicator.
		/// </summary>
		private readonly NSProgressIndicator _progressIndicator;

		public SpeedGuideTestWindowController(IntPtr handle)
			: base(handle) {
		}

		[Export("initWithCoder:")]
		public SpeedGuideTestWindowController(NSCoder coder)
			: base(coder) {
		}

		/// <summary>
		/// Loads the SpeedGuideTestWindow nib. The diagnostics events are subscribed here, before
		/// the window is loaded.
		/// </summary>
		public SpeedGuideTestWindowController(IVpnClientEngine vpnClientEngine)
			: base("SpeedGuideTestWindow") {
			if(vpnClientEngine == null) {
				throw new ArgumentNullException("vpnClientEngine");
			}

			_vpnClientEngine = vpnClientEngine;
			_progressIndicator = ProgressIndicatorCreate();
			_source = new SpeedGuideTestSource(this);
			DiagnosticsServiceEventSubscribe(_vpnClientEngine.DiagnosticsService);
		}

		public SpeedGuideTestWindow Window {
			get {
				return (SpeedGuideTestWindow) base.Window;
			}
		}

		/// <summary>
		/// These explicit interface members give the outlets to the code that consumes
		/// ISpeedGuideTestServerListTable, such as the table source built in the constructor.
		/// </summary>
		NSTableColumn ISpeedGuideTestServerListTable.ServerNameColumn {
			get {
				return ServerNameColumn;
			}
		}

		NSTableColumn ISpeedGuideTestServerListTable.PingColumn {
			get {
				return PingColumn;
			}
		}

		NSTableColumn ISpeedGuideTestServerListTable.DownloadSpeedColumn {
			get {
				return DownloadSpeedColumn;
			}
		}

		NSTableColumn ISpeedGuideTestServerListTable.UploadSpeedColumn {
			get {
				return UploadSpeedColumn;
			}
		}

		NSTableColumn ISpeedGuideTestServerListTable.ScoreColumn {
			get {
				return ScoreColumn;
			}
		}

		NSButtonCell ISpeedGuideTestServerListTable.ServerNameCell {
			get {
				return ServerNameCell;
			}
		}

		NSTextFieldCell ISpeedGuideTestServerListTable.PingCell {
			get {
				return PingCell;
			}
		}

		NSTextFieldCell ISpeedGuideTestServerListTable.DownloadSpeedCell {
			get {
				return DownloadSpeedCell;
			}
		}

		NSTextFieldCell ISpeedGuideTestServerListTable.UploadSpeedCell {
			get {
				return UploadSpeedCell;
			}
		}

		NSTextFieldCell ISpeedGuideTestServerListTable.ScoreCell {
			get {
				return ScoreCell;
			}
		}

		NSProgressIndicator ISpeedGuideTestServerListTable.ProgressIndicator {
			get {
				return _progressIndicator;
			}
		}

		public event EventHandler<SpeedGuideTestServerSelectedEventArgs> ServerSelected;

		private void OnServerSelected(SpeedGuideTestServerSelectedEventArgs args) {
			if(ServerSelected != null) {
				ServerSelected(this, args);
			}
		}

		/// <summary>
		/// Runs once the nib's outlets are connected. It hooks the close path and the double-click,
		/// then calls Initialize so that a TestStart made before the window loaded is still shown.
		/// </summary>
		public override void AwakeFromNib() {
			base.AwakeFromNib();
			Window.WillClose += Window_WillClose;
			// Routes the window's own close request through WindowShouldClose, so a running test
			// is cancelled rather than dropped.
			Window.WindowShouldClose = WindowShouldClose;
			ServerListTable.Source = _source;
			ServerListTable.DoubleClick += ServerListTable_DoubleClick;
			CloseButton.Image = ResourceManager.ImageGet("cross-circle.png");
			StopTestButton.Image = ResourceManager.ImageGet("button_icon_disconnect.tiff");
			HintImage.ImageScaling = NSImageScale.None;
			HintImage.Image = ResourceManager.ImageGet("button_icon_warning2.png");
			Initialize();
		}

		/// <summary>
		/// Closes for real only when the session has completed. Otherwise it asks the service to
		/// cancel, and the close happens later, when the session-completed handler calls Close
		/// again with _isCompleted set.
		/// </summary>
		public override void Close() {
			if(_isCompleted) {
				base.Close();
				return;
			}

			TestCancel();
		}

		/// <summary>
		/// Resets all per-run state for a new test. If the nib isn't loaded yet, the UI refresh is
		/// left to AwakeFromNib, which calls Initialize.
		/// </summary>
		public void TestStart(ReadOnlyCollection<Server> servers, SpeedTestType testType) {
			if(servers == null) {
				throw new ArgumentNullException("servers");
			}

			_source.Initialize(servers);
			_testType = testType;
			_serverIndex = 0;
			_isCancelled = false;
			_isCompleted = false;

			if(IsWindowLoaded) {
				Initialize();
			}
		}

		/// <summary>
		/// Puts the UI into its running state for the current test type and server list, then
		/// scrolls back to the first row.
		/// </summary>
		private void Initialize() {
			TestTypeText.StringValue = _testType.ToTitle();
			UIStateChange(false);
			ColumnAdjust();
			ProgressUpdate();
			ServerListTable.ReloadData();
			ServerListTable.ScrollRowToVisible(0);
		}

		private void DiagnosticsServiceEventSubscribe(IDiagnosticsService diagnosticsService) {
			diagnosticsService.ServerPingTestCompleted += DiagnosticsService_ServerPingTestCompleted;
			diagnosticsService.ServerDownloadTestProgressChanged += DiagnosticsService_ServerDownloadTestProgressChanged;
			diagnosticsService.ServerDownloadTestCompleted += DiagnosticsService_ServerDownloadTestCompleted;
			diagnosticsService.ServerUploadTestProgressChanged += DiagnosticsService_ServerUploadTestProgressChanged;
			diagnosticsService.ServerUploadTestCompleted += DiagnosticsService_ServerUploadTestCompleted;
			diagnosticsService.ServerTestCompleted += DiagnosticsService_ServerTestCompleted;
			diagnosticsService.ServerTestSessionCompleted += DiagnosticsService_ServerTestSessionCompleted;
		}

		/// <summary>
		/// Its range is 0 to 1, the same fractional scale as the Progress values that the download
		/// and upload handlers store.
		/// </summary>
		private NSProgressIndicator ProgressIndicatorCreate() {
			NSProgressIndicator progressIndicator = new NSProgressIndicator {
				MinValue = 0.0,
				MaxValue = 1.0,
				Indeterminate = false,
			};

			return progressIndicator;
		}

		/// <summary>
		/// Ends the modal session whenever the window closes, whichever path closed it.
		/// </summary>
		private void Window_WillClose(object sender, EventArgs e) {
			try {
				CocoaHelper.StopModal(Window);
			}
			catch(Exception ex) {
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Always returns false so Cocoa never closes the window directly. Close decides whether to
		/// close now or to cancel first.
		/// </summary>
		private bool WindowShouldClose(NSObject sender) {
			Close();
			return false;
		}

		/// <summary>
		/// A ping-only test has no download or upload results, so those two columns are hidden.
		/// </summary>
		private void ColumnAdjust() {
			if(_testType == SpeedTestType.PingOnly) {
				DownloadSpeedColumn.Hidden = true;
				UploadSpeedColumn.Hidden = true;
			}
			else {
				DownloadSpeedColumn.Hidden = false;
				UploadSpeedColumn.Hidden = false;
			}
		}

		/// <summary>
		/// Selection is allowed only after completion. ClickedRow is negative when the click is not
		/// on a row, so such clicks are skipped.
		/// </summary>
		private void ServerListTable_DoubleClick(object sender, EventArgs e) {
			try {
				if(_isCompleted) {
					int clickedRow = ServerListTable.ClickedRow;
					if(clickedRow >= 0) {
						SpeedGuideTestServerListItem item = _source.ServerListItems[clickedRow];
						string serverId = item.Server.Id;
						SpeedGuideTestServerSelectedEventArgs args = new SpeedGuideTestServerSelectedEventArgs(serverId);
						OnServerSelected(args);
					}
				}
			}
			catch(Exception ex) {
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Disables the stop button so the cancel is sent once. The window stays open until the
		/// service reports the session completed.
		/// </summary>
		private void TestCancel() {
			_isCancelled = true;
			StopTestButton.Enabled = false;
			_vpnClientEngine.DiagnosticsService.SpeedTestCancel();
		}

		[Action("TestStop_Activated:")]
		private void TestStop_Activated(NSButton sender) {
			try {
				TestCancel();
			}
			catch(Exception ex) {
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("WindowCloseButton_Activated:")]
		private void WindowCloseButton_Activated(NSButton sender) {
			try {
				Close();
			}
			catch(Exception ex) {
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		private int TableColumnIndexGet(NSTableColumn column) {
			// Looks up the column's current position by its identifier. The position depends on
			// the table's layout, so it is found again on each refresh.
			return ServerListTable.FindColumn(column.Identifier.ToNsObject());
		}

		/// <summary>
		/// Reloads only the current server's row and the given columns, not the whole table.
		/// </summary>
		private void TableCellRefresh(params NSTableColumn[] columns) {
			int[] columnIndexes = columns.Select(TableColumnIndexGet).ToArray();
			ServerListTable.ReloadData(NSIndexSet.FromArray(new[] {
				_serverIndex
			}), NSIndexSet.FromArray(columnIndexes));
		}

		private void DiagnosticsService_ServerPingTestCompleted(object sender, ServerPingTestCompletedEventArgs e) {
			try {
				SpeedGuideTestServerListItem item = _source.ServerListItems[_serverIndex];
				item.TestResult = e.TestResult;
				item.PingValue = e.PingMilliseconds;
				// The ping text is built from both the result and the milliseconds, so a failed
				// test can show something other than a number.
				item.PingDisplayValue = Formatter.PingDisplayValueGet(e.TestResult, e.PingMilliseconds);
				item.ScoreValue = e.Score;
				item.ScoreDisplayValue = item.ScoreValue.ToString();
				// Resets the download bar to empty for this row, ready for the download phase that
				// follows.
				item.DownloadProgress = 0.0;
				TableCellRefresh(PingColumn, ScoreColumn);
			}
			catch(Exception ex) {
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		private void DiagnosticsService_ServerDownloadTestProgressChanged(object sender, ServerDownloadTestProgressChangedEventArgs e) {
			try {
				SpeedGuideTestServerListItem item = _source.ServerListItems[_serverIndex];
				item.DownloadProgress = e.Progress;
				// Progress is a fraction. For example, 0.375 shows as 37, because the cast to int
				// truncates.
				item.DownloadDisplayValue = string.Format(Resources.SpeedGuideTestDownloading, e.FileName, (int) (e.Progress*100));
				TableCellRefresh(DownloadSpeedColumn);
			}
			catch(Exception ex) {
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		private void DiagnosticsService_ServerDownloadTestCompleted(object sender, ServerSpeedTestCompletedEventArgs e) {
			try {
				SpeedGuideTestServerListItem item = _source.ServerListItems[_serverIndex];
				// On failure the speed is cleared and the score is left at its last value. On
				// success, Speed and Score are read with .Value, so the service must supply both.
				if(e.IsSuccess == false) {
					item.DownloadSpeedValue = null;
					item.DownloadDisplayValue = Resources.NotAvailable;
				}
				else {
					item.DownloadSpeedValue = e.Speed;
					item.DownloadDisplayValue = string.Format(Resources.PerSecond, Formatter.BytesToString(e.Speed.Value));
					item.ScoreValue = e.Score.Value;
					item.ScoreDisplayValue = item.ScoreValue.ToString();
				}

				// The bar is set to full even when the test failed, which marks the phase as
				// finished.
				item.DownloadProgress = 1.0;
				item.IsDownloadTestCompleted = true;
				TableCellRefresh(DownloadSpeedColumn, ScoreColumn);
			}
			catch(Exception ex) {
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		private void DiagnosticsService_ServerUploadTestProgressChanged(object sender, ServerUploadTestProgressChangedEventArgs e) {
			try {
				SpeedGuideTestServerListItem item = _source.ServerListItems[_serverIndex];
				item.UploadProgress = e.Progress;
				item.UploadDisplayValue = string.Format(Resources.SpeedGuideTestUploading, Formatter.BytesToString(e.BytesUploading), (int) (e.Progress*100));
				TableCellRefresh(UploadSpeedColumn);
			}
			catch(Exception ex) {
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		private void DiagnosticsService_ServerUploadTestCompleted(object sender, ServerSpeedTestCompletedEventArgs e) {
			try {
				SpeedGuideTestServerListItem item = _source.ServerListItems[_serverIndex];
				if(e.IsSuccess == false) {
					item.UploadDisplayValue = Resources.NotAvailable;
					item.UploadSpeedValue = null;
				}
				else {
					// Same handling as the download result: the score is updated only on success.
					item.UploadDisplayValue = string.Format(Resources.PerSecond, Formatter.BytesToString(e.Speed.Value));
					item.UploadSpeedValue = e.Speed;
					item.ScoreValue = e.Score.Value;
					item.ScoreDisplayValue = item.ScoreValue.ToString();
				}

				item.UploadProgress = 1.0;
				item.IsUploadTestCompleted = true;
				TableCellRefresh(UploadSpeedColumn, ScoreColumn);
			}
			catch(Exception ex) {
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Moves to the next row after each server finishes. Any events that arrive later are
		/// written to that next row.
		/// </summary>
		private void DiagnosticsService_ServerTestCompleted(object sender, EventArgs e) {
			try {
				_serverIndex++;
				ProgressUpdate();
			}
			catch(Exception ex) {
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Marks the run completed first, so the Close call below passes the _isCompleted check and
		/// really closes.
		/// </summary>
		private void DiagnosticsService_ServerTestSessionCompleted(object sender, ServerTestSessionCompletedEventArgs e) {
			try {
				_isCompleted = true;
				if(_isCancelled) {
					Close();
				}
				else {
					TestResultPreserve();
					UIStateChange(true);
				}
			}
			catch(Exception ex) {
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		private void ProgressUpdate() {
			int serverCount = _source.ServerListItems.Count;
			// Uses integer division. For example, 3 of 8 servers done gives 300/8 = 37. An empty
			// list shows 0 instead of dividing by zero.
			int percent = serverCount > 0 ? (100 * _serverIndex) / serverCount : 0;
			ProgressText.StringValue = string.Format(Resources.SpeedGuideProgress, percent, _serverIndex, serverCount);
		}

		/// <summary>
		/// Switches between the running layout (progress text and stop button) and the finished
		/// layout (completion texts, hint and close button).
		/// </summary>
		private void UIStateChange(bool isTestCompleted) {
			ProgressText.Hidden = isTestCompleted;

			TestCompletedText.Hidden = !isTestCompleted;
			TestCompletedSortText.Hidden = !isTestCompleted;

			StopTestButton.Enabled = !isTestCompleted;
			StopTestButton.Hidden = isTestCompleted;
			CloseButton.Hidden = !isTestCompleted;

			HintImage.Hidden = !isTestCompleted;
			HintText.Hidden = !isTestCompleted;

			// Once finished, the table is sorted by score with the highest first.
			if(isTestCompleted) {
				CocoaHelper.SortingEnable(ServerListTable);
				CocoaHelper.Sort(ServerListTable, ScoreColumn, SortDirection.Descending);
			}
			else {
				// While running, sorting is turned off and any previous sort is cleared, so rows
				// stay in test order and _serverIndex keeps matching the row being tested.
				CocoaHelper.SortingDisable(ServerListTable);
				CocoaHelper.SortingRemove(ServerListTable);

				ServerListTable.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;
			}
		}

		/// <summary>
		/// Saves only the servers whose test succeeded, with their ping times and the current local
		/// time. PingValue.Value assumes every successful item has a ping value.
		/// </summary>
		private void TestResultPreserve() {
			ReadOnlyCollection<TestPingResult> testResults = _source.ServerListItems.Where(item => item.TestResult == SpeedGuideTestResult.Success)
				.Select(item => new TestPingResult(item.Server.Id, item.PingValue.Value)).ToReadOnly();
			_vpnClientEngine.ServerService.UpdateFastestServers(DateTime.Now, testResults, null);
		}

		[Outlet]
		private NSButton CloseButton { get; set; }

		[Outlet]
		private NSTextFieldCell DownloadSpeedCell { get; set; }

		[Outlet]
		private NSTableColumn DownloadSpeedColumn { get; set; }

		[Outlet]
		private NSImageView HintImage { get; set; }

		[Outlet]
		private NSTextField HintText { get; set; }

		[Outlet]
		private NSTextFieldCell PingCell { get; set; }

		[Outlet]
		private NSTableColumn PingColumn { get; set; }

		[Outlet]
		private NSTextField ProgressText { get; set; }

		[Outlet]
		private NSTextFieldCell ScoreCell { get; set; }

		[Outlet]
		private NSTableColumn ScoreColumn { get; set; }

		[Outlet]
		private NSTableView ServerListTable { get; set; }

		[Outlet]
		private NSButtonCell ServerNameCell { get; set; }

		[Outlet]
		private NSTableColumn ServerNameColumn { get; set; }

		[Outlet]
		private NSButton StopTestButton { get; set; }

		[Outlet]
		private NSTextField TestCompletedSortText { get; set; }

		[Outlet]
		private NSTextField TestCompletedText { get; set; }

		[Outlet]
		private NSTextField TestTypeText { get; set; }

		[Outlet]
		private NSTextFieldCell UploadSpeedCell { get; set; }

		[Outlet]
		private NSTableColumn UploadSpeedColumn { get; set; }

		/// <summary>
		/// Disposes each nib outlet that is set and clears its reference.
		/// </summary>
		private void ReleaseDesignerOutlets() {
			if(CloseButton != null) {
				CloseButton.Dispose();
				CloseButton = null;
			}

			if(DownloadSpeedColumn != null) {
				DownloadSpeedColumn.Dispose();
				DownloadSpeedColumn = null;
			}

			if(HintImage != null) {
				HintImage.Dispose();
				HintImage = null;
			}

			if(HintText != null) {
				HintText.Dispose();
				HintText = null;
			}

			if(ProgressText != null) {
				ProgressText.Dispose();
				ProgressText = null;
			}

			if(ScoreColumn != null) {
				ScoreColumn.Dispose();
				ScoreColumn = null;
			}

			if(ServerListTable != null) {
				ServerListTable.Dispose();
				ServerListTable = null;
			}

			if(ServerNameColumn != null) {
				ServerNameColumn.Dispose();
				ServerNameColumn = null;
			}

			if(StopTestButton != null) {
				StopTestButton.Dispose();
				StopTestButton = null;
			}

			if(TestCompletedSortText != null) {
				TestCompletedSortText.Dispose();
				TestCompletedSortText = null;
			}

			if(TestCompletedText != null) {
				TestCompletedText.Dispose();
				TestCompletedText = null;
			}

			if(TestTypeText != null) {
				TestTypeText.Dispose();
				TestTypeText = null;
			}

			if(UploadSpeedColumn != null) {
				UploadSpeedColumn.Dispose();
				UploadSpeedColumn = null;
			}

			if(PingColumn != null) {
				PingColumn.Dispose();
				PingColumn = null;
			}

			if(ServerNameCell != null) {
				ServerNameCell.Dispose();
				ServerNameCell = null;
			}

			if(PingCell != null) {
				PingCell.Dispose();
				PingCell = null;
			}

			if(DownloadSpeedCell != null) {
				DownloadSpeedCell.Dispose();
				DownloadSpeedCell = null;
			}

			if(UploadSpeedCell != null) {
				UploadSpeedCell.Dispose();
				UploadSpeedCell = null;
			}

			if(ScoreCell != null) {
				ScoreCell.Dispose();
				ScoreCell = null;
			}
		}
	}

	/// <summary>
	/// Carries the Id of the server the user double-clicked. A null id is rejected.
	/// </summary>
	public class SpeedGuideTestServerSelectedEventArgs : EventArgs
	{
		private readonly string _serverId;
		public SpeedGuideTestServerSelectedEventArgs(string serverId) {
			if(serverId == null) {
				throw new ArgumentNullException("serverId");
			}

			_serverId = serverId;
		}

		public string ServerId {
			get {
				return _serverId;
			}
		}
	}
}
