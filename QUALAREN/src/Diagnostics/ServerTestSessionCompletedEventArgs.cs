/*
 * Event data telling session-completed handlers whether the session ended through cancellation;
 * the flag is fixed at construction.
 */
using System;

namespace QUALAREN.Diagnostics
{
    public class ServerTestSessionCompletedEventArgs : EventArgs
    {
        private readonly bool _isCancelled;

        public ServerTestSessionCompletedEventArgs(bool isCancelled)
        {
            _isCancelled = isCancelled;
        }

        public bool IsCancelled
        {
            get
            {
                return _isCancelled;
            }
        }
    }
}
