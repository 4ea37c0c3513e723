/*
 * Wraps one ServerBase for the speed guide list and tracks whether it is ticked. IsSelectedChanged
 * is raised only when the value actually changes, so assigning the same value twice fires one
 * event at most.
 */
using System;
using QUALAREN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class SpeedGuideServerListItem
    {
		#region Fields

        readonly ServerBase _server;
        bool _isSelected;
        
		#endregion
		
        public SpeedGuideServerListItem(ServerBase server)
        {
            if (server == null) throw new ArgumentNullException("server");

            _server = server;
        }

        public ServerBase Server
        {
            get { return _server; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnIsSelectedChanged(EventArgs.Empty);
                }
            }
        }
		
        public event EventHandler IsSelectedChanged;
        void OnIsSelectedChanged(EventArgs args)
        {
            // With no subscribers the event is null, so the call is skipped.
            if (IsSelectedChanged != null)
                IsSelectedChanged(this, args);
        }
    }
}
