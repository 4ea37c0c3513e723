/*
 * Holds the current GUI client reference and lets it be replaced. The constructor accepts null,
 * but VpnClientGuiSet rejects it.
 */
using System;
using GARVELIN;
using QUALAREN.StateMachine;

namespace QUALAREN.Managers
{
	public class ManagerProvider
	{
		private IVPNClientGUI _vpnClientGui;

		public ManagerProvider(IVPNClientGUI vpnClientGUI)
		{
			_vpnClientGui = vpnClientGUI;
		}

		public IVPNClientGUI VpnClientGui
		{
			get { return _vpnClientGui; }
		}

		public void VpnClientGuiSet(IVPNClientGUI vpnClientGui)
		{
			if ( vpnClientGui == null )
			{
				throw new ArgumentNullException("vpnClientGui");
			}

			_vpnClientGui = vpnClientGui;
		}
	}
}
