/*
 * Defines the kinds of rows a server list can hold, and the cells and columns that a
 * country-selection table exposes. Other code uses these to draw group rows and server rows, each
 * with a selected cell, an included-in-random cell and a title cell.
 */
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    /// <summary>
    /// Numbering starts at 1, so the default zero value matches no member.
    /// </summary>
    public enum ServerItemType
    {
        Server = 1,
        ServerGroup,
        Random,
        RandomCustom
    }
    
    /// <summary>
    /// Server titles use a button cell, while group titles use a text cell.
    /// </summary>
    public interface ICountrySelectionServerListTable
    {
        NSTextFieldCell EmptyCell { get; }
        NSButtonCell GroupIsSelectedCell { get; }
        NSButtonCell GroupIsIncludedToRandomCell { get; }
        NSTextFieldCell GroupTitleCell { get; }
        
        NSButtonCell ServerIsIncludedToRandomCell { get; }
        NSButtonCell ServerIsSelectedCell { get; }
        NSButtonCell ServerTitleCell { get; }
        
        NSTableColumn GroupIsSelectedColumn { get; }
        NSTableColumn GroupIsIncludedToRandomColumn { get; }
        NSTableColumn GroupTitleColumn { get; }
        
        NSTableColumn ServerIsSelectedColumn { get; }
        NSTableColumn ServerIsIncludedToRandomColumn { get; }
        NSTableColumn ServerTitleColumn { get; }
    }
}
