/*
 * Holds the user's preferences and a few application-wide values, each read and written by key
 * through the ApplicationSettingsBase indexer, with every key equal to its property name. One
 * shared instance is reached through Default, made once when the type is first used and wrapped by
 * Synchronized. Several setters compare before writing and raise their own change event only when
 * the value really differs. ServerTop packs three values into one JSON string that ServerTopGet
 * and ServerTopSet parse and rewrite. Every write stays in memory until Save runs, called from
 * UserSettingsSave or from the IncludeToRandomSave overloads.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using ELDERIA;

namespace QUALAREN.Properties
{
    /// <summary>
    /// The user's preferences, kept by ApplicationSettingsBase in the user's user.config, so every
    /// value set and then saved with Save() is there again after a restart. Names follow
    /// ISettingsProvider; the few settings read only through Settings.Default have names of their
    /// own.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase, ISettingsProvider
    {
        /// <summary>
        /// Synchronized returns a wrapper whose members are locked, and the cast gives callers the
        /// Settings type back; as a static readonly field it is built once, so all users of Default
        /// share one instance, its values and its event subscribers.
        /// </summary>
        private static readonly Settings _defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// user.config lives under the local application data folder; where that folder doesn't
        /// exist yet, ApplicationSettingsBase finds no path to save to, so it is made here.
        /// </summary>
        public Settings()
        {
            // The returned path is discarded; the call is made only for the Create option, which
            // makes the folder when it is missing.
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        }

        /// <summary>
        /// The shared instance; a Settings made with new is a separate object, whose unsaved
        /// changes Default does not see.
        /// </summary>
        public static Settings Default
        {
            get { return _defaultInstance; }
        }

        #region ISettingsProvider properties

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsLoadInfoVisible
        {
            // ApplicationSettingsBase finds the setting by this key, so it must stay equal to the
            // property name; a key with no matching property throws
            // SettingsPropertyNotFoundException.
            get { return (bool)this["IsLoadInfoVisible"]; }
        }

        /// <summary>
        /// The only way to write IsLoadInfoVisible, which has no property setter; like every write
        /// here, it reaches user.config only after Save.
        /// </summary>
        public void IsLoadInfoVisibleSet(bool value)
        {
            this["IsLoadInfoVisible"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsMinimizedAfterLaunch
        {
            get { return (bool)this["IsMinimizedAfterLaunch"]; }
            set { this["IsMinimizedAfterLaunch"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsAutoConnect
        {
            get { return (bool)this["IsAutoConnect"]; }
            set { this["IsAutoConnect"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutoStart
        {
            get { return (bool)this["AutoStart"]; }
            set { this["AutoStart"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedItemId
        {
            get { return (string)this["SelectedItemId"]; }
            set { this["SelectedItemId"] = value; }
        }

        /// <summary>
        /// The special groups (closest, fastest ping, fastest speed) hold ten servers each.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("10")]
        public int ServerGroupSpecialCountMax
        {
            // Application-scoped and without a setter, so the value comes from the application's
            // .config file or the default; Save writes only user-scoped settings and never changes
            // this one.
            get { return (int)this["ServerGroupSpecialCountMax"]; }
        }

        public event EventHandler ProtocolTypeChanged;

        [UserScopedSetting, DefaultSettingValue("OpenVPN")]
        public ServerProtocolType ProtocolType
        {
            // The default text is turned into the enum by name when no stored value exists, so
            // "OpenVPN" must stay a member name of ServerProtocolType.
            get { return (ServerProtocolType)this["ProtocolType"]; }
            set
            {
                // Comparing first means assigning the current protocol again raises no
                // ProtocolTypeChanged; handlers run synchronously on the setter's thread after the
                // new value is stored, so they read the new value.
                if (ProtocolType != value)
                {
                    this["ProtocolType"] = value;
                    EventRaise(ProtocolTypeChanged);
                }
            }
        }

        [UserScopedSetting, DefaultSettingValue("Server")]
        public ServerViewMode ServerViewMode
        {
            get { return (ServerViewMode)this["ServerViewMode"]; }
            set { this["ServerViewMode"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Manual")]
        public ServerSelectionMode ServerSelectionMode
        {
            get { return (ServerSelectionMode)this["ServerSelectionMode"]; }
            set { this["ServerSelectionMode"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IsLoadBalancingEnabled
        {
            get { return (bool)this["IsLoadBalancingEnabled"]; }
            set { this["IsLoadBalancingEnabled"] = value; }
        }

        /// <summary>
        /// Empty until ServerManager stores its default threshold.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string LoadBalancingThreshold
        {
            // Kept as text, so an empty string stands for no threshold stored yet and readers must
            // handle it.
            get { return (string)this["LoadBalancingThreshold"]; }
            set { this["LoadBalancingThreshold"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Country")]
        public LoadBalancingType LoadBalanceType
        {
            get { return (LoadBalancingType)this["LoadBalanceType"]; }
            set { this["LoadBalanceType"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool LoadBalancingWarningShow
        {
            get { return (bool)this["LoadBalancingWarningShow"]; }
            set { this["LoadBalancingWarningShow"] = value; }
        }

        public event EventHandler IpCycleStatusChanged;

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsIpCycleEnabled
        {
            get { return (bool)this["IsIpCycleEnabled"]; }
            set
            {
                // Same compare-then-raise pattern as ProtocolType: setting true twice raises
                // IpCycleStatusChanged once.
                if (IsIpCycleEnabled != value)
                {
                    this["IsIpCycleEnabled"] = value;
                    EventRaise(IpCycleStatusChanged);
                }
            }
        }

        /// <summary>
        /// Seconds; 0 until the user sets a period (the UI then offers 10 minutes).
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int IpCycle
        {
            get { return (int)this["IpCycle"]; }
            set { this["IpCycle"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("None")]
        public WebProxyType ProxyType
        {
            get { return (WebProxyType)this["ProxyType"]; }
            set { this["ProxyType"] = value; }
        }

        /// <summary>
        /// HTTP and SOCKS proxies each keep their own server, port, user, password and
        /// authentication flag, so changing ProxyType leaves the other kind's values in place.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyHttpServer
        {
            get { return (string)this["ProxyHttpServer"]; }
            set { this["ProxyHttpServer"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int ProxyHttpPort
        {
            // Default 0 until the user enters a port.
            get { return (int)this["ProxyHttpPort"]; }
            set { this["ProxyHttpPort"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyHttpUser
        {
            get { return (string)this["ProxyHttpUser"]; }
            set { this["ProxyHttpUser"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyHttpPassword
        {
            get { return (string)this["ProxyHttpPassword"]; }
            set { this["ProxyHttpPassword"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ProxyHttpAuthenticationRequired
        {
            get { return (bool)this["ProxyHttpAuthenticationRequired"]; }
            set { this["ProxyHttpAuthenticationRequired"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxySocksServer
        {
            get { return (string)this["ProxySocksServer"]; }
            set { this["ProxySocksServer"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int ProxySocksPort
        {
            get { return (int)this["ProxySocksPort"]; }
            set { this["ProxySocksPort"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxySocksUser
        {
            get { return (string)this["ProxySocksUser"]; }
            set { this["ProxySocksUser"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxySocksPassword
        {
            get { return (string)this["ProxySocksPassword"]; }
            set { this["ProxySocksPassword"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ProxySocksAuthenticationRequired
        {
            get { return (bool)this["ProxySocksAuthenticationRequired"]; }
            set { this["ProxySocksAuthenticationRequired"] = value; }
        }

        public event EventHandler AccountMessageShowChanged;

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AccountMessageShow
        {
            get { return (bool)this["AccountMessageShow"]; }
            set
            {
                if (AccountMessageShow != value)
                {
                    this["AccountMessageShow"] = value;
                    EventRaise(AccountMessageShowChanged);
                }
            }
        }

        /// <summary>
        /// DefaultSettingValue needs a compile-time constant, so Constants.VpnClientNames.OpenVpn
        /// has to remain a const string.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue(Constants.VpnClientNames.OpenVpn)]
        public string VpnClientSelected
        {
            get { return (string)this["VpnClientSelected"]; }
            set { this["VpnClientSelected"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string UserName
        {
            get { return (string)this["UserName"]; }
            set { this["UserName"] = value; }
        }

        /// <summary>
        /// The encrypted password, as CredentialsManager keeps it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }

        public event EventHandler IsLoginInfoSavedChanged;

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsLoginInfoSaved
        {
            get { return (bool)this["IsLoginInfoSaved"]; }
            set
            {
                if (IsLoginInfoSaved != value)
                {
                    this["IsLoginInfoSaved"] = value;
                    EventRaise(IsLoginInfoSavedChanged);
                }
            }
        }

        /// <summary>
        /// The top ping and speed lists and their time are stored together as one SettingsSerializable
        /// in JSON.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ServerTop
        {
            // Setting this directly replaces all three values held by the typed properties below
            // at once.
            get { return (string)this["ServerTop"]; }
            set { this["ServerTop"] = value; }
        }

        public ServerPingInfo[] ServerPingTop
        {
            // Each read parses ServerTop again; with ServerTop empty, the value of a new
            // SettingsSerializable is returned.
            get { return ServerTopGet().ServerPingTop; }
            // Goes through ServerTopSet, which reads, changes one member and writes back, so
            // setting ServerPingTop leaves ServerSpeedTop and ServerTopCreationTime as stored.
            set { ServerTopSet(top => top.ServerPingTop = value); }
        }

        public ServerSpeedInfo[] ServerSpeedTop
        {
            get { return ServerTopGet().ServerSpeedTop; }
            set { ServerTopSet(top => top.ServerSpeedTop = value); }
        }

        public DateTime? ServerTopCreationTime
        {
            get { return ServerTopGet().ServerTopCreationTime; }
            set { ServerTopSet(top => top.ServerTopCreationTime = value); }
        }

        public event EventHandler AutoPathEnableChanged;

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsAutoPathEnabled
        {
            get { return (bool)this["IsAutoPathEnabled"]; }
            set
            {
                if (IsAutoPathEnabled != value)
                {
                    this["IsAutoPathEnabled"] = value;
                    EventRaise(AutoPathEnableChanged);
                }
            }
        }

        public event EventHandler IPHistoryLoggingEnableChanged;

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IsIPHistoryLoggingEnabled
        {
            get { return (bool)this["IsIPHistoryLoggingEnabled"]; }
            set
            {
                if (IsIPHistoryLoggingEnabled != value)
                {
                    this["IsIPHistoryLoggingEnabled"] = value;
                    EventRaise(IPHistoryLoggingEnableChanged);
                }
            }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double UpdateNotificationLastDay
        {
            // VpnClientManager stores DateTime.Today.ToOADate() here and subtracts it from
            // today's; with the default 0 the difference is tens of thousands of days, so the
            // suppression period never holds on a first run.
            get { return (double)this["UpdateNotificationLastDay"]; }
            set { this["UpdateNotificationLastDay"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UpdateNotificationSuppressed
        {
            get { return (bool)this["UpdateNotificationSuppressed"]; }
            set { this["UpdateNotificationSuppressed"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string IPBindApplications
        {
            get { return (string)this["IPBindApplications"]; }
            set { this["IPBindApplications"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsSIBEnabled
        {
            get { return (bool)this["IsSIBEnabled"]; }
            set { this["IsSIBEnabled"] = value; }
        }

        /// <summary>
        /// Ids of the servers included in random selection.
        /// </summary>
        [UserScopedSetting]
        public StringCollection ServerIncludeToRandom
        {
            // No default value is declared, so this is null until first assigned;
            // SettingServerIncludeToRandomGet and IncludeToRandomSet both allow for that.
            get { return (StringCollection)this["ServerIncludeToRandom"]; }
            set { this["ServerIncludeToRandom"] = value; }
        }

        #endregion

        #region Settings read only through Settings.Default

        /// <summary>
        /// Fraction of the random pool trimmed by load before a server is picked.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0.2")]
        public double ServerOptimizationPercentage
        {
            // Default 0.2, a fraction rather than a percent number, despite the name.
            get { return (double)this["ServerOptimizationPercentage"]; }
            set { this["ServerOptimizationPercentage"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int OpenVpnReconnectAttemptCount
        {
            get { return (int)this["OpenVpnReconnectAttemptCount"]; }
            set { this["OpenVpnReconnectAttemptCount"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowWarningRandom
        {
            get { return (bool)this["ShowWarningRandom"]; }
            set { this["ShowWarningRandom"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowWarningIPNotChanged
        {
            get { return (bool)this["ShowWarningIPNotChanged"]; }
            set { this["ShowWarningIPNotChanged"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowWarningNoConnection
        {
            get { return (bool)this["ShowWarningNoConnection"]; }
            set { this["ShowWarningNoConnection"] = value; }
        }

        /// <summary>
        /// The address that environment diagnostics trace the route to; the app's own .config file
        /// may point it elsewhere.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("8.8.8.8")]
        public string DiagnosticsTraceRouteAddress
        {
            // Application-scoped and read-only here, like ServerGroupSpecialCountMax.
            get { return (string)this["DiagnosticsTraceRouteAddress"]; }
        }

        #endregion

        #region ISettingsProvider methods

        /// <summary>
        /// Writes every user-scoped value changed since the last save; until then setters only
        /// change the in-memory copy.
        /// </summary>
        public void UserSettingsSave()
        {
            Save();
        }

        public void IncludeToRandomSave(ISelectable item)
        {
            // Updates the list, then saves at once, so one selection change reaches user.config
            // immediately.
            IncludeToRandomSet(item);
            Save();
        }

        public void IncludeToRandomSave(ReadOnlyCollection<ISelectable> items)
        {
            // All items are applied first and Save runs once at the end, so a batch writes the
            // file a single time.
            foreach (var item in items)
            {
                IncludeToRandomSet(item);
            }
            Save();
        }

        public ReadOnlyCollection<string> SettingServerIncludeToRandomGet()
        {
            // A never-set (null) collection reads as an empty list; Cast<string> turns the
            // non-generic StringCollection into strings.
            return ServerIncludeToRandom == null ? new string[0].ToReadOnly() : ServerIncludeToRandom.Cast<string>().ToReadOnly();
        }

        #endregion

        /// <summary>
        /// Keeps the item's id in the stored list while it is selected, and drops it otherwise.
        /// </summary>
        private void IncludeToRandomSet(ISelectable item)
        {
            // Starts from a new collection when none has been stored yet.
            var ids = ServerIncludeToRandom ?? new StringCollection();

            // The Contains check keeps ids unique: an item selected twice leaves its id once; an
            // unselected item's id is removed, and removing an id that is absent changes nothing.
            if (item.IsSelected && !ids.Contains(item.Id))
            {
                ids.Add(item.Id);
            }
            else if (!item.IsSelected)
            {
                ids.Remove(item.Id);
            }

            // Assigning back stores the new collection when there was none; with an existing one
            // it is the same object, set again through the indexer.
            ServerIncludeToRandom = ids;
        }

        private SettingsSerializable ServerTopGet()
        {
            // An empty ServerTop means nothing stored yet, so a new object is returned instead of
            // parsing an empty string.
            return string.IsNullOrEmpty(ServerTop) ? new SettingsSerializable() : JsonHelper.Deserialize<SettingsSerializable>(ServerTop);
        }

        private void ServerTopSet(Action<SettingsSerializable> change)
        {
            var top = ServerTopGet();
            // The caller's lambda changes just one member of the parsed object before it is
            // written back.
            change(top);

            // The whole object is serialized again, so all three members are written together and
            // the string replaces the old ServerTop in one assignment.
            using (var writer = new StringWriter())
            {
                JsonHelper.Serialize(top, writer, false);
                ServerTop = writer.ToString();
            }
        }

        private void EventRaise(EventHandler handler)
        {
            // An event with no subscribers is null, hence the check; the delegate was passed in
            // when the call began, so a handler removed during the raise is still invoked this
            // once.
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
