namespace Nornevik.IXRIRA.ProVpn.UI
{
	using System;

	using MonoMac.Foundation;
	using MonoMac.AppKit;

	
	[global::MonoMac.Foundation.RegisterAttribute ("ViewCountrySelection")]
	public partial class ViewCountrySelection : MonoMac.AppKit.NSView
	{

		public ViewCountrySelection(IntPtr handle) : base(handle)
		{
			this.Initialize();
		}

		[Export("initWithCoder:")]
		public ViewCountrySelection(NSCoder coder) : base(coder)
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
