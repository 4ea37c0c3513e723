/*
 * A custom NSView registered with the Objective-C runtime as ViewSpeedGuideHistory so that a nib
 * can create it; both native constructors run the same empty initialization hook.
 */
#region Using Directives

using System;
using System.Linq;

using MonoMac.Foundation;
using MonoMac.AppKit;

#endregion


namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewSpeedGuideHistory")]
    public class ViewSpeedGuideHistory : NSView
    {
        #region Constructors

        // Called when created from unmanaged code

        public ViewSpeedGuideHistory (IntPtr handle) : base (handle)
        {
            Initialize ();
        }
        
        // Called when created directly from a XIB file

        [Export ("initWithCoder:")]
        public ViewSpeedGuideHistory (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }		

        #endregion
        
        /// <summary>
        /// The view has no outlets, so this method has nothing to release.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
        }
    }
}
