/*
 * Declares an NSView subclass with the two constructors Cocoa uses: one with a handle to wrap an
 * existing native view, and initWithCoder to load it from a nib. Both call Initialize, which does
 * nothing.
 */
using System;

using MonoMac.CoreGraphics;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register ("ViewSpeedGuide")]
    public partial class ViewSpeedGuide : NSView
    {
        public ViewSpeedGuide (IntPtr handle)
            : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public ViewSpeedGuide (NSCoder coder)
            : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }

        void ReleaseDesignerOutlets ()
        {
        }
    }
}
