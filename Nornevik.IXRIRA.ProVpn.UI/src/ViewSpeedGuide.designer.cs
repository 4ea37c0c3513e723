namespace Nornevik.IXRIRA.ProVpn.UI
{
	using System;

	using MonoMac.Foundation;
	using MonoMac.AppKit;

	public partial class ViewSpeedGuide : MonoMac.AppKit.NSView
	{

		public ViewSpeedGuide(IntPtr handle) : base(handle)
		{
			this.Initialize();
		}

		public ViewSpeedGuide(NSCoder coder) : base(coder)
		{
			this.Initialize();
		}

		void Initialize()
		{
		}

		void ReleaseDesignerOutlets()
		{
		}
	}
}
