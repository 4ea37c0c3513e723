/*
 * Acts as the macOS application delegate for the VPN client: it builds the VpnClientManager in its
 * constructor, hands it the main window at launch, and mirrors the manager's connection states
 * into the menu-bar status item and its menus. State-transition handlers set three enable flags
 * and the icon state. ValidateMenuItem reads those flags back whenever Cocoa revalidates, which
 * menuStatus.Update() forces. A timer flips the icon while connecting or disconnecting. Quitting
 * takes two steps: termination is deferred until the manager raises Terminated.
 */
namespace Nornevik.IXRIRA.ProVpn.UI
{
    using System;
    using System.Drawing;
    using System.Timers;
    using MonoMac.AppKit;
    using MonoMac.Foundation;
    using Nornevik.IXRIRA.ProVpn.Engine;
    using Nornevik.IXRIRA.ProVpn.UI.Properties;
    using QUALAREN;

    [Register("AppDelegate")]
    public partial class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// Picks which of the two status-bar images is shown; HandleTimerBlinkElapsed toggles
        /// between the two values, and IconChange maps each value to an image name and throws for
        /// any other value.
        /// </summary>
        private enum IconState
        {
            Grayed = 1,
            Normal = 2,
        }

        // field declarations

        private readonly VpnClientManager _vpnClientManager;

        /// <summary>
        /// Created in FinishedLaunching, so it is null until launch completes; MainWindowShow
        /// depends on it.
        /// </summary>
        MainWindowController _mainWindowController;

        /// <summary>
        /// Null whenever the menu-bar extra is hidden. Every method that touches it checks for
        /// null, so icon and tooltip updates made while it is hidden are dropped, and IconChange is
        /// rerun when it is recreated.
        /// </summary>
        NSStatusItem _statusItem;

        /// <summary>
        /// Enable flags for the three connection commands, set by the state-transition handlers and
        /// read by ValidateMenuItem; all start false, so those commands are disabled until the
        /// first state event.
        /// </summary>
        bool _menuItemConnectEnabled;
        bool _menuItemDisconnectEnabled;
        bool _menuItemChangeIPEnabled;
        /// <summary>
        /// Cleared while a CocoaHelper dialog is open, which disables every command checked in
        /// ValidateMenuItem except the help links.
        /// </summary>
        bool _systemTrayMenuActive = true;

        /// <summary>
        /// Starts Grayed, so a status item created before any connection event shows the
        /// disconnected image.
        /// </summary>
        IconState _iconState = IconState.Grayed;
        DispatcherTimer _blinkTimer;

        public AppDelegate()
        {
            // The timer is created here but only started by IconBlinkStart.
            _blinkTimer = BlinkTimerCreate();
            _vpnClientManager = VpnClientManagerCreate();

            ServiceLocator.MessageService.NotificationRemoveAll();
        }

        [Export("validateMenuItem:")]
        public Boolean ValidateMenuItem(NSMenuItem menuItem)
        {
            // Cocoa calls this for each item whose action targets this delegate, and returning
            // false greys the item out. Each connection command appears twice, in the main menu
            // and the status menu, and both copies share one flag.
            if (menuItem == ShowUI)
            {
                return _systemTrayMenuActive;
            }
            else if (menuItem == menuItemConnectStatus || menuItem == menuItemConnect)
            {
                return _menuItemConnectEnabled && _systemTrayMenuActive;
            }
            else if (menuItem == menuItemDisconnectStatus || menuItem == menuItemDisconnect)
            {
                return _menuItemDisconnectEnabled && _systemTrayMenuActive;
            }
            else if (menuItem == menuItemChangeIPStatus || menuItem == menuItemChangeIP)
            {
                return _menuItemChangeIPEnabled && _systemTrayMenuActive;
            }

            else if (menuItem == MenuItemQuit)
            {
                return _systemTrayMenuActive;
            }
            else if (menuItem == MenuItemHelp || menuItem == MenuItemKnowledgeBase || menuItem == MenuItemEmailSupport || menuItem == MenuItemLiveChat || menuItem == MenuItemForums)
            {
                // Help links stay available even while a dialog has the other commands disabled.
                return true;
            }

            // Any other item keeps the enabled state it already has.
            return menuItem.Enabled;
        }

        public override MonoMac.AppKit.NSApplicationTerminateReply ApplicationShouldTerminate(MonoMac.AppKit.NSApplication sender)
        {
            // Later tells Cocoa to wait; VpnClientManager_Terminated completes the quit by
            // replying true once the manager has shut down.
            _vpnClientManager.Terminate();

            return MonoMac.AppKit.NSApplicationTerminateReply.Later;
        }

