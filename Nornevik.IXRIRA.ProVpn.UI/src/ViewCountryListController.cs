/*
 * Controls the country and server selection view. It fills an outline view through a
 * CountrySelectionServerListSource and delegate built from the engine's server service, and keeps
 * the list, its columns and the view-mode popup in step with engine events. The injection
 * constructor subscribes to server-service and connection-state events. AwakeFromNib then builds
 * the popup, installs the data source and delegate, and performs the first list update, which list
 * updates and disclosure changes depend on because they cast ServerList.DataSource. Connection
 * states switch a read-only mode that disables the cells and shows an offline message, while the
 * search box refilters the list on each edit, up to 100 characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUALAREN;
using QUALAREN.Services;
using Unity;
using MonoMac.AppKit;
using MonoMac.Foundation;
using ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewCountryListController")]
    public class ViewCountryListController
        :
            Navigation.ViewController,
            ICountrySelectionServerListTable
    {
        #region Constants

        /// <summary>
        /// SearchBox_Changed reverts any longer text to the last accepted text instead of filtering
        /// with it.
        /// </summary>
        private const int FilterTextLengthMax = 100;

        #endregion

        #region Fields

        private readonly IVpnClientEngine _vpnClientEngine;
        /// <summary>
        /// Created by the field initializer rather than the nib, so unlike the outlets it is
        /// available in every constructor path and is not disposed in ReleaseDesignerOutlets.
        /// </summary>
        private readonly NSTextFieldCell _emptyCell = new NSTextFieldCell();
        /// <summary>
        /// Holds Undefined, the enum's first value, until the first DisclosureStateSet call, which
        /// ServerListUpdate always makes.
        /// </summary>
        private DisclosureState _disclosureState;
        /// <summary>
        /// The last search text that passed the length check, restored when an edit goes over
        /// FilterTextLengthMax.
        /// </summary>
        private string _filterTextPrevious;

        #endregion

        #region Constructors

        /// <summary>
        /// The handle and coder constructors leave _vpnClientEngine null and subscribe to nothing,
        /// so AwakeFromNib and the event-driven methods need an instance built by the injection
        /// constructor.
        /// </summary>
        public ViewCountryListController(IntPtr handle)
            :
                base(handle)
        {
        }

        [Export("initWithCoder:")]
        public ViewCountryListController(NSCoder coder)
            :
                base(coder)
        {
        }

        /// <summary>
        /// Constructor chosen by the Unity container. It names the ViewCountryList nib in the main
        /// bundle and subscribes to engine events immediately, before the outlets are connected.
        /// </summary>
        [InjectionConstructor]
        public ViewCountryListController(IVpnClientEngine vpnClientEngine)
            :
                base("ViewCountryList", NSBundle.MainBundle)
        {
            if (vpnClientEngine == null)
            {
                throw new ArgumentNullException("vpnClientEngine");
            }

            _vpnClientEngine = vpnClientEngine;

            ServerManagerEventSubscribe(_vpnClientEngine.ServerService);
            StateTransitionNotifierSubscribe(_vpnClientEngine.StateTransitionNotifier);
        }

        #endregion

        #region Properties

        public new ViewCountryList View
        {
            get
            {
                // Hides the base View with a typed one. The cast throws if the nib's view is not a
                // ViewCountryList.
                return (ViewCountryList) base.View;
            }
        }

        #endregion

        #region Outlets

        /// <summary>
        /// Outlets are null until the nib connects them, and null again after
        /// ReleaseDesignerOutlets.
        /// </summary>
        [Outlet]
        private NSButton DisclosureButton { get; set; }

        [Outlet]
        private NSButtonCell GroupIsIncludedToRandomCell { get; set; }

        [Outlet]
        private NSTableColumn GroupIsIncludedToRandomColumn { get; set; }

        [Outlet]
        private NSButtonCell GroupIsSelectedCell { get; set; }

        [Outlet]
        private NSTableColumn GroupIsSelectedColumn { get; set; }

        [Outlet]
        private NSTextFieldCell GroupTitleCell { get; set; }

        [Outlet]
        private NSTableColumn GroupTitleColumn { get; set; }

        [Outlet]
        private NSSearchField SearchBox { get; set; }

        [Outlet]
        private NSButtonCell ServerIsIncludedToRandomCell { get; set; }

        [Outlet]
        private NSTableColumn ServerIsIncludedToRandomColumn { get; set; }

        [Outlet]
        private NSButtonCell ServerIsSelectedCell { get; set; }

        [Outlet]
        private NSTableColumn ServerIsSelectedColumn { get; set; }

        [Outlet]
        private NSOutlineView ServerList { get; set; }

        [Outlet]
        private NSTextField ServerListMessage { get; set; }

        [Outlet]
        private NSTextField ServerListMessagePanel { get; set; }

        [Outlet]
        private NSButtonCell ServerTitleCell { get; set; }

        [Outlet]
        private NSTableColumn ServerTitleColumn { get; set; }

        [Outlet]
        private NSTextField ServerViewModeLabel { get; set; }

        [Outlet]
        private NSPopUpButton ServerViewModeMenu { get; set; }

        #endregion

        #region Explicit Interface Properties

        /// <summary>
        /// These explicit members expose the nib's cells and columns to the list source and
        /// delegate, which receive this controller as ICountrySelectionServerListTable in
        /// AwakeFromNib.
        /// </summary>
        NSTextFieldCell ICountrySelectionServerListTable.EmptyCell
        {
            get
            {
                return _emptyCell;
            }
        }

        NSButtonCell ICountrySelectionServerListTable.GroupIsSelectedCell
        {
            get
            {
                return GroupIsSelectedCell;
            }
        }

        NSButtonCell ICountrySelectionServerListTable.GroupIsIncludedToRandomCell
        {
            get
            {
                return GroupIsIncludedToRandomCell;
            }
        }

        NSTextFieldCell ICountrySelectionServerListTable.GroupTitleCell
        {
            get
            {
                return GroupTitleCell;
            }
        }

        NSButtonCell ICountrySelectionServerListTable.ServerIsIncludedToRandomCell
        {
            get
            {
                return ServerIsIncludedToRandomCell;
            }
        }

        NSButtonCell ICountrySelectionServerListTable.ServerIsSelectedCell
        {
            get
            {
                return ServerIsSelectedCell;
            }
        }

        NSButtonCell ICountrySelectionServerListTable.ServerTitleCell
        {
            get
            {
                return ServerTitleCell;
            }
        }

        NSTableColumn ICountrySelectionServerListTable.GroupIsSelectedColumn
        {
            get
            {
                return GroupIsSelectedColumn;
            }
        }

        NSTableColumn ICountrySelectionServerListTable.GroupIsIncludedToRandomColumn
        {
            get
            {
                return GroupIsIncludedToRandomColumn;
            }
        }

        NSTableColumn ICountrySelectionServerListTable.GroupTitleColumn
        {
            get
            {
                return GroupTitleColumn;
            }
        }

        NSTableColumn ICountrySelectionServerListTable.ServerIsSelectedColumn
        {
            get
            {
                return ServerIsSelectedColumn;
            }
        }

        NSTableColumn ICountrySelectionServerListTable.ServerIsIncludedToRandomColumn
        {
            get
            {
                return ServerIsIncludedToRandomColumn;
            }
        }

        NSTableColumn ICountrySelectionServerListTable.ServerTitleColumn
        {
            get
            {
                return ServerTitleColumn;
            }
        }

        #endregion

        #region Overriden Methods

        #region AwakeFromNib

        /// <summary>
        /// Order matters here. ServerViewModeSet throws unless the popup was populated first, and
        /// ServerListUpdate casts ServerList.DataSource, so the data source must be set before it
        /// runs.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // The Changed event fires as the text is edited, so the list is refiltered on each
            // change rather than on submit.
            SearchBox.Changed += SearchBox_Changed;

            ServerViewModeMenuPopulate();
            ServerViewModeSet();

            // The offline message text is set only here; ReadOnlySet later just shows or hides it.
            ServerListMessage.StringValue = Properties.Resources.ServerListOffline;
            
            // The view starts read-only until a Connected or Disconnected state event enables it.
            ReadOnlySet(ReadOnly: true);
            
            // Both the source and the delegate get the service and this controller, and they reach
            // the cells and columns through the interface members above.
            ServerList.DataSource = new CountrySelectionServerListSource(_vpnClientEngine.ServerService, this);
            ServerList.Delegate = new CountrySelectionServerListDelegate(_vpnClientEngine.ServerService, this);

            // Shows the column pair that matches the engine's current selection mode.
            ColumnVisibilityUpdate();
            // Passing true loads the engine's current groups into the new source, then filters
            // them with the search text and expands the outline.
            ServerListUpdate(isSourceChanged: true);

            // Seeds the undo text for the length check in SearchBox_Changed.
            _filterTextPrevious = SearchBox.StringValue;
        }

        #endregion

        #endregion

        #region Methods

        #region Event Handlers

        #region State Transition Notifier Event Subscribe Methods

        /// <summary>
        /// Loading, Connecting, Authentication and Disconnecting make the list read-only; Connected
        /// and Disconnected make it editable.
        /// </summary>
        private void StateTransitionNotifierSubscribe(IStateTransitionNotifier stateTransitionNotifier)
        {
            stateTransitionNotifier.LoadingStateEntered
                +=
                    StateTransitionNotifier_LoadingStateEntered;
            stateTransitionNotifier.ConnectingStateEntered
                +=
                    StateTransitionNotifier_ConnectingStateEntered;
            stateTransitionNotifier.AuthenticationStateEntered
                +=
                    StateTransitionNotifier_AuthenticationStateEntered;
            stateTransitionNotifier.ConnectedStateEntered
                +=
                    StateTransitionNotifier_ConnectedStateEntered;
            stateTransitionNotifier.DisconnectingStateEntered
                +=
                    StateTransitionNotifier_DisconnectingStateEntered;
            stateTransitionNotifier.DisconnectedStateEntered
                +=
                    StateTransitionNotifier_DisconnectedStateEntered;
        }

        /// <summary>
        /// Each engine event handler catches every exception and passes it to
        /// ServiceLocator.ExceptionManager, so a UI failure is not thrown back into the code that
        /// raised the event.
        /// </summary>
        private void StateTransitionNotifier_LoadingStateEntered(object           sender,
                                                                 EventArgs        e)
        {
            try
            {
                ReadOnlySet(ReadOnly: true);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        private void StateTransitionNotifier_ConnectingStateEntered(object    sender,
                                                                    EventArgs e)
        {
            try
            {
                ReadOnlySet(ReadOnly: true);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        private void StateTransitionNotifier_AuthenticationStateEntered(object    sender,
                                                                        EventArgs e)
        {
            try
            {
                ReadOnlySet(ReadOnly: true);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }
        
        private void StateTransitionNotifier_ConnectedStateEntered(object           sender,
                                                                   EventArgs        e)
        {
            try
            {
                ReadOnlySet(ReadOnly: false);

                // ReadOnlySet(false) has just enabled the popup, and this line disables it again.
                // As a result, Disconnected is the only state event that leaves the view mode
                // changeable.
                ServerViewModeMenu.Enabled = false;
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        private void StateTransitionNotifier_DisconnectingStateEntered(object           sender,
                                                                       EventArgs        e)
        {
            try
            {
                ReadOnlySet(ReadOnly: true);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        private void StateTransitionNotifier_DisconnectedStateEntered(object    sender,
                                                                      EventArgs e)
        {
            try
            {
                ReadOnlySet(ReadOnly: false);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        #endregion

        #region Server Manager Event Subscribe Methods

        /// <summary>
        /// List and top-list changes reload the groups; selection-mode changes only switch columns;
        /// view-mode changes resync the popup and reload.
        /// </summary>
        private void ServerManagerEventSubscribe(IServerService serverService)
        {
            serverService.ServerListChanged
                +=
                    ServerManager_ServerListChanged;
            serverService.ServerProviderSelectedChanged
                +=
                    ServerManager_ServerProviderSelectedChanged;
            serverService.ServerSelectionModeChanged
                +=
                    ServerManager_ServerSelectionModeChanged;
            serverService.ServerTopListChanged
                +=
                    ServerManager_ServerTopListChanged;
            serverService.ServerViewModeChanged
                +=
                    ServerManager_ServerViewModeChanged;
        }

        // ReSharper disable once InconsistentNaming

        private void ServerManager_ServerListChanged(object           sender,
                                                     EventArgs        e)
        {
            try
            {
                // Passing true replaces the source's groups with the service's current ones, then
                // refilters and expands them.
                ServerListUpdate(isSourceChanged: true);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        private void ServerManager_ServerProviderSelectedChanged(object sender,
                                                                  ServerProviderSelectedChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        private void ServerManager_ServerSelectionModeChanged(object           sender,
                                                              EventArgs        e)
        {
            try
            {
                // Only column visibility changes here; the rows are not reloaded.
                ColumnVisibilityUpdate();
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        // ReSharper disable once InconsistentNaming
        private void ServerManager_ServerTopListChanged(object           sender,
                                                        EventArgs        e)
        {
            try
            {
                // Handled exactly like ServerListChanged: the groups are reloaded from the
                // service.
                ServerListUpdate(isSourceChanged: true);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        private void ServerManager_ServerViewModeChanged(object           sender,
                                                         EventArgs        e)
        {
            try
            {
                // The popup is synced to the engine's mode first, so a change made outside the
                // popup still shows, and the list is then rebuilt for that mode.
                ServerViewModeSet();

                ServerListUpdate(isSourceChanged: true);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        #endregion

        #region Server List Methods

        /// <summary>
        /// newValue doubles as "hidden" for the message and "enabled" for the controls. ReadOnly
        /// true gives false, which shows the offline message and disables the popup, its label and
        /// all six cells; ReadOnly false hides the message and enables them.
        /// </summary>
        private void ReadOnlySet(bool ReadOnly)
        {
            Boolean newValue = !ReadOnly;
            
            ServerListMessage.Hidden = newValue;
            ServerListMessagePanel.Hidden = newValue;
            
            ServerViewModeMenu.Enabled = newValue;
            ServerViewModeLabel.Enabled = newValue;

            // The cells are read through the interface, whose getters return the same outlets.
            ICountrySelectionServerListTable serverListTable = this;

            serverListTable.GroupIsIncludedToRandomCell.Enabled = newValue;
            serverListTable.GroupIsSelectedCell.Enabled = newValue;
            serverListTable.GroupTitleCell.Enabled = newValue;

            serverListTable.ServerIsIncludedToRandomCell.Enabled = newValue;
            serverListTable.ServerIsSelectedCell.Enabled = newValue;
            serverListTable.ServerTitleCell.Enabled = newValue;

            // Reloads the data so that rows redraw with the new enabled state of the cells.
            ServerList.ReloadData();
        }

        /// <summary>
        /// RandomCustom mode shows the "included to random" checkbox columns and hides the "selected"
        /// columns. Every other mode does the opposite, so exactly one pair is visible at a time.
        /// </summary>
        private void ColumnVisibilityUpdate()
        {
            ICountrySelectionServerListTable serverListTable = this;

            switch (_vpnClientEngine.ServerService.ServerSelectionMode)
            {
                case ServerSelectionMode.RandomCustom:
                    serverListTable.GroupIsSelectedColumn.Hidden = true;
                    serverListTable.ServerIsSelectedColumn.Hidden = true;
                    serverListTable.GroupIsIncludedToRandomColumn.Hidden = false;
                    serverListTable.ServerIsIncludedToRandomColumn.Hidden = false;
                    break;
                default:
                    serverListTable.GroupIsSelectedColumn.Hidden = false;
                    serverListTable.ServerIsSelectedColumn.Hidden = false;
                    serverListTable.GroupIsIncludedToRandomColumn.Hidden = true;
                    serverListTable.ServerIsIncludedToRandomColumn.Hidden = true;
                    break;
            }
        }

        private void ServerListUpdate(bool isSourceChanged)
        {
            // This cast relies on AwakeFromNib having installed a
            // CountrySelectionServerListSource.
            CountrySelectionServerListSource datasource = (CountrySelectionServerListSource) ServerList.DataSource;
            var serverGroups = _vpnClientEngine.ServerService.Groups;
            
            // With false, as used for search edits, the source keeps its groups and is only
            // refiltered. When the service reports null groups, the previous groups also stay in
            // place.
            if (isSourceChanged && (serverGroups != null))
            {
                datasource.ServerListUpdate(serverGroups);
            }

            // The current search text is applied on every update, so a reloaded server list keeps
            // the user's filter.
            datasource.Filter(SearchBox.StringValue);

            ServerList.ReloadData();
            // Each update ends with the outline expanded, whatever disclosure state the user had
            // chosen before.
            DisclosureStateSet(DisclosureState.Expanded);
        }

        #endregion

        #region Server View Mode Methods

        // ReSharper disable UnusedParameter.Local

        [Action("ServerViewModeMenu_Activated:")]
        private void ServerViewModeMenu_Activated(NSPopUpButton sender)
        {
            try
            {
                // The cast assumes that the selected item was added by ServerViewModeMenuPopulate.
                var item = (ServerViewModeMenuItem) ServerViewModeMenu.SelectedItem;

                // The list is not refreshed here; that happens in
                // ServerManager_ServerViewModeChanged when the service raises
                // ServerViewModeChanged.
                _vpnClientEngine.ServerService.ServerViewModeSet(item.ServerViewMode);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        // ReSharper restore UnusedParameter.Local

        private void ServerViewModeSet()
        {
            ServerViewMode currentValue = _vpnClientEngine.ServerService.ServerViewMode;
            // Cast throws InvalidCastException if the popup holds any item that is not a
            // ServerViewModeMenuItem.
            var itemFromCurrentValue = ServerViewModeMenu.Items().Cast<ServerViewModeMenuItem>()
                .FirstOrDefault(item => item.ServerViewMode == currentValue);

            // No match means the engine reports a mode other than Server, Location or City, the
            // only three items the popup holds.
            if (itemFromCurrentValue == null)
            {
                throw new InvalidOperationException(
                    string.Format(
                        "Cannot find server view mode menu item which corresponds " + "to \"{0}\" value.",
                        currentValue));
            }

            ServerViewModeMenu.SelectItem(itemFromCurrentValue);
        }

        /// <summary>
        /// Appends one item per mode in Server, Location, City order. Each call adds three more
        /// items, so it runs only from AwakeFromNib.
        /// </summary>
        private void ServerViewModeMenuPopulate()
        {
            ServerViewModeMenu.Menu.AddItem(new ServerViewModeMenuItem(
                ServerViewMode.Server,
                Properties.Resources.ServerViewMode_Server));
            ServerViewModeMenu.Menu.AddItem(new ServerViewModeMenuItem(
                ServerViewMode.Location,
                Properties.Resources.ServerViewMode_Location));
            ServerViewModeMenu.Menu.AddItem(new ServerViewModeMenuItem(
                ServerViewMode.City,
                Properties.Resources.ServerViewMode_City));
        }

        #endregion

        #region Disclosure Methods

        /// <summary>
        /// Toggles between Collapsed and Expanded. Undefined goes to Collapsed, matching
        /// DisclosureTitleGet, which labels Undefined as Collapse All.
        /// </summary>
        private void DisclosureStateChange()
        {
            DisclosureState newState;

            switch (_disclosureState)
            {
                case DisclosureState.Undefined:
                    newState = DisclosureState.Collapsed;
                    break;
                case DisclosureState.Collapsed:
                    newState = DisclosureState.Expanded;
                    break;
                case DisclosureState.Expanded:
                    newState = DisclosureState.Collapsed;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            DisclosureStateSet(newState);
        }

        /// <summary>
        /// Undefined only sets the title and leaves the outline alone. The other two states pass
        /// the outline to the data source, with true meaning expand for Expanded and false meaning
        /// collapse for Collapsed.
        /// </summary>
        private void DisclosureStateSet(DisclosureState value)
        {
            _disclosureState = value;
            DisclosureButton.Title = DisclosureTitleGet(value);

            if (value != DisclosureState.Undefined)
            {
                var datasource = (CountrySelectionServerListSource)ServerList.DataSource;
                datasource.DisclosureChange(ServerList, value == DisclosureState.Expanded);
            }
        }

        /// <summary>
        /// The button shows the action a click will perform: Collapse All while expanded or
        /// undefined, Expand All while collapsed.
        /// </summary>
        private string DisclosureTitleGet(DisclosureState value)
        {
            string title;

            switch (value)
            {
                case DisclosureState.Undefined:
                    title = Properties.Resources.CollapseAll;
                    break;
                case DisclosureState.Collapsed:
                    title = Properties.Resources.ExpandAll;
                    break;
                case DisclosureState.Expanded:
                    title = Properties.Resources.CollapseAll;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return title;
        }

        #endregion

        #region UI Event Handlers

        // ReSharper disable UnusedParameter.Local

        [Action("DisclosureButton_Activated:")]
        private void DisclosureButton_Activated(NSObject sender)
        {
            try
            {
                DisclosureStateChange();   
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        // ReSharper restore UnusedParameter.Local

        private void SearchBox_Changed(object   sender,
                                       EventArgs e)
        {
            try
            {
                // Example: a 101st character gives length 101, which is over 100, so the box
                // reverts to the stored text and nothing is refiltered. At exactly 100 the text is
                // accepted and filters the list.
                int length = SearchBox.StringValue.Length;

                if (length > FilterTextLengthMax)
                {
                    SearchBox.StringValue = _filterTextPrevious;
                }
                else
                {
                    _filterTextPrevious = SearchBox.StringValue;

                    ServerListUpdate(isSourceChanged: false);
                }
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        #endregion

        #endregion

        #region Other Methods

        /// <summary>
        /// Disposes each connected outlet and sets it to null; the null checks make a second call,
        /// or an outlet the nib never connected, a no-op.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (DisclosureButton != null)
            {
                DisclosureButton.Dispose();
                DisclosureButton = null;
            }

            if (GroupIsIncludedToRandomCell != null)
            {
                GroupIsIncludedToRandomCell.Dispose();
                GroupIsIncludedToRandomCell = null;
            }

            if (GroupIsIncludedToRandomColumn != null)
            {
                GroupIsIncludedToRandomColumn.Dispose();
                GroupIsIncludedToRandomColumn = null;
            }

            if (GroupIsSelectedCell != null)
            {
                GroupIsSelectedCell.Dispose();
                GroupIsSelectedCell = null;
            }

            if (GroupIsSelectedColumn != null)
            {
                GroupIsSelectedColumn.Dispose();
                GroupIsSelectedColumn = null;
            }

            if (GroupTitleCell != null)
            {
                GroupTitleCell.Dispose();
                GroupTitleCell = null;
            }

            if (GroupTitleColumn != null)
            {
                GroupTitleColumn.Dispose();
                GroupTitleColumn = null;
            }

            if (SearchBox != null)
            {
                SearchBox.Dispose();
                SearchBox = null;
            }

            if (ServerIsIncludedToRandomCell != null)
            {
                ServerIsIncludedToRandomCell.Dispose();
                ServerIsIncludedToRandomCell = null;
            }

            if (ServerIsIncludedToRandomColumn != null)
            {
                ServerIsIncludedToRandomColumn.Dispose();
                ServerIsIncludedToRandomColumn = null;
            }

            if (ServerIsSelectedCell != null)
            {
                ServerIsSelectedCell.Dispose();
                ServerIsSelectedCell = null;
            }

            if (ServerIsSelectedColumn != null)
            {
                ServerIsSelectedColumn.Dispose();
                ServerIsSelectedColumn = null;
            }

            if (ServerList != null)
            {
                ServerList.Dispose();
                ServerList = null;
            }

            if (ServerListMessage != null)
            {
                ServerListMessage.Dispose();
                ServerListMessage = null;
            }

            if (ServerListMessagePanel != null)
            {
                ServerListMessagePanel.Dispose();
                ServerListMessagePanel = null;
            }

            if (ServerTitleCell != null)
            {
                ServerTitleCell.Dispose();
                ServerTitleCell = null;
            }

            if (ServerTitleColumn != null)
            {
                ServerTitleColumn.Dispose();
                ServerTitleColumn = null;
            }

            if (ServerViewModeLabel != null)
            {
                ServerViewModeLabel.Dispose();
                ServerViewModeLabel = null;
            }

            if (ServerViewModeMenu != null)
            {
                ServerViewModeMenu.Dispose();
                ServerViewModeMenu = null;
            }
        }

        #endregion

        #endregion

        #region Nested Types

        /// <summary>
        /// Menu item that carries the ServerViewMode it stands for, so a selection maps straight
        /// back to the engine value without comparing localized titles.
        /// </summary>
        private class ServerViewModeMenuItem
            :
            NSMenuItem
        {
            private readonly ServerViewMode _serverViewMode;

            public ServerViewModeMenuItem(ServerViewMode serverViewMode, string title)
            {
                // Only the title is checked, since the mode is an enum value and cannot be null.
                if (title == null)
                {
                    throw new ArgumentNullException("title");
                }

                Title = title;

                _serverViewMode = serverViewMode;
            }

            public ServerViewMode ServerViewMode
            {
                get
                {
                    return _serverViewMode;
                }
            }
        }

        /// <summary>
        /// Undefined is declared first, so it is the default value of _disclosureState.
        /// </summary>
        private enum DisclosureState
        {
            Undefined,
            Expanded,
            Collapsed
        }

        #endregion
    }
}
