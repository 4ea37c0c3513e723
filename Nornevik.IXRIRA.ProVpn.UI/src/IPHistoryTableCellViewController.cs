/*
 * Controller for the IP history cell view. The parameterless constructor loads the
 * IPHistoryTableCellView nib from the main bundle, and View returns the loaded view cast to
 * IPHistoryTableCellView.
 */
#region Using Directives

using System;
using System.Linq;

using MonoMac.Foundation;
using MonoMac.AppKit;

#endregion


namespace Nornevik.IXRIRA.ProVpn.UI
{
    /// <summary>
    /// IP History NSTableView sheet controller.
    /// </summary>
    
    [Register("IPHistoryTableCellViewController")]
    public class IPHistoryTableCellViewController : NSViewController
    {        
        #region Constructors

        // Called when created from unmanaged code
        public IPHistoryTableCellViewController (IntPtr handle) : base (handle)
        {
            Initialize ();
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public IPHistoryTableCellViewController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }
        
        public IPHistoryTableCellViewController () : base ("IPHistoryTableCellView", NSBundle.MainBundle)
        {
            Initialize ();
        }

        /// <summary>
        /// Each constructor runs this hook, and it does nothing.
        /// </summary>
        void Initialize ()
        {
        }

        #endregion

        /// <summary>
        /// The cast throws InvalidCastException if the view loaded from the nib is of another
        /// class.
        /// </summary>
        public new IPHistoryTableCellView View {
            get { return (IPHistoryTableCellView)base.View; }
        }
        
    }
    
}
