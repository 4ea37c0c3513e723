using System;
using System.Linq;

using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    /// <summary>
    /// Window class for the login nib; both native constructors share Initialize.
    /// </summary>
    [Register("LoginWindow")]
    public class LoginWindow : NSWindow
    {

        #region Constructors
        
        // Called when created from unmanaged code
        public LoginWindow (IntPtr handle) : base (handle)
        {
            Initialize ();
        }
        // Called when created directly from a XIB file

        
        [Export ("initWithCoder:")]
        public LoginWindow (NSCoder coder) : base (coder)
        {
            Initialize ();
        }
        
        // Shared initialization code
        void Initialize ()
        {
        }

        #endregion		

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
