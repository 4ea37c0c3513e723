/*
 * Shows VPN servers as markers on a web page map and keeps the map's selected marker in step with
 * the server service. The constructor takes the engine, builds a polling timer and subscribes to
 * server and connection state events, and AwakeFromNib loads the page. Each finished load clears
 * and repopulates the markers, adds the original location, pushes the current selection and then
 * enables polling. Polling reads the selected marker title from the page and, when it differs,
 * switches the service to manual mode and selects that server. Every page reload and selection
 * push turns polling off first.
 */
using MonoMac.Foundation;
using System.CodeDom.Compiler;
using MonoMac.AppKit;
using System;
using Nornevik.IXRIRA.ProVpn.VpnClients;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;

using QUALAREN;
using ELDERIA;
using QUALAREN.Services;

using System.Collections.Generic;
using System.Linq;
using System.Timers;

using MonoMac.WebKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public partial class ViewCountrySelectionMapController : ViewController
	{
		#region Fields

		private readonly IVpnClientEngine _vpnClientEngine;
		private readonly DispatcherTimer _timerServerSelectedChangedPolling;
		
		#endregion Fields

		#region Constructors
		
		// Called when created from unmanaged code
		public ViewCountrySelectionMapController (IntPtr handle) : base (handle)
		{
		}
  	
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ViewCountrySelectionMapController (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Injection constructor; loads the view from the ViewCountrySelectionMap nib and throws
		/// ArgumentNullException when no engine is given.
		/// </summary>
		[Unity.InjectionConstructor]
		public ViewCountrySelectionMapController (IVpnClientEngine vpnClientEngine) : base ("ViewCountrySelectionMap", NSBundle.MainBundle)
		{
			if (vpnClientEngine == null)
			{
				throw new ArgumentNullException ("vpnClientEngine");
			}

			_vpnClientEngine = vpnClientEngine;
			_timerServerSelectedChangedPolling = TimerServerSelectedChangedPollingCreate ();

			ServerServiceSubscribe (_vpnClientEngine.ServerService);
			StateTransitionNotifierSubscribe (_vpnClientEngine.StateTransitionNotifier);
		}
		
		#endregion Constructors

        #region Properties

        //strongly typed view accessor
        public new ViewCountrySelectionMap View
        {
            get
            {
                return (ViewCountrySelectionMap)base.View;
            }
        }

        #endregion Properties

        #region Methods
		
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// The offline message stays hidden until MapReadOnlyModeSet(true) shows it.
			MapMessage.StringValue = Properties.Resources.MapOffline;
			
			// Do not allow drag-n-drop
			MapWebView.UIWillPerformDragDestination += (sender, e) => { };
			// Markers can only be added once the page has loaded, so all marker work starts from
			// this handler.
			MapWebView.FinishedLoad += MapWebView_FinishedLoad;

			// Load map
			MapReload ();
		}
		
		#region Timer
		
		private DispatcherTimer TimerServerSelectedChangedPollingCreate()
		{
			var timer = new DispatcherTimer();
			// Repeating, but not started here; it is only enabled after a page load or a selection
			// push.
			timer.Interval = 500;
			timer.AutoReset = true;
			timer.Elapsed += TimerServerSelectedChangedPolling_Elapsed;
			return timer;
		}
		
		#endregion

		#region Server service
		private void ServerServiceSubscribe(IServerService serverService)
		{
			serverService.ServerProviderSelectedChanged += ServerService_ServerProviderSelectedChanged;
			serverService.ServerListChanged += ServerService_ServerListChanged;
			// List, view mode and top list changes all reload the whole page, which then
			// repopulates the markers in MapWebView_FinishedLoad.
			serverService.ServerViewModeChanged += ServerService_ServerViewModeChanged;
			serverService.ServerTopListChanged += ServerService_ServerTopListChanged;
		}

		private void ServerService_ServerProviderSelectedChanged (object sender, ServerProviderSelectedChangedEventArgs e)
		{
			try
			{
				MapServerSelectedUpdate ();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}
		
		private void ServerService_ServerListChanged (object sender, EventArgs e)
		{
			try
			{
				MapReload ();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}
		
		private void ServerService_ServerViewModeChanged (object sender, EventArgs e)
		{
			try
			{
				MapReload ();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}
		
		private void ServerService_ServerTopListChanged (object sender, EventArgs e)
		{
			try
			{
				MapReload ();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}
		
		#endregion
		
		#region Transition notifier

		private void StateTransitionNotifierSubscribe (IStateTransitionNotifier stateTransitionNotifier)
		{
			// Leaving the disconnected or connected state blocks map input and shows the message,
			// and entering either state unblocks it. The map is therefore read-only between
			// leaving one of these states and entering one.
			stateTransitionNotifier.DisconnectedStateEntered += StateTransitionNotifier_DisconnectedStateEntered;
			stateTransitionNotifier.DisconnectedStateExited += StateTransitionNotifier_DisconnectedStateExited;
			stateTransitionNotifier.ConnectedStateEntered += StateTransitionNotifier_ConnectedStateEntered;
			stateTransitionNotifier.ConnectedStateExited += StateTransitionNotifier_ConnectedStateExited;
		}

		private void StateTransitionNotifier_DisconnectedStateEntered (object sender, EventArgs e)
		{
			try
			{
				MapReadOnlyModeSet (false);
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}
		
		private void StateTransitionNotifier_DisconnectedStateExited (object sender, EventArgs e)
		{
			try
			{
				MapReadOnlyModeSet (true);
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}

		public void StateTransitionNotifier_ConnectedStateEntered (object sender, EventArgs e)
		{
			try
			{
				MapReadOnlyModeSet (false);
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}
		
		public void StateTransitionNotifier_ConnectedStateExited (object sender, EventArgs e)
		{
			try
			{
				MapReadOnlyModeSet (true);
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}

		#endregion
		
		#region Map
		
		private void MapReadOnlyModeSet (bool isReadOnly)
		{
			// These handlers are subscribed in the constructor, possibly before the nib is loaded,
			// so nothing is done while the outlet is still null.
			if (MapInteractionBlocker != null)
			{
				MapInteractionBlocker.Hidden = !isReadOnly;
				MapMessage.Hidden = !isReadOnly;
			}
		}
		
		private void MapObjectsReload ()
		{
			// A null script object means no page is loaded, so nothing changes. Markers are
			// cleared before being added, and the selection is pushed last so its marker already
			// exists.
			if (MapWebView.WindowScriptObject != null)
			{
				MapClear ();
				MapServersPopulate ();
				MapServerOriginalAdd ();
				MapServerSelectedUpdate ();
			}
		}

		private void MapServerOriginalAdd ()
		{
			IVpnClientService vpnClientService = _vpnClientEngine.VpnClientService;
			
			IpAddressInfo ipAddressOriginal = vpnClientService.IpAddressOriginal;
			GeoLocationInfo geoLocation = vpnClientService.GeoLocationOriginal;
						 				
			// Both the original address and its geolocation are needed; if either is missing, no
			// marker is added.
			if (ipAddressOriginal != null && geoLocation != null)
			{
				// Arguments for addMarker are latitude, longitude, popup HTML, an empty flag code
				// and a final 1. The server markers below pass their title, flag code and 0
				// instead.
				NSObject[] args = new NSObject[]
				{
					new NSNumber (geoLocation.GeoCoordinates.latitude),
					new NSNumber (geoLocation.GeoCoordinates.longitude),
					new NSString (
						"<table>" +
							"<tr>" +
								"<th colspan 2><span class=\"my-nowrap\">Original Location</span></td>" +
							"</tr>" +
							"<tr>" +
								"<td>IP</td><td>" + vpnClientService.IpAddressOriginal.IpAddress + "</td>" +
							"</tr>" +
							"<tr>" +
								"<td>Country</td><td><span class=\"my-nowrap\"><img src=\"./Graphics/Flags/flag_" + ipAddressOriginal.CountryCode + ".Image.gif\" width=16 height=11> " + ipAddressOriginal.CountryName + "</span></td>" +
							"</tr>" +
							"<tr>" +
								"<td>City</td><td>" + geoLocation.City + "</td>" +
							"</tr>" +
						"</table>"
					),
					new NSString (string.Empty),
					new NSNumber(1)
				};

				MapWebView.WindowScriptObject.CallWebScriptMethod ("addMarker", args);
			}
		}
		
		private void MapClear ()
		{
			NSObject[] args = new NSObject[]
			{
				new NSNumber (0)
			};

			MapWebView.WindowScriptObject.CallWebScriptMethod ("clearMarkers", args);
		}
		
		private void MapServersPopulate ()
		{
			IServerService serverService = _vpnClientEngine.ServerService;

			// Every server from every group gets one addMarker call; a null or empty group list
			// adds nothing.
			if (!serverService.Groups.IsNullOrEmpty ())
			{
				IEnumerable<ServerBase> servers = serverService.Groups.SelectMany(item => item.Servers);
					
				foreach (var server in servers)
				{
					NSObject[] args = new NSObject[]
					{
						new NSNumber (server.Latitude),
						new NSNumber (server.Longitude),
						new NSString (server.Title),
						new NSString (server.FlagIconCode),
						new NSNumber (0)
					};

					MapWebView.WindowScriptObject.CallWebScriptMethod ("addMarker", args);
				}
			}
		}
		
		private void MapServerSelectedUpdate ()
		{
			// Disable server select change polling timer, while we do our magic.
			if (_vpnClientEngine.ServerService.ServerProviderSelected != null)
			{
				// Polling is suspended so a tick cannot read the page's old selection mid-update
				// and push it back to the service. When no server is selected, the timer is left
				// as it was.
				_timerServerSelectedChangedPolling.Enabled = false;
				
				string selectedServerIdentifier = _vpnClientEngine.ServerService.ServerProviderSelected.Id;
				Logger.WriteLine (DebugSink.ViewControllerComponents, "ViewCountrySelectionController.UpdateSelectedServer(): currently selected server: " + selectedServerIdentifier);

				NSObject[] args = new NSObject[]
				{
					new NSString(selectedServerIdentifier)
				};

				// Script failures here are only logged, so polling is still re-enabled afterwards.
				try
				{
					MapWebView.WindowScriptObject.CallWebScriptMethod("selectServerMarker", args);
				}
				catch (Exception ex)
				{
					Logger.WriteLine (DebugSink.ViewControllerComponents, "CallWebScriptMethod() threw exception: " + ex.Message);
				}

				// Enable server select change polling timer.
				_timerServerSelectedChangedPolling.Enabled = true;
			}
		}

		private void MapReload ()
		{
			// Disable server select change polling timer, while we do our magic.
			_timerServerSelectedChangedPolling.Enabled = false;

			// The page loads asynchronously, and polling stays off until MapWebView_FinishedLoad
			// re-enables it.
			MapWebView.MainFrameUrl = @"https://maps.provider.example/serversmap/";
		}
		
		private void MapWebView_FinishedLoad (object sender, WebFrameEventArgs e)
		{
			try
			{
				CocoaHelper.InnerMarginRemove (MapWebView);
				
				MapObjectsReload ();
				
				// Enable server select change polling timer.
				_timerServerSelectedChangedPolling.Enabled = true;
			}
			catch(Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}
		
		private void TimerServerSelectedChangedPolling_Elapsed (object sender, ElapsedEventArgs e)
		{
			try
			{
				if (MapWebView.WindowScriptObject != null)
				{
					// A null result or an empty title leaves the service unchanged.
					NSObject nsObject = MapWebView.WindowScriptObject.CallWebScriptMethod ("getSelectedMarkerTitle", new NSObject[]{});
					if (nsObject != null)
					{
						String selectedMarkerTitle = ((NSString) nsObject).ToString();
						
						IServerService serverService = _vpnClientEngine.ServerService;
						
						// Servers are matched by title. A marker title that differs from the
						// selected server's title selects that server through ServerSelect, while
						// a matching title does nothing, so ticks do not select again. A server
						// must already be selected.
						if (!string.IsNullOrEmpty(selectedMarkerTitle) &&
							serverService.ServerProviderSelected != null &&
							serverService.ServerProviderSelected.Title != selectedMarkerTitle)
						{
							// A pick on the map counts as a manual choice, so the mode is switched
							// before selecting.
							if (serverService.ServerSelectionMode != ServerSelectionMode.Manual)
							{
								serverService.ServerSelectionModeSet (ServerSelectionMode.Manual);
							}

							serverService.ServerSelect (selectedMarkerTitle);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}
		
		#endregion Map
		
		#endregion Methods
	}
}
