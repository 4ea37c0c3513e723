/*
 * Header view that paints its background with the ixrira_logo_filler.png image on each redraw.
 */
using System;
using System.Drawing;
using MonoMac.Foundation;
using MonoMac.AppKit;
using QUALAREN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewHeader")]
    public class ViewHeader : NSView
    {
        public ViewHeader (IntPtr handle) : base (handle)
        {
            Initialize();
        }
        [Export("initWithCoder:")]
        public ViewHeader (NSCoder coder) : base (coder)
        {
            Initialize();
        }

        void Initialize ()
        {
        }

	    /// <summary>
	    /// Only the dirty rectangle is repainted; any error is passed to the exception manager
	    /// instead of escaping the drawing call.
	    /// </summary>
	    public override void DrawRect(RectangleF dirtyRect)
		{
		    try
		    {
			    CocoaHelper.DrawBackground(this, dirtyRect, "ixrira_logo_filler.png");
			}
		    catch (Exception ex)
		    {
			    ServiceLocator.ExceptionManager.Handle(ex);
		    }
	    }

	    private void ReleaseDesignerOutlets()
	    {
	    }
    }
}