        public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {
            try
            {
                MainWindowShow();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }

            // Returning false tells Cocoa the reopen has been handled here, so it does no default
            // window handling.
            return false;
        }

        public override void WillTerminate(NSNotification notification)
        {
            ServiceLocator.MessageService.NotificationRemoveAll();
            if (_vpnClientManager != null)
                _vpnClientManager.Dispose();
        }

        public override void FinishedLaunching(NSObject notification)
        {
            // Each of these titles is used as a format string, with the product name filling
            // placeholder {0}.
            ShowUI.Title = string.Format(ShowUI.Title, ServiceLocator.ApplicationInfo.ProductName);
            MenuItemHelp.Title = string.Format(MenuItemHelp.Title, ServiceLocator.ApplicationInfo.ProductName);
            MenuItemAbout.Title = string.Format(MenuItemAbout.Title, ServiceLocator.ApplicationInfo.ProductName);
            MenuItemHide.Title = string.Format(MenuItemHide.Title, ServiceLocator.ApplicationInfo.ProductName);
            MenuItemQuit.Title = string.Format(MenuItemQuit.Title, ServiceLocator.ApplicationInfo.ProductName);

            menuItemConnectStatus.Image = ResourceManager.ImageGet("button_icon_key");
            menuItemDisconnectStatus.Image = ResourceManager.ImageGet("button_icon_disconnect");
            menuItemChangeIPStatus.Image = ResourceManager.ImageGet("button_icon_change");

            var settingsProvider = ServiceLocator.SettingsProvider;

            // The window controller must exist before VpnClientGuiSet hands it to the manager; the
            // state subscription at the end comes after both the window and the status item exist.
            _mainWindowController = new MainWindowController(_vpnClientManager, settingsProvider);

            _vpnClientManager.VpnClientGuiSet(_mainWindowController);

            // go to main window
            _mainWindowController.Window.MakeKeyWindow();
            // The window is made key either way, but it is only brought to the front when the
            // setting does not ask for a minimized start.
            if (!settingsProvider.IsMinimizedAfterLaunch)
                _mainWindowController.Window.OrderFront(this);

            EnvironmentSettings.Instance.MenuBarExtraShowChanged += EnvironmentSettings_MenuBarExtraShowChanged;
            // Called once directly so the current setting applies at launch; later changes arrive
            // through the event.
            MenuBarExtraUpdate();

            // These two events toggle _systemTrayMenuActive.
            CocoaHelper.DialogOpening += CocoaHelper_DialogOpening;
            CocoaHelper.DialogClosed += CocoaHelper_DialogClosed;

            StateTransitionNotifierSubscribe(_vpnClientManager.StateTransitionNotifier);
        }

