/*
 * Drives the dashboard panel shown while a VPN connection is up. The injection constructor
 * subscribes to engine events for the IP addresses, the connection duration, the server list and
 * the connected state. Each handler pushes the new data into the outlets wired from the nib and
 * hands any exception to the central exception manager rather than letting it escape. Entering the
 * connected state unlocks the controls and starts a loading placeholder for the new IP, which the
 * new-address event later fills in. Leaving it locks the controls and shows disconnecting
 * progress. Button and popup actions forward to the client manager, the server service or the
 * navigation service.
 */
using System;
using QUALAREN;
using QUALAREN.Services;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using Nornevik.IXRIRA.ProVpn.UI.Properties;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register ("ViewDashboardConnectedController")]
    public class ViewDashboardConnectedController : ViewController
    {
        /// <summary>
        /// Set only by the injection constructor. The handle and coder constructors leave it null
        /// and subscribe to no events.
        /// </summary>
        private readonly IVpnClientEngine _vpnClientEngine;

        #region Constructors

        // Called when created from unmanaged code
        public ViewDashboardConnectedController (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public ViewDashboardConnectedController (NSCoder coder) : base (coder)
        {
        }

        /// <summary>
        /// Used by the Unity container. It loads the ViewDashboardConnected nib from the main
        /// bundle and subscribes to events in the constructor. Outlets stay null until the nib is
        /// loaded, so an event arriving before then makes its handler throw, and the handler's
        /// catch passes the error to the exception manager.
        /// </summary>
        [Unity.InjectionConstructor]
        public ViewDashboardConnectedController(IVpnClientEngine vpnClientEngine) : base("ViewDashboardConnected", NSBundle.MainBundle)
        {
            #region Initialize

            if (vpnClientEngine == null)
                throw new ArgumentNullException("vpnClientEngine");
            _vpnClientEngine = vpnClientEngine;
            _vpnClientEngine.VpnClientManager.IpAddressOriginalChanged += VpnClientManager_IpAddressOriginalChanged;
            _vpnClientEngine.VpnClientManager.IpAddressNewChanged += VpnClientManager_IpAddressNewChanged;
            _vpnClientEngine.VpnClientManager.VPNConnectionDurationUpdated += VpnClientManager_VPNConnectionDurationUpdated;
            ServerManagerSubscribe(_vpnClientEngine.ServerService);
            StateTransitionNotifierSubscribe(_vpnClientEngine.StateTransitionNotifier);

            #endregion Initialize
        }

        #endregion

        /// <summary>
        /// Hides the base View with a typed cast, which throws InvalidCastException if the loaded
        /// view is not a ViewDashboardConnected.
        /// </summary>
        public new ViewDashboardConnected View
        {
            get { return (ViewDashboardConnected)base.View; }
        }

        #region Outlets

        /// <summary>
        /// Outlet properties are filled when the nib loads and are null before that.
        /// </summary>
        [Outlet]
        private NSButton buttonChangeIP { get; set; }

        [Outlet]
        private NSButton buttonDisconnect { get; set; }

        [Outlet]
        private NSButton buttonFullView2 { get; set; }

        [Outlet]
        private NSButton buttonScheduleIPChange { get; set; }

        [Outlet]
        private NSButton buttonVerifyIP { get; set; }

        [Outlet]
        private NSImageView ImageConnectionStatus { get; set; }

        [Outlet]
        private NSImageView imageViewNewISPLocationFlag { get; set; }

        [Outlet]
        private NSImageView imageViewOrigISPLocationFlag { get; set; }

        [Outlet]
        private NSTextField labelConnectionDuration { get; set; }

        [Outlet]
        private NSPopUpButton popupButtonVPNServer { get; set; }

        [Outlet]
        private NSProgressIndicator ProgressIndicator { get; set; }

        [Outlet]
        private NSProgressIndicator ProgressIndicatorNewIp { get; set; }

        [Outlet]
        private NSProgressIndicator ProgressIndicatorNewIsp { get; set; }

        [Outlet]
        private NSTextField StatusText { get; set; }

        [Outlet]
        private NSTextField textFieldNewIPAddress { get; set; }

        [Outlet]
        private NSTextField textFieldNewISPLocation { get; set; }

        [Outlet]
        private NSTextField textFieldOrigIPAddress { get; set; }

        [Outlet]
        private NSTextField textFieldOrigISPLocation { get; set; }

        /// <summary>
        /// Disposes the managed wrapper of each outlet and clears the property. A second call finds
        /// every property null and does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (ProgressIndicator != null)
            {
                ProgressIndicator.Dispose();
                ProgressIndicator = null;
            }
            if (buttonChangeIP != null)
            {
                buttonChangeIP.Dispose();
                buttonChangeIP = null;
            }
            if (buttonDisconnect != null)
            {
                buttonDisconnect.Dispose();
                buttonDisconnect = null;
            }
            if (buttonFullView2 != null)
            {
                buttonFullView2.Dispose();
                buttonFullView2 = null;
            }
            if (buttonScheduleIPChange != null)
            {
                buttonScheduleIPChange.Dispose();
                buttonScheduleIPChange = null;
            }
            if (buttonVerifyIP != null)
            {
                buttonVerifyIP.Dispose();
                buttonVerifyIP = null;
            }
            if (ImageConnectionStatus != null)
            {
                ImageConnectionStatus.Dispose();
                ImageConnectionStatus = null;
            }
            if (imageViewNewISPLocationFlag != null)
            {
                imageViewNewISPLocationFlag.Dispose();
                imageViewNewISPLocationFlag = null;
            }
            if (imageViewOrigISPLocationFlag != null)
            {
                imageViewOrigISPLocationFlag.Dispose();
                imageViewOrigISPLocationFlag = null;
            }
            if (labelConnectionDuration != null)
            {
                labelConnectionDuration.Dispose();
                labelConnectionDuration = null;
            }
            if (popupButtonVPNServer != null)
            {
                popupButtonVPNServer.Dispose();
                popupButtonVPNServer = null;
            }
            if (ProgressIndicatorNewIp != null)
            {
                ProgressIndicatorNewIp.Dispose();
                ProgressIndicatorNewIp = null;
            }
            if (ProgressIndicatorNewIsp != null)
            {
                ProgressIndicatorNewIsp.Dispose();
                ProgressIndicatorNewIsp = null;
            }
            if (StatusText != null)
            {
                StatusText.Dispose();
                StatusText = null;
            }
            if (textFieldNewIPAddress != null)
            {
                textFieldNewIPAddress.Dispose();
                textFieldNewIPAddress = null;
            }
            if (textFieldNewISPLocation != null)
            {
                textFieldNewISPLocation.Dispose();
                textFieldNewISPLocation = null;
            }
            if (textFieldOrigIPAddress != null)
            {
                textFieldOrigIPAddress.Dispose();
                textFieldOrigIPAddress = null;
            }
            if (textFieldOrigISPLocation != null)
            {
                textFieldOrigISPLocation.Dispose();
                textFieldOrigISPLocation = null;
            }
        }

        #endregion Outlets

        #region Events

        /// <summary>
        /// Runs once the outlets are connected, so it sets the starting look. All three spinners
        /// are hidden, both flags are drawn at their own size without scaling, and the status image
        /// shows the tick. The duration label stays blank until the first duration update arrives.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            ProgressIndicator.Hide(this);
            ProgressIndicatorNewIp.Hide(this);
            ProgressIndicatorNewIsp.Hide(this);
            imageViewOrigISPLocationFlag.ImageScaling = NSImageScale.None;
            imageViewNewISPLocationFlag.ImageScaling = NSImageScale.None;
            ImageConnectionStatus.Image = ResourceManager.ImageGet("tick-button.png", "Images");
            labelConnectionDuration.StringValue = string.Empty;
        }

        #region Event Handlers

        #region StateTransitionNotifier

        // Common
        private void StateTransitionNotifierSubscribe(IStateTransitionNotifier stateTransitionNotifier)
        {
            // Only entering and leaving the connected state matter to this panel.
            stateTransitionNotifier.ConnectedStateEntered += StateTransitionNotifier_ConnectedStateEntered;
            stateTransitionNotifier.ConnectedStateExited += StateTransitionNotifier_ConnectedStateExited;
        }

        #endregion StateTransitionNotifier

        #region ServerManager

        // Common
        private void ServerManagerSubscribe(IServerService serverService)
        {
            // List, top-list and view-mode changes rebuild the popup's items through
            // ServerListRefresh, while provider and selection-mode changes only re-sync its
            // selection through ServerSelectedChanged.
            serverService.ServerListChanged += ServerManager_ServerListChanged;
            serverService.ServerProviderSelectedChanged += ServerManager_ServerProviderSelectedChanged;
            serverService.ServerSelectionModeChanged += ServerManager_ServerSelectionModeChanged;
            serverService.ServerTopListChanged += ServerManager_ServerTopListChanged;
            serverService.ServerViewModeChanged += ServerManager_ServerViewModeChanged;
        }

        private void ServerManager_ServerListChanged(object sender, EventArgs e)
        {
            // Every event and action handler in this class has this shape: work inside try, errors
            // to ServiceLocator.ExceptionManager, so a failure in the UI does not propagate back
            // into the code raising the event.
            try
            {
                ServerListRefresh();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        private void ServerManager_ServerProviderSelectedChanged(object sender, ServerProviderSelectedChangedEventArgs e)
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

        private void ServerManager_ServerSelectionModeChanged(object sender, EventArgs e)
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

        private void ServerManager_ServerTopListChanged(object sender, EventArgs e)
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

        private void ServerManager_ServerViewModeChanged(object sender, EventArgs e)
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

        #endregion ServerManager

        // Helpers
        private void ServerListRefresh()
        {
            // Hands the popup and the server service to ViewDashboardHelper, which rebuilds the
            // items.
            ViewDashboardHelper.ServerListPopulate(popupButtonVPNServer, _vpnClientEngine.ServerService);
        }

        private void ServerSelectedChanged()
        {
            // Hands the same pair to ViewDashboardHelper.ServerSelectedChanged, which updates the
            // selection without rebuilding the list.
            ViewDashboardHelper.ServerSelectedChanged(popupButtonVPNServer, _vpnClientEngine.ServerService);
        }

        private void VpnClientManager_IpAddressOriginalChanged(object sender, EventArgs e)
        {
            try
            {
                // Both text fields and the flag come from the IpAddressOriginal record; the flag
                // is looked up by that record's own country code.
                var ipAddress = _vpnClientEngine.VpnClientManager.IpAddressOriginal;
                textFieldOrigIPAddress.StringValue = ipAddress.IpAddress;
                textFieldOrigISPLocation.StringValue = ipAddress.CountryName;
                imageViewOrigISPLocationFlag.Image = ResourceManager.FlagImageGet(ipAddress.CountryCode);

            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        private void VpnClientManager_IpAddressNewChanged(object sender, EventArgs e)
        {
            try
            {
                // Stops the spinners that AnimateLoadIp(true) started on entering the connected
                // state, then overwrites the Loading... placeholders.
                AnimateLoadIp(false);
                var ipAddress = _vpnClientEngine.VpnClientManager.IpAddressNew;
                textFieldNewIPAddress.StringValue = ipAddress.IpAddress;
                textFieldNewISPLocation.StringValue = ipAddress.CountryName;
                // Unlike the original-address handler, the flag comes from the connected server's
                // FlagIconCode, not from the address record's country code.
                imageViewNewISPLocationFlag.Image = ResourceManager.FlagImageGet(_vpnClientEngine.VpnClientManager.ServerManager.ConnectedServer.FlagIconCode);

            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        private void VpnClientManager_VPNConnectionDurationUpdated(object sender, VPNConnectionDurationUpdatedEventArgs args)
        {
            try
            {
                var duration = args.ConnectionDuration;
                // Unlike the other handlers, this one marshals the label update through the
                // dispatcher, so it does not assume it runs on the UI thread. The duration string
                // is copied to a local before the lambda captures it.
                ServiceLocator.Dispatcher.Invoke(() => labelConnectionDuration.StringValue = duration);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        #region StateTransitionNotifier

        /// <summary>
        /// Unlocks the controls, swaps the spinner for the tick and resets the new-address fields
        /// to loading; those spinners keep turning until IpAddressNewChanged arrives.
        /// </summary>
        private void StateTransitionNotifier_ConnectedStateEntered(object sender, EventArgs e)
        {
            try
            {
                ReadOnlySet(false);
                ProgressIndicator.Hide(this);
                ImageConnectionStatus.Hidden = false;
                StatusText.StringValue = Resources.StatusNotification_Connected;
                labelConnectionDuration.Hidden = false;
                AnimateLoadIp(true);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// Locks the controls and shows the spinner with the disconnecting text. The duration label
        /// is hidden and cleared so a stale value is not shown the next time the connected state is
        /// entered.
        /// </summary>
        private void StateTransitionNotifier_ConnectedStateExited(object sender, EventArgs e)
        {
            try
            {
                ReadOnlySet(true);
                ImageConnectionStatus.Hidden = true;
                ProgressIndicator.Show(this);
                StatusText.StringValue = Resources.StatusNotification_Disconnecting;
                labelConnectionDuration.Hidden = true;
                labelConnectionDuration.StringValue = string.Empty;
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        #endregion StateTransitionNotifier

        #endregion Event Handlers

        #endregion Events

        #region Helpers

        private void ReadOnlySet(bool isReadOnly)
        {
            // The parameter is inverted into an enabled flag: ReadOnlySet(true) sets Enabled to
            // false on the disconnect, change-IP and verify-IP buttons and on the server popup.
            // buttonScheduleIPChange and buttonFullView2 are not touched here.
            bool readOnly = !isReadOnly;
            buttonDisconnect.Enabled = readOnly;
            // Any open popup menu is dismissed before the popup is disabled, so a menu left open
            // does not remain on screen over a locked control.
            popupButtonVPNServer.Menu.CancelTracking();
            popupButtonVPNServer.Enabled = readOnly;
            buttonChangeIP.Enabled = readOnly;
            buttonVerifyIP.Enabled = readOnly;
        }

        /// <summary>
        /// start true shows the spinners and writes placeholders into the new-address fields; start
        /// false only hides the spinners, leaving the fields to the caller.
        /// </summary>
        private void AnimateLoadIp(bool start)
        {
            if (start)
            {
                ProgressIndicatorNewIp.Show(this);
                ProgressIndicatorNewIsp.Show(this);
                // While loading, the flag is requested for a null country code instead of keeping
                // the previous server's flag.
                imageViewNewISPLocationFlag.Image = ResourceManager.FlagImageGet(null);
                textFieldNewIPAddress.StringValue = "Loading...";
                textFieldNewISPLocation.StringValue = "Loading...";
            }
            else
            {
                ProgressIndicatorNewIp.Hide(this);
                ProgressIndicatorNewIsp.Hide(this);
            }
        }

        #endregion Helpers

        #region UI Action Handlers

        [Action("buttonClickedDisconnect:")]
        private void buttonClickedDisconnect(NSButton sender)
        {
            try
            {
                // Only asks the client manager to disconnect; this handler does not change any
                // outlet itself.
                _vpnClientEngine.VpnClientManager.Disconnect();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        #region PopupButton

        #region VPNServer

        [Action("popupButtonClickedVPNServer:")]
        private void popupButtonClickedVPNServer(NSPopUpButton sender)
        {
            try
            {
               // Hands the popup and the server service to ViewDashboardHelper.ServerSelected, the
               // action-side counterpart of the ServerSelectedChanged sync used by the event
               // handlers.
               ViewDashboardHelper.ServerSelected(popupButtonVPNServer, _vpnClientEngine.ServerService);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        #endregion VPNServer

        #endregion PopupButton

        #region Button

        [Action("buttonClickedFullView:")]
        private void buttonClickedFullView(NSButton sender)
        {
            try
            {
                // Opens the country selection view with the CountryList argument.
                NavigationService.Instance.Navigate(Views.CountrySelection, "CountryList");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("buttonClickedChangeIP:")]
        private void buttonClickedChangeIP(NSButton sender)
        {
            try
            {
                // The change-IP button triggers a reconnect through the client manager.
                _vpnClientEngine.VpnClientManager.Reconnect();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("buttonClickedScheduleIPChange:")]
        private void buttonClickedScheduleIPChange(NSButton sender)
        {
            try
            {
                // The schedule button opens the IP address view with the IPAddressSettings
                // argument.
                NavigationService.Instance.Navigate(Views.IpAddress, "IPAddressSettings");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("buttonClickedVerifyIP:")]
        private void buttonClickedVerifyIP(NSButton sender)
        {
            try
            {
                // The inner catch reports a failure to open the link in a modal critical alert
                // that shows the full exception text. The outer catch only sees exceptions thrown
                // while building or running that alert.
                try
                {
                    var url = "http://ipcheck.example";
                    ServiceLocator.EnvironmentManager.OpenLink(url);
                }
                catch (Exception ex)
                {
                    var alertSheet = new NSAlert
                    {
                        MessageText = "Error While Checking IP",
                        InformativeText = ex.ToString(),
                        AlertStyle = NSAlertStyle.Critical
                    };
                    alertSheet.RunModal();
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        #endregion Button

        #endregion UI Action Handlers
    }
}
