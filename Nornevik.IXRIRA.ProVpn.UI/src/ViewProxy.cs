using System;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	/// <summary>
	/// Plain container view for the proxy page. It has no outlets or drawing of its own.
	/// </summary>
	[Register("ViewProxy")]
	public class ViewProxy : NSView
	{
		#region ******** Constructors  ********
		// Called when created from unmanaged code
		public ViewProxy(IntPtr handle) : base(handle)
		{
			
			// Both construction paths share one initializer, which is empty now.
			this.Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ViewProxy(MonoMac.Foundation.NSCoder coder) : base(coder)
		{
			this.Initialize();
		}

		void Initialize ()
		{
		}

		#endregion

		/// <summary>
		/// Nothing to release, since this view declares no outlets.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
		}
	}
}
