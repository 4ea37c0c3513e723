using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    partial class ViewSIBSettings
    {
        void ReleaseDesignerOutlets ()
        {
        }
    }
}
