/*
 * Drives the IP address history page. The injection constructor creates the history manager over a
 * log file, and the table source that reads it. AwakeFromNib then binds the table and sets the
 * logging checkbox from settings. When logging is on, it listens for new public IPs from the VPN
 * client and adds one history entry per change. Changes in the entry count toggle the Save As and
 * Clear buttons and reload the table; the checkbox action saves the setting and adds or removes
 * the IP listener.
 */
using QUALAREN;
using Unity;
using MonoMac.AppKit;
using MonoMac.Foundation;
using ELDERIA;
using System;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register ("ViewIPAddressHistoryController")]
	public class ViewIPAddressHistoryController : Navigation.ViewController
	{
        /// <summary>
        /// Created only by the injection constructor. The other constructors leave this and the
        /// services null, and AwakeFromNib uses them, so the view must come through the injected
        /// path.
        /// </summary>
        private IPHistoryManager _ipHistoryManager;
        private TableViewSourceIPHistory _tableViewSource;

        private readonly IVpnClientManager _vpnClientManager;
        private readonly ISettingsProvider _settingsProvider;

        public ViewIPAddressHistoryController (IntPtr handle) : base (handle)
		{
        }
		
		[Export ("initWithCoder:")]
		public ViewIPAddressHistoryController (NSCoder coder) : base (coder)
		{
        }

        [InjectionConstructor]
        public ViewIPAddressHistoryController(IVpnClientManager vpnClientManager, ISettingsProvider settingsProvider) : base("ViewIPAddressHistory", NSBundle.MainBundle)
        {
            _vpnClientManager = vpnClientManager;
            _settingsProvider = settingsProvider;

            // Yields IxriraIpHistory.log; the same base name is used for the Save As default.
            string fileName = System.IO.Path.ChangeExtension("IxriraIpHistory", "log");
            _ipHistoryManager = new IPHistoryManager(fileName);
            // The handler touches outlets, so it relies on the nib having loaded before the count
            // first changes.
            _ipHistoryManager.IpHistoryItemsCountChanged += HandleRowCountChanged;
            _tableViewSource = new TableViewSourceIPHistory(_ipHistoryManager);
        }

        [Outlet]
        NSButtonCell ButtonClearHistory { get; set; }

        [Outlet]
        NSButton ButtonSaveAs { get; set; }

        [Outlet]
        NSButton CheckboxIPHistoryLoggingEnabled { get; set; }

        [Outlet]
        NSImageView ImageViewDescripton { get; set; }

        [Outlet]
        NSTableCellView TableCellViewDateTime { get; set; }

        [Outlet]
        NSTableCellView TableCellViewServerName { get; set; }

        [Outlet]
        NSTableColumn TableColumnDateTime { get; set; }

        [Outlet]
        NSTableColumn TableColumnIPAddress { get; set; }

        [Outlet]
        NSTableColumn TableColumnServerName { get; set; }

        [Outlet]
        NSTableView TableViewIPHistory { get; set; }

        /// <summary>
        /// Disposes each outlet and nulls its property, so later access sees null rather than a
        /// disposed object.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (CheckboxIPHistoryLoggingEnabled != null) {
                CheckboxIPHistoryLoggingEnabled.Dispose ();
                CheckboxIPHistoryLoggingEnabled = null;
            }

            if (ImageViewDescripton != null) {
                ImageViewDescripton.Dispose ();
                ImageViewDescripton = null;
            }

            if (TableCellViewDateTime != null) {
                TableCellViewDateTime.Dispose ();
                TableCellViewDateTime = null;
            }

            if (TableCellViewServerName != null) {
                TableCellViewServerName.Dispose ();
                TableCellViewServerName = null;
            }

            if (TableColumnDateTime != null) {
                TableColumnDateTime.Dispose ();
                TableColumnDateTime = null;
            }

            if (TableColumnIPAddress != null) {
                TableColumnIPAddress.Dispose ();
                TableColumnIPAddress = null;
            }

            if (TableColumnServerName != null) {
                TableColumnServerName.Dispose ();
                TableColumnServerName = null;
            }

            if (TableViewIPHistory != null) {
                TableViewIPHistory.Dispose ();
                TableViewIPHistory = null;
            }

            if (ButtonSaveAs != null) {
                ButtonSaveAs.Dispose ();
                ButtonSaveAs = null;
            }

            if (ButtonClearHistory != null) {
                ButtonClearHistory.Dispose ();
                ButtonClearHistory = null;
            }
        }

        public new ViewIPAddressHistory View
        {
            get
            {
                // The cast throws InvalidCastException if the nib's view is not a
                // ViewIPAddressHistory.
                return (ViewIPAddressHistory)base.View;
            }
        }

        #region View lifecycle

        public override void AwakeFromNib()
        {
            // The source is set first so the table reads from the shared history manager.
            TableViewIPHistory.Source = _tableViewSource;

            ImageViewDescripton.ImageScaling = NSImageScale.ProportionallyUpOrDown;
            ImageViewDescripton.Image = ResourceManager.ImageGet("button_icon_warning2.png");

            // The listener is added here only when logging is enabled; after that, the checkbox
            // action adds or removes it.
            if (_settingsProvider.IsIPHistoryLoggingEnabled)
            {
                CheckboxIPHistoryLoggingEnabled.State = NSCellStateValue.On;
                _vpnClientManager.IpAddressNewChanged += HandleIpAddressNewChanged;
            }
            else
            {
                CheckboxIPHistoryLoggingEnabled.State = NSCellStateValue.Off;
            }

            ButtonSaveAs.Activated += HandleButtonSaveAsActivated;
            ButtonClearHistory.Activated += HandleButtonClearHistoryActivated;

            // Buttons start enabled only when at least one entry exists; later updates come from
            // HandleRowCountChanged.
            if (_ipHistoryManager.IPHistoryItemsCount() > 0) {
                ButtonSaveAs.Enabled = true;
                ButtonClearHistory.Enabled = true;
            }
            else {
                ButtonSaveAs.Enabled = false;
                ButtonClearHistory.Enabled = false;
            }

            base.AwakeFromNib();
        }

        private void HandleIpAddressNewChanged(object sender, EventArgs e)
        {
            var serverManager = _vpnClientManager.ServerManager;

            // Records local time, the connected provider's title, the new address and the
            // connected server's flag code.
            _ipHistoryManager.IPHistoryItemAdd(DateTime.Now, serverManager.ServerProviderConnected.Title, _vpnClientManager.IpAddressNew.IpAddress, serverManager.ConnectedServer.FlagIconCode);
        }

        private void HandleRowCountChanged(object sender, EventArgs e)
        {
            var count = _ipHistoryManager.IPHistoryItemsCount();
            if (count == 0) {
                ButtonSaveAs.Enabled = false;
                ButtonClearHistory.Enabled = false;
            }
            else {
                ButtonSaveAs.Enabled = true;
                ButtonClearHistory.Enabled = true;
            }
            // Reloads after every count change so the table matches the manager's entries.
            this.TableViewIPHistory.ReloadData();
        }

        private void HandleButtonClearHistoryActivated(object sender, EventArgs e)
        {
            try {
                var dialogResult = ServiceLocator.MessageService.MessageShow(Properties.Resources.IpHistoryClearMessage, Properties.Resources.IpHistoryClearTitle, GARVELIN.MessageBoxButtons.YesNo);

                // Only a Yes answer clears; No leaves the history as it is.
                if (dialogResult == GARVELIN.DialogResult.Yes) {
                    _ipHistoryManager.Clear();
                }
            }
            catch (Exception ex) {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// This is an async void event handler, so exceptions cannot reach the caller; all are
        /// caught here and passed to the exception manager.
        /// </summary>
        private async void HandleButtonSaveAsActivated(object sender, EventArgs e)
        {
            try {
                // Both buttons are disabled while the save dialog is open, so Clear cannot run
                // during the save.
                ButtonSaveAs.Enabled = false;
                ButtonClearHistory.Enabled = false;

                var fileName = Formatter.FileNameGenerate("IxriraIpHistory", "log");

                var saveFileDialogResult = await CocoaHelper.SaveFileDialogShow(fileName);
                // The buttons are re-enabled as soon as the dialog returns, whether or not it was
                // cancelled.
                ButtonSaveAs.Enabled = true;
                ButtonClearHistory.Enabled = true;

                if (!saveFileDialogResult.IsCancelled) {
                    // File.Copy without the overwrite flag throws if the chosen file exists, and
                    // that exception lands in the catch below.
                    System.IO.File.Copy(_ipHistoryManager.IpHistoryFilePath, saveFileDialogResult.FilePath);
                }
            }
            catch (Exception ex) {
                // Restores the buttons even when the dialog or the copy failed.
                ButtonSaveAs.Enabled = true;
                ButtonClearHistory.Enabled = true;

                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        #endregion

        [Action ("CheckboxClickedIPHistoryLoggingEnabled:")]
        void CheckboxClickedIPHistoryLoggingEnabled (NSObject sender) {
            // AppKit has already flipped the checkbox when this action runs, so State holds the
            // new value.
            if (CheckboxIPHistoryLoggingEnabled.State == NSCellStateValue.On) {
                _settingsProvider.IsIPHistoryLoggingEnabled = true;
                _vpnClientManager.IpAddressNewChanged += HandleIpAddressNewChanged;
            }
            else {
                _settingsProvider.IsIPHistoryLoggingEnabled = false;
                _vpnClientManager.IpAddressNewChanged -= HandleIpAddressNewChanged;
            }
        }
	}
}
