using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    partial class ViewBillingController
    {
        [Outlet]
        MonoMac.AppKit.NSView ViewPlaceholder { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (ViewPlaceholder != null) {
                ViewPlaceholder.Dispose ();
                ViewPlaceholder = null;
            }
        }
    }
}
