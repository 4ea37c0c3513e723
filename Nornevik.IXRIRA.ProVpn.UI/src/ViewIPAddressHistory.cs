/*
 * Registers the IP history view class with the Objective-C runtime; the native-handle and NSCoder
 * constructors both run the same Initialize hook.
 */
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register ("ViewIPAddressHistory")]
	public class ViewIPAddressHistory : NSView
	{
		public ViewIPAddressHistory (IntPtr handle) : base (handle)
		{
            Initialize();
        }
		
		[Export ("initWithCoder:")]
		public ViewIPAddressHistory (NSCoder coder) : base (coder)
		{
            Initialize();
        }
     
        private void Initialize()
        {
        }

        void ReleaseDesignerOutlets ()
		{
		}
	}
}
