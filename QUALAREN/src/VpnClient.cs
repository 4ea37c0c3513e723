/*
 * Abstract base for VPN clients: subclasses supply connection start and stop and the service
 * state, and call the protected On* methods to raise events to subscribers. Dispose and the
 * finalizer share one routine that runs the virtual cleanup hooks, guarded by a flag.
 */
using System;
using System.Threading.Tasks;

namespace QUALAREN
{
    public abstract class VpnClient : IDisposable
    {
        /// <summary>
        /// Set at the end of Dispose(bool), so later calls return before running any hook again.
        /// </summary>
        private bool _isDisposed;
        public event EventHandler ConnectionClosedExternally;
        public event EventHandler LoginFailed;
        public event EventHandler DisposalRequested;
        public event EventHandler ConnectionCancelled;
        public event EventHandler<OutputReceivedEventArgs> OutputReceived;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public abstract bool IsOpenVpnServiceStopped { get; }
        /// <summary>
        /// Null until a subclass assigns it.
        /// </summary>
        public VpnClientExitReason? ExitReason { get; protected set; }
        public abstract Task StartConnection(Server server);
        public abstract Task StopConnection();
        public abstract Task StopConnectionIfExists();
        protected VpnClient()
        {
        }

        protected void OnConnectionClosedExternally(EventArgs args)
        {
            // Each On* method raises its event only when a handler is attached; handlers run
            // synchronously on the calling thread with this client as sender.
            if (ConnectionClosedExternally != null)
            {
                ConnectionClosedExternally(this, args);
            }
        }

        protected void OnLoginFailed(EventArgs args)
        {
            if (LoginFailed != null)
            {
                LoginFailed(this, args);
            }
        }

        protected void OnDisposalRequested(EventArgs args)
        {
            if (DisposalRequested != null)
            {
                DisposalRequested(this, args);
            }
        }

        protected void OnConnectionCancelled(EventArgs args)
        {
            if (ConnectionCancelled != null)
            {
                ConnectionCancelled(this, args);
            }
        }

        protected void OnOutputReceived(OutputReceivedEventArgs args)
        {
            if (OutputReceived != null)
            {
                OutputReceived(this, args);
            }
        }

        protected void OnMessageReceived(MessageReceivedEventArgs args)
        {
            if (MessageReceived != null)
            {
                MessageReceived(this, args);
            }
        }

        /// <summary>
        /// Calling this on a subclass that does not override it throws NotImplementedException.
        /// </summary>
        public virtual void CancelAuthentication()
        {
            throw new NotImplementedException("VPNClient.CancelAuthentication()");
        }

        public virtual void AuthenticateUser()
        {
        }

        protected virtual void DisposeManaged()
        {
        }

        protected virtual void DisposeUnmanaged()
        {
        }

        public void Dispose()
        {
            // Passing true runs both the managed and unmanaged hooks; SuppressFinalize then keeps
            // the finalizer from running.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }
            // The finalizer passes false, so only DisposeUnmanaged runs there.
            if (disposing)
            {
                DisposeManaged();
            }
            DisposeUnmanaged();

            _isDisposed = true;
        }

        /// <summary>
        /// Runs only when Dispose was never called.
        /// </summary>
        ~VpnClient()
        {
            Dispose(false);
        }
    }
}
