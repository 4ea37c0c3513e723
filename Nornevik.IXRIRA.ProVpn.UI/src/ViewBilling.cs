using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewBilling")]
	public partial class ViewBilling : NSView
	{
#region Constructors

		// Called when created from unmanaged code
		public ViewBilling (IntPtr handle) : base (handle)
		{
            // Both constructors call Initialize, so shared setup belongs there whichever way the
            // view is created.
            Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ViewBilling (NSCoder coder) : base (coder)
		{
            Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

#endregion
    }
}
