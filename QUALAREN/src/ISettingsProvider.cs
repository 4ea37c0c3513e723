/*
 * User preferences: startup and auto-connect flags, the selected item, protocol, view and
 * selection modes, load balancing, IP cycling, proxy, login data, top ping and speed lists,
 * random-server inclusion, auto path, IP history, update notice state and SIB. Most are read-write
 * properties, several paired with change events. UserSettingsSave writes them out.
 */
using System;
using ELDERIA;
using System.Collections.ObjectModel;

namespace QUALAREN
{
    /// <summary>
    /// Preference management.
    /// </summary>
    public interface ISettingsProvider
    {
        #region Properties
        /// <summary>
        /// Read-only here; through this interface the only way to change it is IsLoadInfoVisibleSet
        /// below.
        /// </summary>
        bool IsLoadInfoVisible { get; }

        void IsLoadInfoVisibleSet(bool value);

        bool IsMinimizedAfterLaunch { get; set; }

        bool IsAutoConnect { get; set; }

        bool AutoStart { get; set; }

        string SelectedItemId { get; set; }

        int ServerGroupSpecialCountMax { get; }

        event EventHandler ProtocolTypeChanged;

        ServerProtocolType ProtocolType { get; set; }

        ServerViewMode ServerViewMode { get; set; }

        ServerSelectionMode ServerSelectionMode { get; set; }

        bool IsLoadBalancingEnabled { get; set; }

        /// <summary>
        /// Kept as a string, while IServerService exposes LoadBalancingThreshold as an int, so
        /// moving a value between the two needs a conversion.
        /// </summary>
        string LoadBalancingThreshold { get; set; }

        LoadBalancingType LoadBalanceType { get; set; }     

        bool LoadBalancingWarningShow { get; set; }

        bool IsIpCycleEnabled { get; set; }

        event EventHandler IpCycleStatusChanged;

        int IpCycle { get; set; }

        /// <summary>
        /// These eleven members match the properties of IProxyServerService in name and type, but
        /// carry none of its change events.
        /// </summary>
        WebProxyType ProxyType { get; set; }

        string ProxyHttpServer { get; set; }

        int ProxyHttpPort { get; set; }

        string ProxyHttpUser { get; set; }

        string ProxyHttpPassword { get; set; }

        bool ProxyHttpAuthenticationRequired { get; set; }

        string ProxySocksServer { get; set; }

        int ProxySocksPort { get; set; }

        string ProxySocksUser { get; set; }

        string ProxySocksPassword { get; set; }

        bool ProxySocksAuthenticationRequired { get; set; }

        event EventHandler AccountMessageShowChanged;

        bool AccountMessageShow { get; set; }

        string VpnClientSelected { get; set; }

        string UserName { get; set; }

        string Password { get; set; }

        event EventHandler IsLoginInfoSavedChanged;

        bool IsLoginInfoSaved { get; set; }

        /// <summary>
        /// Both arrays are replaced whole. ServerTopCreationTime is nullable, so it can also hold
        /// no time at all.
        /// </summary>
        ServerPingInfo[] ServerPingTop { get; set; }

        ServerSpeedInfo[] ServerSpeedTop { get; set; }

        DateTime? ServerTopCreationTime { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Saves the user settings file.
        /// </summary>
        void UserSettingsSave();

        /// <summary>
        /// One overload stores a single item and the other a read-only collection.
        /// SettingServerIncludeToRandomGet returns strings, the same type as ISelectable.Id.
        /// </summary>
        void IncludeToRandomSave(ISelectable item);

        void IncludeToRandomSave(ReadOnlyCollection<ISelectable> items);

        ReadOnlyCollection<string> SettingServerIncludeToRandomGet();

        event EventHandler AutoPathEnableChanged;
        bool IsAutoPathEnabled { get; set; }

        event EventHandler IPHistoryLoggingEnableChanged;
        bool IsIPHistoryLoggingEnabled { get; set; }
        
        /// <summary>
        /// Stored as a double, not a DateTime, so callers convert whatever day value it holds.
        /// </summary>
        double UpdateNotificationLastDay { get; set; }

        bool UpdateNotificationSuppressed { get; set; }

        string IPBindApplications { get; set; }

        bool IsSIBEnabled { get; set; }
        #endregion
    }
}
