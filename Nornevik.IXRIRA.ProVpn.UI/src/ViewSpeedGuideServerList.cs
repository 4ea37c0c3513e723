/*
 * NSView registered for Cocoa. Both constructors, from a handle or from a nib, call an empty
 * Initialize.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register("ViewSpeedGuideServerList")]
	public class ViewSpeedGuideServerList : NSView
	{
		#region Constructors

        public ViewSpeedGuideServerList(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public ViewSpeedGuideServerList (NSCoder coder) : base(coder)
		{
			Initialize ();
		}
		
        void Initialize()
        {
        }

		void ReleaseDesignerOutlets()
		{
        }
	
		#endregion		
    }
}
