/*
 * Drives the dashboard view shown while the VPN is not connected. It fills the login fields,
 * protocol list and server list from the engine's managers and writes user edits back to them. The
 * injection constructor subscribes to engine state transitions, server service changes,
 * diagnostics and settings events. AwakeFromNib runs once the nib outlets are bound; it loads the
 * credentials, wires the text fields and enters the loading look. Each state handler rewrites the
 * status text and image and chooses whether Connect or Cancel is visible, mostly through
 * EnableControls, while _isDisconnectedState decides whether diagnostics may toggle Connect.
 */
using System;
using System.Resources;
using QUALAREN;
using QUALAREN.Diagnostics;
using QUALAREN.Services;
using GARVELIN;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Unity;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using ELDERIA;
 
namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewDashboardDisconnectedController")]
    public class ViewDashboardDisconnectedController : Nornevik.IXRIRA.ProVpn.UI.Navigation.ViewController
    {
        ISettingsProvider _settingsProvider;
        IVpnClientEngine _vpnClientEngine;
        IVpnClientManager _vpnClientManager;
        /// <summary>
        /// True only between DisconnectedStateEntered and DisconnectedStateExited. The diagnostics
        /// handlers check it, so they touch the Connect button only in that state.
        /// </summary>
        bool _isDisconnectedState = false;
        #region Constructors

        // Called when created from unmanaged code
        public ViewDashboardDisconnectedController(IntPtr handle) : base(handle)
        {
        }
            
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ViewDashboardDisconnectedController(NSCoder coder) : base(coder)
        {
        }
        
        // Call to load from the XIB/NIB file
        [InjectionConstructor]
        public ViewDashboardDisconnectedController(ISettingsProvider settingsProvider, IVpnClientEngine vpnClientEngine) :base("ViewDashboardDisconnected", NSBundle.MainBundle)
        {
            // Both dependencies are checked before any subscription, so a null argument fails here
            // rather than at the first dereference below.
            if (settingsProvider == null) throw new ArgumentNullException("settingsProvider");
            if (vpnClientEngine == null) throw new ArgumentNullException("vpnClientEngine");

            _settingsProvider = settingsProvider;
            _vpnClientEngine = vpnClientEngine;
			// The manager is cached only for the reconnect notification subscription. Other
			// methods reach it again through _vpnClientEngine.VpnClientManager.
			_vpnClientManager = _vpnClientEngine.VpnClientManager;
			_vpnClientManager.WaitingForReconnectNotification += HandleWaitingForReconnectNotification;

            // These subscriptions are made at construction time, before AwakeFromNib fills the
            // outlets that the handlers write to.
            StateTransitionNotifierSubscribe(_vpnClientEngine.StateTransitionNotifier);
            ServerManagerSubscribe(_vpnClientEngine.ServerService);
            EnvironmentDiagnosticsServiceSubscribe(_vpnClientEngine.EnvironmentDiagnosticsService);
            _settingsProvider.IpCycleStatusChanged += HandleIpCycleStatusChanged;
        }
        #endregion

        [Outlet]
        NSButton buttonCancel { get; set; }

        [Outlet]
        NSButton buttonConnect { get; set; }

        [Outlet]
        NSButton buttonFullView { get; set; }

        [Outlet]
        NSButton checkBoxRemember { get; set; }

        [Outlet]
        NSImageView ImageConnectionStatus { get; set; }

        [Outlet]
        NSTextField labelAdditionalNotification { get; set; }

        [Outlet]
        NSTextField LabelConnectionStatus { get; set; }

        [Outlet]
        NSScrollView LogScrollView { get; set; }

        [Outlet]
        NSPopUpButton popupButtonProtocol { get; set; }

        [Outlet]
        NSPopUpButton popupButtonVPNServer { get; set; }

        [Outlet]
        NSProgressIndicator ProgressIndicator { get; set; }

        [Outlet]
        NSSecureTextField textFieldPassword { get; set; }

        [Outlet]
        NSTextField textFieldUserName { get; set; }

        [Outlet]
        NSTextView textViewLog { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and then nulls the property, so a second call
        /// finds nothing to release.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ProgressIndicator != null) {
                ProgressIndicator.Dispose();
                ProgressIndicator = null;
            }

            if (buttonCancel != null) {
                buttonCancel.Dispose();
                buttonCancel = null;
            }

            if (buttonConnect != null) {
                buttonConnect.Dispose();
                buttonConnect = null;
            }

            if (buttonFullView != null) {
                buttonFullView.Dispose();
                buttonFullView = null;
            }

            if (checkBoxRemember != null) {
                checkBoxRemember.Dispose();
                checkBoxRemember = null;
            }

            if (ImageConnectionStatus != null) {
                ImageConnectionStatus.Dispose();
                ImageConnectionStatus = null;
            }

            if (labelAdditionalNotification != null) {
                labelAdditionalNotification.Dispose();
                labelAdditionalNotification = null;
            }

            if (LabelConnectionStatus != null) {
                LabelConnectionStatus.Dispose();
                LabelConnectionStatus = null;
            }

            if (LogScrollView != null) {
                LogScrollView.Dispose();
                LogScrollView = null;
            }

            if (popupButtonProtocol != null) {
                popupButtonProtocol.Dispose();
                popupButtonProtocol = null;
            }

            if (popupButtonVPNServer != null) {
                popupButtonVPNServer.Dispose();
                popupButtonVPNServer = null;
            }

            if (textFieldPassword != null) {
                textFieldPassword.Dispose();
                textFieldPassword = null;
            }

            if (textFieldUserName != null) {
                textFieldUserName.Dispose();
                textFieldUserName = null;
            }

            if (textViewLog != null) {
                textViewLog.Dispose();
                textViewLog = null;
            }
        }

        /// <summary>
        /// Hides the base View with the typed dashboard view. The cast throws if the loaded view is
        /// of any other type.
        /// </summary>
        public new ViewDashboardDisconnected View
        {
            get { return (ViewDashboardDisconnected)base.View; }
        }
        
        public override void AwakeFromNib() 
        {
            base.AwakeFromNib();
            // The spinner starts hidden. LoadingStateEnter at the end of this method shows it
            // again through EnableControls(false).
            ProgressIndicator.Hide(this);
            ServiceLocator.ClientLogger.LogChanged += new EventHandler(ClientLogger_LogChanged);
            CredentialsManager credentialsManager = _vpnClientEngine.VpnClientManager.CredentialsManager;
            // The fields are filled from the credentials manager before their Changed handlers are
            // attached further down.
            textFieldUserName.StringValue = credentialsManager.UserName;
            textFieldPassword.StringValue = credentialsManager.PasswordGet();
            checkBoxRemember.State = credentialsManager.PersistCredentials.ToCellStateValue();
            // Keeps the fields in step when the manager's user name or encrypted password changes
            // from somewhere other than these fields.
            credentialsManager.UsernameChanged += CredentialsManager_UsernameChanged;
            credentialsManager.PasswordEncryptedChanged += CredentialsManager_PasswordEncryptedChanged;
            // The popup must be populated before SelectItem, which looks for an item whose title
            // equals VpnClientSelected.
            ProtocolPopupPopulate();
            popupButtonProtocol.SelectItem(_vpnClientEngine.VpnClientManager.VpnClientSelected);
            textFieldUserName.Changed += UserName_Changed;
            textFieldPassword.Changed += Password_Changed;
            ImageConnectionStatus.Image = ResourceManager.ImageGet("cross-button.png", "Images");
            // The notice text is set only when IP cycling is on. Its visibility is later decided
            // by the state and settings handlers.
            labelAdditionalNotification.StringValue = _settingsProvider.IsIpCycleEnabled ? ProVpn.UI.Properties.Resources.AdditionalNotification_ScheduledIpAddressEnabled : string.Empty;
			textViewLog.TextDidEndEditing += HandleTextDidEndEditing;
			// The only subscriber to ReturnKeyPressed. It sends the event down the same path as a
			// click on Connect.
			ReturnKeyPressed += () => buttonClickedConnect (buttonConnect);
			// The view starts in the loading look until the notifier reports another state.
			LoadingStateEnter ();
        }

		/// <summary>
		/// Reads the NSTextMovement entry from the notification's user info. When that value equals
		/// 16, ReturnKeyPressed is raised, which starts a connect. A failed cast or lookup is
		/// passed to the exception manager.
		/// </summary>
		void HandleTextDidEndEditing (object sender, EventArgs e)
		{
			try {
				var notification = (NSNotification)sender;
				var userInfo = notification.UserInfo;
				var textMovement = (NSNumber)userInfo.ValueForKey((NSString)"NSTextMovement");
				int textMovementKey = (int)textMovement;

				if (textMovementKey == 16) {
					ReturnKeyPressed ();
				}
			} catch (Exception ex) {
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}

        void EnvironmentDiagnosticsServiceSubscribe(IEnvironmentDiagnosticsService environmentDiagnosticsService)
        {
            environmentDiagnosticsService.DiagnosticsStarted += EnvironmentDiagnosticsService_DiagnosticsStarted;
            environmentDiagnosticsService.DiagnosticsCompleted += EnvironmentDiagnosticsService_DiagnosticsCompleted;
        }

        /// <summary>
        /// Connect is disabled while diagnostics run, but only in the disconnected state. In other
        /// states the button is left to the state handlers.
        /// </summary>
        void EnvironmentDiagnosticsService_DiagnosticsStarted(object sender, EventArgs e)
        {
            try
            {
                if (_isDisconnectedState) 
                    buttonConnect.Enabled = false;
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// Re-enables Connect when diagnostics finish, again only while the disconnected flag is
        /// set.
        /// </summary>
        void EnvironmentDiagnosticsService_DiagnosticsCompleted(object sender, EventDiagnosticsCompletedArgs e)
        {
            try
            {
                if (_isDisconnectedState) 
                    buttonConnect.Enabled = true;
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// Shows the scheduled-IP notice when cycling is on; otherwise it clears and hides the
        /// notice. The handler acts in any state, so it can show the label even after the waiting
        /// state has hidden it.
        /// </summary>
        void HandleIpCycleStatusChanged(object sender, EventArgs e)
        {
            if (_settingsProvider.IsIpCycleEnabled)
            {
                labelAdditionalNotification.StringValue = ProVpn.UI.Properties.Resources.AdditionalNotification_ScheduledIpAddressEnabled;
                labelAdditionalNotification.Hidden = false;
            }
            else
            { 
                labelAdditionalNotification.StringValue = string.Empty;
                labelAdditionalNotification.Hidden = true;
            }
        }

        /// <summary>
        /// Copies the manager's current user name into the field whenever the manager reports a
        /// change.
        /// </summary>
        void CredentialsManager_UsernameChanged(object sender, EventArgs e)
        {
            try
            {
                CredentialsManager credentialsManager = _vpnClientEngine.VpnClientManager.CredentialsManager;
                textFieldUserName.StringValue = credentialsManager.UserName;
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// Reloads the password field through PasswordGet each time the manager's encrypted
        /// password changes.
        /// </summary>
        void CredentialsManager_PasswordEncryptedChanged(object sender, EventArgs e)
        {
            try
            {
                CredentialsManager credentialsManager = _vpnClientEngine.VpnClientManager.CredentialsManager;
                textFieldPassword.StringValue = credentialsManager.PasswordGet();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

		/// <summary>
		/// Wires six transitions. Only the disconnected exit has a handler; every other transition
		/// here is an entry.
		/// </summary>
		void StateTransitionNotifierSubscribe(IStateTransitionNotifier stateTransitionNotifier)
		{
			stateTransitionNotifier.LoadingStateEntered += StateTransitionNotifier_LoadingStateEntered;
			stateTransitionNotifier.AuthenticationStateEntered += StateTransitionNotifier_AuthenticationStateEntered;
			stateTransitionNotifier.ConnectingStateEntered += StateTransitionNotifier_ConnectingStateEntered;
			stateTransitionNotifier.DisconnectedStateEntered += StateTransitionNotifier_DisconnectedStateEntered;
			stateTransitionNotifier.DisconnectedStateExited += StateTransitionNotifier_DisconnectedStateExited;
			stateTransitionNotifier.DisconnectedWaitingStateEntered += StateTransitionNotifier_DisconnectedWaitingStateEntered;
		}

		/// <summary>
		/// Runs on the dispatcher. EnableControls(true) first hides the spinner and enables every
		/// input. The credential, protocol and server controls are then disabled again, which
		/// leaves Full View enabled, Connect hidden and Cancel shown.
		/// </summary>
		void StateTransitionNotifier_DisconnectedWaitingStateEntered(object sender, EventArgs e)
		{
			try
			{
				ServiceLocator.Dispatcher.Invoke(delegate ()
				{
					EnableControls(true);
					ImageConnectionStatus.Hidden = false;
					LabelConnectionStatus.StringValue = Nornevik.IXRIRA.ProVpn.UI.Properties.Resources.StatusNotification_Disconnected;
					textFieldUserName.Enabled = false;
					textFieldPassword.Enabled = false;
					checkBoxRemember.Enabled = false;
					popupButtonProtocol.Enabled = false;
					popupButtonVPNServer.Enabled = false;
					buttonConnect.Hidden = true;
					buttonCancel.Hidden = false;
					labelAdditionalNotification.Hidden = true;
				});
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Puts the manager's reconnect message into the status label on the dispatcher. The next
		/// state handler overwrites it.
		/// </summary>
		void HandleWaitingForReconnectNotification(object sender, WaitingForReconnectNotificationEventArgs e)
		{
			try
			{
				ServiceLocator.Dispatcher.Invoke(delegate ()
				{
					LabelConnectionStatus.StringValue = e.Message;
				});
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Sets the flag first, then restores the editable login look. All inputs and Remember are
		/// enabled, Connect is shown in place of Cancel, and the IP notice is visible only when
		/// cycling is on.
		/// </summary>
		void StateTransitionNotifier_DisconnectedStateEntered(object sender, EventArgs e)
		{
			try
			{
				_isDisconnectedState = true;
				EnableControls (true);
				ImageConnectionStatus.Hidden = false;
				LabelConnectionStatus.StringValue = Nornevik.IXRIRA.ProVpn.UI.Properties.Resources.StatusNotification_Disconnected;
				checkBoxRemember.Enabled = true;
				buttonCancel.Hidden = true;
				buttonConnect.Hidden = false;
				labelAdditionalNotification.Hidden = _settingsProvider.IsIpCycleEnabled ? false : true;
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Clears the flag so that diagnostics events stop toggling Connect once another state
		/// begins.
		/// </summary>
		void StateTransitionNotifier_DisconnectedStateExited(object sender, EventArgs e)
		{
			try
			{
				_isDisconnectedState = false;
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Applies the busy look shared with authentication, then swaps Connect for Cancel. Cancel
		/// is enabled explicitly because CancelCommandActivated disables it after each click.
		/// </summary>
		void StateTransitionNotifier_ConnectingStateEntered(object sender, EventArgs e)
		{
			try
			{
				ConnectingStateEnter (ProVpn.UI.Properties.Resources.StatusNotification_Connecting);
				buttonConnect.Hidden = true;
				buttonCancel.Hidden = false;
				buttonCancel.Enabled = true;
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Same busy look as connecting but with the authenticating text. The Connect and Cancel
		/// visibility is left as it was.
		/// </summary>
		void StateTransitionNotifier_AuthenticationStateEntered(object sender, EventArgs e)
		{
			try
			{
				ConnectingStateEnter (ProVpn.UI.Properties.Resources.StatusNotification_Authenticating);
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Routes the notifier's loading event to the same look that AwakeFromNib applies at
		/// startup.
		/// </summary>
		void StateTransitionNotifier_LoadingStateEntered(object sender, EventArgs e)
		{
			try
			{
				LoadingStateEnter ();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}
        /// <summary>
        /// Rebuilds the protocol list in the order of VpnClientNames. Existing items are removed
        /// first, so repeated calls do not duplicate entries.
        /// </summary>
        void ProtocolPopupPopulate()
        {
            popupButtonProtocol.RemoveAllItems();
            foreach (string protocol in _vpnClientEngine.VpnClientManager.VpnClientNames)
            {
                popupButtonProtocol.AddItem(protocol);
            }
        }

        /// <summary>
        /// Replaces the whole log text with the logger's current log, then scrolls to the end by
        /// revealing an empty range at the last position. For example, a 500-character log gives
        /// the range (500, 0).
        /// </summary>
        void ClientLogger_LogChanged(object sender, EventArgs e)
        {
            try
            {
                ServiceLocator.Dispatcher.Invoke(delegate()
                {
                    textViewLog.Value = ServiceLocator.ClientLogger.Log;
                    textViewLog.ScrollRangeToVisible(new NSRange(textViewLog.Value.Length, 0));
                });
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// List, top-list and view-mode changes rebuild the server popup, while provider and
        /// selection-mode changes only update which item is selected.
        /// </summary>
        void ServerManagerSubscribe(IServerService serverService)
        {
            serverService.ServerListChanged += ServerManager_ServerListChanged;
            serverService.ServerProviderSelectedChanged += ServerManager_ServerProviderSelectedChanged;
            serverService.ServerSelectionModeChanged += ServerManager_ServerSelectionModeChanged;
            serverService.ServerTopListChanged += ServerManager_ServerTopListChanged;
            serverService.ServerViewModeChanged += ServerManager_ServerViewModeChanged;
        }

        void ServerManager_ServerListChanged(object sender, EventArgs e)
        {
            try
            {
                ServerListRefresh();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void ServerManager_ServerProviderSelectedChanged(object sender, ServerProviderSelectedChangedEventArgs e)
        {
            try
            {
                ServerSelectedChanged();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void ServerManager_ServerSelectionModeChanged(object sender, EventArgs e)
        {
            try
            {
                ServerSelectedChanged();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void ServerManager_ServerTopListChanged(object sender, EventArgs e)
        {
            try
            {
                ServerListRefresh();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void ServerManager_ServerViewModeChanged(object sender, EventArgs e)
        {
            try
            {
                ServerListRefresh();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }
        
		#region IBActions
			
		/// <summary>
		/// Ignores an empty selection and a reselection of the current protocol. Choosing a title
		/// that contains PPTP while the proxy type is not None asks for confirmation. Yes applies
		/// the choice; No selects the OpenVPN item in the popup and leaves VpnClientSelected
		/// unchanged.
		/// </summary>
		[Action("popupButtonClickedProtocol:")]
		void popupButtonClickedProtocol(NSPopUpButton sender)
		{
			try
			{
				if (sender.SelectedItem == null) return;
				if (_vpnClientEngine.VpnClientManager.VpnClientSelected.Equals(sender.SelectedItem.Title)) return;
				
				if (sender.SelectedItem.Title.Contains("PPTP") && _vpnClientEngine.ProxyServerService.ProxyType != WebProxyType.None)
				{
					DialogResult dialogResult = ServiceLocator.MessageService.MessageShow(ProVpn.UI.Properties.Resources.PPTPProxySupport, ProVpn.UI.Properties.Resources.PPTPProxyWarning, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
					
					if (dialogResult == DialogResult.Yes)
						_vpnClientEngine.VpnClientManager.VpnClientSelected = sender.SelectedItem.Title;
					else
						popupButtonProtocol.SelectItem("OpenVPN");
				}
				else
				{
					_vpnClientEngine.VpnClientManager.VpnClientSelected = sender.SelectedItem.Title;
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

        /// <summary>
        /// Shows the spinner when disabling and hides it when enabling, then gives six input
        /// controls the same enabled state. Remember and Cancel are left to the callers. It always
        /// returns true.
        /// </summary>
        bool EnableControls(bool enable)
        {
            if (enable)
                ProgressIndicator.Hide(this);
            else
                ProgressIndicator.Show(this);

            textFieldPassword.Enabled = enable;
            textFieldUserName.Enabled = enable;
            buttonConnect.Enabled = enable;
            popupButtonVPNServer.Enabled = enable;
            buttonFullView.Enabled = enable;
            popupButtonProtocol.Enabled = enable;
            return true;
        }

        /// <summary>
        /// Delegates to the shared helper, which fills the popup from the server service.
        /// </summary>
        void ServerListRefresh()
        {
            ViewDashboardHelper.ServerListPopulate(popupButtonVPNServer, _vpnClientEngine.ServerService);
        }

        /// <summary>
        /// Delegates to the shared helper, which updates the popup's selection from the server
        /// service without rebuilding the list.
        /// </summary>
        void ServerSelectedChanged()
        {
            ViewDashboardHelper.ServerSelectedChanged(popupButtonVPNServer, _vpnClientEngine.ServerService);
        }

        /// <summary>
        /// Busy look shared by the connecting and authenticating states: the status image is
        /// hidden, the given text is shown, Remember and the inputs are disabled and the spinner is
        /// shown.
        /// </summary>
        void ConnectingStateEnter(string statusText)
        {
            ImageConnectionStatus.Hidden = true;
            LabelConnectionStatus.StringValue = statusText;
            checkBoxRemember.Enabled = false;
            EnableControls(false);
        }

		/// <summary>
		/// Like ConnectingStateEnter with the loading text, but it also hides Cancel, so neither
		/// Cancel nor a usable Connect is offered while loading.
		/// </summary>
		void LoadingStateEnter()
		{
			ImageConnectionStatus.Hidden = true;
			LabelConnectionStatus.StringValue = Nornevik.IXRIRA.ProVpn.UI.Properties.Resources.StatusNotification_Loading;
			checkBoxRemember.Enabled = false;
			buttonCancel.Hidden = true;
			EnableControls(false);
		}
        /// <summary>
        /// Hands the popup's selection to the server service through the helper. The outlet is read
        /// rather than the sender argument.
        /// </summary>
        [Action("popupButtonClickedVPNServer:")]
        void popupButtonClickedVPNServer(NSPopUpButton sender)
        {
            try {
                ViewDashboardHelper.ServerSelected(popupButtonVPNServer, _vpnClientEngine.ServerService);
            }
            catch (Exception ex) {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("buttonClickedFullView:")]
        void buttonClickedFullView(NSButton sender) 
        {
            try {
                // Asks the navigation service to show the country selection view, passing the
                // string CountryList along with the request.
                NavigationService.Instance.Navigate(Navigation.Views.CountrySelection, "CountryList");
            }
            catch (Exception ex) {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// Only asks the manager to connect. This method changes no controls itself; the view
        /// follows the state events the notifier raises.
        /// </summary>
        [Action("buttonClickedConnect:")]
        void buttonClickedConnect(NSButton sender) {
            try {
                _vpnClientEngine.VpnClientManager.Connect();
            }
            catch (Exception ex) {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        #region CredentialFunctions
        /// <summary>
        /// Each edit is checked with UserNameValidate. A valid value is stored in the manager; an
        /// invalid one makes the field revert to the manager's stored name.
        /// </summary>
        void UserName_Changed(object sender, EventArgs e) {
            try {
                bool nameValidate = CredentialsManager.UserNameValidate(textFieldUserName.StringValue, false);

                if (nameValidate) {
                    _vpnClientEngine.VpnClientManager.CredentialsManager.UserName = textFieldUserName.StringValue;
                } else {
                    textFieldUserName.StringValue = _vpnClientEngine.VpnClientManager.CredentialsManager.UserName;
                }
            }
            catch (Exception ex) {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// Same pattern as the user name: a valid password is stored through PasswordSet, and an
        /// invalid one reverts the field to PasswordGet.
        /// </summary>
        void Password_Changed(object sender, EventArgs e) {
            try {
                bool validatePassword = CredentialsManager.PasswordValidate(textFieldPassword.StringValue, false);

                if (validatePassword) {
                    _vpnClientEngine.VpnClientManager.CredentialsManager.PasswordSet(textFieldPassword.StringValue);
                } else {
                    textFieldPassword.StringValue = _vpnClientEngine.VpnClientManager.CredentialsManager.PasswordGet();
                }
            }
            catch (Exception ex) {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// Returns true and shows an error when the user name field is empty. In that case it also
        /// unchecks Remember and turns persistence off.
        /// </summary>
        bool UserNameAlertShow() {
            bool useralert = false;
            
            if (textFieldUserName.StringValue == String.Empty) {
                useralert = true;
                checkBoxRemember.State = NSCellStateValue.Off;
                _vpnClientEngine.VpnClientManager.CredentialsManager.PersistCredentials = false;
                ServiceLocator.MessageService.MessageShow(ProVpn.UI.Properties.Resources.EnterValidUsername, ProVpn.UI.Properties.Resources.UsernameIsBlank, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return useralert;
        }

        /// <summary>
        /// The password counterpart of UserNameAlertShow, with the same side effects on Remember
        /// and persistence when the field is empty.
        /// </summary>
        bool PasswordAlertShow() {
            bool passalert = false;
            
            if (textFieldPassword.StringValue == String.Empty) {
                passalert = true;
                checkBoxRemember.State = NSCellStateValue.Off;
                _vpnClientEngine.VpnClientManager.CredentialsManager.PersistCredentials = false;
                ServiceLocator.MessageService.MessageShow(ProVpn.UI.Properties.Resources.EnterValidPassword, ProVpn.UI.Properties.Resources.PasswordIsBlank, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return passalert;
        }
            
        /// <summary>
        /// Stores the checkbox state first, counting an undetermined state as false. When the box
        /// is checked, a blank user name or password makes the alert helpers turn persistence back
        /// off. PasswordAlertShow runs only if the name check passed, because &amp;&amp;
        /// short-circuits.
        /// </summary>
        [Action("checkBoxClickedRemember:")]
        void checkBoxClickedRemember(NSButton sender) {
            try {
                bool checkBoxChecked = checkBoxRemember.State.ToNullableOfBoolean() ?? false;
                _vpnClientEngine.VpnClientManager.CredentialsManager.PersistCredentials = checkBoxChecked;

                if (checkBoxChecked) {
                    if (!UserNameAlertShow() && !PasswordAlertShow()) {
                        _vpnClientEngine.VpnClientManager.CredentialsManager.PersistCredentials = checkBoxChecked;
                    }
                } else {
                    _vpnClientEngine.VpnClientManager.CredentialsManager.PersistCredentials = checkBoxChecked;
                }
            }
            catch (Exception ex) {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void SettingsProvider_IsLoginInfoSavedChanged(object sender, EventArgs e) {
            try {
                
            }
            catch (Exception ex) {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }
        #endregion

        /// <summary>
        /// Disables Cancel before asking the manager to disconnect, so that further clicks are not
        /// delivered. ConnectingStateEntered enables Cancel again.
        /// </summary>
        [Action("CancelCommandActivated:")]
        void CancelCommandActivated(NSObject sender) {
            try {
                buttonCancel.Enabled = false;
                _vpnClientEngine.VpnClientManager.Disconnect();
            }
            catch (Exception ex) {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

		/// <summary>
		/// Private event raised by the text-movement handler. Its single subscriber, attached in
		/// AwakeFromNib, calls buttonClickedConnect.
		/// </summary>
		event Action ReturnKeyPressed;
        #endregion
    }
}
