/*
 * Hosts the settings screen for this section inside a placeholder view. When the registrar asks,
 * it registers a ViewSIBSettingsController under "SIBSettings" and keeps the returned view.
 * AwakeFromNib then inserts that view into ViewPlaceholder. Each of the three constructors calls
 * the shared Initialize, which currently has an empty body. Activation requests are ignored.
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
    [Register("ViewSIBController")]
    public partial class ViewSIBController : ViewContainerController
    {
        /// <summary>
        /// This is assigned only by ViewRegisterProcess and used when the nib wakes.
        /// </summary>
        IView _sibSettingsView;

        #region Constructors

        // Called when created from unmanaged code
        public ViewSIBController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        // Called when created directly from a XIB file
        public ViewSIBController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// The constructor used for dependency injection loads the "ViewSIB" nib from the main
        /// bundle.
        /// </summary>
        [InjectionConstructor]
        public ViewSIBController() : base("ViewSIB", NSBundle.MainBundle)
        {
            Initialize();
        }
        #endregion

        new public ViewSIB View
        {
            get { return (ViewSIB)base.View; }
        }

        // Shared initialization code
        void Initialize()
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // The settings view must already be registered at this point. Otherwise
            // _sibSettingsView is null.
            ViewHelper.SubViewSet(ViewPlaceholder, _sibSettingsView.View);
        }

        protected override IView ViewRegisterProcess(IViewRegistrar viewRegistrar)
        {
            // The key passed here is the name under which the registrar records the settings view.
            _sibSettingsView = viewRegistrar.Register<ViewSIBSettingsController>("SIBSettings");
            return _sibSettingsView;
        }

        protected override void ViewActivateProcess(IView view)
        {
            // Do nothing
        }
    }
}
