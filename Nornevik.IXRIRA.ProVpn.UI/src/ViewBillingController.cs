/*
 * Hosts the billing profile screen inside a placeholder view. When the registrar asks, it
 * registers a ViewBillingProfileController under the key "BillingProfile" and keeps the returned
 * view. After the nib loads, it places that view into ViewPlaceholder. Activation requests are
 * ignored.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using Unity;
using QUALAREN.DataTypes;
using QUALAREN;
using QUALAREN.Services;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewBillingController")]
	public partial class ViewBillingController : ViewContainerController
	{
        /// <summary>
        /// This is set only in ViewRegisterProcess and read in AwakeFromNib.
        /// </summary>
        IView _billingProfileView;

		#region Constructors
		
		// Called when created from unmanaged code
		public ViewBillingController (IntPtr handle) : base (handle)
		{
		}

        [Export ("initWithCoder:")]
		// Called when created directly from a XIB file
		public ViewBillingController (NSCoder coder) : base (coder)
		{
		}

        /// <summary>
        /// The injection constructor loads the "ViewBilling" nib from the main bundle.
        /// </summary>
        [InjectionConstructor]
		public ViewBillingController(): base("ViewBilling", NSBundle.MainBundle)
        {
        }
		#endregion

		new public ViewBilling View
        {
            get { return (ViewBilling)base.View; }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // This needs ViewRegisterProcess to have run first. Otherwise _billingProfileView is
            // still null at this point.
            ViewHelper.SubViewSet(ViewPlaceholder, _billingProfileView.View);
        }

        protected override IView ViewRegisterProcess(IViewRegistrar viewRegistrar)
        {
            _billingProfileView = viewRegistrar.Register<ViewBillingProfileController>("BillingProfile");
            return _billingProfileView;
        }

        protected override void ViewActivateProcess(IView view)
        {
           // Do nothing
        }
	}
}
