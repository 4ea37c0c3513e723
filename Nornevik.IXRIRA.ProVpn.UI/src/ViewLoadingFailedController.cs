using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using Unity;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	/// <summary>
	/// The dashboard's page for the LoadingFailed state; the dashboard swaps its tab in and out.
	/// </summary>
	[Register("ViewLoadingFailedController")]
	public partial class ViewLoadingFailedController : ViewController
	{
		#region Constructors

		// Called when created from unmanaged code
		public ViewLoadingFailedController(IntPtr handle)
			: base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ViewLoadingFailedController(NSCoder coder)
			: base(coder)
		{
		}

		/// <summary>
		/// Unity builds the controller through this constructor, which loads the "ViewLoadingFailed"
		/// nib from the main bundle.
		/// </summary>
		[InjectionConstructor]
		public ViewLoadingFailedController()
			: base("ViewLoadingFailed", NSBundle.MainBundle)
		{
		}

		#endregion

		public new ViewLoadingFailed View
		{
			get { return (ViewLoadingFailed)base.View; }
		}
	}
}