        [Action("ShowUIAction:")]
        void ShowUIAction(NSMenuItem sender)
        {
            try
            {
                MainWindowShow();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("MenuChangeIP:")]
        void MenuChangeIP(NSMenuItem sender)
        {
            try
            {
                _vpnClientManager.Reconnect();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("MenuConnect:")]
        void MenuConnect(NSMenuItem sender)
        {

            try
            {
                _vpnClientManager.Connect();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("MenuDisconnect:")]
        void MenuDisconnect(NSMenuItem sender)
        {

            try
            {
                _vpnClientManager.Disconnect();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("MenuItemHelp_Activated:")]
        void MenuItemHelp_Activated(NSMenuItem sender)
        {
            try
            {
                ServiceLocator.EnvironmentManager.OpenLink("http://www.vpn-vendor.example/vpn/go/about");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("MenuItemKnowledgeBase_Activated:")]
        void MenuItemKnowledgeBase_Activated(NSMenuItem sender)
        {
            try
            {
                ServiceLocator.EnvironmentManager.OpenLink("http://www.vpn-vendor.example/vpn/go/kb/");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("MenuItemEmailSupport_Activated:")]
        void MenuItemEmailSupport_Activated(NSMenuItem sender)
        {
            try
            {
                ServiceLocator.EnvironmentManager.OpenLink("http://support.vpn-vendor.example/vpncontrol/support.html");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("MenuItemLiveChat_Activated:")]
        void MenuItemLiveChat_Activated(NSMenuItem sender)
        {
            try
            {
                ServiceLocator.EnvironmentManager.OpenLink("http://support.vpn-vendor.example/vpncontrol/support.html");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("MenuItemForums_Activated:")]
        void MenuItemForums_Activated(NSMenuItem sender)
        {
            try
            {
                ServiceLocator.EnvironmentManager.OpenLink("http://forum.vpn-vendor.example");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void MainWindowShow()
        {
            CocoaHelper.Show(_mainWindowController.Window);
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
        }

        void EnvironmentSettings_MenuBarExtraShowChanged(object sender, EventArgs e)
        {
            try
            {
                MenuBarExtraUpdate();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void MenuBarExtraUpdate()
        {
            if (EnvironmentSettings.Instance.MenuBarExtraShow)
            {
                MenuBarExtraAdd();
            }
            else
            {
                MenuBarExtraRemove();
            }
        }

        void MenuBarExtraAdd()
        {
            if (_statusItem == null)
            {
                // -1 requests a variable-length status item that fits its image. The item is built
                // only once; calls made while it exists do nothing.
                _statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(-1f);
                _statusItem.HighlightMode = true;
                _statusItem.Menu = menuStatus;

                // A newly created item has no image, so the current icon state is applied at once.
                IconChange();
            }
        }

        void MenuBarExtraRemove()
        {
            if (_statusItem != null)
            {
                NSStatusBar.SystemStatusBar.RemoveStatusItem(_statusItem);
                // Cleared so that MenuBarExtraAdd creates a fresh item next time and the other
                // methods skip the removed one.
                _statusItem = null;
            }
        }

        /// <summary>
        /// Each entered handler sets the menu flags, icon and tooltip for its state; the exited
        /// handlers only disable the one command tied to the state that was left.
        /// </summary>
        void StateTransitionNotifierSubscribe(IStateTransitionNotifier stateTransitionNotifier)
        {
            stateTransitionNotifier.ConnectingStateEntered += StateTransitionNotifier_ConnectingStateEntered;
            stateTransitionNotifier.ConnectedStateEntered += StateTransitionNotifier_ConnectedStateEntered;
            stateTransitionNotifier.ConnectedStateExited += StateTransitionNotifier_ConnectedStateExited;

            stateTransitionNotifier.DisconnectingStateEntered += StateTransitionNotifier_DisconnectingStateEntered;
            stateTransitionNotifier.DisconnectedStateEntered += StateTransitionNotifier_DisconnectedStateEntered;
            stateTransitionNotifier.DisconnectedStateExited += StateTransitionNotifier_DisconnectedStateExited;
        }

        DispatcherTimer BlinkTimerCreate()
        {
            var timer = new DispatcherTimer();
            timer.Interval = Constants.NotificationIconBlinkInterval;
            timer.Elapsed += HandleTimerBlinkElapsed;

            return timer;
        }

        void HandleTimerBlinkElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Each tick flips the image, for example Normal, then Grayed, then Normal, which
                // produces the blink.
                _iconState = (_iconState == IconState.Grayed) ? IconState.Normal : IconState.Grayed;

                IconChange();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void IconBlinkStart(IconState firstBlinkState)
        {
            // The first image is shown at once instead of after the first interval, so connecting
            // shows the connected image immediately and disconnecting shows the grayed one.
            _iconState = firstBlinkState;

            IconChange();

            _blinkTimer.Start();
        }

        void IconBlinkStop()
        {
            _blinkTimer.Stop();
        }

        void MenuChangeIpEnable(bool enable)
        {
            _menuItemChangeIPEnabled = enable;
            // Update makes the status menu revalidate its items, which reruns ValidateMenuItem
            // with the new flag.
            menuStatus.Update();
        }

        void MenuConnectEnable(bool enable)
        {
            _menuItemConnectEnabled = enable;
            menuStatus.Update();
        }

        void MenuDisconnectEnable(bool enable)
        {
            _menuItemDisconnectEnabled = enable;
            menuStatus.Update();
        }

        VpnClientManager VpnClientManagerCreate()
        {
            var cmdLineArgs = new CmdLineArgs();
            cmdLineArgs.BetaMode = false;
            cmdLineArgs.Minimized = false;
            cmdLineArgs.NotifyIfRunning = false;


            // The manager starts with a null first argument, and FinishedLaunching later supplies
            // the window through VpnClientGuiSet. The command-line options are fixed here instead
            // of being read from args.
            var vpnClientManager = new VpnClientManager(null, ServiceLocator.SettingsProvider, 2 * 60 * 60 * 1000, (15), cmdLineArgs,
                                                        new VpnClientDiscoverer(),
                                                        new Nornevik.OSX.IXRIRA.ProVpn.Engine.ApplicationHelper(),
                                                        new Nornevik.OSX.Util.Network.Ping(),
                                                        new Nornevik.OSX.IXRIRA.ProVpn.Engine.SibManagerCore(NSBundle.MainBundle),
                                                        new Nornevik.OSX.IXRIRA.ProVpn.Engine.SibPersistenceHelper(ServiceLocator.SettingsProvider)
                                                        );
            // IpAddressNewChanged drives the connection notification, and Terminated completes the
            // deferred quit.
            vpnClientManager.IpAddressNewChanged += VpnClientManager_IpAddressNewChanged;
            vpnClientManager.Terminated += VpnClientManager_Terminated;

            return vpnClientManager;
        }

        void VpnClientManager_Terminated(object sender, EventArgs e)
        {
            try
            {
                // Answers the Later reply from ApplicationShouldTerminate; true lets the
                // application exit.
                NSApplication.SharedApplication.ReplyToApplicationShouldTerminate(true);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void StateTransitionNotifier_ConnectingStateEntered(object sender, EventArgs e)
        {
            try
            {
                // Disconnect is enabled during connecting so an attempt can be stopped; Connect
                // was already disabled by DisconnectedStateExited.
                MenuDisconnectEnable(true);

                IconBlinkStart(IconState.Normal);

                MenuBarExtraToolTipSet("Connecting ...");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void StateTransitionNotifier_ConnectedStateEntered(object sender, EventArgs e)
        {
            try
            {
                MenuDisconnectEnable(true);
                MenuChangeIpEnable(true);

                // The timer is stopped before the fixed image is set, so no later tick flips it
                // away from Normal.
                IconBlinkStop();
                _iconState = IconState.Normal;
                IconChange();

                MenuBarExtraToolTipSet("Connected");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void StateTransitionNotifier_ConnectedStateExited(object sender, EventArgs e)
        {
            try
            {
                MenuChangeIpEnable(false);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void StateTransitionNotifier_DisconnectingStateEntered(object sender, EventArgs e)
        {
            try
            {
                // Disconnect is disabled at once so it cannot be issued twice; Connect stays
                // disabled until DisconnectedStateEntered.
                MenuDisconnectEnable(false);

                IconBlinkStart(IconState.Grayed);

                MenuBarExtraToolTipSet("Disconnecting...");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void StateTransitionNotifier_DisconnectedStateEntered(object sender, EventArgs e)
        {
            try
            {
                MenuConnectEnable(true);
                MenuDisconnectEnable(false);

                IconBlinkStop();
                _iconState = IconState.Grayed;
                IconChange();

                MenuBarExtraToolTipSet("Disconnected");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void StateTransitionNotifier_DisconnectedStateExited(object sender, EventArgs e)
        {
            try
            {
                MenuConnectEnable(false);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void VpnClientManager_IpAddressNewChanged(object sender, EventArgs e)
        {
            var ipAddressInfo = _vpnClientManager.IpAddressNew;
            // Resources.VpnConnectionDetails is formatted with the IP address as {0} and the
            // country name as {1}.
            ServiceLocator.MessageService.NotificationShow(Resources.VpnConnected, string.Format(Resources.VpnConnectionDetails, ipAddressInfo.IpAddress, ipAddressInfo.CountryName));
        }

        void MenuBarExtraToolTipSet(string text)
        {
            if (_statusItem != null)
            {
                _statusItem.ToolTip = text;
            }
        }

        void IconChange()
        {
            string iconName;

            switch (_iconState)
            {
                case IconState.Normal:
                    iconName = "connected";
                    break;
                case IconState.Grayed:
                    iconName = "disconnected";
                    break;
                // Reached only by an IconState value outside the two named members, for example
                // one cast from an integer.
                default:
                    throw new NotImplementedException();
            }

            IconChange(iconName);
        }

        void IconChange(string iconName)
        {
            if (iconName == null)
                throw new ArgumentNullException("icon");

            if (_statusItem != null)
            {
                _statusItem.Image = ResourceManager.ImageGet(iconName);
            }
        }

        void CocoaHelper_DialogOpening(object sender, EventArgs e)
        {
            try
            {
                // Only the flag changes; menus pick it up the next time Cocoa validates them.
                _systemTrayMenuActive = false;
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void CocoaHelper_DialogClosed(object sender, EventArgs e)
        {
            try
            {
                _systemTrayMenuActive = true;
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }
    }
}
