namespace Nornevik.IXRIRA.ProVpn.UI
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Threading;
	using System.Timers;

	using Nornevik.Util;
	using ELDERIA;

	using GARVELIN;

	using Unity;
	using Unity.Lifetime;

	using MonoMac.AppKit;
	using MonoMac.CoreGraphics;
	using MonoMac.Foundation;
	using MonoMac.ObjCRuntime;

	using Colors = global::Nornevik.IXRIRA.ProVpn.UI.Theme.FontColor;
	using Gui = global::Nornevik.IXRIRA.ProVpn.UI.Properties;
	using Vpn = QUALAREN;

	/// <summary>
	/// Main window controller class for the application.
	/// </summary>
	[Register("MainWindowController")]
	public class MainWindowController : NSWindowController,
		global::GARVELIN.IVPNClientGUI,
		Navigation.INavigator
	{
		/// <summary>
		/// The main tabs.
		/// </summary>
		private enum MainTabs
		{
			/// <summary>
			/// The dashboard tab.
			/// </summary>
			Dashboard,

			/// <summary>
			/// The country selection tab.
			/// </summary>
			CountrySelection,

			/// <summary>
			/// The IP address settings tab.
			/// </summary>
			IPAddressSettings,

			/// <summary>
			/// The SIB tab.
			/// </summary>
			SIB,

			/// <summary>
			/// The speed guide tab.
			/// </summary>
			SpeedGuide,

			/// <summary>
			/// The proxy settings tab.
			/// </summary>
			ProxySettings,

			/// <summary>
			/// The billing and packages tab.
			/// </summary>
			BillingAndPackages
		}

		/// <summary>
		/// The connection states.
		/// </summary>
		public enum ConnectionStates
		{
			/// <summary>
			/// Connecting state.
			/// </summary>
			Connecting,

			/// <summary>
			/// Connected stated.
			/// </summary>
			Connected,

			/// <summary>
			/// Disconnecting state.
			/// </summary>
			Disconnecting,

			/// <summary>
			/// Disconnected state.
			/// </summary>
			Disconnected
		}

		/// <summary>
		/// Unity container.
		/// </summary>
		private readonly IUnityContainer _unityContainer;

		/// <summary>
		/// The VPN client manager.
		/// </summary>
		private readonly Vpn.IVpnClientManager _vpnClientManager;

		/// <summary>
		/// The settings provider.
		/// </summary>
		private readonly Vpn.ISettingsProvider _settingsProvider;

		/// <summary>
		/// The VPN client engine.
		/// </summary>
		private readonly Vpn.IVpnClientEngine _vpnClientEngine;

		/// <summary>
		/// The login window controller.
		/// </summary>
		LoginWindowController _loginWindowController;

		/// <summary>
		/// A flag that notifies whether the load config file was completed.
		/// </summary>
		bool m_bLoadedConfig;

		/// <summary>
		/// A flag that notifies whether the load servers file was completed.
		/// </summary>
		bool m_bLoadedServers;

		/// <summary>
		/// The currently active view container.
		/// </summary>
		Navigation.IViewContainer _activeViewContainer;

		/// <summary>
		/// The least loaded server.
		/// </summary>
		Vpn.Server leastLoadedServer;

		/// <summary>
		/// The connection state.
		/// </summary>
		MainWindowController.ConnectionStates _connectionState = ConnectionStates.Disconnected;

		/// <summary>
		/// The IP cycle timer.
		/// </summary>
		System.Timers.Timer timerCycleIPs = new System.Timers.Timer();

		/// <summary>
		/// The timer to refresh the server's list.
		/// </summary>
		System.Timers.Timer timerRefreshServers = new System.Timers.Timer(60 * 60 * 1000);

		/// <summary>
		/// Construcs the mai window controller from the specified pointer to native object.
		/// </summary>
		/// <param name="handle">
		/// The pointer to native object.
		/// </param>
		/// <remarks>
		/// This constructor is required by MonoMac.
		/// </remarks>
		public MainWindowController(IntPtr handle) : base(handle)
		{
		}

		/// <summary>
		/// Constructs the main window controller from the specified NSCoder.
		/// </summary>
		/// <param name="coder">
		/// The coder instance.
		/// </param>
		/// <remarks>
		/// This constructor is required by MonoMac.
		/// </remarks>
		[Export("initWithCoder:")]
		public MainWindowController(NSCoder coder) : base(coder)
		{
		}


		/// <summary>
		/// Constructs the main window controller.
		/// </summary>
		/// <param name="vpnClientEngine">
		/// The VPN client engine.
		/// </param>
		/// <param name="settingsProvider">
		/// The settings provider.
		/// </param>
		public MainWindowController(Vpn.IVpnClientEngine vpnClientEngine, Vpn.ISettingsProvider settingsProvider)
		    : base("MainWindow")
		{
			// Both dependencies are checked before use, because the engine's manager and services
			// are read straight after.
			Validator.AssertNotNull(vpnClientEngine, "vpnClientEngine");
			Validator.AssertNotNull(settingsProvider, "settingsProvider");

			_vpnClientEngine = vpnClientEngine;
			_vpnClientManager = vpnClientEngine.VpnClientManager;
			_settingsProvider = settingsProvider;

			//register this as navigation service
			Navigation.NavigationService.NavigationServiceSet(this);

			//initialize unity container
			_unityContainer = new UnityContainer();

			//register types
			TypeRegister(_unityContainer);

			//register views
			ViewRegister(_unityContainer);

			// The proxy service is handed to the diagnostics manager before its report is written
			// to both the client log and the debug log.
			Vpn.IProxyServerService proxyServerService = _vpnClientEngine.ProxyServerService;
			Vpn.Diagnostics.EnvironmentDiagnosticsManager.Instance.ProxyServerService = proxyServerService;
			string proxySettingsReport = proxyServerService.GetProxySettingsReport();
			Vpn.ServiceLocator.ClientLogger.WriteLine(proxySettingsReport);
			Logger.WriteLine(DebugSink.Info, proxySettingsReport);

			// Subscriptions are made last, once the container and views are ready for the handlers
			// to use.
			_vpnClientEngine.ProfileService.ProfileInfoChanged += ProfileService_ProfileInfoChanged;

			//subscribe to authentication info requested
			Vpn.CredentialsManager credentialsManager = _vpnClientEngine.VpnClientManager.CredentialsManager;
			credentialsManager.AuthenticationInfoRequested += CredentialsManager_AuthenticationInfoRequested;

			//subscribe to state transition
			StateTransitionNotifierSubscribe(_vpnClientManager.StateTransitionNotifier);

			//subscribe to IP cycle timer
			timerCycleIPs.Elapsed += HandleTimerCycleIPsElapsed;
		}

		#region Outlets

		[Outlet]
		NSView customViewMainArea { get; set; }

		[Outlet]
		NSBox HeaderLine { get; set; }

		[Outlet]
		NSView HeaderPlaceholder { get; set; }

		[Outlet]
		NSButton imageViewBanner { get; set; }

		[Outlet]
		NSButton imageViewSideBarBilling { get; set; }

		[Outlet]
		NSButton imageViewSideBarCountrySelection { get; set; }

		[Outlet]
		NSButton imageViewSideBarDashboard { get; set; }

		[Outlet]
		NSButton imageViewSideBarIPAddress { get; set; }

		[Outlet]
		NSButton imageViewSideBarProxySettings { get; set; }

		[Outlet]
		NSButton imageViewSideBarSIB { get; set; }

		[Outlet]
		NSButton imageViewSideBarSpeedGuide { get; set; }

		[Outlet]
		NSButton MenuTitleBillingAndPackages { get; set; }

		[Outlet]
		NSButton MenuTitleCountrySelection { get; set; }

		[Outlet]
		NSButton MenuTitleDashboard { get; set; }

		[Outlet]
		NSButton MenuTitleIpAddressSettings { get; set; }

		[Outlet]
		NSButton MenuTitleProxySettings { get; set; }

		[Outlet]
		NSButton MenuTitleSIB { get; set; }

		[Outlet]
		NSButton MenuTitleSpeedGuide { get; set; }

		[Outlet]
		NSBox SideMenuLine { get; set; }

		[Outlet]
		NSTextField VersionLabel { get; set; }

		/// <summary>
		/// Releases the designed outlets.
		/// </summary>
		/// <remarks>
		/// This method is required by MonoMac.
		/// </remarks>
		void ReleaseDesignerOutlets()
		{
			if (customViewMainArea != null)
			{
				customViewMainArea.Dispose();
				customViewMainArea = null;
			}

			if (HeaderLine != null)
			{
				HeaderLine.Dispose();
				HeaderLine = null;
			}

			if (HeaderPlaceholder != null)
			{
				HeaderPlaceholder.Dispose();
				HeaderPlaceholder = null;
			}

			if (imageViewBanner != null)
			{
				imageViewBanner.Dispose();
				imageViewBanner = null;
			}

			if (imageViewSideBarBilling != null)
			{
				imageViewSideBarBilling.Dispose();
				imageViewSideBarBilling = null;
			}

			if (imageViewSideBarCountrySelection != null)
			{
				imageViewSideBarCountrySelection.Dispose();
				imageViewSideBarCountrySelection = null;
			}

			if (imageViewSideBarDashboard != null)
			{
				imageViewSideBarDashboard.Dispose();
				imageViewSideBarDashboard = null;
			}

			if (imageViewSideBarSIB != null)
			{
				imageViewSideBarSIB.Dispose();
				imageViewSideBarSIB = null;
			}

			if (imageViewSideBarIPAddress != null)
			{
				imageViewSideBarIPAddress.Dispose();
				imageViewSideBarIPAddress = null;
			}

			if (imageViewSideBarProxySettings != null)
			{
				imageViewSideBarProxySettings.Dispose();
				imageViewSideBarProxySettings = null;
			}

			if (imageViewSideBarSpeedGuide != null)
			{
				imageViewSideBarSpeedGuide.Dispose();
				imageViewSideBarSpeedGuide = null;
			}

			if (MenuTitleBillingAndPackages != null)
			{
				MenuTitleBillingAndPackages.Dispose();
				MenuTitleBillingAndPackages = null;
			}

			if (MenuTitleSIB != null)
			{
				MenuTitleSIB.Dispose();
				MenuTitleSIB = null;
			}

			if (MenuTitleCountrySelection != null)
			{
				MenuTitleCountrySelection.Dispose();
				MenuTitleCountrySelection = null;
			}

			if (MenuTitleDashboard != null)
			{
				MenuTitleDashboard.Dispose();
				MenuTitleDashboard = null;
			}

			if (MenuTitleIpAddressSettings != null)
			{
				MenuTitleIpAddressSettings.Dispose();
				MenuTitleIpAddressSettings = null;
			}

			if (MenuTitleProxySettings != null)
			{
				MenuTitleProxySettings.Dispose();
				MenuTitleProxySettings = null;
			}

			if (MenuTitleSpeedGuide != null)
			{
				MenuTitleSpeedGuide.Dispose();
				MenuTitleSpeedGuide = null;
			}

			if (SideMenuLine != null)
			{
				SideMenuLine.Dispose();
				SideMenuLine = null;
			}

			if (VersionLabel != null)
			{
				VersionLabel.Dispose();
				VersionLabel = null;
			}
		}

		#endregion

		/// <summary>
		/// Gets or sets the connection state of the member window controller.
		/// </summary>
		/// <value>
		/// The connection state of the member window controller.
		/// </value>
		public MainWindowController.ConnectionStates ConnectionState
		{
			get
			{
				return _connectionState;
			}
			set
			{
				_connectionState = value;
			}
		}

		/// <summary>
		/// Gets the window strong typed to MainWindow.
		/// </summary>
		/// <value>
		/// The window member.
		/// </value>
		public new MainWindow Window
		{
			get
			{
				return (MainWindow)base.Window;
			}
		}

		/// <summary>
		/// Awakes from interface file.
		/// </summary>
		/// <remarks>
		/// This method uses the method was generated by MonoMac.
		/// </remarks>
		public override void AwakeFromNib()
		{
			// The steps below use outlets, which are only connected once the nib has been loaded.
			base.AwakeFromNib();

			HeaderLine.BorderColor = Theme.SideMenuLineColor;
			SideMenuLine.BorderColor = Theme.SideMenuLineColor;

			// The nib title and version label hold format strings whose {0} placeholder is filled
			// with the product name and version.
			Window.Title = string.Format(Window.Title, Vpn.ServiceLocator.ApplicationInfo.ProductName);
			VersionLabel.StringValue = string.Format(VersionLabel.StringValue, Vpn.ServiceLocator.ApplicationInfo.ProductVersion);

			// The header is resolved as an NSViewController under the name derived from
			// ViewHeader, matching its registration in TypeRegister.
			ViewHelper.SubViewSet(HeaderPlaceholder, ViewGet<ViewHeader>());

			ViewPreload();

			// Navigation must happen after ViewPreload so the dashboard is the view left in the
			// main area.
			Navigate(Navigation.Views.Dashboard, "DashboardDisconnected");

			EnvironmentDetectAndLog();

			// Startup loading starts only after the views exist and the state handlers are
			// subscribed, so state events raised while loading have views to act on.
			_vpnClientManager.StartupLoad();

			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
		}

		/// <summary>
		/// Registers the types.
		/// </summary>
		/// <param name="container">
		/// The unity container.
		/// </param>
		private void TypeRegister(IUnityContainer container)
		{
			//register VPN client engine instance
			container.RegisterInstance<Vpn.IVpnClientEngine>(_vpnClientEngine);

			//register VPN client manager instance
			container.RegisterInstance<Vpn.IVpnClientManager>(_vpnClientManager);

			//register settings provider instance
			container.RegisterInstance<Vpn.ISettingsProvider>(_settingsProvider);

			//register profile service instance
			container.RegisterInstance<Vpn.Services.IProfileService>(_vpnClientEngine.ProfileService);

			//register header parent view
			container.RegisterType<NSViewController, ViewHeaderController>(Navigation.NavigationService.ViewNameGet<ViewHeader>(),
			                                                               new ContainerControlledLifetimeManager());

			//register dashboard view
			container.RegisterType<Navigation.IViewContainer, ViewDashboardController>(Navigation.Views.Dashboard.ToString(),
			                                                                           new ContainerControlledLifetimeManager());

			//register country selection view
			container.RegisterType<Navigation.IViewContainer, ViewCountrySelectionController>(Navigation.Views.CountrySelection.ToString(),
			                                                                                  new ContainerControlledLifetimeManager());

			//register IP address view
			container.RegisterType<Navigation.IViewContainer, ViewIPAddressController>(Navigation.Views.IpAddress.ToString(),
			                                                                           new ContainerControlledLifetimeManager());

			//register SIB view
			container.RegisterType<Navigation.IViewContainer, ViewSIBController>(Navigation.Views.SIB.ToString(),
			                                                                     new ContainerControlledLifetimeManager());

			//register speed guide view
			container.RegisterType<Navigation.IViewContainer, ViewSpeedGuideController>(Navigation.Views.SpeedGuide.ToString(),
			                                                                            new ContainerControlledLifetimeManager());

			//register proxy view
			container.RegisterType<Navigation.IViewContainer, ViewProxyController>(Navigation.Views.Proxy.ToString(),
			                                                                        new ContainerControlledLifetimeManager());

			//register billing view
			container.RegisterType<Navigation.IViewContainer, ViewBillingController>(Navigation.Views.Billing.ToString(),
			                                                                          new ContainerControlledLifetimeManager());
		}

		/// <summary>
		/// Registers the views.
		/// </summary>
		/// <param name="container">
		/// The unity container.
		/// </param>
		public void ViewRegister(IUnityContainer container)
		{
			// The registrar wraps the controller's own container, so subviews are registered there
			// even if a different container is passed in.
			var viewRegister = new Navigation.ViewRegistrar(_unityContainer);
			// ResolveAll returns only named registrations, which is how every view container is
			// registered in TypeRegister.
			IEnumerable<Navigation.IViewContainer> viewContainers = container.ResolveAll<Navigation.IViewContainer>();
			foreach (Navigation.IViewContainer viewContainer in viewContainers)
			{
				viewContainer.ViewRegister(viewRegister);
			}
		}

		private NSView ViewGet<T>() where T : NSView
		{
			string viewName = Navigation.NavigationService.ViewNameGet<T>();
			return ViewGet(viewName);
		}

		private NSView ViewGet(Navigation.Views view)
		{
			return ViewGet(view.ToString());
		}

		private NSView ViewGet(string viewName)
		{
			// Resolving by name requires a matching named NSViewController registration; only the
			// header is registered that way in TypeRegister.
			NSViewController viewController = _unityContainer.Resolve<NSViewController>(viewName);
			return viewController.View;
		}

		/// <summary>
		/// Handles the authentication info requested event of the credentials manager.
		/// </summary>
		/// <param name="sender">
		/// The sender of the event.
		/// </param>
		/// <param name="e">
		/// The arguments of the event.
		/// </param>
		private void CredentialsManager_AuthenticationInfoRequested(object sender, EventArgs e)
		{
			try
			{
				// The login window controller is created once and reused; Initialize is called on
				// every request so the dialog is reset each time it is shown.
				if (_loginWindowController == null)
				{
					_loginWindowController = new LoginWindowController(_vpnClientEngine);
				}
				_loginWindowController.Initialize();
				CocoaHelper.DialogShowAsync(_loginWindowController.Window);
			}
			catch (Exception ex)
			{
				// Handlers catch every exception and pass it to the exception manager so nothing
				// escapes into the caller that raised the event.
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Subscribes to the state transition notifier.
		/// </summary>
		/// <param name="stateTransitionNotifier">
		/// The state transition notifier.
		/// </param>
		private void StateTransitionNotifierSubscribe(Vpn.IStateTransitionNotifier stateTransitionNotifier)
		{
			stateTransitionNotifier.AuthenticationStateEntered += HandleEnteredStateAuthentication;
			stateTransitionNotifier.ConnectingStateEntered += HandleEnteredStateConnecting;
			stateTransitionNotifier.ConnectedStateEntered += HandleEnteredStateConnected;
			stateTransitionNotifier.DisconnectingStateEntered += HandleEnteredStateDisconnecting;
			stateTransitionNotifier.DisconnectedStateEntered += HandleEnteredStateDisconnected;
			stateTransitionNotifier.SpeedTestStateEntered += StateTransitionNotifier_SpeedTestStateEntered;
		}

		/// <summary>
		/// Navigates to the subview specified.
		/// </summary>
		/// <param name="view">
		/// The subview specified by the users.
		/// </param>
		/// <param name="subViewName">
		/// The name of the subview.
		/// </param>
		public void Navigate(Navigation.Views view, string subViewName)
		{
			// Only this overload rejects a null subview name; the single-argument overload passes
			// null on purpose to mean "keep the current subview".
			Validator.AssertNotNull(subViewName, "subViewName");
			Navigate(view.ToString(), subViewName);
		}

		/// <summary>
		/// Navigates to the subview specified.
		/// </summary>
		/// <param name="view">
		/// The subview specified by the users.
		/// </param>
		public void Navigate(Navigation.Views view)
		{
			Navigate(view.ToString(), null);
		}

		/// <summary>
		/// Navigates to the view specified.
		/// </summary>
		/// <param name="viewName">
		/// The name of the view.
		/// </param>
		/// <param name="subViewName">
		/// The name of the subview.
		/// </param>
		private void Navigate(string viewName, string subViewName)
		{
			// Navigation proceeds by default; only a view being left can veto it through
			// OnNavigatedFrom.
			bool navigated = true;

			// Views are registered with ContainerControlledLifetimeManager, so every resolve by
			// the same name returns the same container instance and its state survives between
			// visits.
			Navigation.IViewContainer viewContainer = _unityContainer.Resolve<Navigation.IViewContainer>(viewName);
			Navigation.IView oldActiveView = null;
			if (_activeViewContainer != null)
			{
				oldActiveView = _activeViewContainer.ActiveView;
			}

			Navigation.IView newActiveView;
			// A null subview keeps whatever subview the container last showed, so returning to a
			// tab restores its previous page.
			if (subViewName != null)
			{
				newActiveView = _unityContainer.Resolve<Navigation.IView>(subViewName);
			}
			else
			{
				newActiveView = viewContainer.ActiveView;
			}

			//navigated from current view
			if (oldActiveView != null && oldActiveView != newActiveView)
			{
				navigated = oldActiveView.OnNavigatedFrom();
			}

			// If the old view refuses, the main area, sidebar highlight and _activeViewContainer
			// all stay unchanged.
			if (navigated)
			{
				// The sidebar is restyled before the view is swapped; a view name with no case in
				// MainTabImageSet throws there, before the main area changes.
				ViewActivate(viewContainer, viewName);
				viewContainer.ViewActivate(newActiveView);
				newActiveView.OnNavigatedTo();

				// This is set last so that the next call reads the old active view from the
				// container that was shown before.
				_activeViewContainer = viewContainer;
			}
		}

		public void ViewActivate(Navigation.IViewContainer viewContainer, string viewName)
		{
			MainTabImageSet(viewName);
			ViewHelper.SubViewSet(customViewMainArea, viewContainer.View);
		}

		/// <summary>
		/// Handles the authentication state entered event.
		/// </summary>
		/// <param name="sender">
		/// The sender of the event.
		/// </param>
		/// <param name="e">
		/// The arguments of the event.
		/// </param>
		private void HandleEnteredStateAuthentication(object sender, EventArgs e)
		{
			try
			{
				Vpn.ServiceLocator.ClientLogger.WriteLine(Gui.Resources.StatusNotification_Authenticating);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Handles the connecting state entered event.
		/// </summary>
		/// <param name="sender">
		/// The sender of the event.
		/// </param>
		/// <param name="e">
		/// The arguments of the event.
		/// </param>
		private void HandleEnteredStateConnecting(object sender, EventArgs e)
		{
			try
			{
				Logger.WriteLine(DebugSink.Info, "EnterState_Connecting");

				// Entering Connecting stops the hourly server refresh timer; the IP cycle timer is
				// left as it is.
				_connectionState = ConnectionStates.Connecting;
				Vpn.ServiceLocator.ClientLogger.WriteLine(Gui.Resources.StatusNotification_Connecting);

				timerRefreshServers.Enabled = false;
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Handles the connected state entered event.
		/// </summary>
		/// <param name="sender">
		/// The sender of the event.
		/// </param>
		/// <param name="e">
		/// The arguments of the event.
		/// </param>
		private void HandleEnteredStateConnected(object sender, EventArgs e)
		{
			try
			{
				Vpn.ServiceLocator.ClientLogger.WriteLine(Gui.Resources.StatusNotification_Connected);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Handles the disconnecting state entered event.
		/// </summary>
		/// <param name="sender">
		/// The sender of the event.
		/// </param>
		/// <param name="e">
		/// The arguments of the event.
		/// </param>
		private void HandleEnteredStateDisconnecting(object sender, EventArgs e)
		{
			try
			{
				Logger.WriteLine(DebugSink.Info, "\nDISCONNECTING...\n");
				Vpn.ServiceLocator.ClientLogger.WriteLine(Gui.Resources.StatusNotification_Disconnecting);

				// Both timers are stopped while disconnecting so that neither fires during
				// teardown.
				_connectionState = ConnectionStates.Disconnecting;
				timerRefreshServers.Enabled = false;
				timerCycleIPs.Enabled = false;
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Handles the disconnected state entered event.
		/// </summary>
		/// <param name="sender">
		/// The sender of the event.
		/// </param>
		/// <param name="e">
		/// The arguments of the event.
		/// </param>
		private void HandleEnteredStateDisconnected(object sender, EventArgs e)
		{
			try
			{
				Logger.WriteLine(DebugSink.Info, "MainWindowController.HandleEnteredStateDisconnected()");
				Vpn.ServiceLocator.ClientLogger.WriteLine(Gui.Resources.StatusNotification_Disconnected);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Handles the disconnected waiting state entered event.
		/// </summary>
		/// <param name="sender">
		/// The sender of the event.
		/// </param>
		/// <param name="e">
		/// The arguments of the event.
		/// </param>
		private void HandleEnteredStateDisconnectedWaiting(object sender, EventArgs e)
		{
			try
			{
				Logger.WriteLine(DebugSink.Info, "MainWindowController.HandleEnteredStateDisconnectedWaiting()");
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Handles the speed test state entered event.
		/// </summary>
		/// <param name="sender">
		/// The sender of the event.
		/// </param>
		/// <param name="e">
		/// The arguments of the event.
		/// </param>
		private void StateTransitionNotifier_SpeedTestStateEntered(object sender, EventArgs e)
		{
			try
			{
				Vpn.ServiceLocator.ClientLogger.WriteLine(Gui.Resources.StatusNotification_SpeedTest);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Event handler fo the alert did exit of warning random.
		/// </summary>
		/// <param name="alert">
		/// The alert instance.
		/// </param>
		/// <param name="returnCode">
		/// The return code.
		/// </param>
		/// <param name="contextInfo">
		/// The context information.
		/// </param>
		[Export("alertDidEndShowWarningRandom:::")]
		void alertDidEndShowWarningRandom(NSAlert alert, int returnCode, IntPtr contextInfo)
		{
			// Only return code 1001 counts; the suppression checkbox then turns the random-address
			// warning off permanently and the setting is saved at once.
			if (returnCode == 1001)
			{
				if (alert.SuppressionButton.State == NSCellStateValue.On)
				{
					Vpn.Properties.Settings.Default.ShowWarningRandom = false;
					Vpn.Properties.Settings.Default.Save();
				}
			}
		}

		public bool Reconnect(string strMessage, bool loadBalanceOnReconnect) {

			// Nothing happens unless Connected, so a call while Connecting or Disconnecting is
			// ignored but still reports true.
			if (_connectionState == ConnectionStates.Connected) {
				// Allow messages to override, we didn't when withconnect parameter was specified
				if (!string.IsNullOrEmpty(strMessage)) {
					Vpn.ServiceLocator.MessageService.NotificationShow(null, strMessage);
				}

				// Only the disconnect is issued here; loadBalanceOnReconnect is not read in this
				// method.
				_vpnClientManager.Disconnect();
			}
			return true;
		}


		[Export("alertDidEndConfigFileMissing:returnCode:contextInfo:")]
		public void AlertDidEndConfigFileMissing(NSAlert alert, int returnCode, IntPtr contextInfo)
		{
			// _checkProxy is static and set in LoadConfigFileCompleted before the sheet is shown,
			// so it holds the proxy type seen at that failure.
			if (_checkProxy)
			{
				HandleEnteredStateDisconnected(this, EventArgs.Empty);
				Navigate(Navigation.Views.Proxy);
			}
			else
			{
				// Without an HTTP proxy there is nothing the user can change here, so the process
				// exits with code 0.
				Environment.Exit(0);
			}
		}

		static bool _checkProxy = false;

		/// <summary>
		/// A failed load still goes on to store the returned text as configuration data and to mark
		/// the configuration as loaded.
		/// </summary>
		private void LoadConfigFileCompleted(bool success, string strHTML) {

			// Check if connection has failed
			if (!success) {
				// file loading has failed, give control back to user
				_checkProxy = Vpn.Properties.Settings.Default.ProxyType == WebProxyType.Http;

				// Display alert, then return control
				var alert = new NSAlert();
				alert.AddButton("OK");

				alert.MessageText = "Unable to load config file after 10 retries.\r\nPlease make sure you have Internet connection and restart the application";
				alert.InformativeText = strHTML;
				alert.AlertStyle = NSAlertStyle.Critical;

				// The alert runs as a sheet on the main window, and AlertDidEndConfigFileMissing
				// is called through this selector once it closes.
				alert.BeginSheet(Window, this, new Selector("alertDidEndConfigFileMissing:returnCode:contextInfo:"), IntPtr.Zero);
			}

			_vpnClientManager.OpenVpnClientConfigData = strHTML;

			//try to connect now?
			if (!m_bLoadedConfig) {
				m_bLoadedConfig = true;

				if (m_bLoadedServers) {
					Vpn.ServiceLocator.ClientLogger.WriteLine("Servers loaded: initializing interface");

					HandleEnteredStateDisconnected(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Orders servers by ascending LoadPercentage for use as a Comparison delegate; servers
		/// with equal load compare as 0.
		/// </summary>
		static int CompareServersByLoad(Vpn.Server x, Vpn.Server y) {
			if (x.LoadPercentage == y.LoadPercentage) {
				return 0;
			} else if (x.LoadPercentage < y.LoadPercentage) {
				return -1;
			} else {
				return 1;
			}
		}

        [Export("alertDidEndShowWarningLoadBalancing:::")]
        void alertDidEndShowWarningLoadBalancing(NSAlert alert, int returnCode, IntPtr contextInfo)
        {
			// On 1000 the suppression choice is saved, and the least loaded server, when known,
			// becomes the saved region.
			if (returnCode == 1000)
			{
				if (alert.SuppressionButton.State == NSCellStateValue.On)
				{
					Vpn.Properties.Settings.Default.LoadBalancingWarningShow = false;
					Vpn.Properties.Settings.Default.Save();
				}
				
				if(leastLoadedServer != null)
				{
					Vpn.Properties.Settings.Default.SelectedItemId = leastLoadedServer.Id;
					Vpn.Properties.Settings.Default.Save();
				}
            }
        }

		/// <summary>
		/// Handles the elapsed event of the IP cycle timer.
		/// </summary>
		/// <param name="sender">
		/// The sender of the event.
		/// </param>
		/// <param name="e">
		/// The arguments of the event.
		/// </param>
		private void HandleTimerCycleIPsElapsed(object sender, ElapsedEventArgs e)
		{
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so the state check and
			// the reconnect are marshalled to the main thread, where the state handlers and AppKit
			// calls also run.
			InvokeOnMainThread(delegate()
			{
				// The timer turns itself off on the first tick after the connection is no longer
				// Connected, so a stale cycle never starts a disconnect on its own.
				if (_connectionState != ConnectionStates.Connected)
				{
					timerCycleIPs.Enabled = false;
				}
				else
				{
					// Reconnect only disconnects while Connected and always returns true; the
					// timer keeps running, so with IpCycle at 300 it fires again 300 seconds
					// later.
					Reconnect("Changing IP Address ...", false);
				}
			});
		}

		public void UpdateTimerCycle()
		{
			// IpCycle is a count of seconds, and zero means cycling is off.
			bool ipCycle = (Vpn.Properties.Settings.Default.IpCycle != 0);
			int ipCycleSeconds = Vpn.Properties.Settings.Default.IpCycle;

			if (ipCycle)
			{
				// Interval is in milliseconds: an IpCycle of 120 gives 120 * 1000 = 120000 ms. A
				// negative IpCycle passes the non-zero test but gives a non-positive interval,
				// which System.Timers.Timer rejects with an exception.
				timerCycleIPs.Interval = ipCycleSeconds * 1000;
				// A changed interval takes effect at once, but the timer is only started while
				// Connected; when not connected the new interval waits until the timer is next
				// enabled.
				if (_connectionState == ConnectionStates.Connected)
				{
					timerCycleIPs.Enabled = true;
				}
			}
			else
			{
				timerCycleIPs.Enabled = false;
			}
		}

		#region Events Renewed

		/// <summary>
		/// Every tab view is placed into the main area once at startup, which builds each view
		/// before the first real navigation; the main area keeps the last one placed until the
		/// dashboard is shown.
		/// </summary>
		private void ViewPreload()
		{
			ViewPreload(Navigation.Views.Dashboard);
			
			ViewPreload(Navigation.Views.CountrySelection);
			
			ViewPreload(Navigation.Views.IpAddress);
			
			ViewPreload(Navigation.Views.SIB);
			
			ViewPreload(Navigation.Views.SpeedGuide);

			ViewPreload(Navigation.Views.Proxy);
			
			ViewPreload(Navigation.Views.Billing);
		}

		private void ViewPreload(Navigation.Views view)
		{
			// The view resolved here is the same singleton instance that Navigate resolves later.
			Navigation.IViewContainer viewContainer = _unityContainer.Resolve<Navigation.IViewContainer>(view.ToString());
			ViewHelper.SubViewSet(customViewMainArea, viewContainer.View);
		}

		private void ProfileService_ProfileInfoChanged(object sender, EventArgs e)
		{
			try
			{
				ShowBanner();
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		void ShowBanner()
		{
			Vpn.Services.IProfileService profileService = _vpnClientEngine.ProfileService;
			// The banner is shown only when both the profile and its promotion info exist;
			// otherwise the image is cleared and the banner hidden.
			if(profileService.ProfileInfo != null && profileService.ProfileInfo.PromotionInfo != null)
			{
				// The image is loaded from the promotion ImageUrl each time profile info changes.
				var imageUrl = new NSUrl(profileService.ProfileInfo.PromotionInfo.ImageUrl);
				imageViewBanner.Image = new NSImage(imageUrl);
				imageViewBanner.Hidden = false;
			}
			else
			{
				imageViewBanner.Image = null;
				imageViewBanner.Hidden = true;
			}
		}
		void EnvironmentDetectAndLog()
		{
			Vpn.ServiceLocator.ClientLogger.WriteLine(Vpn.Diagnostics.EnvironmentDiagnosticsManager.Instance.EnvironmentPropertiesStaticReportGet());
			Vpn.ServiceLocator.ClientLogger.WriteLine(Vpn.Diagnostics.EnvironmentDiagnosticsManager.Instance.EnvironmentPropertiesDynamicReportGet());
		}

		#region Action Handlers

		#region MainTab Menu

		[Action("MenuTitleDashboard_Activated:")]
		void MenuTitleDashboard_Activated(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.Dashboard);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("MenuTitleCountrySelection_Activated:")]
		void MenuTitleCountrySelection_Activated(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.CountrySelection);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("MenuTitleIpAddressSettings_Activated:")]
		void MenuTitleIpAddressSettings_Activated(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.IpAddress);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("MenuTitleSIB_Activated:")]
		void MenuTitleSIB_Activated(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.SIB);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("MenuTitleProxySettings_Activated:")]
		void MenuTitleProxySettings_Activated(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.Proxy);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("MenuTitleSpeedGuide_Activated:")]
		void MenuTitleSpeedGuide_Activated(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.SpeedGuide);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("MenuTitleBillingAndPackages_Activated:")]
		void MenuTitleBillingAndPackages_Activated(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.Billing);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		#endregion

		[Action("buttonClickedDashboard:")]
		void buttonClickedDashboard(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.Dashboard);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("buttonClickedCountrySelection:")]
		void buttonClickedCountrySelection(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.CountrySelection);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("buttonClickedIPAddressSettings:")]
		void buttonClickedIPAddressSettings(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.IpAddress);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("buttonClickedSIB:")]
		void buttonClickedSIB(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.SIB);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("buttonClickedSpeedGuide:")]
		void buttonClickedSpeedGuide(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.SpeedGuide);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("buttonClickedProxySettings:")]
		void buttonClickedProxySettings(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.Proxy);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("buttonClickedBillingAndPackages:")]
		void buttonClickedBillingAndPackages(NSButton sender)
		{
			try
			{
				Navigate(Navigation.Views.Billing);
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		#endregion

		/// <summary>
		/// Every menu title is reset to the normal colour first so that only one entry ends up
		/// highlighted.
		/// </summary>
		private void MainTabImageSet(string name)
		{
			CocoaHelper.TitleColorSet(MenuTitleDashboard, Colors.MenuTitleNormal);
			CocoaHelper.TitleColorSet(MenuTitleCountrySelection, Colors.MenuTitleNormal);
			CocoaHelper.TitleColorSet(MenuTitleIpAddressSettings, Colors.MenuTitleNormal);
			CocoaHelper.TitleColorSet(MenuTitleSIB, Colors.MenuTitleNormal);
			CocoaHelper.TitleColorSet(MenuTitleSpeedGuide, Colors.MenuTitleNormal);
			CocoaHelper.TitleColorSet(MenuTitleProxySettings, Colors.MenuTitleNormal);
			CocoaHelper.TitleColorSet(MenuTitleBillingAndPackages, Colors.MenuTitleNormal);

			// The names matched here are the Navigation.Views member names produced by ToString,
			// such as "IpAddress" and "Proxy"; renaming an enum member without changing its case
			// here makes navigation to it throw.
			switch (name)
			{
				case "Dashboard":
					CocoaHelper.TitleColorSet(MenuTitleDashboard, Colors.MenuTitleSelected);
					CocoaHelper.ImageSet(imageViewSideBarDashboard, "sidebar_dashboard_selected");
					CocoaHelper.ImageSet(imageViewSideBarCountrySelection, "sidebar_country_selection_normal");
					CocoaHelper.ImageSet(imageViewSideBarIPAddress, "sidebar_ip_address_normal");
					CocoaHelper.ImageSet(imageViewSideBarSIB, "sidebar_sib_normal");
					CocoaHelper.ImageSet(imageViewSideBarSpeedGuide, "sidebar_speed_guide_normal");
					CocoaHelper.ImageSet(imageViewSideBarProxySettings, "sidebar_proxy_settings_normal");
					CocoaHelper.ImageSet(imageViewSideBarBilling, "sidebar_billing_normal");
					break;
				case "CountrySelection":
					CocoaHelper.TitleColorSet(MenuTitleCountrySelection, Colors.MenuTitleSelected);
					CocoaHelper.ImageSet(imageViewSideBarDashboard, "sidebar_dashboard_normal");
					CocoaHelper.ImageSet(imageViewSideBarCountrySelection, "sidebar_country_selection_selected");
					CocoaHelper.ImageSet(imageViewSideBarIPAddress, "sidebar_ip_address_normal");
					CocoaHelper.ImageSet(imageViewSideBarSIB, "sidebar_sib_normal");
					CocoaHelper.ImageSet(imageViewSideBarSpeedGuide, "sidebar_speed_guide_normal");
					CocoaHelper.ImageSet(imageViewSideBarProxySettings, "sidebar_proxy_settings_normal");
					CocoaHelper.ImageSet(imageViewSideBarBilling, "sidebar_billing_normal");
					break;
				case "IpAddress":
					CocoaHelper.TitleColorSet(MenuTitleIpAddressSettings, Colors.MenuTitleSelected);
					CocoaHelper.ImageSet(imageViewSideBarDashboard, "sidebar_dashboard_normal");
					CocoaHelper.ImageSet(imageViewSideBarCountrySelection, "sidebar_country_selection_normal");
					CocoaHelper.ImageSet(imageViewSideBarIPAddress, "sidebar_ip_address_selected");
					CocoaHelper.ImageSet(imageViewSideBarSIB, "sidebar_sib_normal");
					CocoaHelper.ImageSet(imageViewSideBarSpeedGuide, "sidebar_speed_guide_normal");
					CocoaHelper.ImageSet(imageViewSideBarProxySettings, "sidebar_proxy_settings_normal");
					CocoaHelper.ImageSet(imageViewSideBarBilling, "sidebar_billing_normal");
					break;
				case "SIB":
					CocoaHelper.TitleColorSet(MenuTitleSIB, Colors.MenuTitleSelected);
					CocoaHelper.ImageSet(imageViewSideBarDashboard, "sidebar_dashboard_normal");
					CocoaHelper.ImageSet(imageViewSideBarCountrySelection, "sidebar_country_selection_normal");
					CocoaHelper.ImageSet(imageViewSideBarIPAddress, "sidebar_ip_address_normal");
					CocoaHelper.ImageSet(imageViewSideBarSIB, "sidebar_sib_selected");
					CocoaHelper.ImageSet(imageViewSideBarSpeedGuide, "sidebar_speed_guide_normal");
					CocoaHelper.ImageSet(imageViewSideBarProxySettings, "sidebar_proxy_settings_normal");
					CocoaHelper.ImageSet(imageViewSideBarBilling, "sidebar_billing_normal");
					break;
				case "SpeedGuide":
					CocoaHelper.TitleColorSet(MenuTitleSpeedGuide, Colors.MenuTitleSelected);
					CocoaHelper.ImageSet(imageViewSideBarDashboard, "sidebar_dashboard_normal");
					CocoaHelper.ImageSet(imageViewSideBarCountrySelection, "sidebar_country_selection_normal");
					CocoaHelper.ImageSet(imageViewSideBarIPAddress, "sidebar_ip_address_normal");
					CocoaHelper.ImageSet(imageViewSideBarSIB, "sidebar_sib_normal");
					CocoaHelper.ImageSet(imageViewSideBarSpeedGuide, "sidebar_speed_guide_selected");
					CocoaHelper.ImageSet(imageViewSideBarProxySettings, "sidebar_proxy_settings_normal");
					CocoaHelper.ImageSet(imageViewSideBarBilling, "sidebar_billing_normal");
					break;
				case "Proxy":
					CocoaHelper.TitleColorSet(MenuTitleProxySettings, Colors.MenuTitleSelected);
					CocoaHelper.ImageSet(imageViewSideBarDashboard, "sidebar_dashboard_normal");
					CocoaHelper.ImageSet(imageViewSideBarCountrySelection, "sidebar_country_selection_normal");
					CocoaHelper.ImageSet(imageViewSideBarIPAddress, "sidebar_ip_address_normal");
					CocoaHelper.ImageSet(imageViewSideBarSIB, "sidebar_sib_normal");
					CocoaHelper.ImageSet(imageViewSideBarSpeedGuide, "sidebar_speed_guide_normal");
					CocoaHelper.ImageSet(imageViewSideBarProxySettings, "sidebar_proxy_settings_selected");
					CocoaHelper.ImageSet(imageViewSideBarBilling, "sidebar_billing_normal");
					break;
				case "Billing":
					CocoaHelper.TitleColorSet(MenuTitleBillingAndPackages, Colors.MenuTitleSelected);
					CocoaHelper.ImageSet(imageViewSideBarDashboard, "sidebar_dashboard_normal");
					CocoaHelper.ImageSet(imageViewSideBarCountrySelection, "sidebar_country_selection_normal");
					CocoaHelper.ImageSet(imageViewSideBarIPAddress, "sidebar_ip_address_normal");
					CocoaHelper.ImageSet(imageViewSideBarSIB, "sidebar_sib_normal");
					CocoaHelper.ImageSet(imageViewSideBarSpeedGuide, "sidebar_speed_guide_normal");
					CocoaHelper.ImageSet(imageViewSideBarProxySettings, "sidebar_proxy_settings_normal");
					CocoaHelper.ImageSet(imageViewSideBarBilling, "sidebar_billing_selected");
					break;
				default:
					throw new NotImplementedException(string.Format("Images change for \"{0}\" view is not implemented.", name));
			}

			// Copying each image into AlternateImage keeps the button from showing a different
			// image while it is pressed.
			imageViewSideBarDashboard.AlternateImage = imageViewSideBarDashboard.Image;
			imageViewSideBarCountrySelection.AlternateImage = imageViewSideBarCountrySelection.Image;
			imageViewSideBarIPAddress.AlternateImage = imageViewSideBarIPAddress.Image;
			imageViewSideBarSIB.AlternateImage = imageViewSideBarSIB.Image;
			imageViewSideBarSpeedGuide.AlternateImage = imageViewSideBarSpeedGuide.Image;
			imageViewSideBarProxySettings.AlternateImage = imageViewSideBarProxySettings.Image;
			imageViewSideBarBilling.AlternateImage = imageViewSideBarBilling.Image;
		}

		[Action("buttonClickedPromotion:")]
		void buttonClickedPromotion(NSButton sender) {
			try
			{
				Vpn.Services.IProfileService profileService = _vpnClientEngine.ProfileService;
				// A click does nothing unless promotion info is present; after opening the
				// promotion the banner is hidden until profile info changes again.
				if(profileService.ProfileInfo != null && profileService.ProfileInfo.PromotionInfo != null)
				{
					var info = profileService.ProfileInfo.BillingInfo;
					profileService.PromotionOpen();
					imageViewBanner.Hidden = true;
				}
			}
			catch (Exception ex)
			{
				Vpn.ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		#endregion

		#region IVPNClientGUI

		public void FrontEvent() {
		}

		public void ShowBalloon(string text, bool bError) {
		}

		public DialogResult ShowMessageBox(string message, string title) {
			return ShowMessageBox(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public DialogResult ShowMessageBox(string message, string title, MessageBoxButtons button) {
			return ShowMessageBox(message, title, button, MessageBoxIcon.Information);
		}

		public DialogResult ShowMessageBox(string message, string title, MessageBoxButtons button, MessageBoxIcon icon) {
			return Vpn.ServiceLocator.MessageService.MessageShow(message, title, button, icon);
		}

		/// <summary>
		/// The message box is shown synchronously even though the name suggests an asynchronous
		/// call.
		/// </summary>
		public void BeginShowMessageBox(string message, string title, MessageBoxButtons button, MessageBoxIcon icon) {
			// a synchronous call is sufficient at this time
			ShowMessageBox(message, title, button, icon);
		}

		public void SetMinimizeAfterConnect(bool minimize) {
		}

		public void SetInterfaceIP(string ip) {
		}

		void global::GARVELIN.IVPNClientGUI.SetNewIPCountry(string ip, string country, string countryCode, string serverTitle, string flagIconCode) {
		}

		public void SetOriginalIPCountry(string strIP, string strCountry, string strCountryCode) {
		}

		public void FocusUsername() {
		}

		public void FocusPassword() {
		}

		public void SetHardClose(bool set) {
		}

		public void CloseForm() {
		}

		public void UpdateBillingInfo(string strUserName, string billingDetails) {
		}

		public void UpdateProtocol() {
		}

		public void UpdateSelectedServer() {
		}

		public void UpdateLoginID() {
		}

		public void UpdateLoginKey() {
		}

		public void UpdateServerLists() {
		}

		/// <summary>
		/// Both disconnect prompts always answer Cancel without asking the user.
		/// </summary>
		public DialogResult AskUserDisconnect() {
			return DialogResult.Cancel;
		}

		public DialogResult AskUserDisconnectReconnect() {
			return DialogResult.Cancel;
		}

		/// <summary>
		/// Always answers Cancel, so a switch to the least loaded server is never accepted through
		/// this method.
		/// </summary>
		public DialogResult ConnectToTheLeastLoadedServer(Vpn.LoadBalancingType loadBalancingType, int threshold, string leastLoadedServerName) {
			return DialogResult.Cancel;
		}

		/// <summary>
		/// Always returns Cancel; login is shown instead through the AuthenticationInfoRequested
		/// handler.
		/// </summary>
		public DialogResult ShowLoginDialog() {
			return DialogResult.Cancel;
		}

		public void FreezeViewDisconnected() {
		}

		public void EnableConnectButton(bool enable) {
		}

		public void BeginPerformPingTest() {
		}

		public void BeginPerformSpeedTest(bool express, bool askForCredentials = false) {
		}

		public void BeginAuthentication(bool autoAuthenticate = true) {
		}

		public void EnableTestButtons(bool enable) {
		}

		public void RenameTestButtons(bool verifying) {
		}

		public void ShowThrobber(bool show) {
		}

		public void EnableDiagnosticsButton(bool enable) {
		}

		public void SetDiagnosticsButtonText(string text) {
		}

		public void UpdateVPNConnectionDuration(string vpnConnectionDuration) {
		}

		public void UpdateDisconnectedWaitingStateLabel(string text) {
		}

		public void ShowScheduledIPAddressChangeWarning(bool show) {
		}

		#endregion
	}
}
