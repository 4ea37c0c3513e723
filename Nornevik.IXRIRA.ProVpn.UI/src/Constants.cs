/*
 * Holds shared UI constants: a notification icon blink interval, the standard bundle info keys for
 * the app's display name, version and build, integer proxy type codes, a dialog auto-close
 * interval, and the notification icon resource names.
 */
namespace Nornevik.IXRIRA.ProVpn.UI
{   
    public static class Constants
    {
        public const int NotificationIconBlinkInterval = 1000;
        public const string AppInfoDisplayNameKey = "CFBundleDisplayName";
        public const string AppInfoVersionKey = "CFBundleShortVersionString";
        public const string AppInfoBuildKey = "CFBundleVersion";
        
        /// <summary>
        /// Proxy types are plain int codes starting at 0 for no proxy, so each value must stay
        /// distinct.
        /// </summary>
        public const int PROXY_TYPE_NONE = 0;
        public const int PROXY_TYPE_AUTO = 1;
        public const int PROXY_TYPE_HTTPS = 2;
        public const int PROXY_TYPE_SOCKS = 3;

        public static class DialogBox
        {
            public const int AutoCloseInterval = 30;
        }

        public static class Resources
        {
            public const string NotificationIconDisconnected = "disconnected";
            public const string NotificationIconConnected = "connected";
        }
    }
}
