using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    partial class ViewBillingProfile
    {
        void ReleaseDesignerOutlets ()
        {
        }
    }
}
