/*
 * Runs the login dialog that supplies credentials to the credentials manager of the VPN client
 * engine. The stored user name and password fill the fields when the nib awakes, or on a later
 * Initialize once the window has loaded. Each edit is validated, and an invalid edit is rolled
 * back to the last accepted text. The login button is enabled only while both fields are
 * non-empty. Login hands the entered pair to the credentials manager and Cancel cancels the
 * pending authentication request; both then close the window.
 */
#region Using Directives

using System;
using System.Linq;

using MonoMac.Foundation;
using MonoMac.AppKit;

using QUALAREN;

#endregion

namespace Nornevik.IXRIRA.ProVpn.UI
{   
    [Register("LoginWindowController")]
    public class LoginWindowController : NSWindowController
    {
        #region Fields - Instance

        readonly IVpnClientEngine _vpnClientEngine;
        
		/// <summary>
		/// The last text that passed validation for each field, restored when a later edit fails;
		/// DisplayPrepare seeds both.
		/// </summary>
		string _username;
		string _password;                

        #endregion		

        #region Constructors

        #region Default
        
        // Called when created from unmanaged code
        public LoginWindowController (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public LoginWindowController (NSCoder coder) : base (coder)
        {
        }
        
        #endregion


        #region Custom

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginWindowController"/> class.
        /// </summary>
        /// <param name='vpnClientEngine'>
        /// Vpn client engine.
        /// </param>
        public LoginWindowController(IVpnClientEngine vpnClientEngine) : base("LoginWindow")
		{
            // Only this constructor sets the engine; the nib-based constructors leave it null, yet
            // DisplayPrepare and both button handlers dereference it.
            if (vpnClientEngine == null)
                throw new ArgumentNullException("vpnClientEngine");
            
            _vpnClientEngine = vpnClientEngine;
		}

        #endregion
        
        #endregion		

        public new LoginWindow Window
        {
            get { return (LoginWindow)base.Window; }
        }
        		
        #region Entrypoints - NSWindowController

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();

            // The fields are filled before the Changed handlers are attached.
            DisplayPrepare();

            UsernameField.Changed += UserName_Changed;
            PasswordField.Changed += Password_Changed;
        }

        #endregion
        
        #region API        
        
        public void Initialize()
        {
            // Before the window loads, its outlets are not connected, and AwakeFromNib will fill
            // them anyway, so only an already loaded window is refreshed here.
            if (IsWindowLoaded)
                DisplayPrepare();
        }
        
	    void DisplayPrepare() 
		{
            // Gives the user name field focus, reloads both stored values, records them as the
            // last accepted values and then recomputes the login button state.
            UsernameField.BecomeFirstResponder();

            CredentialsManager credentialsManager = _vpnClientEngine.VpnClientManager.CredentialsManager;

            UsernameField.StringValue = credentialsManager.UserName;
            PasswordField.StringValue = credentialsManager.PasswordGet();
            
            _username = UsernameField.StringValue;
            _password = PasswordField.StringValue;
            
            LoginCommandEnabledCheck();
        }

        void LoginCommandEnabledCheck()
        {
            // A value made only of spaces counts as non-empty here.
            LoginButton.Enabled =
                string.IsNullOrEmpty(UsernameField.StringValue) == false 
                &&
                string.IsNullOrEmpty(PasswordField.StringValue) == false;
        
        }
        
        #endregion

        #region EventHandlers - Cocoa 

        [Export("Cancel_Activated:")]
        void Cancel_Activated(NSButton sender)
        {
            try
            {
                CredentialsManager credentialsManager = _vpnClientEngine.VpnClientManager.CredentialsManager;
                credentialsManager.AuthenticationInfoRequestCancel();
                CocoaHelper.DialogClose(Window);
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }
        
        [Export("Login_Activated:")]
        void Login_Activated(NSButton sender)
        {
            // If providing the credentials throws, the exception manager handles it and
            // DialogClose is skipped, so the window stays open with the entered values.
            try
            {
                CredentialsManager credentialsManager = _vpnClientEngine.VpnClientManager.CredentialsManager;
                credentialsManager.AuthenticationInfoProvide(UsernameField.StringValue, PasswordField.StringValue);
                CocoaHelper.DialogClose(Window);
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }

        void UserName_Changed(object sender, EventArgs e)
        {
            try
            {
                // An edit that fails validation puts the field back to the previous accepted text,
                // so _username never holds a rejected value; the button state is rechecked either
                // way.
                bool validationOk = CredentialsManager.UserNameValidate(UsernameField.StringValue, false);
                if (validationOk)
                {
                    _username = UsernameField.StringValue;
                }
                else
                {
                    UsernameField.StringValue = _username;
                }
                LoginCommandEnabledCheck();
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }
        
        void Password_Changed(object sender, EventArgs e)
        {
            try
            {
                // The same rollback rule as for the user name, so _password always holds the last
                // password text that passed validation.
                bool validationOk = CredentialsManager.PasswordValidate(PasswordField.StringValue, false);
                if (validationOk)
                {
                    _password = PasswordField.StringValue;
                }
                else
                {
                    PasswordField.StringValue = _password;
                }
                LoginCommandEnabledCheck();
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }
        
        #endregion

        #region Outlets

        [Outlet]
        NSButton LoginButton { get; set; }

        [Outlet]
        NSSecureTextField PasswordField { get; set; }

        [Outlet]
        NSTextField UsernameField { get; set; }
        
        /// <summary>
        /// Disposes each connected outlet and nulls it, so a repeat call does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (PasswordField != null)
            {
                PasswordField.Dispose();
                PasswordField = null;
            }

            if (UsernameField != null)
            {
                UsernameField.Dispose();
                UsernameField = null;
            }

            if (LoginButton != null)
            {
                LoginButton.Dispose();
                LoginButton = null;
            }
        }

        #endregion
    }
}
