using MonoMac.Foundation;
using System.CodeDom.Compiler;
using MonoMac.AppKit;
using System;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public partial class ViewUpdateNotificationAccessory : NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public ViewUpdateNotificationAccessory (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ViewUpdateNotificationAccessory (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Shared by both constructors so that a view made from unmanaged code and one decoded from
		/// the XIB get the same setup.
		/// </summary>
		private void Initialize ()
		{
		}

		#endregion
	}
}
