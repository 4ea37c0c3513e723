/*
 * Binds the Cocoa window registered as MainWindow to managed code. Both native construction paths,
 * from a handle or from a nib coder, run the same Initialize step.
 */
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;


namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register("MainWindow")]
    public class MainWindow : NSWindow
    {
		public MainWindow(IntPtr handle)
            : base(handle)
        {
			Initialize ();
		}

		[Export("initWithCoder:")]
		public MainWindow(NSCoder coder)
            : base (coder)
        {
			Initialize ();
		}

        #region -- Private Mehods --

		void ReleaseDesignerOutlets ()
		{ }

		private void Initialize ()
		{ }

        #endregion
    }
}
