using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewBillingProfile")]
	public partial class ViewBillingProfile : NSView
	{
#region Constructors

		// Called when created from unmanaged code
		public ViewBillingProfile (IntPtr handle) : base (handle)
		{
            // Both constructors call Initialize, so setup placed there runs whether the view comes
            // from native code or a XIB.
            Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ViewBillingProfile (NSCoder coder) : base (coder)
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
