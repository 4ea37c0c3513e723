/*
 * Event data holding a message string that is not checked, so Message may be null.
 */
using System;

namespace QUALAREN
{
    public class WaitingForReconnectNotificationEventArgs : EventArgs
    {
        private String _message;

        public WaitingForReconnectNotificationEventArgs(String message)
        {
            _message = message;
        }

        public String Message
        {
            get { return _message; }
        }
    }
}
