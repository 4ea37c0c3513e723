#region Using Directives

using System;
using System.Linq;

using MonoMac.Foundation;
using MonoMac.AppKit;

#endregion


namespace Nornevik.IXRIRA.ProVpn.UI
{
    /// <summary>
    /// IP History NSTableView sheet component
    /// </summary>

    [Register("IPHistoryTableCellView")]
    public class IPHistoryTableCellView : NSView
    {	
        #region Constructors

        // Called when created from unmanaged code
        public IPHistoryTableCellView (IntPtr handle) : base (handle)
        {
            // Both native construction paths go through Initialize so setup lives in one place.
            Initialize ();
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public IPHistoryTableCellView (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }

        #endregion
    }
}
