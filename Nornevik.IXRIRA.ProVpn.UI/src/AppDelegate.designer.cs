namespace Nornevik.IXRIRA.ProVpn.UI
{
    using MonoMac.AppKit;
    using MonoMac.Foundation;

    partial class AppDelegate
    {
        [Outlet]
        NSMenuItem MenuItemAbout { get; set; }

        [Outlet]
        NSMenuItem menuItemChangeIP { get; set; }

        [Outlet]
        NSMenuItem menuItemChangeIPStatus { get; set; }

        [Outlet]
        NSMenuItem menuItemConnect { get; set; }

        [Outlet]
        NSMenuItem menuItemConnectStatus { get; set; }

        [Outlet]
        NSMenuItem menuItemDisconnect { get; set; }

        [Outlet]
        NSMenuItem menuItemDisconnectStatus { get; set; }

        [Outlet]
        NSMenuItem MenuItemEmailSupport { get; set; }

        [Outlet]
        NSMenuItem MenuItemForums { get; set; }

        [Outlet]
        NSMenuItem MenuItemHelp { get; set; }

        [Outlet]
        NSMenuItem MenuItemHide { get; set; }

        [Outlet]
        NSMenuItem MenuItemKnowledgeBase { get; set; }

        [Outlet]
        NSMenuItem MenuItemLiveChat { get; set; }

        [Outlet]
        NSMenuItem MenuItemQuit { get; set; }

        [Outlet]
        NSMenu menuMain { get; set; }

        [Outlet]
        NSMenu menuStatus { get; set; }

        [Outlet]
        NSMenuItem ShowUI { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (MenuItemAbout != null)
            {
                MenuItemAbout.Dispose();
                MenuItemAbout = null;
            }

            if (menuItemChangeIP != null)
            {
                menuItemChangeIP.Dispose();
                menuItemChangeIP = null;
            }

            if (menuItemChangeIPStatus != null)
            {
                menuItemChangeIPStatus.Dispose();
                menuItemChangeIPStatus = null;
            }

            if (menuItemConnect != null)
            {
                menuItemConnect.Dispose();
                menuItemConnect = null;
            }

            if (menuItemConnectStatus != null)
            {
                menuItemConnectStatus.Dispose();
                menuItemConnectStatus = null;
            }

            if (menuItemDisconnect != null)
            {
                menuItemDisconnect.Dispose();
                menuItemDisconnect = null;
            }

            if (menuItemDisconnectStatus != null)
            {
                menuItemDisconnectStatus.Dispose();
                menuItemDisconnectStatus = null;
            }

            if (MenuItemEmailSupport != null)
            {
                MenuItemEmailSupport.Dispose();
                MenuItemEmailSupport = null;
            }

            if (MenuItemForums != null)
            {
                MenuItemForums.Dispose();
                MenuItemForums = null;
            }

            if (MenuItemHelp != null)
            {
                MenuItemHelp.Dispose();
                MenuItemHelp = null;
            }

            if (MenuItemKnowledgeBase != null)
            {
                MenuItemKnowledgeBase.Dispose();
                MenuItemKnowledgeBase = null;
            }

            if (MenuItemLiveChat != null)
            {
                MenuItemLiveChat.Dispose();
                MenuItemLiveChat = null;
            }

            if (menuMain != null)
            {
                menuMain.Dispose();
                menuMain = null;
            }

            if (menuStatus != null)
            {
                menuStatus.Dispose();
                menuStatus = null;
            }

            if (ShowUI != null)
            {
                ShowUI.Dispose();
                ShowUI = null;
            }

            if (MenuItemHide != null)
            {
                MenuItemHide.Dispose();
                MenuItemHide = null;
            }

            if (MenuItemQuit != null)
            {
                MenuItemQuit.Dispose();
                MenuItemQuit = null;
            }
        }
    }
}
