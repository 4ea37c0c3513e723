using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewSIBSettings")]
    public partial class ViewSIBSettings : NSView
    {
        #region Constructors

        // Called when created from unmanaged code
        public ViewSIBSettings(IntPtr handle)
            : base(handle)
        {
            // Both constructors call Initialize, so setup placed there applies whether the view
            // comes from native code or a XIB.
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ViewSIBSettings(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion
    }
}
