/*
 * Window class for the message-with-timer nib, registered under its own name for the Objective-C
 * runtime; both native constructors run an empty Initialize hook, and its controller holds the
 * dialog's logic.
 */
using System;
using System.Runtime.CompilerServices;
using MonoMac.Foundation;
using MonoMac.AppKit;
using QUALAREN;
using GARVELIN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register("MessageWithTimerWindow")]
    public class MessageWithTimerWindow : NSWindow
    {
        public MessageWithTimerWindow (IntPtr handle) : base(handle)
        {
            Initialize();
        }
        [Export("initWithCoder:")]
        public MessageWithTimerWindow (NSCoder coder) : base(coder)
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
