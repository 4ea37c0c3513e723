/*
 * Controller for the update notification accessory view. Initialize stores the changelog URL and
 * turns the link field into a hyperlink to it, and the button action opens the stored URL.
 */
using System;
using System.CodeDom.Compiler;
using MonoMac.Foundation;
using MonoMac.AppKit;
using QUALAREN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public partial class ViewUpdateNotificationAccessoryController : NSViewController
	{
		#region Fields

		private string _changelogUrl;

		#endregion
		
		#region Constructors
		
		// Called when created from unmanaged code
		public ViewUpdateNotificationAccessoryController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ViewUpdateNotificationAccessoryController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public ViewUpdateNotificationAccessoryController () : base ("ViewUpdateNotificationAccessory", NSBundle.MainBundle)
		{
		}

		#endregion
		
		// Strongly typed view accessor
		public new ViewUpdateNotificationAccessory View {
			get {
				return (ViewUpdateNotificationAccessory)base.View;
			}
		}

		#region Methods

		/// <summary>
		/// Must be called after the view's outlets are connected and before the button is used; a
		/// null URL is rejected with ArgumentNullException.
		/// </summary>
		public void Initialize (string changelogUrl)
        {
            if (changelogUrl == null)
            {
                throw new ArgumentNullException ("changelogUrl");
            }

			_changelogUrl = changelogUrl;
            CocoaHelper.ConvertToHyperlink (ChangelogLink, changelogUrl);
		}

		#endregion

		#region Event handlers

		partial void ChangelogButton_Activated (NSButton sender)
		{
			try
			{
				// Pressing the button before Initialize raises InvalidOperationException, which
				// the catch below hands to the exception manager, so no link opens.
				if (_changelogUrl == null)
				{
					throw new InvalidOperationException ("Changelog URL is not initialized.");
				}
				ServiceLocator.EnvironmentManager.OpenLink (_changelogUrl);
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}

		#endregion
	}
}
