using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QUALAREN.DataTypes;
using QUALAREN.Services;
using ELDERIA;

namespace QUALAREN.Managers
{
    /// <summary>
    /// Keeps the application list and the SIB on/off state together: every change to the list is
    /// saved through the persistence helper before listeners are told, and enable/disable requests
    /// are ignored while one is already running.
    /// </summary>
    public class SIBManager
    {
        private ISibManagerCore _sibManagerCore;
        private SibEnabledSetting _sibEnabledSetting;
        private ISibPersistenceHelper _sibPersistenceHelper;
        private System.Collections.ObjectModel.ReadOnlyCollection<Application> _applications;
        private readonly IApplicationHelper _applicationHelper;
        private bool _isSibStatusChangingBusy;


        public SIBManager(IApplicationHelper applicationHelper, ISettingsProvider settingsProvider,
            ISibManagerCore sibManagerCore, ISibPersistenceHelper sibPersistenceHelper)
        {
            if (applicationHelper == null)
                throw new ArgumentNullException("applicationHelper");

            if (settingsProvider == null)
                throw new ArgumentNullException("settingsProvider");

            if (sibManagerCore == null)
                throw new ArgumentNullException("sibManagerCore");

            if (sibPersistenceHelper == null)
                throw new ArgumentNullException("sibPersistanceHelper");

            _applicationHelper = applicationHelper;

            // The setting starts from the persisted value, so IsSIBEnabled reflects the last saved
            // state until InitializeAsync or an enable/disable call changes it.
            _sibEnabledSetting = new SibEnabledSetting(settingsProvider);

            _sibManagerCore = sibManagerCore;

            _sibPersistenceHelper = sibPersistenceHelper;

            //Load persisted applications
            _applications = _sibPersistenceHelper.ApplicationsLoad();
        }

        /// <summary>
        ///     Notifies that SIB IsEnabled has been changed.
        /// </summary>
        public event EventHandler SibStatusChangedEvent
        {
            add { _sibEnabledSetting.SibStatusChangedEvent += value; }
            remove { _sibEnabledSetting.SibStatusChangedEvent -= value; }
        }

        public bool IsSIBEnabled
        {
            get { return _sibEnabledSetting.IsSIBEnabled; }
        }

        public bool IsSIBEnabledPersistedValue
        {
            get { return _sibEnabledSetting.IsSIBEnabledPersistedValue; }
        }

        public ReadOnlyCollection<Application> Applications
        {
            get { return _applications; }
        }

        public IApplicationHelper ApplicationHelper
        {
            get { return _applicationHelper; }
        }

        /// <summary>
        ///     Indicates that SIB status change is in progress (enabling or disabling)
        ///     Setter is private because this flag cannot be changed from outside
        /// </summary>
        public bool IsSibStatusChangingBusy
        {
            get { return _isSibStatusChangingBusy; }
            private set
            {
                // Only changes if needed
                if (value != _isSibStatusChangingBusy)
                {
                    _isSibStatusChangingBusy = value;
                    OnSibStatusChangingBusyChanged();
                }
            }
        }

        /// <summary>
        ///     Notifies that ApplicationList has been changed.
        /// </summary>
        public event EventHandler<ApplicationListChangedEventArgs> ApplicationListChanged;

        protected virtual void OnApplicationListChanged(ApplicationListChangedEventArgs args)
        {
            // Saving happens before listeners run, so a handler that reads the stored list sees
            // the change; if the save throws, no handler is called.
            _sibPersistenceHelper.ApplicationsSave(Applications);

            if (ApplicationListChanged != null)
                ApplicationListChanged(this, args);
        }

        /// <summary>
        ///     Fires when IsSibStatusChangingBusy is changed
        /// </summary>
        public event EventHandler SibStatusChangingBusyChanged;

