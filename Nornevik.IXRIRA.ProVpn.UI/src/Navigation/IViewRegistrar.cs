/*
 * Registers an IView type under a name and returns the resulting view.
 */
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI.Navigation
{
    public interface IViewRegistrar
    {
        IView Register<T>(string viewName) where T: IView;
    }
}
