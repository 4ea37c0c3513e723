/*
 * SIB contract: the application list, the live and persisted enabled flags, and a busy flag.
 * Status changes, default adds and range removal or toggling return tasks, while ApplicationAdd
 * returns void. Events report list changes, busy changes, status changes and failed status
 * changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using QUALAREN.DataTypes;

namespace QUALAREN.Services
{
    public interface ISibService
    {
        ReadOnlyCollection<Application> Applications { get; }
        
        bool IsSIBEnabled { get; }

        bool IsSIBEnabledPersistedValue { get; }

        bool IsSibStatusChangingBusy { get; }

        event EventHandler<ApplicationListChangedEventArgs> ApplicationListChanged;

        event EventHandler SibStatusChangingBusyChanged;

        event EventHandler SibStatusChangedEvent;

        event EventHandler<SibStatusChangingFailedArgs> SibStatusChangeFailedEvent;

        Task SibStatusChangeAsync(bool enable);

        Task DefaultApplicationsAdd();

        void ApplicationAdd(string applicationFullPath);

        Task ApplicationRemoveRangeAsync(Application[] applications);

        Task SIBEnableApplicationRange(bool enable, Application[] applications);
    }
}
