/*
 * Shows a speed-guide server list and a speed-guide history as two tabs of one tab view.
 * ViewRegisterProcess creates both child controllers through the registrar and stores them.
 * AwakeFromNib places each child's view in its nib placeholder and registers the tab view with the
 * pair. ViewActivateProcess turns the activation of either child into tab navigation.
 */
namespace Nornevik.IXRIRA.ProVpn.UI
{
	using System;
	using MonoMac.Foundation;
	using MonoMac.AppKit;
	using Unity;
	using Nornevik.IXRIRA.ProVpn.UI.Navigation;
    using QUALAREN;
	
	[Register("ViewSpeedGuideController")]
	public partial class ViewSpeedGuideController : ViewContainerController
	{
	    private readonly IVpnClientEngine _vpnClientEngine;

	    private IView _speedGuideServerListView;
		private IView _speedGuideHistoryView;

        #region Constructors

		// Called when created from unmanaged code
		public ViewSpeedGuideController(IntPtr handle)
			: base(handle)
		{
			
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ViewSpeedGuideController(NSCoder coder)
			: base(coder)
		{
			
		}


        [InjectionConstructor]
        public ViewSpeedGuideController(IVpnClientEngine vpnClientEngine)
            : base("ViewSpeedGuide", NSBundle.MainBundle)
        {
            if (vpnClientEngine == null)
            {
                throw new ArgumentNullException("vpnClientEngine");
            }
            _vpnClientEngine = vpnClientEngine;
        }

        #endregion

		public new ViewSpeedGuide View
		{
			get { return (ViewSpeedGuide)base.View; }
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// Both child fields come from ViewRegisterProcess; if it has not run before the nib
			// wakes, these lines throw a NullReferenceException.
			ServerListPlaceholder.SubViewSet(_speedGuideServerListView.View);
			HistoryPlaceholder.SubViewSet(_speedGuideHistoryView.View);
			// Unlike the IP address container, no tab is selected here, so the nib's saved
			// selection stays in effect.
			TabViewContainerRegister(TabView, new [] { _speedGuideServerListView, _speedGuideHistoryView });
		}

		
		protected override IView ViewRegisterProcess(IViewRegistrar viewRegistrar)
		{
			// The string keys name each child for the registrar; the server list view is what this
			// override returns to the container.
			_speedGuideServerListView = viewRegistrar.Register<ViewSpeedGuideServerListController>("SpeedGuideServerList");
			_speedGuideHistoryView = viewRegistrar.Register<ViewSpeedGuideHistoryController>("SpeedGuideHistory");
            return _speedGuideServerListView;
		}

		
	    protected override void ViewActivateProcess(IView view)
		{
		    TabViewNavigate(TabView, view);
		}
	}
}
