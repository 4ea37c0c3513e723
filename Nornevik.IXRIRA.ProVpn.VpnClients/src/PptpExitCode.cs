namespace Nornevik.IXRIRA.ProVpn.VpnClients
{
	/// <summary>
    /// Codes returned by the pptp application
	/// </summary>
	internal enum PptpExitCode
	{
		/// <summary>
		/// Graceful termination.
		/// </summary>
	    GracefulTermination = 0,

		/// <summary>
		/// Authentication failed.
		/// </summary>
	    AuthenticationFailed = 19
	}
}
