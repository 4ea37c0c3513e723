using System;
using System.CodeDom.Compiler;
using MonoMac.Foundation;
using MonoMac.AppKit;


namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register ("ViewUpdateNotificationAccessoryController")]
	partial class ViewUpdateNotificationAccessoryController
	{
		[Outlet]
		MonoMac.AppKit.NSButton ChangelogButton { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField ChangelogLink { get; set; }

		[Action ("ChangelogButton_Activated:")]
		partial void ChangelogButton_Activated (MonoMac.AppKit.NSButton sender);

		void ReleaseDesignerOutlets ()
		{
			if (ChangelogLink != null) {
				ChangelogLink.Dispose ();
				ChangelogLink = null;
			}

			if (ChangelogButton != null) {
				ChangelogButton.Dispose ();
				ChangelogButton = null;
			}
		}
	}
}
