using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    partial class ViewBilling
    {
        void ReleaseDesignerOutlets ()
        {
        }
    }
}
