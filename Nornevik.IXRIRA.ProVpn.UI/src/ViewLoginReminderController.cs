/*
 * Controller for the login reminder view. After the nib loads, it turns two text fields into
 * hyperlinks to the password reminder and help pages. Its two button actions open the same pages
 * through the environment manager and pass any error to the exception manager.
 */
using MonoMac.Foundation;
using System.CodeDom.Compiler;
using MonoMac.AppKit;
using Nornevik.IXRIRA.ProVpn.UI;
using QUALAREN;
using System;
using ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public partial class ViewLoginReminderController : NSViewController
	{
		#region Constructors
		
		// Called when created from unmanaged code
		public ViewLoginReminderController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ViewLoginReminderController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public ViewLoginReminderController () : base ("ViewLoginReminder", NSBundle.MainBundle)
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			// These hyperlink targets match the addresses the action handlers open, so both paths
			// lead to the same page.
			CocoaHelper.ConvertToHyperlink (PasswordRemind, "https://vpn.provider.example/vpncontrol/password");
			CocoaHelper.ConvertToHyperlink (Help, "https://www.provider.example/help/");
		}
		#endregion
		
		//strongly typed view accessor
		public new ViewLoginReminder View {
			get {
				return (ViewLoginReminder)base.View;
			}
		}
		
		/// <summary>
		/// Wired through the nib action; exceptions are handed to the exception manager instead of
		/// leaving the handler.
		/// </summary>
		partial void PasswordRemind_Activated (NSButton sender)
		{
			try
			{
				ServiceLocator.EnvironmentManager.OpenLink ("https://vpn.provider.example/vpncontrol/password");
			}
			catch(Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}
		
		partial void Help_Activated (NSButton sender)
		{
			try
			{
				ServiceLocator.EnvironmentManager.OpenLink ("https://www.provider.example/help/");
			}
			catch(Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}
	}
}
