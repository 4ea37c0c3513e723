/*
 * Window class for the login notification nib, registered with the Objective-C runtime under its
 * own name; both native constructors call an empty Initialize hook, and its controller holds all
 * behaviour.
 */
using System;
using System.Runtime.CompilerServices;
using MonoMac.Foundation;
using MonoMac.AppKit;
using QUALAREN;
using GARVELIN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register("LoginNotificationWindow")]
    public class LoginNotificationWindow : NSWindow
    {
        public LoginNotificationWindow (IntPtr handle) : base(handle)
        {
            Initialize();
        }
        [Export("initWithCoder:")]
        public LoginNotificationWindow (NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize ()
        {
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
