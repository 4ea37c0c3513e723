/*
 * Drives a settings page that turns the SIB feature on and off through a checkbox and manages the
 * list of applications bound to it. The injected SIB service owns the real application list and
 * state. Its events copy additions and removals into an ApplicationListSource, which feeds the
 * table, and table selection changes decide which buttons are enabled. Two flags are shared across
 * handlers: _userInitiatedSibStateChange carries a checkbox click through to the status-changed
 * handler so it can offer browser detection, and _isVpnConnected, set by VPN state events, locks
 * the checkbox while connected. The constructor fills the list and hooks the list and selection
 * events, and AwakeFromNib, which runs once outlets are connected, hooks the VPN and SIB status
 * events.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MonoMac.Foundation;
using MonoMac.AppKit;
using Unity;
using QUALAREN;
using QUALAREN.Managers;
using Nornevik.OSX.IXRIRA.ProVpn.Engine;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using Nornevik.Util.Extensions;
using QUALAREN.Services;
using GARVELIN;
using QUALAREN.DataTypes;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	/// <summary>
	/// Registers the class with the Objective-C runtime under this name so the nib can create and
	/// bind it.
	/// </summary>
	[Register("ViewSIBSettingsController")]
	public class ViewSIBSettingsController : ViewController
	{
		readonly IVpnClientManager _vpnClientManager;
		readonly ApplicationListSource _applicationListSource;
		readonly ISibService _sibService;
		/// <summary>
		/// Set when the user clicks the checkbox. It is cleared by HandleSibStatusChanged's finally
		/// block, by the failure handler, or when the click handler throws.
		/// </summary>
		bool _userInitiatedSibStateChange;
		/// <summary>
		/// Starts false, so the checkbox stays usable until a Connected transition arrives.
		/// </summary>
		bool _isVpnConnected;

		/// <summary>
		/// Runtime wrapping constructor; it and the coder constructor leave the service fields
		/// unset, and only the injection constructor assigns them.
		/// </summary>
		public ViewSIBSettingsController(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public ViewSIBSettingsController(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// Selected by the Unity container. It loads the "ViewSIBSettings" nib from the main bundle
		/// and throws ArgumentNullException when no engine is given.
		/// </summary>
		[InjectionConstructor]
		public ViewSIBSettingsController(IVpnClientEngine vpnClientEngine) : base("ViewSIBSettings", NSBundle.MainBundle)
		{
			if (vpnClientEngine == null)
			{
				throw new ArgumentNullException("vpnClientEngine");
			}
			_vpnClientManager = vpnClientEngine.VpnClientManager;
			_sibService = vpnClientEngine.SIBService;
			_userInitiatedSibStateChange = false;
			_isVpnConnected = false;
			_applicationListSource = new ApplicationListSource();
			// Fills the list before the nib's outlets exist, so the table sees these items once
			// AwakeFromNib assigns its source.
			ApplicationPopulate(_sibService.Applications);
			_sibService.ApplicationListChanged += SibService_ApplicationListChanged;
			_applicationListSource.SelectionChanged += ApplicationListSource_SelectionChanged;
		}

		/// <summary>
		/// Hides the base View with a typed cast, which throws InvalidCastException if the loaded
		/// view is of another type.
		/// </summary>
		public new ViewSIBSettings View
		{
			get
			{
				return (ViewSIBSettings)base.View;
			}
		}

		public string Name
		{
			get
			{
				return "ApplicationList";
			}
		}

		/// <summary>
		/// Outlets are connected by nib loading and stay null until then, so every method that
		/// touches them depends on AwakeFromNib having run.
		/// </summary>
		[Outlet]
		NSTableView ApplicationListTable { get; set; }

		[Outlet]
		NSButton DisableApplicationButton { get; set; }

		[Outlet]
		NSButton EnableApplicationButton { get; set; }

		[Outlet]
		NSImageView ImageSIBHint { get; set; }

		[Outlet]
		NSButton NewApplicationButton { get; set; }

		[Outlet]
		NSButton RemoveApplicationButton { get; set; }

		[Outlet]
		NSButton SelectAll { get; set; }

		[Outlet]
		NSButton SIBEnabled { get; set; }

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			// Syncs the checkbox and list controls to the service's current state before any event
			// can change it.
			UiStateSibEnabledUpdate();
			UiApplicationListManagementEnable();
			ImageSIBHint.ImageScaling = NSImageScale.None;
			ImageSIBHint.Image = ResourceManager.ImageGet("button_icon_warning2.png");
			ApplicationListTable.Source = _applicationListSource;
			ApplicationListTable.DoubleClick += ApplicationListTable_DoubleClick;
			// The VPN and SIB status handlers write to outlets, so they are hooked only here,
			// after the outlets are connected.
			StateTransitionNotifierSubscribe(_vpnClientManager.StateTransitionNotifier);
			_sibService.SibStatusChangedEvent += HandleSibStatusChanged;
			_sibService.SibStatusChangingBusyChanged += HandleSibStatusChangingBusyChanged;
			_sibService.SibStatusChangeFailedEvent += HandleSibStatusChangingFailed;
		}

		private void UiStateSibEnabledUpdate()
		{
			SIBEnabled.State = _sibService.IsSIBEnabled ? NSCellStateValue.On : NSCellStateValue.Off;
		}

		/// <summary>
		/// Always resyncs the checkbox. If SIB is now on and the change came from the user's click,
		/// it offers browser detection. The list controls are refreshed in both branches.
		/// </summary>
		private void HandleSibStatusChanged(object sender, EventArgs e)
		{
			try
			{
				UiStateSibEnabledUpdate();
				if (_sibService.IsSIBEnabled)
				{
					if (_userInitiatedSibStateChange)
					{
						DetectAndAddBrowsers();
					}
					UiApplicationListManagementEnable();
				}
				else
				{
					UiApplicationListManagementEnable();
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
			finally
			{
				// Clearing the flag here means a later status change made elsewhere will not
				// trigger the browser prompt.
				_userInitiatedSibStateChange = false;
			}
		}

		private void UiSibControlsEnable()
		{
			SIBManagementEnable();
			UiApplicationListManagementEnable();
		}

		private void HandleSibStatusChangingBusyChanged(object sender, EventArgs e)
		{
			try
			{
				UiSibControlsEnable();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// The user's click has already flipped the checkbox, so resyncing from the service undoes
		/// it before the error is shown.
		/// </summary>
		private void HandleSibStatusChangingFailed(object sender, SibStatusChangingFailedArgs e)
		{
			try
			{
				_userInitiatedSibStateChange = false;
				UiStateSibEnabledUpdate();
				UiSibControlsEnable();
				ErrorMessageDisplayAndLog(e.SIBException.Message);
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Reads the direction of the failed change from the state the service still reports.
		/// Example: the user unchecks, disabling fails, IsSIBEnabled is still true, and the text is
		/// "Failed to disable". The log gets an extra reason line, while the dialog shows only the
		/// message.
		/// </summary>
		private void ErrorMessageDisplayAndLog(string reason)
		{
			var message = string.Empty;
			if (_sibService.IsSIBEnabled)
			{
				message = "Failed to disable Secure IP Bind support.";
			}
			else
			{
				message = "Failed to enable Secure IP Bind support." + Environment.NewLine +
					"Secure IP Bind will be disabled.";
			}
			var logMessage = message + Environment.NewLine +
				"SIB status change failure reason: " + reason;
			ServiceLocator.ClientLogger.WriteLine(logMessage);
			ServiceLocator.MessageService.MessageShow(message, "Secure IP Bind",
				MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void SIBManagementEnable()
		{
			// Connected gives false. Disconnected and busy gives false. Disconnected and idle
			// gives true.
			SIBEnabled.Enabled = _isVpnConnected ? false : !_sibService.IsSibStatusChangingBusy;
		}

		private void UiApplicationListManagementEnable()
		{
			// Holds true when no status change is in progress, despite its name.
			var statusChangingBusy = !_sibService.IsSibStatusChangingBusy;
			// The table and the New button are usable only while SIB is on and no change is
			// pending.
			var enableApplicationList = _sibService.IsSIBEnabled && statusChangingBusy;
			ButtonSelectAllEnabledUpdate();
			ApplicationListTable.Enabled = enableApplicationList;
			NewApplicationButton.Enabled = enableApplicationList;
			UpdateButtonsStateOnSelectionChange();
		}

		/// <summary>
		/// Only these two transitions change _isVpnConnected; other states leave it as it was.
		/// </summary>
		private void StateTransitionNotifierSubscribe(IStateTransitionNotifier stateTransitionNotifier)
		{
			stateTransitionNotifier.DisconnectingStateEntered += StateTransitionNotifier_DisconnectingStateEntered;
			stateTransitionNotifier.ConnectedStateEntered += StateTransitionNotifier_ConnectedStateEntered;
		}

		private void StateTransitionNotifier_DisconnectingStateEntered(object sender, EventArgs e)
		{
			try
			{
				_isVpnConnected = false;
				SIBManagementEnable();
				UiApplicationListManagementEnable();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		private void StateTransitionNotifier_ConnectedStateEntered(object sender, EventArgs e)
		{
			try
			{
				_isVpnConnected = true;
				SIBManagementEnable();
				UiApplicationListManagementEnable();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Either list may be null. Additions are applied before removals, then the table reloads
		/// from the changed backing list. SelectAll is updated because the list may have become
		/// empty or non-empty.
		/// </summary>
		void SibService_ApplicationListChanged(object sender, ApplicationListChangedEventArgs e)
		{
			try
			{
				if (e.ApplicationsAdded != null)
				{
					ApplicationPopulate(e.ApplicationsAdded);
				}
				if (e.ApplicationsRemoved != null)
				{
					ApplicationRemove(e.ApplicationsRemoved);
				}
				ApplicationListTable.ReloadData();
				ButtonSelectAllEnabledUpdate();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Requires SIB on, no pending change, and at least one list item.
		/// </summary>
		private void ButtonSelectAllEnabledUpdate()
		{
			var statusChangingBusy = !_sibService.IsSibStatusChangingBusy;
			var listItemsPresent = _applicationListSource.Applications.Any();
			SelectAll.Enabled = (_sibService.IsSIBEnabled && statusChangingBusy) && listItemsPresent;
		}

		/// <summary>
		/// Wraps each application with ApplicationListItemCreate and inserts it through AddSorted.
		/// </summary>
		void ApplicationPopulate(IEnumerable<Application> applications)
		{
			foreach (var application in applications)
			{
				_applicationListSource.Applications.AddSorted(_applicationListSource.ApplicationListItemCreate(application));
			}
		}

		void ApplicationRemove(IEnumerable<Application> applications)
		{
			// Drops every item whose Application is in the given set, then clears all selections
			// and the SelectAll box.
			_applicationListSource.Applications.RemoveAll(item => applications.Contains(item.Application));
			_applicationListSource.SelectionChange(false);
			SelectAll.State = NSCellStateValue.Off;
		}

		/// <summary>
		/// ClickedRow is -1 for clicks outside any row, and those are ignored. A click in the
		/// column with identifier "IsSelected" is also left alone, and a click anywhere else in the
		/// row toggles that row's selection.
		/// </summary>
		void ApplicationListTable_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				var selectedRow = ApplicationListTable.ClickedRow;
				if (selectedRow >= 0)
				{
					var selectColumn = ApplicationListTable.ClickedColumn;
					var checkStateColumn = ApplicationListTable.FindColumn("IsSelected".ToNsObject());
					if (selectColumn != checkStateColumn)
					{
						var item = _applicationListSource.Applications[selectedRow];
						item.IsSelected = !item.IsSelected;
					}
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// All selected gives On and none selected gives Off. For an empty list the first All check
		/// is true, so the result is On. Example: three items with one selected gives Mixed. Mixed
		/// is allowed only while the box shows it, so user clicks otherwise move between On and
		/// Off.
		/// </summary>
		void SelectAllStateRefresh()
		{
			NSCellStateValue states;
			bool allowsMixedState = false;

			if (_applicationListSource.Applications.All(item => item.IsSelected))
			{
				states = NSCellStateValue.On;
			}
			else if (_applicationListSource.Applications.All(item => !item.IsSelected))
			{
				states = NSCellStateValue.Off;
			}
			else
			{
				states = NSCellStateValue.Mixed;
				allowsMixedState = true;
			}
			SelectAll.AllowsMixedState = allowsMixedState;
			SelectAll.State = states;
		}

		/// <summary>
		/// Remove needs any selected item. Enable needs a selected item that is disabled, and
		/// Disable needs a selected item that is enabled. Example: two selected, one enabled and
		/// one not, enables all three. With SIB off all three are disabled. activeItems is a
		/// deferred query that runs again on each Any.
		/// </summary>
		void UpdateButtonsStateOnSelectionChange()
		{
			var isSIBEnabled = _sibService.IsSIBEnabled;
			if (isSIBEnabled)
			{
				var activeItems = _applicationListSource.Applications.Where(a => a.IsSelected);
				var anyActiveItem = activeItems.Any();
				RemoveApplicationButton.Enabled = anyActiveItem;
				EnableApplicationButton.Enabled = anyActiveItem && (activeItems.Where(a => !a.Application.IsEnabled)).Any();
				DisableApplicationButton.Enabled = anyActiveItem && (activeItems.Where(a => a.Application.IsEnabled == true)).Any();
			}
			else
			{
				RemoveApplicationButton.Enabled = false;
				EnableApplicationButton.Enabled = false;
				DisableApplicationButton.Enabled = false;
			}
		}

		void ApplicationListSource_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				// SelectAll and the buttons are updated from the new selection before the table
				// redraws.
				SelectAllStateRefresh();
				UpdateButtonsStateOnSelectionChange();
				ApplicationListTable.ReloadData();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("SelectAll_Activated:")]
		void SelectAll_Activated(NSButton sender)
		{
			try
			{
				// With an empty list the box is forced back to Off and nothing is selected.
				if ((_applicationListSource != null) && (!_applicationListSource.Applications.Any()))
				{
					SelectAll.State = NSCellStateValue.Off;
					return;
				}
				// A Mixed state is turned into On here, so the click selects every item.
				if (SelectAll.State == NSCellStateValue.Mixed)
				{
					SelectAll.State = NSCellStateValue.On;
				}
				var selected = (SelectAll.State == NSCellStateValue.On) ? true : false;
				_applicationListSource.SelectionChange(selected);
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("NewApplicationButton_Activated:")]
		async void NewApplicationButton_Activated(NSButton sender)
		{
			try
			{
				// Passes the "app" extension and two lowercased names to the dialog helper. A
				// cancelled dialog returns without doing anything.
				var result = await CocoaHelper.OpenFileDialogShow(new string[] { "app" }, new string[] { ServiceLocator.ApplicationInfo.ProductName.ToLower(), "PPPDProxy".ToLower() });
				if (result.IsCancelled)
				{
					return;
				}
				// Only these two add failures become warnings, and any other exception goes to the
				// outer handler. On success nothing is added here directly.
				try
				{
					_sibService.ApplicationAdd(result.FilePath);
				}
				catch (SIBProcessAlreadyAddedException processEx)
				{
					var message = "\"{0}\"" + " is already in the list. " +
						"Please use the checkbox near " + "\"{0}\"" + " to enable/disable Secure IP bind.";
					message = string.Format(message, processEx.ProcessName);
					WarningDialogBoxDisplay(message);
				}
				catch (ApplicationHelperInvalidBundlePathException)
				{
					var message = "Failed to add " + "\"" + result.Filename + "\"" + " application to the list." +
						Environment.NewLine + "The application is corrupted or invalid.";
					WarningDialogBoxDisplay(message);
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		private void WarningDialogBoxDisplay(string message)
		{
			ServiceLocator.MessageService.MessageShow(message, "Secure IP Bind",
				MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		private DialogResult UserCommandConfirmation(bool sibEnable)
		{
			var command = sibEnable ? "enable" : "disable";
			// Example: sibEnable true gives "You are about to enable Secure IP bind support."
			// followed by a new line and the question.
			var message = string.Format("You are about to {0}" + " Secure IP bind support.{1}Do you wish to proceed?", command, Environment.NewLine);
			return ServiceLocator.MessageService.MessageShow(message, "Secure IP Bind",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question);
		}

		[Action("SIBEnabled_Activated:")]
		async void SIBEnabled_Activated(NSButton sender)
		{
			try
			{
				// Set before the dialog and the await, so a status-changed event raised during
				// SibStatusChangeAsync sees the click as user-initiated.
				_userInitiatedSibStateChange = true;
				// The click has already flipped the checkbox, so its state is the value being
				// requested.
				var sibStatus = SIBEnabled.State.ToBoolean();
				if (UserCommandConfirmation(sibStatus) == DialogResult.Yes)
				{
					await _sibService.SibStatusChangeAsync(sibStatus);
				}
				else
				{
					// On No, the checkbox is resynced from the service, which undoes the click.
					UiStateSibEnabledUpdate();
				}
			}
			catch (Exception ex)
			{
				_userInitiatedSibStateChange = false;
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Offers detection only when the list is empty, so users who already have applications are
		/// not asked.
		/// </summary>
		private void DetectAndAddBrowsers()
		{
			if (!_applicationListSource.Applications.Any())
			{
				var message = "Would you like to detect and add browser applications automatically?";
				var result = ServiceLocator.MessageService.MessageShow(message, "Secure IP Bind",
					MessageBoxButtons.YesNo, MessageBoxIcon.Information);
				if (result == DialogResult.Yes)
				{
					_sibService.DefaultApplicationsAdd();
				}
			}
		}

		[Action("EnableApplicationButton_Activated:")]
		async void EnableApplicationButton_Activated(NSButton sender)
		{
			try
			{
				// Only selected items that are still disabled are sent, so enabled items in the
				// selection are skipped.
				var applications =
					(from item in _applicationListSource.Applications
					 where (item.IsSelected) && (!item.Application.IsEnabled)
					 select item.Application).ToArray();
				await _sibService.SIBEnableApplicationRange(true, applications);
				// Selection is cleared only after the await succeeds. If it throws, the selection
				// stays for another try.
				_applicationListSource.SelectionChange(false);
				SelectAll.State = NSCellStateValue.Off;
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("DisableApplicationButton_Activated:")]
		async void DisableApplicationButton_Activated(NSButton sender)
		{
			try
			{
				// Mirrors the enable action: only selected items that are currently enabled are
				// sent, then the selection is cleared.
				var applications =
					(from item in _applicationListSource.Applications
					 where (item.IsSelected) && (item.Application.IsEnabled == true)
					 select item.Application).ToArray();
				await _sibService.SIBEnableApplicationRange(false, applications);
				_applicationListSource.SelectionChange(false);
				SelectAll.State = NSCellStateValue.Off;
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("RemoveApplicationButton_Activated:")]
		async void RemoveApplicationButton_Activated(NSButton sender)
		{
			try
			{
				// Removal is confirmed first. Every selected item is then sent, whether it is
				// enabled or not.
				var message = "You are about to remove" + " the selected application(s) from Secure IP Bind." +
					" The above application(s) will no longer be under the Secure IP Bind and may switch" +
					" to un-secure connection in the event of network reset." + Environment.NewLine + Environment.NewLine +
					"Do you wish to proceed?";
				var result = ServiceLocator.MessageService.MessageShow(message, "Secure IP Bind",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (result == DialogResult.Yes)
				{
					var applications = (from item in _applicationListSource.Applications
										where (item.IsSelected)
										select item.Application).ToArray();
					await _sibService.ApplicationRemoveRangeAsync(applications);
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Disposes each outlet's native wrapper and nulls it. The null checks make repeated calls
		/// harmless.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (ApplicationListTable != null)
			{
				ApplicationListTable.Dispose();
				ApplicationListTable = null;
			}

			if (DisableApplicationButton != null)
			{
				DisableApplicationButton.Dispose();
				DisableApplicationButton = null;
			}

			if (EnableApplicationButton != null)
			{
				EnableApplicationButton.Dispose();
				EnableApplicationButton = null;
			}

			if (ImageSIBHint != null)
			{
				ImageSIBHint.Dispose();
				ImageSIBHint = null;
			}

			if (SIBEnabled != null)
			{
				SIBEnabled.Dispose();
				SIBEnabled = null;
			}

			if (NewApplicationButton != null)
			{
				NewApplicationButton.Dispose();
				NewApplicationButton = null;
			}

			if (RemoveApplicationButton != null)
			{
				RemoveApplicationButton.Dispose();
				RemoveApplicationButton = null;
			}

			if (SelectAll != null)
			{
				SelectAll.Dispose();
				SelectAll = null;
			}
		}
	}
}
