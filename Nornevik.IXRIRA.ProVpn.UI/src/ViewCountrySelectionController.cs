/*
 * Hosts a country list and a country map as two tabs of one tab view. ViewRegisterProcess creates
 * both child controllers through the registrar and keeps them in fields. AwakeFromNib then puts
 * each child's view into its nib placeholder and registers the tab view with both children.
 * ViewActivateProcess turns the activation of either child into tab navigation.
 */
namespace Nornevik.IXRIRA.ProVpn.UI
{
	using System;
	using System.Linq;
	using Unity;
	using MonoMac.AppKit;
	using MonoMac.Foundation;
	using Nornevik.IXRIRA.ProVpn.UI.Navigation;
    using QUALAREN;
	
	[Register("ViewCountrySelectionController")]
	public partial class ViewCountrySelectionController : ViewContainerController
	{
	    private readonly IVpnClientEngine _vpnClientEngine;

	    private IView _countryListView;
		private IView _countryMapView;

        #region Constructors

		// Called when created from unmanaged code
		public ViewCountrySelectionController(IntPtr handle)
			: base(handle)
		{
			
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ViewCountrySelectionController(NSCoder coder)
			: base(coder)
		{
			
		}


        [InjectionConstructor]
        public ViewCountrySelectionController(IVpnClientEngine vpnClientEngine)
            : base("ViewCountrySelection", NSBundle.MainBundle)
        {
            if (vpnClientEngine == null)
            {
                throw new ArgumentNullException("vpnClientEngine");
            }

            _vpnClientEngine = vpnClientEngine;
        }

        #endregion

		public new ViewCountrySelection View
		{
			get { return (ViewCountrySelection)base.View; }
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// Both fields are set in ViewRegisterProcess; if it has not run by the time the nib
			// wakes, these lines throw a NullReferenceException.
			CountryListPlaceholder.SubViewSet(_countryListView.View);
			MapPlaceholder.SubViewSet(_countryMapView.View);
			// The children are passed in list-then-map order, the same pair that was embedded just
			// above.
			TabViewContainerRegister(TabView, new [] { _countryListView, _countryMapView });
		}
		
	    protected override void ViewActivateProcess(IView view)
		{
		    TabViewNavigate(TabView, view);
		}

	    protected override IView ViewRegisterProcess(IViewRegistrar viewRegistrar)
		{
            // The string keys name each child for the registrar; the list view is what this
            // override returns to the container.
            _countryListView = viewRegistrar.Register<ViewCountryListController>("CountryList");
			_countryMapView = viewRegistrar.Register<ViewCountrySelectionMapController>("CountryMap");

            return _countryListView;
		}
    }
}
