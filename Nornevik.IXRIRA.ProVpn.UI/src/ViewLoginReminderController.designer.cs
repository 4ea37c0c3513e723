using System;
using System.CodeDom.Compiler;
using MonoMac.Foundation;
using MonoMac.AppKit;


namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register ("ViewLoginReminderController")]
	partial class ViewLoginReminderController
	{

		[Outlet]
		MonoMac.AppKit.NSTextField Help { get; set; }


		[Outlet]
		MonoMac.AppKit.NSTextField PasswordRemind { get; set; }

		[Action ("PasswordRemind_Activated:")]
		partial void PasswordRemind_Activated (MonoMac.AppKit.NSButton sender);

		[Action ("Help_Activated:")]
		partial void Help_Activated (MonoMac.AppKit.NSButton sender);

		void ReleaseDesignerOutlets ()
		{
			if (Help != null) {
				Help.Dispose ();
				Help = null;
			}

			if (PasswordRemind != null) {
				PasswordRemind.Dispose ();
				PasswordRemind = null;
			}
		}
	}
}
