/*
 * Shows IP address settings and IP address history as two tabs of one tab view.
 * ViewRegisterProcess creates both child controllers through the registrar. AwakeFromNib embeds
 * their views in the nib placeholders, selects the first tab and registers the tab view with both
 * children. ViewActivateProcess turns the activation of either child into tab navigation.
 */
namespace Nornevik.IXRIRA.ProVpn.UI
{
	using System;
	using MonoMac.Foundation;
	using MonoMac.AppKit;
	using Unity;
	using Nornevik.IXRIRA.ProVpn.UI.Navigation;
	using QUALAREN;

	[Register("ViewIPAddressController")]
	public partial class ViewIPAddressController : ViewContainerController
	{
	    private readonly IVpnClientManager _vpnClientManager;
		private readonly ISettingsProvider _settingsProvider;

        private IView _ipAddressSettingsView;
		private IView _ipAddressHistoryView;

		#region Constructors

		// Called when created from unmanaged code
		public ViewIPAddressController(IntPtr handle)
			: base(handle)
		{
			Initialize();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ViewIPAddressController(NSCoder coder)
			: base(coder)
		{
			Initialize();
		}


		[InjectionConstructor]
		public ViewIPAddressController(IVpnClientManager vpnClientManager, ISettingsProvider settingsProvider)
			: base("ViewIPAddress", NSBundle.MainBundle)
		{
			// Both dependencies are required; if either is null, construction stops with an
			// ArgumentNullException naming that parameter.
			if (vpnClientManager == null)
			{
				throw new ArgumentNullException("vpnClientManager");
			}
			if (settingsProvider == null)
			{
				throw new ArgumentNullException("settingsProvider");
			}

			_vpnClientManager = vpnClientManager;
			_settingsProvider = settingsProvider;

			Initialize();
		}
		#endregion

		public new ViewIPAddress View
		{
			get { return (ViewIPAddress)base.View; }
		}

		private void Initialize()
		{
		}

        public override void AwakeFromNib()
        {
		    base.AwakeFromNib();

		    // Relies on ViewRegisterProcess having set both child fields; if either is null, this
		    // throws.
		    _viewPlaceholderIPAddressSettings.SubViewSet(_ipAddressSettingsView.View);
		    _viewPlaceholderIPAddressHistory.SubViewSet(_ipAddressHistoryView.View);
		    // Tab 0 is selected explicitly before registration, so the first tab shows whatever
		    // selection the nib saved.
		    _tabView.SelectAt(0);
		    TabViewContainerRegister(_tabView, new [] { _ipAddressSettingsView, _ipAddressHistoryView });
        }

        protected override IView ViewRegisterProcess(IViewRegistrar viewRegistrar)
        {
			// The settings view is what this override returns to the container.
			_ipAddressSettingsView = viewRegistrar.Register<ViewIPAddressSettingsController>("IPAddressSettings");
			_ipAddressHistoryView = viewRegistrar.Register<ViewIPAddressHistoryController>("IPAddressHistory");
            return _ipAddressSettingsView;
        }

        protected override void ViewActivateProcess(IView view)
        {
            TabViewNavigate(_tabView, view);
        }
	}
}
