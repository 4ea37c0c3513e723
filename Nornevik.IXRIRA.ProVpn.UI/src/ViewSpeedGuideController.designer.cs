namespace Nornevik.IXRIRA.ProVpn.UI
{
	using System.CodeDom.Compiler;
	using MonoMac.Foundation;
	using MonoMac.AppKit;
	
	partial class ViewSpeedGuideController
	{
		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSView HistoryPlaceholder { get; set; }

		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSView ServerListPlaceholder { get; set; }

		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSTabView TabView { get; set; }
		void ReleaseDesignerOutlets ()
		{

			if (HistoryPlaceholder != null) {
				HistoryPlaceholder.Dispose ();
				HistoryPlaceholder = null;
			}

			if (ServerListPlaceholder != null) {
				ServerListPlaceholder.Dispose ();
				ServerListPlaceholder = null;
			}

			if (TabView != null) {
				TabView.Dispose ();
				TabView = null;
			}
		}
	}
}
