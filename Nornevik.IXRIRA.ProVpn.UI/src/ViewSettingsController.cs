/*
 * Backs a settings view: it fills two popup menus with load-balancing choices, copies current
 * values from the server service, the settings provider and EnvironmentSettings into the controls,
 * and writes each control change back through Objective-C action handlers. Only the injection
 * constructor sets the dependencies and subscribes to their change events, so changes made
 * elsewhere flow back into the controls. Every action and event handler wraps its body in
 * try/catch and passes exceptions to the exception manager. Launch-at-login is not stored in
 * settings; it is read and written by running named scripts through EnvironmentManager.ScriptRun.
 * AwakeFromNib fixes the order in which the view is built.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using QUALAREN;
using QUALAREN.Services;
using Unity;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using Nornevik.IXRIRA.ProVpn.UI.Properties;

#endregion

namespace Nornevik.IXRIRA.ProVpn.UI
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, which lets the XIB
    /// refer to it.
    /// </summary>
    [Register("ViewSettingsController")]
    public class ViewSettingsController : ViewController
    {
        /// <summary>
        /// Script names are passed to EnvironmentManager.ScriptRun together with the product name.
        /// The add or remove script is chosen by the checkbox state, and the output of the check
        /// script is compared with "1".
        /// </summary>
        const string LoginItemAddScriptName = "LoginItemAdd.scpt";
        const string LoginItemRemoveScriptName = "LoginItemRemove.scpt";
        const string LoginItemCheckScriptName = "LoginItemCheck.scpt";
        /// <summary>
        /// Supplies ServerService, for the load-balancing values and events, and VpnClientManager,
        /// for the selected client. Both are read and written here.
        /// </summary>
        readonly IVpnClientEngine _vpnClientEngine;
        /// <summary>
        /// Taken from ServiceLocator in the constructor rather than injected.
        /// </summary>
        readonly ISettingsProvider _settingsProvider;
        /// <summary>
        /// True only while LauchAtLoginInit is awaiting the check script.
        /// </summary>
        bool _isLauchAtLoginInitInProgress;
        #region constructor

        // Called when created from unmanaged code

        public ViewSettingsController(IntPtr handle)
            : base(handle)
        {
        }

        // Called when created directly from a XIB file

        [Export("initWithCoder:")]
        public ViewSettingsController(NSCoder coder)
            : base(coder)
        {
        }

        // Call to load from the XIB/NIB file

        [InjectionConstructor]
        public ViewSettingsController(IVpnClientEngine vpnClientEngine)
            : base("ViewSettings", NSBundle.MainBundle)
        {
            // The dependency is checked before any subscription, so a null engine fails here and
            // not with a NullReferenceException on the next line.
            if (vpnClientEngine == null) { throw new ArgumentNullException("vpnClientEngine"); }

            _vpnClientEngine = vpnClientEngine;
            _settingsProvider = ServiceLocator.SettingsProvider;
            // These subscriptions keep the controls in step when the service or the settings
            // change outside this view. Each handler below maps one event to one control update.
            _vpnClientEngine.ServerService.IsLoadBalancingAllowedChanged +=
                ServerService_IsLoadBalancingAllowedChanged;

            _vpnClientEngine.ServerService.IsLoadBalancingEnabledChanged +=
                ServerService_IsLoadBalancingEnabledChanged;

            _vpnClientEngine.ServerService.LoadBalancingWarningShowChanged +=
                ServerService_LoadBalancingWarningShowChanged;

            _settingsProvider.IsLoginInfoSavedChanged += SettingsProvider_IsLoginInfoSavedChanged;
            _settingsProvider.AccountMessageShowChanged += SettingsProvider_AccountMessageShowChanged;
            _vpnClientEngine.VpnClientManager.VpnClientSelectedChanged +=
                VpnClientManager_VpnClientSelectedChanged;
        }

        #endregion

        #region subclass

        /// <summary>
        /// Menu item that carries its enum value, so that the selection handler can cast
        /// SelectedItem back and read the value without parsing the title.
        /// </summary>
        class LoadBalanceTypeItem : NSMenuItem
        {
            readonly LoadBalancingType _loadBalancingType;

            public LoadBalanceTypeItem(LoadBalancingType loadBalancingType)
            {
                _loadBalancingType = loadBalancingType;
                Title = TitleGet(loadBalancingType);
            }

            public LoadBalancingType LoadBalancingType
            {
                get { return _loadBalancingType; }
            }

            /// <summary>
            /// Maps each enum member to a localized menu title. An enum member with no case here
            /// throws NotImplementedException, which would surface from LoadBalanceTypePopulate
            /// during AwakeFromNib.
            /// </summary>
            string TitleGet(LoadBalancingType loadBalancingType)
            {
                string title;

                switch (loadBalancingType)
                {
                    case LoadBalancingType.City:
                        title = Properties.Resources.LoadBalancingTypeTitle_City;
                        break;

                    case LoadBalancingType.State:
                        title = Properties.Resources.LoadBalancingTypeTitle_State;
                        break;

                    case LoadBalancingType.Country:
                        title = Properties.Resources.LoadBalancingTypeTitle_Country;
                        break;

                    case LoadBalancingType.Location:
                        title = Properties.Resources.LoadBalancingTypeTitle_Location;
                        break;

                    case LoadBalancingType.SelectedServers:
                        title = Properties.Resources.LoadBalancingTypeTitle_SelectedServers;
                        break;

                    default:
                        throw new NotImplementedException();
                }

                return title;
            }
        }

        /// <summary>
        /// Menu item that carries its integer threshold. Selection matches on this value, and the
        /// title is only what is displayed.
        /// </summary>
        class LoadBalanceThresholdItem : NSMenuItem
        {
            readonly int _loadBalancingThreshold;

            public LoadBalanceThresholdItem(int loadBalancingThreshold)
            {
                _loadBalancingThreshold = loadBalancingThreshold;
                // The title comes from the PercentageToString extension; selection never reads it
                // back.
                Title = loadBalancingThreshold.PercentageToString();
            }

            public int LoadBalancingThreshold
            {
                get { return _loadBalancingThreshold; }
            }
        }

        #endregion

        /// <summary>
        /// Hides the base View with a typed cast. If the loaded view is not a ViewSettings, this
        /// throws InvalidCastException.
        /// </summary>
        public new ViewSettings View
        {
            get { return (ViewSettings)base.View; }
        }

        #region overrides

        /// <summary>
        /// The order matters. The menus must be populated before SettingsInitialize selects items
        /// in them, and SettingsInitialize must set LoadBalancingEnabled.State before
        /// LoadBalancingAllow reads that state to decide whether the dependent controls are
        /// enabled.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // The XIB title is used as a format string, and the product name fills its {0}. A
            // title with no placeholder is left unchanged.
            ShowOnLaunch.Title = string.Format(ShowOnLaunch.Title, ServiceLocator.ApplicationInfo.ProductName);
            LoadBalanceTypePopulate();
            LoadBalanceThresholdPopulate();
            SettingsInitialize();
            LoadBalancingAllow();
            LoadBalanceDescriptionUpdate();
            AutoPathEnableAllow();
            ImageViewDescriptionLoadBalancing.ImageScaling = NSImageScale.None;
            // Both description icons use the same warning image, drawn at its native size because
            // scaling is set to None.
            ImageViewDescriptionLoadBalancing.Image = ResourceManager.ImageGet("button_icon_warning2.png");
            ImageViewDescriptionAutoPath.ImageScaling = NSImageScale.None;
            ImageViewDescriptionAutoPath.Image = ResourceManager.ImageGet("button_icon_warning2.png");
            // Starts an asynchronous check and returns at once. The checkbox stays mixed and
            // disabled until the script finishes.
            LauchAtLoginInit();
        }

        /// <summary>
        /// Re-runs the login-item check on every navigation rather than caching the earlier result.
        /// The in-progress flag drops the call if a check is still running.
        /// </summary>
        public override void OnNavigatedTo()
        {
            LauchAtLoginInit();
        }

        void LoadBalanceTypePopulate()
        {
            // Enum.GetValues returns members in order of their underlying values, so the menu
            // order follows the enum declaration values.
            foreach (var item in Enum.GetValues(typeof(LoadBalancingType)))
            {
                var loadBalanceTypeItem = new LoadBalanceTypeItem((LoadBalancingType)item);
                popupButtonLoadBalanceType.Menu.AddItem(loadBalanceTypeItem);
            }
        }

        void LoadBalanceThresholdPopulate()
        {
            // The menu order follows the order of LoadBalancingThreshold.Values.
            foreach (var loadBalancingThreshold in LoadBalancingThreshold.Values)
            {
                var loadBalanceThresholdItem = new LoadBalanceThresholdItem(loadBalancingThreshold);
                popupButtonThreshold.Menu.AddItem(loadBalanceThresholdItem);
            }
        }

        /// <summary>
        /// One-way copy of stored values into the controls. Later changes arrive through the
        /// subscribed events or the action handlers, except MenuBarExtraShow, which has no change
        /// event here.
        /// </summary>
        void SettingsInitialize()
        {
            var settingsProvider = ServiceLocator.SettingsProvider;
            var serverService = _vpnClientEngine.ServerService;
            MenuBarExtraShow.State = EnvironmentSettings.Instance.MenuBarExtraShow.ToCellStateValue();
            // Auto-connect is clickable only when login info is saved.
            // SettingsProvider_IsLoginInfoSavedChanged keeps this rule up to date.
            checkBoxAutoConnect.Enabled = settingsProvider.IsLoginInfoSaved;
            checkBoxAutoConnect.State = settingsProvider.IsAutoConnect.ToCellStateValue();
            // The checkbox means "show on launch", so it is the inverse of IsMinimizedAfterLaunch.
            // Stored true gives Off.
            ShowOnLaunch.State = (!settingsProvider.IsMinimizedAfterLaunch).ToCellStateValue();
            CheckBoxAutoPathEnabled.State = settingsProvider.IsAutoPathEnabled.ToCellStateValue();
            LoadBalancingEnabled.State = serverService.IsLoadBalancingEnabled.ToCellStateValue();
            
            // Selects the item whose carried value equals the service value. Matching is on the
            // enum value, not on the title.
            popupButtonLoadBalanceType.SelectItem<LoadBalanceTypeItem>
                (
                    item => item.LoadBalancingType == serverService.LoadBalancingType
                );

            popupButtonThreshold.SelectItem<LoadBalanceThresholdItem>
                (
                    item => item.LoadBalancingThreshold == serverService.LoadBalancingThreshold
                );

            checkBoxWarn.State = serverService.LoadBalancingWarningShow.ToCellStateValue();
            NotificationSpecialOffers.State = settingsProvider.AccountMessageShow.ToCellStateValue();
        }

        /// <summary>
        /// Writes straight to the EnvironmentSettings singleton. Nothing here listens for changes
        /// to it, so the checkbox is only refreshed in SettingsInitialize.
        /// </summary>
        [Action("MenuBarExtraShow_Activated:")]
        void MenuBarExtraShow_Activated(NSButton sender)
        {
            try
            {
                EnvironmentSettings.Instance.MenuBarExtraShow = MenuBarExtraShow.State.ToBoolean();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }         
        }

        /// <summary>
        /// Builds the explanatory text from the current service type. It uses the
        /// LoadBalancingType_ resources, which are separate from the menu-title resources, and
        /// inserts the result into the LoadBalancingDescription format. It runs only in
        /// AwakeFromNib and after a menu selection, not when the type changes elsewhere.
        /// </summary>
        void LoadBalanceDescriptionUpdate()
        {
            var serverService = _vpnClientEngine.ServerService;
            string location;

            switch (serverService.LoadBalancingType)
            {
                case LoadBalancingType.City:
                    location = Properties.Resources.LoadBalancingType_City;
                    break;

                case LoadBalancingType.State:
                    location = Properties.Resources.LoadBalancingType_State;
                    break;

                case LoadBalancingType.Country:
                    location = Properties.Resources.LoadBalancingType_Country;
                    break;

                case LoadBalancingType.Location:
                    location = Properties.Resources.LoadBalancingType_Location;
                    break;

                case LoadBalancingType.SelectedServers:
                    location = Properties.Resources.LoadBalancingType_SelectedServers;
                    break;

                // An unmapped type throws here; callers in handlers route it to the exception
                // manager.
                default:
                    throw new NotImplementedException();
            }

            textFieldInfo.StringValue = string.Format(Properties.Resources.LoadBalancingDescription, location);
        }


        void ServerService_IsLoadBalancingAllowedChanged(object sender, EventArgs e)
        {
            try
            {
                LoadBalancingAllow();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }            
        }

        /// <summary>
        /// Applies the service's enabled value to the dependent controls directly, without going
        /// through LoadBalancingAllow.
        /// </summary>
        void ServerService_IsLoadBalancingEnabledChanged(object sender, EventArgs e)
        {
            try
            {
                var serverService = _vpnClientEngine.ServerService;
                LoadBalancingEnable(serverService.IsLoadBalancingEnabled);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void ServerService_LoadBalancingWarningShowChanged(object sender, EventArgs e)
        {
            try
            {
                var serverService = _vpnClientEngine.ServerService;
                checkBoxWarn.State = serverService.LoadBalancingWarningShow.ToCellStateValue();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// When load balancing is allowed, the info text is shown and the dependent controls follow
        /// the checkbox's current state. When it is not allowed, the checkbox and all dependent
        /// controls are disabled, and the disabled description replaces the info text. The two text
        /// fields are toggled so that exactly one is visible.
        /// </summary>
        void LoadBalancingAllow()
        {
            if (_vpnClientEngine.ServerService.IsLoadBalancingAllowed)
            {
                LoadBalancingEnabled.Enabled = true;
                LoadBalanceDisableDescription.Hidden = true;
                textFieldInfo.Hidden = false;
                // Reads the checkbox rather than the service. Callers must have set the checkbox
                // state first, as SettingsInitialize does in AwakeFromNib.
                LoadBalancingEnable(LoadBalancingEnabled.State.ToBoolean());
            }
            else
            {
                LoadBalancingEnabled.Enabled = false;
                textFieldInfo.Hidden = true;
                LoadBalanceDisableDescription.Hidden = false;
                LoadBalancingEnable(false);
            }
        }

        /// <summary>
        /// Toggles only the controls that depend on load balancing. The LoadBalancingEnabled
        /// checkbox itself is handled in LoadBalancingAllow.
        /// </summary>
        void LoadBalancingEnable(bool enable)
        {
            checkBoxWarn.Enabled = enable;
            popupButtonThreshold.Enabled = enable;
            popupButtonLoadBalanceType.Enabled = enable;
            LoadBalanceLocationLabel.Enabled = enable;
            LoadBalanceThreshholdLabel.Enabled = enable;
            LoadBalanceThresholdLabel2.Enabled = enable;
        }

        /// <summary>
        /// Writes only the service value. This handler does not call LoadBalancingEnable, so the
        /// dependent controls are updated through the IsLoadBalancingEnabledChanged subscription.
        /// </summary>
        [Action("LoadBalancingEnabled_Activated:")]
        void LoadBalancingEnabled_Activated(NSButton sender)
        {
            try
            {
                var serverService = _vpnClientEngine.ServerService;
                serverService.IsLoadBalancingEnabled = LoadBalancingEnabled.State.ToBoolean();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("checkBoxClickedShowWarning:")]
        void checkBoxClickedShowWarning(NSButton sender)
        {
            try
            {
                var serverService = _vpnClientEngine.ServerService;
                serverService.LoadBalancingWarningShow = checkBoxWarn.State.ToBoolean();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// The cast relies on LoadBalanceTypePopulate having filled the menu with
        /// LoadBalanceTypeItem entries. Any other item type throws InvalidCastException, which the
        /// catch hands to the exception manager.
        /// </summary>
        [Action("popupButtonClickedLoadBalanceType:")]
        void popupButtonClickedLoadBalanceType(NSPopUpButton sender)
        {
            try
            {
                var loadBalanceTypeItem = (LoadBalanceTypeItem)popupButtonLoadBalanceType.SelectedItem;
                _vpnClientEngine.ServerService.LoadBalancingType = loadBalanceTypeItem.LoadBalancingType;
                // The description is refreshed here because no type-changed event is subscribed.
                LoadBalanceDescriptionUpdate();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// The threshold is written without any description refresh, because the description text
        /// depends only on the type.
        /// </summary>
        [Action("popupButtonClickedThreshold:")]
        void popupButtonClickedThreshold(NSPopUpButton sender)
        {
            try
            {
                var serverService = _vpnClientEngine.ServerService;
                var loadBalanceThresholdItem = (LoadBalanceThresholdItem)popupButtonThreshold.SelectedItem;
                serverService.LoadBalancingThreshold = loadBalanceThresholdItem.LoadBalancingThreshold;
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }
            
        [Action("checkboxClickedAutoConnect:")]
        void checkboxClickedAutoConnect(NSButton sender)
        {
            try
            {
                // A null from the nullable conversion is stored as false, so an undetermined state
                // never enables auto-connect.
                _settingsProvider.IsAutoConnect = checkBoxAutoConnect.State.ToNullableOfBoolean() ?? false;
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// async void because AppKit invokes actions without awaiting them. Exceptions after the
        /// await are caught in this method rather than escaping to the run loop.
        /// </summary>
        [Action("checkBoxClickedLaunchOnStartup:")]
        async void checkBoxClickedLaunchOnStartup(NSButton sender)
        {
            try
            {
                var isChecked = checkBoxLaunchOnStartup.State.ToBoolean();

                // Checked runs the add script and unchecked runs the remove script. The script's
                // return value is not used, and the checkbox keeps the state the user clicked.
                var scriptName = isChecked == true
                    ? LoginItemAddScriptName
                    : LoginItemRemoveScriptName;

                await EnvironmentManager.ScriptRun(scriptName, new[]{ServiceLocator.ApplicationInfo.ProductName});
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        async void LauchAtLoginInit()
        {
            try
            {
                // Re-entry guard: AwakeFromNib and OnNavigatedTo both call this method, and the
                // check script may still be running when the second call arrives. Without this
                // flag, two script runs could overlap and each would write the checkbox state on
                // completion. The flag is cleared after a successful run, and the catch also
                // clears it if the script throws, so later calls can refresh again.
                if (_isLauchAtLoginInitInProgress) return;
                _isLauchAtLoginInitInProgress = true;
                // Mixed state plus disabled shows that the check is pending and blocks clicks
                // during it, so the add and remove scripts cannot run against a half-known state.
                checkBoxLaunchOnStartup.AllowsMixedState = true;
                checkBoxLaunchOnStartup.State = NSCellStateValue.Mixed;
                checkBoxLaunchOnStartup.Enabled = false;

                var state = await LoginItemEnabledGet();

                // Mixed state is still allowed at this point. The boolean maps to On or Off, and
                // then mixed state is switched off again.
                checkBoxLaunchOnStartup.State = state.ToCellStateValue();
                checkBoxLaunchOnStartup.AllowsMixedState = false;
                checkBoxLaunchOnStartup.Enabled = true;
                checkBoxLaunchOnStartup.AllowsMixedState = false;
                _isLauchAtLoginInitInProgress = false; 
            }
            catch (Exception ex)
            {
                // The flag is cleared here so that later calls can retry. The checkbox stays mixed
                // and disabled until a later check succeeds.
                _isLauchAtLoginInitInProgress = false;
                ServiceLocator.ExceptionManager.Handle(ex);
            }  
        }

        /// <summary>
        /// True only when the check script's output equals "1" exactly. For example, "1" gives
        /// true, while "0", "1" followed by a newline, an empty string or null all give false.
        /// </summary>
        async Task<bool> LoginItemEnabledGet()
        {
            var result = false;
            string resultStr = await EnvironmentManager.ScriptRun(LoginItemCheckScriptName, new[]{ServiceLocator.ApplicationInfo.ProductName});
            if (resultStr == "1")
            {
                result = true;
            }
            return result;
        }

        [Action("ShowOnLaunchAction:")]
        void ShowOnLaunchAction(NSObject sender)
        {
            try
            {
                // Inverted like SettingsInitialize: checked stores false and unchecked stores
                // true. A null conversion becomes false before negation, so it stores true.
                _settingsProvider.IsMinimizedAfterLaunch = !(ShowOnLaunch.State.ToNullableOfBoolean() ?? false);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        void SettingsProvider_IsLoginInfoSavedChanged(object sender, EventArgs e)
        {
            try
            {
                // When login info is cleared, the checkbox is forced Off and disabled. Setting
                // State in code does not send the action, so IsAutoConnect itself is not rewritten
                // here.
                if (_settingsProvider.IsLoginInfoSaved)
                {
                    checkBoxAutoConnect.Enabled = true;
                }
                else
                {
                    checkBoxAutoConnect.State = NSCellStateValue.Off;
                    checkBoxAutoConnect.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("checkBoxAutoPathEnabledCheckedChanged:")]
        void checkBoxAutoPathEnabledCheckedChanged (NSObject sender)
        {
            try
            {
                // Only On counts as enabled, so Mixed and Off both store false.
                _settingsProvider.IsAutoPathEnabled = CheckBoxAutoPathEnabled.State == NSCellStateValue.On;
            }
            catch(Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("NotificationSpecialOffers_Activated:")]
        void NotificationSpecialOffers_Activated(NSButton sender)
        {
            try
            {
                // As with auto-connect, a null conversion is stored as false.
                _settingsProvider.AccountMessageShow = NotificationSpecialOffers.State.ToNullableOfBoolean() ?? false;
            }
            catch(Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// Keeps the checkbox in step when AccountMessageShow changes elsewhere, including the echo
        /// of this view's own write.
        /// </summary>
        void SettingsProvider_AccountMessageShowChanged(object sender, EventArgs e)
        {
            try
            {
                NotificationSpecialOffers.State = _settingsProvider.AccountMessageShow.ToCellStateValue();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// Enabled only when the selected client string equals "OpenVPN" exactly, using
        /// case-sensitive string equality. Disabling the checkbox leaves its state and the stored
        /// setting unchanged.
        /// </summary>
        void AutoPathEnableAllow()
        {
            IVpnClientManager vpnClManager = _vpnClientEngine.VpnClientManager;
            if (vpnClManager.VpnClientSelected == "OpenVPN")
            {
                CheckBoxAutoPathEnabled.Enabled = true;
            }
            else
            {
                CheckBoxAutoPathEnabled.Enabled = false;
            }
        }

        /// <summary>
        /// Re-evaluates the auto-path rule whenever another client is selected.
        /// </summary>
        void VpnClientManager_VpnClientSelectedChanged(object sender, EventArgs e)
        {
            try
            {
                AutoPathEnableAllow();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        #endregion

        #region outlets

        /// <summary>
        /// Outlets are connected by the runtime when the NIB loads. They are null before that,
        /// which is why all control access happens from AwakeFromNib onward.
        /// </summary>
        [Outlet]
        NSButton checkBoxAutoConnect { get; set; }

        [Outlet]
        NSButton CheckBoxAutoPathEnabled { get; set; }

        [Outlet]
        NSButton checkBoxLaunchOnStartup { get; set; }

        [Outlet]
        NSButton checkBoxWarn { get; set; }

        [Outlet]
        NSImageView ImageViewDescriptionAutoPath { get; set; }

        [Outlet]
        NSImageView ImageViewDescriptionLoadBalancing { get; set; }

        [Outlet]
        NSTextField LoadBalanceDisableDescription { get; set; }

        [Outlet]
        NSButton LoadBalanceLocationLabel { get; set; }

        [Outlet]
        NSButton LoadBalanceThreshholdLabel { get; set; }

        [Outlet]
        NSButton LoadBalanceThresholdLabel2 { get; set; }

        [Outlet]
        NSButton LoadBalancingEnabled { get; set; }

        [Outlet]
        NSButton MenuBarExtraShow { get; set; }

        [Outlet]
        NSButton NotificationSpecialOffers { get; set; }

        [Outlet]
        NSPopUpButton popupButtonLoadBalanceType { get; set; }

        [Outlet]
        NSPopUpButton popupButtonThreshold { get; set; }

        [Outlet]
        NSButton ShowOnLaunch { get; set; }

        [Outlet]
        NSTextField textFieldInfo { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null. The null checks make a repeated call do
        /// nothing for outlets already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (checkBoxAutoConnect != null)
            {
                checkBoxAutoConnect.Dispose();
                checkBoxAutoConnect = null;
            }

            if (CheckBoxAutoPathEnabled != null)
            {
                CheckBoxAutoPathEnabled.Dispose();
                CheckBoxAutoPathEnabled = null;
            }

            if (checkBoxLaunchOnStartup != null)
            {
                checkBoxLaunchOnStartup.Dispose();
                checkBoxLaunchOnStartup = null;
            }

            if (checkBoxWarn != null)
            {
                checkBoxWarn.Dispose();
                checkBoxWarn = null;
            }

            if (ImageViewDescriptionAutoPath != null)
            {
                ImageViewDescriptionAutoPath.Dispose();
                ImageViewDescriptionAutoPath = null;
            }

            if (ImageViewDescriptionLoadBalancing != null)
            {
                ImageViewDescriptionLoadBalancing.Dispose();
                ImageViewDescriptionLoadBalancing = null;
            }

            if (LoadBalanceDisableDescription != null)
            {
                LoadBalanceDisableDescription.Dispose();
                LoadBalanceDisableDescription = null;
            }

            if (LoadBalanceLocationLabel != null)
            {
                LoadBalanceLocationLabel.Dispose();
                LoadBalanceLocationLabel = null;
            }

            if (LoadBalanceThreshholdLabel != null)
            {
                LoadBalanceThreshholdLabel.Dispose();
                LoadBalanceThreshholdLabel = null;
            }

            if (LoadBalanceThresholdLabel2 != null)
            {
                LoadBalanceThresholdLabel2.Dispose();
                LoadBalanceThresholdLabel2 = null;
            }

            if (LoadBalancingEnabled != null)
            {
                LoadBalancingEnabled.Dispose();
                LoadBalancingEnabled = null;
            }

            if (NotificationSpecialOffers != null)
            {
                NotificationSpecialOffers.Dispose();
                NotificationSpecialOffers = null;
            }

            if (popupButtonLoadBalanceType != null)
            {
                popupButtonLoadBalanceType.Dispose();
                popupButtonLoadBalanceType = null;
            }

            if (popupButtonThreshold != null)
            {
                popupButtonThreshold.Dispose();
                popupButtonThreshold = null;
            }

            if (ShowOnLaunch != null)
            {
                ShowOnLaunch.Dispose();
                ShowOnLaunch = null;
            }

            if (textFieldInfo != null)
            {
                textFieldInfo.Dispose();
                textFieldInfo = null;
            }

            if (MenuBarExtraShow != null)
            {
                MenuBarExtraShow.Dispose();
                MenuBarExtraShow = null;
            }
        }

        #endregion
    }
}
