/*
 * Hosts views: it exposes its own NSView and the active view, activates a given view, and
 * registers views through a registrar.
 */
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI.Navigation
{
    public interface IViewContainer
    {
        NSView View { get; }

        IView ActiveView { get; }

        void ViewActivate(IView view);

        void ViewRegister(IViewRegistrar viewRegistrar);
    }
}
