/*
 * A text field cell that draws its attributed text centered vertically in the cell frame, set 1.5
 * units in from the frame's left edge.
 */
using System.Drawing;

using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class NSTextFieldCellVerticalAlign : NSTextFieldCell
    {
        public NSTextFieldCellVerticalAlign(NSFont Font)
        {
            this.Font = Font;
        }
        public override void DrawInteriorWithFrame(RectangleF cellFrame, NSView inView)
        {
            // Drawing goes through the overridden TitleRectForBounds, so the text lands at the
            // centered position.
            RectangleF titleRect = TitleRectForBounds(cellFrame);
            AttributedStringValue.DrawString(titleRect); 
        }
        public override RectangleF TitleRectForBounds(RectangleF theRect)
        {
            RectangleF titleFrame = base.TitleRectForBounds(theRect);
            SizeF titleSize = AttributedStringValue.Size;
            // For example, a frame at Y 0 with height 20 and text of height 14 gives Y = 0 + (20 -
            // 14) / 2 = 3.
            titleFrame.Y = theRect.Y + (theRect.Size.Height - titleSize.Height) / 2.0f;
            titleFrame.X = theRect.X + 1.5f;
            return titleFrame;
        }
    }
}
