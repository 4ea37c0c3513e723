/*
 * Drives the dashboard: a tab view whose first tab shows the current VPN state view (disconnected,
 * connected or loading failed), plus diagnostics and settings tabs. ViewRegisterProcess creates
 * the five child controllers, and AwakeFromNib embeds their views and trims the tab view so that
 * only the disconnected item holds the state slot. Handlers subscribed in the constructor swap the
 * item at index 0 whenever the manager's notifier reports a new state. ViewActivateProcess sends
 * the activation of any state view to index 0 rather than to normal tab navigation.
 */
namespace Nornevik.IXRIRA.ProVpn.UI
{
	using System;
	using System.Collections.Generic;
	using MonoMac.Foundation;
	using MonoMac.AppKit;
	using Unity;
	using QUALAREN;
	using Nornevik.IXRIRA.ProVpn.UI.Navigation;
	
	[Register("ViewDashboardController")]
	public partial class ViewDashboardController : ViewContainerController
	{

		private readonly IVpnClientEngine _vpnClientEngine;
        private readonly IVpnClientManager _vpnCientManager;

		/// <summary>
		/// Child controllers created in ViewRegisterProcess; SubViewInit puts their views into the
		/// nib placeholders.
		/// </summary>
		private IView _dashboardDisconnectedView;
		private IView _dashboardConnectedView;
		private IView _diagnosticsView;
		private IView _settingsView;
		private IView _loadingFailedView;

		#region Constructors

		// Called when created from unmanaged code
		public ViewDashboardController(IntPtr handle)
			: base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ViewDashboardController(NSCoder coder)
			: base(coder)
		{
		}

		[InjectionConstructor]
		public ViewDashboardController(IVpnClientEngine vpnClientEngine)
			: base("ViewDashboard", NSBundle.MainBundle)
		{
			if (vpnClientEngine == null)
			{
				throw new ArgumentNullException("vpnClientEngine");
			}

			_vpnClientEngine = vpnClientEngine;
            // The manager is taken from the engine, so the engine must expose a non-null
            // VpnClientManager or the subscription below throws.
            _vpnCientManager = _vpnClientEngine.VpnClientManager;

            // The handlers work on the tabView outlet, so an event raised before the nib's outlets
            // are connected ends in their catch blocks.
            StateTransitionNotifierSubscribe(_vpnCientManager.StateTransitionNotifier);
		}
		#endregion

		public new ViewDashboard View
		{
			get { return (ViewDashboard)base.View; }
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			// Needs all five child fields set by ViewRegisterProcess; a null field throws here.
			SubViewInit();
			// Leaves only the disconnected item in the state slot at start; the connected and
			// loading-failed items are still held by their outlets, so the handlers can insert
			// them again later.
			tabView.Remove(tabViewItemConnected);
			tabView.Remove(tabViewItemLoadingFailed);
			tabView.SelectAt(0);
			// All five children are registered, including the two whose tab items were just
			// removed.
			TabViewContainerRegister(tabView, new IView[]
                                          	{
                                          		_dashboardDisconnectedView,
                                          		_dashboardConnectedView,
                                          		_diagnosticsView,
                                          		_settingsView,
												_loadingFailedView
                                          	});
        }

        protected override IView ViewRegisterProcess(IViewRegistrar viewRegistrar)
		{
			// Keys are the registration names; the disconnected view is what this override returns
			// to the container.
			_dashboardDisconnectedView = viewRegistrar.Register<ViewDashboardDisconnectedController>("DashboardDisconnected");
			_dashboardConnectedView = viewRegistrar.Register<ViewDashboardConnectedController>("DashboardConnected");
			_loadingFailedView = viewRegistrar.Register<ViewLoadingFailedController>("LoadingFailed");
			_diagnosticsView = viewRegistrar.Register<ViewDiagnosticsController>("DashboardDiagnostics");
            _settingsView = viewRegistrar.Register<ViewSettingsController>("DashboardSettings");

		    return _dashboardDisconnectedView;
		}

		protected override void ViewActivateProcess(IView view)
		{
			// Compares native views. The three state views share tab index 0 instead of each
			// having its own tab, so activating any of them just selects index 0 rather than
			// looking up a tab that may have been removed.
			if(view.View == _dashboardDisconnectedView.View ||
				view.View == _dashboardConnectedView.View ||
				view.View == _loadingFailedView.View)
			{
				tabView.SelectAt(0);
			}
			else
			{
				TabViewNavigate(tabView, view);
			}
		}


		/// <summary>
		/// Called once from AwakeFromNib, before any tab items are removed, so every placeholder is
		/// still reachable.
		/// </summary>
		private void SubViewInit()
		{
			DashboardDisconnectedPlaceholder.SubViewSet(_dashboardDisconnectedView.View);
			DashboardConnectedPlaceholder.SubViewSet(_dashboardConnectedView.View);
			LoadingFailedPlaceholder.SubViewSet(_loadingFailedView.View);
			ViewDiagnostics.SubViewSet(_diagnosticsView.View);
			SettingsPlaceholder.SubViewSet(_settingsView.View);

		}

