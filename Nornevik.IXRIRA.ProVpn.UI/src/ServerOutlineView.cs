/*
 * Outline view that merges cells on top-level rows. On a level-0 row, columns 0 to 2 keep their
 * normal frames. Column 3 spans its own frame plus every visible column from index 4 on. Columns
 * after 3 get an empty frame. Rows at deeper levels keep their standard frames.
 */
using System;
using System.Drawing;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ServerOutlineView")]
    public class ServerOutlineView : NSOutlineView
    {
        public ServerOutlineView()
        {
        }

        public ServerOutlineView(NSCoder coder) : base (coder)
        {
        }

        public ServerOutlineView(NSObjectFlag t) : base (t)
        {
        }

        public ServerOutlineView(IntPtr handle) : base (handle)
        {
        }

        public override RectangleF GetCellFrame(int column, int row)
        {
            RectangleF rect;

            if (LevelForRow(row) == 0)
            {
                //-- Special group
                if (column < 3)
                {
                    rect = base.GetCellFrame(column, row);
                }
                else if (column == 3)
                {
                    rect = base.GetCellFrame(column, row);
                    var columns = TableColumns();

                    // Hidden columns are skipped, so only visible columns widen the merged frame.
                    for (int idx = 4; idx < ColumnCount; idx += 1)
                    {
                        if (columns[idx].Hidden) continue;

                        var rectNext = base.GetCellFrame(idx, row);
                        rect = RectangleF.Union(rect, rectNext);
                    }
                }
                else
                {
                    // Column 3's frame already covers these columns, so they get a zero rectangle.
                    rect = new RectangleF(0, 0, 0, 0);
                }
            }
            else
            {
                rect = base.GetCellFrame(column, row);
            }

            return rect;
        }
    }
}
