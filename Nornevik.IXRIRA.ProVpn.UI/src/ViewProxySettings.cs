using System;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	/// <summary>
	/// Plain view of the proxy settings page; its controls are the controller's outlets.
	/// </summary>
	[Register("ViewProxySettings")]
	public class ViewProxySettings : NSView
	{
		#region ******** Constructors  ********
		// Called when created from unmanaged code
		public ViewProxySettings(IntPtr handle) : base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ViewProxySettings(NSCoder coder) : base(coder)
		{
		}

		#endregion
	}
}
