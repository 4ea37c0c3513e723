/*
 * A navigable view that supplies its NSView, with hooks for entering and leaving it.
 */
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI.Navigation
{
    public interface IView
    {
        NSView View
        {
            get;
        }

        void OnNavigatedTo();
        bool OnNavigatedFrom();
    }
}
