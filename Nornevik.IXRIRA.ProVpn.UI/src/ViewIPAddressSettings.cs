/*
 * Registers the IP settings view class with the Objective-C runtime; the native-handle and NSCoder
 * constructors both run the same Initialize hook.
 */
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register ("ViewIPAddressSettings")]
	public class ViewIPAddressSettings : NSView
	{
		public ViewIPAddressSettings (IntPtr handle) : base (handle)
		{
            Initialize();
        }
		
		[Export ("initWithCoder:")]
		public ViewIPAddressSettings (NSCoder coder) : base (coder)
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
