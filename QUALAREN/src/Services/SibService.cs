/*
 * Exposes SIB state and operations through ISibService by forwarding every member to one
 * SIBManager supplied at construction. Properties read the manager's current values, the four
 * events attach and detach handlers directly on the manager's events, and the async methods await
 * the manager's tasks so their failures surface to the caller. The two EventArgs classes carry the
 * data raised on ApplicationListChanged and SibStatusChangeFailedEvent.
 */
using System;
using System.Threading.Tasks;
using QUALAREN.DataTypes;
using System.Collections.ObjectModel;
using QUALAREN.Managers;

namespace QUALAREN.Services
{
    public class ApplicationListChangedEventArgs : EventArgs
    {
        private readonly Application[] _applicationsAdded;
        private readonly Application[] _applicationsRemoved;

        /// <summary>
        /// Keeps the arrays as passed, without copying, so a caller changing them afterwards
        /// changes what listeners see; no null check is made on either.
        /// </summary>
        public ApplicationListChangedEventArgs(Application[] applicationsAdded, Application[] applicationsRemoved)
        {
            _applicationsAdded = applicationsAdded;
            _applicationsRemoved = applicationsRemoved;
        }

        public Application[] ApplicationsAdded
        {
            get { return _applicationsAdded; }
        }

        public Application[] ApplicationsRemoved
        {
            get { return _applicationsRemoved; }
        }
    }

    public class SibStatusChangingFailedArgs : EventArgs
    {
        /// <summary>
        /// The failure handed to listeners; the second constructor wraps any other exception type,
        /// so this is never an exception of another type.
        /// </summary>
        private readonly SIBException _exc;

        public SibStatusChangingFailedArgs(SIBException exc)
        {
            _exc = exc;
        }

        /// <summary>
        /// Wraps any failure of an enable (true) or disable (false) request; an error that is not
        /// a SIBException keeps its message.
        /// </summary>
        public SibStatusChangingFailedArgs(bool enabling, Exception exc)
            : this(exc as SIBException ?? new SIBException(exc.Message))
        {
        }

        public SIBException SIBException
        {
            get { return _exc; }
        }

        /// <summary>
        /// A listener sets this to have the failure swallowed instead of rethrown.
        /// </summary>
        public bool CatchExceptionAndIgnore { get; set; }
    }
    
    class SIBService : ISibService
    {
        private readonly SIBManager _sibManager;

        public SIBService(SIBManager sibManager)
        {
            // Rejecting null here means every later member can use _sibManager without a check.
            if(sibManager == null)
            {
                throw new ArgumentNullException("sibManager");
            }

            _sibManager = sibManager;
        }

        public SIBManager SIBManager
        {
            get { return _sibManager; }
        }

        public ReadOnlyCollection<Application> Applications
        {
            get
            {
                return _sibManager.Applications;
            }
        }

        public bool IsSIBEnabled
        {
            get
            {
                return _sibManager.IsSIBEnabled;
            }
        }

        public bool IsSIBEnabledPersistedValue
        {
            get { return _sibManager.IsSIBEnabledPersistedValue; }
        }

        public bool IsSibStatusChangingBusy
        {
            get
            {
                return _sibManager.IsSibStatusChangingBusy;
            }
        }

        public event EventHandler<ApplicationListChangedEventArgs> ApplicationListChanged
        {
            add
            {
                // Handlers are stored on the manager, not on this object, so they stay attached to
                // the manager and must be removed through this event or the manager.
                _sibManager.ApplicationListChanged += value;
            }
            remove
            {
                _sibManager.ApplicationListChanged -= value;
            }
        }

        public event EventHandler<SibStatusChangingFailedArgs> SibStatusChangeFailedEvent
        {
            add
            {
                _sibManager.SibStatusChangeFailedEvent += value;
            }
            remove
            {
                _sibManager.SibStatusChangeFailedEvent -= value;
            }
        }

        public event EventHandler SibStatusChangingBusyChanged
        {
            add
            {
                _sibManager.SibStatusChangingBusyChanged += value;
            }
            remove
            {
                _sibManager.SibStatusChangingBusyChanged -= value;
            }
        }

        public event EventHandler SibStatusChangedEvent
        {
            add
            {
                _sibManager.SibStatusChangedEvent += value;
            }
            remove
            {
                _sibManager.SibStatusChangedEvent -= value;
            }
        }

        public async Task SibStatusChangeAsync(bool enable)
        {
            if (enable)
            {
                // Both branches pass true to the manager; the flag chooses only which of the two
                // manager calls runs.
                await _sibManager.SibEnableAsync(true);
            }
            else
            {
                await _sibManager.SibDisableAsync(true);
            }
        }

        public async Task DefaultApplicationsAdd()
        {
            // Awaited so a fault in the manager's task is rethrown to whoever awaits this method.
            await _sibManager.DefaultApplicationsAdd();
        }

        public void ApplicationAdd(string applicationFullPath)
        {
            // The only synchronous change; it returns once the manager's call returns.
            _sibManager.ApplicationAdd(applicationFullPath);
        }

        public async Task ApplicationRemoveRangeAsync(Application[] applications)
        {
            await _sibManager.ApplicationRemoveRangeAsync(applications);
        }

        public async Task SIBEnableApplicationRange(bool enable, Application[] applications)
        {
            // The enable flag and array are passed unchanged; the manager decides how each
            // application is enabled or disabled.
            await _sibManager.SIBEnableApplicationRange(enable, applications);
        }
    }
}
