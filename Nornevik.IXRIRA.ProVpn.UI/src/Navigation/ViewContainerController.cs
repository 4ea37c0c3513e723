using System;
using System.Collections.Generic;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Nornevik.Util;

namespace Nornevik.IXRIRA.ProVpn.UI.Navigation
{
    /// <summary>
    /// A screen of the main window that holds views: it registers them, keeps the active one and
    /// shows the one activated, usually as a tab of one of its tab views.
    /// </summary>
    public abstract class ViewContainerController : NSViewController, IViewContainer
    {
        #region Fields

        private IView _activeView;

        /// <summary>
        /// The views each registered tab view shows, in the order given at registration.
        /// </summary>
        private readonly Dictionary<NSTabView, IView[]> _tabViews = new Dictionary<NSTabView, IView[]>();

        #endregion

        #region Constructors

        // Called when created from unmanaged code
        protected ViewContainerController(IntPtr handle)
            : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        protected ViewContainerController(NSCoder coder)
            : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        protected ViewContainerController(string nibName, NSBundle bundle)
            : base(nibName, bundle)
        {
        }

        #endregion

        #region IViewContainer

        public IView ActiveView
        {
            get { return _activeView; }
        }

        public void ViewActivate(IView view)
        {
            Validator.AssertNotNull(view, "view");

            _activeView = view;
            ViewActivateProcess(view);
        }

        /// <summary>
        /// The view the container returns from registration is its active view until another is
        /// activated.
        /// </summary>
        public void ViewRegister(IViewRegistrar viewRegistrar)
        {
            Validator.AssertNotNull(viewRegistrar, "viewRegistrar");

            _activeView = ViewRegisterProcess(viewRegistrar);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registers the container's views and returns the one shown first.
        /// </summary>
        protected abstract IView ViewRegisterProcess(IViewRegistrar viewRegistrar);

        /// <summary>
        /// Shows the activated view.
        /// </summary>
        protected abstract void ViewActivateProcess(IView view);

        /// <summary>
        /// Keeps the views a tab view shows, in the order of its tabs, for TabViewNavigate.
        /// </summary>
        protected void TabViewContainerRegister(NSTabView tabView, IView[] views)
        {
            Validator.AssertNotNull(tabView, "tabView");
            Validator.AssertNotNull(views, "views");

            _tabViews[tabView] = views;
        }

        /// <summary>
        /// Selects the tab of the view: the tab at the view's place in the registered order. A view
        /// that the tab view has no tab for leaves the selection as it is.
        /// </summary>
        protected void TabViewNavigate(NSTabView tabView, IView view)
        {
            Validator.AssertNotNull(tabView, "tabView");
            Validator.AssertNotNull(view, "view");

            IView[] views;
            if (!_tabViews.TryGetValue(tabView, out views))
                throw new InvalidOperationException("The tab view is not registered.");

            int index = Array.IndexOf(views, view);
            if (index >= 0 && index < tabView.Items.Length)
            {
                tabView.SelectAt(index);
            }
        }

        #endregion
    }
}
