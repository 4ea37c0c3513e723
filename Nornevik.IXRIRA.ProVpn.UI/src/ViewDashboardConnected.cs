using System;
using System.CodeDom.Compiler;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	/// <summary>
	/// The registered name must match the class name used in the XIB, or the view cannot be loaded
	/// from it.
	/// </summary>
	[Register ("ViewDashboardConnected")]
	public class ViewDashboardConnected : NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public ViewDashboardConnected (IntPtr handle) : base (handle)
		{
			// Both constructors call Initialize so setup is the same however the view is created.
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ViewDashboardConnected (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion
		
		private void ReleaseDesignerOutlets ()
		{
		}
	}
}
