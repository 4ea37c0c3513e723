/*
 * Static helpers for the speed guide. ServerSelectTry switches the server service to single-server
 * view, selects the given server and navigates to the disconnected dashboard; it shows a notice
 * first if the view mode is changing, and a not-found message if the server does not exist.
 * ToDisplayText maps a test result to its resource string.
 */
using System;
using QUALAREN;
using QUALAREN.Services;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using Nornevik.IXRIRA.ProVpn.UI.Properties;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	internal static class SpeedGuideHelper
	{
		/// <summary>
		/// Sets ViewMode to Country Selection Mode and selects server 
		/// that is identified by "serverId".
		/// </summary>
		/// <param name="serverService">
		/// Server service.
		/// </param>
		/// <param name="serverId">
		/// Server identifier.
		/// </param>
		public static bool ServerSelectTry(IServerService serverService, string serverId)
		{
			bool result = false;
			
			if (serverService.ServerExists(serverId))
			{
				// The notice appears only when the mode actually differs, and before the mode is
				// changed.
				if (serverService.ServerViewMode != ServerViewMode.Server)
				{
					ServiceLocator.MessageService.MessageShow(Resources.ServerViewModeChangeNotification,
						Resources.ServerViewModeChanged);
				}
				
				// The mode is set before the selection, so the server is selected in server view
				// mode.
				serverService.ServerViewModeSet(ServerViewMode.Server);
				serverService.ServerSelect(serverId);
				NavigationService.Instance.Navigate(Views.Dashboard, "DashboardDisconnected");
				result = true;
			}
			else
			{
				ServiceLocator.MessageService.MessageShow(
						String.Format(Resources.ServerSearchFail, serverId),
						Resources.ServerNotFound);
			}
			
			return result;
		}
		
		public static string ToDisplayText(this SpeedGuideTestResult value)
		{			
			string result = null;
			
			switch(value)
			{
				case SpeedGuideTestResult.Success:
					result = Resources.Success;
					break;
				
				case SpeedGuideTestResult.Error:
					result = Resources.Error;
					break;
				
				case SpeedGuideTestResult.TimeOut:
					result = Resources.TimeOut;
					break;
				
				case SpeedGuideTestResult.Cancelled:
					result = Resources.Cancelled;
					break;
					
				default:
					// An unlisted enum value throws rather than returning null.
					throw new ArgumentOutOfRangeException("value");
			}
			
			return result;
		}
	}
}
