/*
 * Moves to a view from Views, optionally naming a sub-view as well.
 */
namespace Nornevik.IXRIRA.ProVpn.UI.Navigation
{
    public interface INavigator
    {
        void Navigate(Views view);

        void Navigate(Views view, string subViewName);
    }
}
