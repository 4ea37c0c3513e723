/*
 * Turns NSTabView delegate callbacks into .NET events. Before a tab switch,
 * ShouldSelectTabViewItem raises TabViewItemSelecting with a cancelable args object, and its
 * answer to AppKit is the negation of Cancel. After the switch, DidSelect raises
 * TabViewItemSelected. Both args types reject a null item through Validator.AssertNotNull.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using Nornevik.Util;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class TabViewEventDelegate: NSTabViewDelegate
    {
        public event EventHandler<TabViewItemSelectingEventArgs> TabViewItemSelecting;
        protected virtual void OnTabViewItemSelecting(TabViewItemSelectingEventArgs args)
        {
            if (TabViewItemSelecting != null)
            {
                TabViewItemSelecting(this, args);
            }
        }

        public event EventHandler<TabViewItemSelectedEventArgs> TabViewItemSelected;
        protected virtual void OnTabViewItemSelected(TabViewItemSelectedEventArgs args)
        {
            if (TabViewItemSelected != null)
            {
                TabViewItemSelected(this, args);
            }
        }

        /// <summary>
        /// Every handler receives the same args instance, so the last handler to set Cancel
        /// decides. With no subscribers Cancel stays false and the switch is allowed.
        /// </summary>
        public override bool ShouldSelectTabViewItem(NSTabView tabView, NSTabViewItem item)
        {
            var args = new TabViewItemSelectingEventArgs(item);
            OnTabViewItemSelecting(args);
            return !args.Cancel;
        }

        public override void DidSelect(NSTabView tabView, NSTabViewItem item)
        {
            var args = new TabViewItemSelectedEventArgs(item);
            OnTabViewItemSelected(args);
        }
    }

    public class TabViewItemSelectingEventArgs : EventArgs
    {
        #region Members
        
        private readonly NSTabViewItem _item;

        #endregion

        #region Constructors

        public TabViewItemSelectingEventArgs(NSTabViewItem item)
        {
            Validator.AssertNotNull(item, "item");
            _item = item;
            // Cancel starts as false, so a switch goes ahead unless some handler sets it to true.
            Cancel = false;
        }

        #endregion

        #region Properties

        public NSTabViewItem Item
        {
            get { return _item; }
        }

        public bool Cancel { get; set; }

        #endregion
    }

    public class TabViewItemSelectedEventArgs : EventArgs
    {
        #region Members
        
        private readonly NSTabViewItem _item;

        #endregion

        #region Constructors

        public TabViewItemSelectedEventArgs(NSTabViewItem item)
        {
            Validator.AssertNotNull(item, "item");
            _item = item;
        }

        #endregion

        #region Properties

        public NSTabViewItem Item
        {
            get { return _item; }
        }

        #endregion
    }
}
