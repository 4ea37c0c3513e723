/*
 * Immutable event data holding one flag, IsSameServerProvider, which is set at construction and
 * read-only afterward; the class has no other state.
 */
using System;

namespace QUALAREN
{
    public class ServerProviderSelectedChangedEventArgs : System.EventArgs
    {
        private readonly bool _isSameServerProvider;

        public ServerProviderSelectedChangedEventArgs(bool isSameServerProvider)
        {
            _isSameServerProvider = isSameServerProvider;
        }

        public bool IsSameServerProvider
        {
            get
            {
                return _isSameServerProvider;
            }
        }
    }
}
