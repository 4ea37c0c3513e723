/*
 * Feeds the IP history table from the history manager and shows the newest item in the first row
 * by reversing the row index against the current item count. For each cell it reuses a view from
 * the table by identifier or creates one. It fills the cell text from the item field that the
 * column identifier selects and adds a flag image for the server column. Any column other than
 * DateTime, ServerName and IPAddress raises an exception.
 */
#region Using Directives

using System;

using MonoMac.AppKit;

#endregion


namespace Nornevik.IXRIRA.ProVpn.UI
{
    /// <summary>
    /// Data source for IP History NSTableView.
    /// </summary>
    
    public class TableViewSourceIPHistory : NSTableViewSource
    {
        #region Fields

        readonly QUALAREN.IPHistoryManager _ipHistoryManager;
        
        #endregion
        
        
        #region Constructors

        public TableViewSourceIPHistory(QUALAREN.IPHistoryManager ipHistoryManager)
            : base()
        {
            if (ipHistoryManager == null)
                throw new ArgumentNullException("ipHistoryManager");
            
            _ipHistoryManager = ipHistoryManager;
        }

        #endregion		


        #region Overrides
        
        public override int GetRowCount(NSTableView tableView)
        {
            // The count is read from the manager on every call rather than cached, so the row
            // count follows the manager's current contents.
            return _ipHistoryManager.IPHistoryItemsCount();
        }
        
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            // For an unknown column identifier this call throws before any view is made.
            string cellString = CellStringGet(tableColumn, row);
            NSTableCellView nSTableCellView = null;            
            switch (tableColumn.Identifier)
            {
                case "DateTime":
                {
                    // MakeView returns a reusable view with this identifier or null; on null a new
                    // cell view is created with the identifier set so the table can reuse it
                    // later.
                    nSTableCellView = (NSTableCellView)tableView.MakeView("CellDateTime", this);
                    if (nSTableCellView == null)
                        nSTableCellView = new NSTableCellView { Identifier = "CellDateTime" };

                    nSTableCellView.TextField.StringValue = cellString;
                    return nSTableCellView;
                }
                
                case "ServerName":
                {
                    nSTableCellView = (NSTableCellView)tableView.MakeView("CellServerName", this);
                    if (nSTableCellView == null)
                        nSTableCellView = new NSTableCellView { Identifier = "CellServerName" };

                    // The country code comes from the same reversed row as the text, so the flag
                    // and the server name describe one item.
                    string countryCode = CountryCodeGet(row);
                    nSTableCellView.ImageView.Image = ResourceManager.FlagImageGet(countryCode);

                    nSTableCellView.TextField.StringValue = cellString;
                    return nSTableCellView;
                }
                    
                case "IPAddress":
                {                    
                    nSTableCellView = (NSTableCellView)tableView.MakeView("CellDateTime", this);
                    if (nSTableCellView == null)
                        nSTableCellView = new NSTableCellView { Identifier = "CellDateTime" };

                    nSTableCellView.TextField.StringValue = cellString;
                    return nSTableCellView;
                }

                default:
                    throw new Exception("TableColumn Identifier not valid");
            }
        }
        
        string CellStringGet(NSTableColumn tableColumn, int row)
        {
            string item = string.Empty;
            // Row 0 maps to the last item: with 5 items, row 0 reads index 4 and row 4 reads index
            // 0.
            int rowReversed = _ipHistoryManager.IPHistoryItemsCount() - row - 1;
            QUALAREN.IPHistoryItem ipHistoryItem = _ipHistoryManager.IPHistoryItemGet(rowReversed);
            switch (tableColumn.Identifier)
            {
                case "DateTime":
                    // Short date followed by long time, both formatted with the current culture.
                    item = ipHistoryItem.TimeStamp.ToShortDateString() + " " + ipHistoryItem.TimeStamp.ToLongTimeString();
                    break;
                
                case "ServerName":
                    item = ipHistoryItem.ServerName;
                    break;
                    
                case "IPAddress":
                    item = ipHistoryItem.IPAddress;
                    break;

                default:
                    throw new Exception("TableColumn Identifier not valid");
            }
            return item;
        }
        
        string CountryCodeGet(int row)
        {
            string cellString = string.Empty;
            // Uses the same reversal as CellStringGet, so a given row reads the same item in both
            // methods.
            int rowReversed = _ipHistoryManager.IPHistoryItemsCount() - row - 1;
            
            QUALAREN.IPHistoryItem ipHistoryItem = _ipHistoryManager.IPHistoryItemGet(rowReversed);
            cellString = ipHistoryItem.CountryCode;
            
            return cellString;
        }
        
        #endregion        
    }
}
