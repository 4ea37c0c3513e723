using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    partial class ViewSIB
    {
        void ReleaseDesignerOutlets ()
        {
        }
    }
}
