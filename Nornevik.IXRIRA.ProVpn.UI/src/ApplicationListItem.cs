/*
 * Wraps an Application together with a selection flag for use in a list. Setting IsSelected raises
 * IsSelectedChanged only when the value actually changes. Items compare by application name, so a
 * list of them can be sorted directly.
 */
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Nornevik.Util;
using QUALAREN.DataTypes;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class ApplicationListItem: IComparable<ApplicationListItem>
    {
        #region Members

        private readonly Application _application;
        private bool _isSelected;

        #endregion

        #region Constructors

        /// <summary>
        /// A null application is rejected here because CompareTo and the ToList extension read
        /// Application with no further checks.
        /// </summary>
        public ApplicationListItem(Application application)
        {
            if(application == null) {
                throw new ArgumentNullException("application");
            }
            _application  = application;
        }

        #endregion

        #region Properties

        public Application Application
        {
            get { return _application; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The guard makes repeated assignments silent: setting true on an already selected
                // item raises nothing, while flipping false to true raises the event once.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnIsSelectedChanged(EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Events

        public event EventHandler IsSelectedChanged;
        private void OnIsSelectedChanged(EventArgs args)
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, args);
            }
        }

        #endregion

        #region IComparable implementation

        public int CompareTo(ApplicationListItem other)
        {
            // Ordering is the string comparison of the two names, so an item named "Alpha" sorts
            // before one named "Beta".
            return Application.Name.CompareTo(other.Application.Name);
        }

        #endregion
    }
}
