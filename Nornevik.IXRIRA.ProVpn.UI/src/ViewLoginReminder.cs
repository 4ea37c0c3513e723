using System.CodeDom.Compiler;
using MonoMac.Foundation;
using MonoMac.AppKit;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using System;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public partial class ViewLoginReminder : NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public ViewLoginReminder (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ViewLoginReminder (NSCoder coder) : base (coder)
		{
			Initialize ();
		}	
		
		#endregion

		#region Methods

		/// <summary>
		/// Shared by both constructors so that every creation path runs the same setup.
		/// </summary>
		private void Initialize ()
		{
		}

		#endregion
	}
}
