/*
 * Window class registered for Cocoa. It is built either from a native handle or from a nib through
 * initWithCoder:, and both paths call Initialize, whose body is empty.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("SpeedGuideTestWindow")]
    public class SpeedGuideTestWindow : NSWindow
    {
        #region Constructors
        public SpeedGuideTestWindow(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SpeedGuideTestWindow (NSCoder coder) : base(coder)
        {
            Initialize ();
        }
		
        void Initialize()
        {
        }

        void ReleaseDesignerOutlets()
        {
        }
	
        #endregion
    }
}
