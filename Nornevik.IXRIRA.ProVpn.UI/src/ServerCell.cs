/*
 * Text field cell registered with the Objective-C runtime as ServerCell. Each constructor only
 * passes through to NSTextFieldCell.
 */
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ServerCell")]
    public class ServerCell : NSTextFieldCell
    {
        public ServerCell()
        {
        }

        public ServerCell(NSCoder coder) : base (coder)
        {
        }

        public ServerCell(NSObjectFlag t) : base (t)
        {
        }

        public ServerCell(IntPtr handle) : base (handle)
        {
        }
    }
}
