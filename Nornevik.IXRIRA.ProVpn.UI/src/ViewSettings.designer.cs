// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register ("ViewSettings")]
	public class ViewSettings : NSView
	{
        public ViewSettings(IntPtr handle) : base(handle)
        {
            Initialize();
        }


        [Export("initWithCoder:")]
        public ViewSettings(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        #region -- Private Mehods --

        private void Initialize()
        {
        }

        private void ReleaseDesignerOutlets()
        {
        }

        #endregion
	}
}
