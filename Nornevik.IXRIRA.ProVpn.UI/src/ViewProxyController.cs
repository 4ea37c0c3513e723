/*
 * Shows the proxy settings page inside a container view. When the container's registration hook
 * runs, ViewRegisterProcess registers a ViewProxySettingsController under "ProxySettings" and
 * keeps the returned view. AwakeFromNib then puts that view into the ViewPlaceholder outlet.
 * AwakeFromNib reads _proxySettingsView without a null check, so the registration must have run
 * first.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Unity;
using MonoMac.Foundation;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register("ViewProxyController")]
	[SuppressMessage ("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
	public class ViewProxyController : ViewContainerController
	{
		#region Fields

		IView _proxySettingsView;

		#endregion

		#region ******** Constructors  ********

		public ViewProxyController (IntPtr handle)
			: base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public ViewProxyController (MonoMac.Foundation.NSCoder coder)
			: base (coder)
		{
		}

		/// <summary>
		/// Used by the Unity container; it loads the "ViewProxy" nib from the main bundle, and that
		/// nib connects ViewPlaceholder.
		/// </summary>
		[InjectionConstructor]
		public ViewProxyController()
			: base("ViewProxy", MonoMac.Foundation.NSBundle.MainBundle)
		{
		}

		#endregion
		
		public new ViewProxy View
		{
			get
			{
				return (ViewProxy)base.View;
			}
		}

		#region Methods
		#pragma warning disable 169
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			ViewHelper.SubViewSet (ViewPlaceholder, _proxySettingsView.View);
		}
		#pragma warning restore 169

		protected override IView ViewRegisterProcess (IViewRegistrar viewRegistrar)
		{
			// The stored reference is what AwakeFromNib embeds; it is also returned as this
			// container's registered view.
			_proxySettingsView = viewRegistrar.Register<ViewProxySettingsController>("ProxySettings");
			return _proxySettingsView;
		}

		/// <summary>
		/// Activation needs no extra work because the single child view is embedded once, in
		/// AwakeFromNib.
		/// </summary>
		protected override void ViewActivateProcess (IView view)
		{
		}
		#endregion

		#region Properties

		#pragma warning disable 169
		[Outlet]
		MonoMac.AppKit.NSView ViewPlaceholder { get; set; }

		#pragma warning restore 169
		#pragma warning disable 169
		void ReleaseDesignerOutlets()
		{
			if (ViewPlaceholder != null) {
				ViewPlaceholder.Dispose ();
				ViewPlaceholder = null;
			}
		}
		#pragma warning restore 169

		#endregion
	}
}
