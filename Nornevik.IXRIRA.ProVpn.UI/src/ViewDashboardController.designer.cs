namespace Nornevik.IXRIRA.ProVpn.UI
{
	using System.CodeDom.Compiler;
	using MonoMac.Foundation;
	using MonoMac.AppKit;
	
	partial class ViewDashboardController
	{
		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSView DashboardConnectedPlaceholder { get; set; }

		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSView DashboardDisconnectedPlaceholder { get; set; }
		
		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSView LoadingFailedPlaceholder { get; set; }


		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSView SettingsPlaceholder { get; set; }

		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSTabView tabView { get; set; }

		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSTabViewItem tabViewItemConnected { get; set; }

		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSTabViewItem tabViewItemDisconnected { get; set; }

		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSView ViewDiagnostics { get; set; }

		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSTabViewItem tabViewItemLoadingFailed { get; set; }
		void ReleaseDesignerOutlets()
		{
			if (DashboardConnectedPlaceholder != null) {
				DashboardConnectedPlaceholder.Dispose ();
				DashboardConnectedPlaceholder = null;
			}

			if (DashboardDisconnectedPlaceholder != null) {
				DashboardDisconnectedPlaceholder.Dispose ();
				DashboardDisconnectedPlaceholder = null;
			}

			if (SettingsPlaceholder != null) {
				SettingsPlaceholder.Dispose ();
				SettingsPlaceholder = null;
			}

			if (tabView != null) {
				tabView.Dispose ();
				tabView = null;
			}

			if (tabViewItemConnected != null) {
				tabViewItemConnected.Dispose ();
				tabViewItemConnected = null;
			}

			if (tabViewItemDisconnected != null) {
				tabViewItemDisconnected.Dispose ();
				tabViewItemDisconnected = null;
			}

			if (ViewDiagnostics != null) {
				ViewDiagnostics.Dispose ();
				ViewDiagnostics = null;
			}

			if (tabViewItemLoadingFailed != null) {
				tabViewItemLoadingFailed.Dispose ();
				tabViewItemLoadingFailed = null;
			}

			if (LoadingFailedPlaceholder != null) {
				LoadingFailedPlaceholder.Dispose ();
				LoadingFailedPlaceholder = null;
			}
		}
	}
}