		private void StateTransitionNotifierSubscribe(IStateTransitionNotifier stateTransitionNotifier)
		{
			stateTransitionNotifier.LoadingStateEntered += StateTransitionNotifier_LoadingStateEntered;
			stateTransitionNotifier.ConnectedStateEntered += StateTransitionNotifier_ConnectedStateEntered;
			stateTransitionNotifier.DisconnectedStateEntered += StateTransitionNotifier_DisconnectedStateEntered;
			stateTransitionNotifier.DisconnectedWaitingStateEntered += StateTransitionNotifier_DisconnectedWaitingStateEntered;
			stateTransitionNotifier.LoadingFailedStateEntered += StateTransitionNotifier_LoadingFailedStateEntered;
		}

		/// <summary>
		/// Example: with items [connected, diagnostics, settings], index 0 is not the disconnected
		/// item, so it is inserted to give [disconnected, connected, diagnostics, settings], and
		/// then connected is removed, leaving [disconnected, diagnostics, settings]. If
		/// disconnected is already first, nothing moves and tab 0 is only selected again.
		/// </summary>
		private void StateTransitionNotifier_DisconnectedStateEntered(object sender, EventArgs e)
		{
            try
            {
                if (tabView.Items[0] != tabViewItemDisconnected)
                {
                    //Inserts the disconnected tab to the spot where the connected tab was.
                    tabView.Insert(tabViewItemDisconnected, 0);
                    tabView.Remove(tabViewItemConnected);
                    tabView.Remove(tabViewItemLoadingFailed);
                }
                tabView.SelectAt(0);


            }
            catch (Exception ex)
            {
                // The exception is handed to the exception manager instead of being thrown back
                // into the notifier that raised the event.
                ServiceLocator.ExceptionManager.Handle(ex);
            }
		}

        /// <summary>
        /// Mirror of the disconnected handler: the connected item takes index 0 and the
        /// disconnected item is removed; a repeated event just selects tab 0 again.
        /// </summary>
        private void StateTransitionNotifier_ConnectedStateEntered(object sender, EventArgs e)
		{
		    try
		    {
		        if(tabView.Items[0] != tabViewItemConnected)
		        {
        			//Inserts the connected tab to the spot where the disconnected tab is.
                    tabView.Insert(tabViewItemConnected, 0);
                    tabView.Remove(tabViewItemDisconnected);
		        }
                tabView.SelectAt(0);


		    }
		    catch (Exception ex)
		    {
                ServiceLocator.ExceptionManager.Handle(ex);
		    }
		}

        /// <summary>
        /// Logs first, then brings the disconnected item back to index 0 as the disconnected
        /// handler does, but removes the other state items before inserting rather than after.
        /// </summary>
        private void StateTransitionNotifier_LoadingStateEntered(object sender, EventArgs e)
		{
		    try
		    {
                ServiceLocator.ClientLogger.WriteLine("Loading...");
				if (tabView.Items[0] != tabViewItemDisconnected) {
					tabView.Remove (tabViewItemConnected);
					tabView.Remove (tabViewItemLoadingFailed);
					tabView.Insert (tabViewItemDisconnected, 0);
				}
				tabView.SelectAt (0);
		    }
		    catch (Exception ex)
		    {
                ServiceLocator.ExceptionManager.Handle(ex);
		    }
		}

        private void StateTransitionNotifier_DisconnectedWaitingStateEntered(object sender, EventArgs e)
		{
            try
            {
                // Same swap as the disconnected state; the loading-failed item is removed
                // here too.
                if (tabView.Items[0] != tabViewItemDisconnected)
                {
                    tabView.Insert(tabViewItemDisconnected, 0);
                    tabView.Remove(tabViewItemConnected);
                    tabView.Remove(tabViewItemLoadingFailed);
                }
                tabView.SelectAt(0);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }

        }

        /// <summary>
        /// Removes both other state items and then inserts the loading-failed item at 0, so the
        /// failure view replaces whichever state view was showing; the check on index 0 makes a
        /// repeated event a plain reselect.
        /// </summary>
        private void StateTransitionNotifier_LoadingFailedStateEntered(object sender, EventArgs e)
        {
            try
            {
                if (tabView.Items[0] != tabViewItemLoadingFailed)
                {
                    tabView.Remove(tabViewItemConnected);
                    tabView.Remove(tabViewItemDisconnected);
                    tabView.Insert(tabViewItemLoadingFailed, 0);
                }
                tabView.SelectAt(0);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        public void SetDiagnosticsStatus(string text)
        {
        }
	}
}
