using Nornevik.Util;

namespace Nornevik.IXRIRA.ProVpn.UI.Navigation
{
    /// <summary>
    /// Holds the application's navigator, so that views can navigate without a reference to the
    /// main window, and names views for registration.
    /// </summary>
    public static class NavigationService
    {
        private static INavigator _instance;

        public static INavigator Instance
        {
            get { return _instance; }
        }

        public static void NavigationServiceSet(INavigator navigator)
        {
            Validator.AssertNotNull(navigator, "navigator");

            _instance = navigator;
        }

        /// <summary>
        /// The name a view type is registered and resolved under: its class name.
        /// </summary>
        public static string ViewNameGet<T>()
        {
            return typeof(T).Name;
        }
    }
}
