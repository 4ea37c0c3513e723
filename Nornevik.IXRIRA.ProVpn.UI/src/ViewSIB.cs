using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewSIB")]
    public partial class ViewSIB : NSView
    {
        #region Constructors

        // Called when created from unmanaged code
        public ViewSIB(IntPtr handle)
            : base(handle)
        {
            // Both constructors call Initialize, so shared setup goes there, not into either
            // constructor.
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ViewSIB(NSCoder coder)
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
