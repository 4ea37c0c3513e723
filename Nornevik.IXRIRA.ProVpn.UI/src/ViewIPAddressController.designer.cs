namespace Nornevik.IXRIRA.ProVpn.UI
{
    using System.CodeDom.Compiler;
    using MonoMac.Foundation;
    using MonoMac.AppKit;
    
    partial class ViewIPAddressController
    {
        [global::MonoMac.Foundation.Outlet]
        MonoMac.AppKit.NSTabView _tabView { get; set; }

		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSView _viewPlaceholderIPAddressHistory { get; set; }
		
		[global::MonoMac.Foundation.Outlet]
		MonoMac.AppKit.NSView _viewPlaceholderIPAddressSettings { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (_tabView != null) {
                _tabView.Dispose ();
                _tabView = null;
            }

            if (_viewPlaceholderIPAddressSettings != null) {
                _viewPlaceholderIPAddressSettings.Dispose ();
                _viewPlaceholderIPAddressSettings = null;
            }

            if (_viewPlaceholderIPAddressHistory != null) {
                _viewPlaceholderIPAddressHistory.Dispose ();
                _viewPlaceholderIPAddressHistory = null;
            }
        }
    }
}
