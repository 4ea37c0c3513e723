using System;

namespace QUALAREN
{
	/// <summary>
	/// Holds information passed in an event.
	/// </summary>
	public class VPNClientSelectedEventArgs : EventArgs
	{
		#region fields

		private readonly string _vpnClient;

		#endregion fields

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="VPNClientSelectedEventArgs"/> class.
		/// </summary>
		/// <param name="vpnClient">The VPN client which will be used for managing the VPN connection.</param>
		public VPNClientSelectedEventArgs(string vpnClient)
		{
			// Stored as given; null is not rejected.
			_vpnClient = vpnClient;
		}

		#endregion constructors

		#region properties

		/// <summary>
		/// Gets the VPN client.
		/// </summary>
		/// <value>
		/// The vpn client.
		/// </value>
		public string VpnClient
		{
			get { return _vpnClient; }
		}

		#endregion properties
	}
}
