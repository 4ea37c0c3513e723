using System.CodeDom.Compiler;
using MonoMac.Foundation;
using MonoMac.AppKit;


namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register ("ViewCountrySelectionMapController")]
	partial class ViewCountrySelectionMapController
	{
		[Outlet]
		MonoMac.AppKit.NSTextField MapInteractionBlocker { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField MapMessage { get; set; }

		[Outlet]
		MonoMac.WebKit.WebView MapWebView { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (MapInteractionBlocker != null) {
				MapInteractionBlocker.Dispose ();
				MapInteractionBlocker = null;
			}

			if (MapMessage != null) {
				MapMessage.Dispose ();
				MapMessage = null;
			}

			if (MapWebView != null) {
				MapWebView.Dispose ();
				MapWebView = null;
			}
		}
	}
}
