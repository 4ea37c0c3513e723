/*
 * The NSView registered with the Objective-C runtime as ViewCountryList. It has the two
 * constructors the runtime uses to create it from a native handle or from a nib, and both call the
 * empty Initialize.
 */
using System;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using MonoMac.AppKit;
using MonoMac.Foundation;
using QUALAREN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register ("ViewCountryList")]
	public class ViewCountryList : NSView
	{
		public ViewCountryList(IntPtr handle) : base (handle)
		{
            Initialize();
		}

        [Export("initWithCoder:")]
        public ViewCountryList(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        private void ReleaseDesignerOutlets()
        {
        }
	}
}
