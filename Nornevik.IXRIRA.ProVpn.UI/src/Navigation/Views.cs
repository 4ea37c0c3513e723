/*
 * Lists the navigation targets. Numbering starts at 1, so the default zero value names no view.
 */
namespace Nornevik.IXRIRA.ProVpn.UI.Navigation
{
    public enum Views
    {
        Dashboard = 1,
        CountrySelection,
        IpAddress,
        SIB,
        SpeedGuide,
        Proxy,
        Billing
    }
}
