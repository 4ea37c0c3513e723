namespace Nornevik.IXRIRA.ProVpn.UI
{
	using System.CodeDom.Compiler;
	using MonoMac.Foundation;
	using MonoMac.AppKit;
	
	partial class ViewCountrySelectionController
	{
		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSView CountryListPlaceholder { get; set; }
		
		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSView MapPlaceholder { get; set; }


		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSTabView TabView { get; set; }

		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSTabViewItem MapTab { get; set; }
		void ReleaseDesignerOutlets ()
		{

			if (CountryListPlaceholder != null) {
				CountryListPlaceholder.Dispose ();
				CountryListPlaceholder = null;
			}
                    
			if (MapPlaceholder != null) {
				MapPlaceholder.Dispose ();
				MapPlaceholder = null;
			}

			if (TabView != null) {
				TabView.Dispose ();
				TabView = null;
			}

			if (MapTab != null) {
				MapTab.Dispose ();
				MapTab = null;
			}
		}
	}
}
