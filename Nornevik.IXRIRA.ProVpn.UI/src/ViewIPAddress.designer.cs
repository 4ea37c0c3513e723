namespace Nornevik.IXRIRA.ProVpn.UI
{
	using System;

	using MonoMac.Foundation;
	using MonoMac.AppKit;

	[global::MonoMac.Foundation.RegisterAttribute ("ViewIPAddress")]
	public partial class ViewIPAddress : MonoMac.AppKit.NSView
	{

		public ViewIPAddress(IntPtr handle) : base(handle)
		{
			this.Initialize();
		}

		[Export("initWithCoder:")]
		public ViewIPAddress(NSCoder coder) : base(coder)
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
