using System;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI.Navigation
{
    /// <summary>
    /// A view the navigator shows inside a view container: it is told when it is navigated to and
    /// asked before it is left.
    /// </summary>
    public class ViewController : NSViewController, IView
    {
        #region Constructors

        // Called when created from unmanaged code
        public ViewController(IntPtr handle)
            : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ViewController(NSCoder coder)
            : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public ViewController(string nibName, NSBundle bundle)
            : base(nibName, bundle)
        {
        }

        #endregion

        #region IView

        /// <summary>
        /// Called once the view has become the active one; views that refresh on showing override it.
        /// </summary>
        public virtual void OnNavigatedTo()
        {
        }

        /// <summary>
        /// Called before the view is left; a view that must keep the user (e.g. on invalid input)
        /// overrides it and returns false.
        /// </summary>
        public virtual bool OnNavigatedFrom()
        {
            return true;
        }

        #endregion
    }
}
