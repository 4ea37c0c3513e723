namespace Nornevik.IXRIRA.ProVpn.UI
{
	using System;
	using MonoMac.Foundation;
	using MonoMac.AppKit;
	
	[global::MonoMac.Foundation.RegisterAttribute ("ViewDashboard")]
	public partial class ViewDashboard : MonoMac.AppKit.NSView
	{

		public ViewDashboard(IntPtr handle) : base(handle)
		{
			this.Initialize();
		}

		[Export("initWithCoder:")]
		public ViewDashboard(NSCoder coder) : base(coder)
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
