using MonoMac.Foundation;
using System.CodeDom.Compiler;
using MonoMac.AppKit;
using System;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public partial class ViewCountrySelectionMap : NSView
    {
		#region Constructors
		
		// Called when created from unmanaged code
		public ViewCountrySelectionMap (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
        [Export ("initWithCoder:")]
		public ViewCountrySelectionMap (NSCoder coder) : base (coder)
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
