/*
 * Registers an NSView subclass under the Objective-C name ViewDashboardDisconnected so it can be
 * created from a nib; both native constructors go through the empty Initialize.
 */
using System;
using System.Security;
using QUALAREN;
using QUALAREN.Exceptions;
using MonoMac.AppKit;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Nornevik.IXRIRA.ProVpn;


namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register("ViewDashboardDisconnected")]
	public class ViewDashboardDisconnected : NSView
	{
		/// <summary>
		/// Used by the runtime to wrap a native object that already exists.
		/// </summary>
		public ViewDashboardDisconnected (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ViewDashboardDisconnected (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

        private void ReleaseDesignerOutlets()
		{
		}
	}
}
