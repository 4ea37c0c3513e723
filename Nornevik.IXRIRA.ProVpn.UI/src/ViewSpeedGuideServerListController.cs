/*
 * Drives the speed guide server list. It feeds a SpeedGuideServerListSource into a table and
 * mirrors the items' selection in a tri-state Select All checkbox. It starts ping, express or full
 * speed tests on the ticked servers through the engine's DiagnosticsService. Engine events steer
 * it: the authentication state makes the controls read-only, other connection states make them
 * editable, and server list or view mode changes reload the list. When a test session starts, it
 * shows one lazily created SpeedGuideTestWindowController modally. Every event and action handler
 * routes exceptions to ServiceLocator.ExceptionManager.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Drawing;
using MonoMac.Foundation;
using MonoMac.AppKit;
using Unity;
using QUALAREN;
using QUALAREN.Diagnostics;
using QUALAREN.Services;
using ELDERIA;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using Nornevik.IXRIRA.ProVpn.UI.Properties;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewSpeedGuideServerListController")]
    public class ViewSpeedGuideServerListController : ViewController
    {
		#region Fields

        /// <summary>
        /// Provides the server service, the state notifier and the diagnostics service. It is set
        /// only by the injection constructor.
        /// </summary>
        readonly IVpnClientEngine _vpnClientEngine;
        /// <summary>
        /// Holds the items the table shows and raises SelectionChanged. It is created in the
        /// injection constructor and attached to the table in AwakeFromNib.
        /// </summary>
        readonly SpeedGuideServerListSource _serverListSource;
        /// <summary>
        /// Created on the first test session and reused after that, so its ServerSelected handler
        /// is attached only once.
        /// </summary>
        SpeedGuideTestWindowController _speedGuideTestWindowController;
        /// <summary>
        /// Starts true so the controls load disabled. ReadOnlySet records later changes here even
        /// before outlets exist, and AwakeFromNib applies the recorded value.
        /// </summary>
        bool _isReadOnly = true;
		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public ViewSpeedGuideServerListController (IntPtr handle) : base(handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ViewSpeedGuideServerListController (NSCoder coder) : base(coder)
		{
		}

        /// <summary>
        /// Used by the Unity container. It loads the ViewSpeedGuideServerList nib from the main
        /// bundle and subscribes to engine events before outlets are connected.
        /// </summary>
        [InjectionConstructor]
        public ViewSpeedGuideServerListController(IVpnClientEngine vpnClientEngine)
            : base("ViewSpeedGuideServerList", NSBundle.MainBundle)
        {
            if (vpnClientEngine == null) throw new ArgumentNullException("vpnClientEngine");

            _vpnClientEngine = vpnClientEngine;
            _serverListSource = new SpeedGuideServerListSource();
            _serverListSource.SelectionChanged += ServerListSource_SelectionChanged;
            StateTransitionNotifierSubscribe(_vpnClientEngine.StateTransitionNotifier);
            ServerManagerEventSubscribe(_vpnClientEngine.ServerService);
            _vpnClientEngine.DiagnosticsService.ServerTestSessionStarted += DiagnosticsService_SpeedTestStarted;
        }

		#endregion

		#region Outlets

        [Outlet]
        NSButton SelectAll { get; set; }

        [Outlet]
        NSTableView ServerListTable { get; set; }

        [Outlet]
        NSImageView SpeedGuideHint { get; set; }

        [Outlet]
        NSTextField TestChoiceText { get; set; }

        [Outlet]
        NSButton TestExpressButton { get; set; }

        [Outlet]
        NSButton TestFullButton { get; set; }

        [Outlet]
        NSButton TestPingButton { get; set; }

        /// <summary>
        /// Disposes and nulls each outlet that is set, so a repeated call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (SelectAll != null)
            {
                SelectAll.Dispose();
                SelectAll = null;
            }

            if (ServerListTable != null)
            {
                ServerListTable.Dispose();
                ServerListTable = null;
            }

            if (SpeedGuideHint != null)
            {
                SpeedGuideHint.Dispose();
                SpeedGuideHint = null;
            }

            if (TestChoiceText != null)
            {
                TestChoiceText.Dispose();
                TestChoiceText = null;
            }

            if (TestPingButton != null)
            {
                TestPingButton.Dispose();
                TestPingButton = null;
            }

            if (TestExpressButton != null)
            {
                TestExpressButton.Dispose();
                TestExpressButton = null;
            }

            if (TestFullButton != null)
            {
                TestFullButton.Dispose();
                TestFullButton = null;
            }
        }

		#endregion
		
		#region Properties

        /// <summary>
        /// Hides the base View and returns it typed as ViewSpeedGuideServerList; the cast throws if
        /// the loaded view is another class.
        /// </summary>
        public new ViewSpeedGuideServerList View
        {
            get { return (ViewSpeedGuideServerList)base.View; }
        }
        
        public string Name
        {
            get { return "SpeedGuideServerList"; }
        }

        /// <summary>
        /// Runs once outlets are connected. It applies whatever read-only state an engine event may
        /// already have recorded.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            //-- Outlets
            SpeedGuideHint.ImageScaling = NSImageScale.ProportionallyDown;
            SpeedGuideHint.Image = ResourceManager.ImageGet("button_icon_warning2.png");
            ServerListTable.Source = _serverListSource;
            ServerListTable.DoubleClick += ServerListTable_DoubleClick;

            //-- Data
            ReadOnlySet(isReadOnly: _isReadOnly);
        }

        /// <summary>
        /// Disconnected, disconnecting, connected and connecting unlock the controls, and
        /// authentication locks them.
        /// </summary>
        void StateTransitionNotifierSubscribe(IStateTransitionNotifier stateTransitionNotifier)
        {
            stateTransitionNotifier.DisconnectedStateEntered += StateTransitionNotifier_OtherStateEntered;
            stateTransitionNotifier.DisconnectingStateEntered += StateTransitionNotifier_OtherStateEntered;
            stateTransitionNotifier.ConnectedStateEntered += StateTransitionNotifier_OtherStateEntered;
            stateTransitionNotifier.ConnectingStateEntered += StateTransitionNotifier_OtherStateEntered;
            stateTransitionNotifier.AuthenticationStateEntered += ConnectionService_AuthenticationStateEntered;
        }

        void StateTransitionNotifier_OtherStateEntered(object sender, EventArgs e)
        {
            try
            {
                ReadOnlySet(isReadOnly: false);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        void ConnectionService_AuthenticationStateEntered(object sender, EventArgs e)
        {
            try
            {
                ReadOnlySet(isReadOnly: true);                
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        void ServerManagerEventSubscribe(IServerService serverService)
        {
            serverService.ServerListChanged += ServerManager_ServerListChanged;
            serverService.ServerViewModeChanged += ServerManager_ServerViewModeChanged;
        }

        void ServerManager_ServerListChanged(object sender, EventArgs e)
        {
            try
            {
                ServerListUpdate();
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        void ServerManager_ServerViewModeChanged(object sender, EventArgs e)
        {
            try
            {
                ServerListUpdate();
            }
            catch(Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        /// <summary>
        /// The window controller is reused across sessions; each session restarts it with that
        /// session's servers and test type before the window runs modally.
        /// </summary>
        void DiagnosticsService_SpeedTestStarted(object sender, ServerTestSessionStartedEventArgs e)
        {
            try
            {
                if (_speedGuideTestWindowController == null)
                {
                    _speedGuideTestWindowController = new SpeedGuideTestWindowController(_vpnClientEngine);
                    _speedGuideTestWindowController.ServerSelected += SpeedGuideTest_ServerSelected;
                }

                _speedGuideTestWindowController.TestStart(e.Servers, e.SpeedTestType);
                CocoaHelper.RunModalAsync(_speedGuideTestWindowController.Window);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        /// <summary>
        /// The flag is stored first. A null SelectAll is taken to mean the outlets are not
        /// connected yet, and then no control is touched.
        /// </summary>
        void ReadOnlySet(bool isReadOnly)
        {
            _isReadOnly = isReadOnly;
            if (SelectAll == null)
                return;

            SelectAll.Enabled = !isReadOnly;
            ServerListTable.Enabled = !isReadOnly;
            TestChoiceText.Enabled = !isReadOnly;
            TestPingButton.Enabled = !isReadOnly;
            TestExpressButton.Enabled = !isReadOnly;
            TestFullButton.Enabled = !isReadOnly;
        }

        /// <summary>
        /// A double click toggles the clicked item's selection unless it lands in the column whose
        /// identifier is IsSelected. ClickedRow is -1 when no row was hit, so such clicks are
        /// ignored.
        /// </summary>
        void ServerListTable_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                var row = ServerListTable.ClickedRow;

                if (row >= 0)
                {
                    var column = ServerListTable.ClickedColumn;
                    var columnBandwidth = ServerListTable.FindColumn("IsSelected".ToNsObject());

                    if (column != columnBandwidth)
                    {
                        // The row index is used directly on Servers, so the source must list its
                        // items in table order.
                        var serverListItem = _serverListSource.Servers[row];
                        serverListItem.IsSelected = !serverListItem.IsSelected;
                    }
                }                              
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        /// <summary>
        /// Refills the source from the current servers, reloads the table and recomputes Select
        /// All. It uses the outlets without null checks.
        /// </summary>
        void ServerListUpdate()
        {
            var serverService = _vpnClientEngine.ServerService;

            _serverListSource.ServerListUpdate(serverService.ServersCurrent);
            ServerListTable.ReloadData();

            SelectAllStateRefresh();
        }

        /// <summary>
        /// All items ticked gives On, none ticked gives Off, and otherwise Mixed; for example, 1 of
        /// 3 ticked gives Mixed. An empty list makes the first All true, so it shows On. Mixed is
        /// allowed only while it is the shown state.
        /// </summary>
        void SelectAllStateRefresh()
        {
            NSCellStateValue state;
            bool allowsMixedState = false;

            if (_serverListSource.Servers.All(item => item.IsSelected))
                state = NSCellStateValue.On;
            else if (_serverListSource.Servers.All(item => !item.IsSelected))
                state = NSCellStateValue.Off;
            else
            {
                state = NSCellStateValue.Mixed;
                allowsMixedState = true;
            }

            SelectAll.AllowsMixedState = allowsMixedState;
            SelectAll.State = state;
        }

        /// <summary>
        /// By the time this runs, the click has already moved the button to its next state. Mixed
        /// is forced to On so the box never stays mixed after a click, and the On or Off result
        /// goes to SelectionChange.
        /// </summary>
        [Action("SelectAll_Activated:")]
        void SelectAll_Activated(NSButton sender)
        {
            try
            {
                if (SelectAll.State == NSCellStateValue.Mixed)
                    SelectAll.State = NSCellStateValue.On;

                var select = SelectAll.State == NSCellStateValue.On ? true : false;
                _serverListSource.SelectionChange(select);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        /// <summary>
        /// Recomputes Select All and reloads the table so the ticks redraw.
        /// </summary>
        void ServerListSource_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                SelectAllStateRefresh();
                ServerListTable.ReloadData();
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        /// <summary>
        /// Shared by the three test buttons. With nothing ticked it shows a message and starts
        /// nothing; otherwise it expands the ticked items into servers and starts the given test
        /// type. A null Servers does nothing.
        /// </summary>
        void TestStart(SpeedTestType testType)
        {
            if (_serverListSource.Servers != null)
            {
                var isSelected = _serverListSource.Servers.Any(item => item.IsSelected);

                if (!isSelected)
                {
                    ServiceLocator.MessageService.MessageShow(Resources.SpeedGuideTestSelectionEmpty, Resources.SpeedGuideTestUnavailable);
                }
                else
                {
                    var serverSelected = ServerSelectedGet();
                    _vpnClientEngine.DiagnosticsService.SpeedTestStart(serverSelected, testType);                    
                }                
            }
        }

        /// <summary>
        /// The sender is cast to the window controller. The window closes only when ServerSelectTry
        /// returns true and stays open otherwise.
        /// </summary>
        void SpeedGuideTest_ServerSelected(object sender, SpeedGuideTestServerSelectedEventArgs e)
        {
            try
            {
                var window = (SpeedGuideTestWindowController) sender;
                var result = SpeedGuideHelper.ServerSelectTry(_vpnClientEngine.ServerService, e.ServerId);

                if (result)
                {
                    window.Close();
                }
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        /// <summary>
        /// A ticked ServerAggregate adds at most its first three servers, and any other ticked item
        /// is cast to Server. Ticking one plain server and an aggregate of five gives four servers.
        /// </summary>
        ReadOnlyCollection<Server> ServerSelectedGet()
        {
            var servers = new System.Collections.Generic.List<Server>();

            var items = _serverListSource.Servers
                .Where(item => item.IsSelected)
                .Select(item => item.Server);

            foreach (ServerBase item in items)
            {
                if (item is ServerAggregate)
                {
                    var serverAggregate = (ServerAggregate)item;
                    servers.AddRange(serverAggregate.Servers.Take(3));
                }
                else
                {
                    servers.Add((Server)item);
                }
            }

            return servers.ToReadOnly();
        }

        /// <summary>
        /// Each test button maps to one SpeedTestType: PingOnly, Express or Full.
        /// </summary>
        [Action("TestPing_Activated:")]
        void TestPing_Activated(NSButton sender)
        {
            try
            {
                TestStart(SpeedTestType.PingOnly);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        [Action("TestExpress_Activated:")]
        void TestExpress_Activated(NSButton sender)
        {
            try
            {
                TestStart(SpeedTestType.Express);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        [Action("TestFull_Activated:")]
        void TestFull_Activated(NSButton sender)
        {
            try
            {
                TestStart(SpeedTestType.Full);
            }
            catch (Exception exception)
            {
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }
	
		#endregion		
    }
}