        private void OnSibStatusChangingBusyChanged()
        {
            if (SibStatusChangingBusyChanged != null)
                SibStatusChangingBusyChanged(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Notifies that SIB Enable/Disable died because of a exception
        /// </summary>
        public event EventHandler<SibStatusChangingFailedArgs> SibStatusChangeFailedEvent;

        private void OnSibStatusChangeFailed(SibStatusChangingFailedArgs args)
        {
            if (SibStatusChangeFailedEvent != null)
                SibStatusChangeFailedEvent(this, args);
        }


        /// <summary>
        ///     Initialize the manager.
        /// </summary>
        /// <returns></returns>
        public async Task InitializeAsync()
        {
            // Passes false for persisting because the state is taken from the stored value, so
            // there is nothing new to write back.
            if (_sibEnabledSetting.IsSIBEnabledPersistedValue)
                await SibEnableAsync(false);
            else
                await SibDisableAsync(false);
        }


        public async Task DefaultApplicationsAdd()
        {
            Application[] browsers = await _applicationHelper.InstalledBrowsersGet();
            // An empty result adds nothing and so raises no list-changed event or save.
            if (browsers.Length > 0)
            {
                ApplicationAddRange(browsers);
            }
        }

        /// <summary>
        ///     Adds an application to the application list
        /// </summary>
        /// <param name="applicationFullPath">Full path to the application main binary</param>
        public void ApplicationAdd(string applicationFullPath)
        {
            if (string.IsNullOrEmpty(applicationFullPath))
                throw new ArgumentNullException("applicationFullPath");

            //Get the binary file name, because IXRIRA! service only knows the binary name only
            string processNameToCheck = Path.GetFileNameWithoutExtension(applicationFullPath);

            //Check duplication - the process name is already in the list or not
            if (IsApplicationWithTheSameNameAlreadyAdded(processNameToCheck))
                throw new SIBProcessAlreadyAddedException(processNameToCheck);

            ApplicationAddPerform(applicationFullPath);
        }

        /// <summary>
        ///     Enables Split IP.
        /// </summary>
        /// <param name="persistSibEnableValue">Specify if the enable value should be persisted</param>
        /// <returns></returns>
        public async Task SibEnableAsync(bool persistSibEnableValue)
        {
            // A second call made while a change is in progress returns at once without doing
            // anything, so callers cannot assume the requested state was reached.
            if (!IsSibStatusChangingBusy)
            {
                IsSibStatusChangingBusy = true;

                try
                {
                    // The feature is switched on before the stored state is updated; if this call
                    // throws, IsSIBEnabled keeps its old value.
                    await _sibManagerCore.SibEnableAsync(new Application[0]);

                    _sibEnabledSetting.SibEnabledSet(true, persistSibEnableValue);

                    // Only applications marked enabled are passed on, and only after the feature
                    // itself is on; an empty set skips the call.
                    Application[] enabledApps = Applications.Where(item => item.IsEnabled).ToArray();
                    if (enabledApps.Length > 0)
                    {
                        await _sibManagerCore.ApplicationRangeSibEnableAsync(true, enabledApps);
                    }
                }
                catch (Exception e)
                {
                    var args = new SibStatusChangingFailedArgs(true, e);
                    OnSibStatusChangeFailed(args);

                    // Listeners can set CatchExceptionAndIgnore to swallow the failure; otherwise
                    // it is rethrown after the busy flag is cleared.
                    IsSibStatusChangingBusy = false;
                    if (!args.CatchExceptionAndIgnore)
                        throw;
                }

                IsSibStatusChangingBusy = false;
            }
        }

        /// <summary>
        ///     Disables Split IP.
        /// </summary>
        /// <param name="persistSibEnableValue">Specify if the enable value should be persisted</param>
        /// <returns></returns>
        public async Task SibDisableAsync(bool persistSibEnableValue)
        {
            if (!IsSibStatusChangingBusy)
            {
                IsSibStatusChangingBusy = true;

                try
                {
                    await _sibManagerCore.SibDisableAsync();

                    _sibEnabledSetting.SibEnabledSet(false, persistSibEnableValue);
                }
                catch (Exception e)
                {
                    var args = new SibStatusChangingFailedArgs(false, e);
                    OnSibStatusChangeFailed(args);

                    IsSibStatusChangingBusy = false;
                    if (!args.CatchExceptionAndIgnore)
                        throw;
                }

                // This runs only when the busy check passed, so a call rejected for being busy
                // leaves the flag as it is.
                IsSibStatusChangingBusy = false;
            }
        }

        /// <summary>
        ///     Removes the given applications from the application list, disabling the enabled ones first.
        /// </summary>
        /// <param name="applications">The applications to remove</param>
        /// <returns></returns>
        public async Task ApplicationRemoveRangeAsync(Application[] applications)
        {
            var removedApps = new List<Application>(applications);
            // Only enabled applications are switched off before removal; if that call throws, the
            // list is left unchanged.
            Application[] enabledApps = removedApps.Where(item => item.IsEnabled).ToArray();
            if (enabledApps.Length > 0)
            {
                await _sibManagerCore.ApplicationRangeSibEnableAsync(false, enabledApps);
            }

            // Contains uses the default equality of Application, which compares references, so
            // only the same instances held in the list are removed.
            _applications = _applications.Where(item => !removedApps.Contains(item)).ToReadOnly();

            // The removed applications go as the second argument; the added ones are null.
            OnApplicationListChanged(new ApplicationListChangedEventArgs(null, applications));
        }

        /// <summary>
        ///     Enables or disables the given applications
        /// </summary>
        /// <param name="enable">True to enable</param>
        /// <param name="applications">The applications to change</param>
        /// <returns></returns>
        public async Task SIBEnableApplicationRange(bool enable, Application[] applications)
        {
            await _sibManagerCore.ApplicationRangeSibEnableAsync(enable, applications);

            // Both arguments are null because the membership is the same; the event mainly makes
            // the list be saved again.
            OnApplicationListChanged(new ApplicationListChangedEventArgs(null, null));
        }

        public void ApplicationAddRange(Application[] applications)
        {
            if (applications == null)
                throw new ArgumentNullException("applications");

            // Intersect picks up the Name-based comparer that Application implements, so an entry
            // with a name already in the list counts as a duplicate even when its path is
            // different.
            List<Application> duplicates = _applications.Intersect(applications).ToList();
            if (duplicates.Any())
                throw new Exception("Duplicate applications in the list");

            // A new read-only collection replaces the old one, so any collection a caller already
            // got from Applications stays as it was.
            _applications = _applications.Concat(applications).ToReadOnly();

            OnApplicationListChanged(new ApplicationListChangedEventArgs(applications, null));
        }

        private bool IsApplicationWithTheSameNameAlreadyAdded(string appName)
        {
            bool ret = false;
            // Comparing lower-cased names makes the check case-insensitive, unlike the
            // case-sensitive Intersect in ApplicationAddRange.
            Application[] apps = Applications.Where(app => app.Name.ToLower().Equals(appName.ToLower())).ToArray();
            if (apps.Any())
                ret = true;

            return ret;
        }

        private void ApplicationAddPerform(string applicationFullPath)
        {
            Application newApp = _applicationHelper.ApplicationFromPathGet(applicationFullPath);

            ApplicationAddRange(new Application[] { newApp });

        }
    }

    /// <summary>
    ///     Class that represents SIB enabled state and it's logic/storage
    /// </summary>
    public class SibEnabledSetting
    {
        private readonly ISettingsProvider _settingsProvider;

        private bool _sibEnabled;
        public event EventHandler SibStatusChangedEvent;

        private void OnSibStatusChanged()
        {
            // Notifies listeners
            if (SibStatusChangedEvent != null)
                SibStatusChangedEvent(this, EventArgs.Empty);
        }

        public SibEnabledSetting(ISettingsProvider settingsProvider)
        {
            if (settingsProvider == null)
                throw new ArgumentNullException("settingsProvider");

            _settingsProvider = settingsProvider;
            // At this point we set the temporary state for SIB based on persisted value
            // It may be changed by persisted value further
            _sibEnabled = _settingsProvider.IsSIBEnabled;
        }

        public bool IsSIBEnabled
        {
            get { return _sibEnabled; }
        }

        public bool IsSIBEnabledPersistedValue
        {
            get { return _settingsProvider.IsSIBEnabled; }
        }

        /// <summary>
        ///     Changes the enabled status
        /// </summary>
        /// <param name="enabled">The enabled state to set</param>
        /// <param name="persist">Specify if it should persist on the settings</param>
        public void SibEnabledSet(bool enabled, bool persist)
        {
            // Only changes if needed
            if (_sibEnabled != enabled)
            {
                _sibEnabled = enabled;

                // With persist false only the in-memory state changes, so
                // IsSIBEnabledPersistedValue can differ from IsSIBEnabled.
                if (persist)
                    _settingsProvider.IsSIBEnabled = enabled;

                OnSibStatusChanged();
            }
        }
    }

    public class SIBException : Exception
    {
        public SIBException(string message)
            : base(message)
        {
        }
    }

    public class SIBAppFirewallException : SIBException
    {
        public SIBAppFirewallException(string message)
            : base(message)
        {
        }
    }

    public class SIBKextControllerException : SIBException
    {
        public SIBKextControllerException(string message)
            : base(message)
        {
        }
    }

    public class SIBProcessAlreadyAddedException : SIBException
    {
        public string ProcessName { get; private set; }

        public SIBProcessAlreadyAddedException(string processName)
            : base(String.Format("Process {0} has already been added", processName))
        {
            ProcessName = processName;
        }
    }
}
