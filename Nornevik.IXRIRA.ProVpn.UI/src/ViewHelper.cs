/*
 * Puts a view into a placeholder view, replacing the placeholder's first subview if it has one,
 * and sizes the view to fill the placeholder.
 */
using System.Drawing;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public static class ViewHelper
    {
        public static void SubViewSet(this NSView placeholder, NSView view)
        {
            if (placeholder.Subviews.Length > 0)
                placeholder.ReplaceSubviewWith(placeholder.Subviews[0], view);
            else placeholder.AddSubview(view);

            // The placeholder's frame is in its superview's coordinates, so the origin is reset to
            // 0,0 to fit the view inside the placeholder's own bounds.
            RectangleF frameRect = placeholder.Frame;
            frameRect.X = 0;
            frameRect.Y = 0;

            view.Frame = frameRect;
        }

    }
}
