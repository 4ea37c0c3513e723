using MonoMac.Foundation;
using System.CodeDom.Compiler;
using MonoMac.AppKit;
using System;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public partial class ViewLoadingFailed : NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public ViewLoadingFailed (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ViewLoadingFailed (NSCoder coder) : base (coder)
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
