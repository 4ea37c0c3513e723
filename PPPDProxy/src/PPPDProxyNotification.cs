/*
 * Constant message texts for a PPTP connection becoming connected or disconnected.
 */
namespace PPPDProxy
{
	public static class PPPDProxyNotification
	{
		public const string Connected = "PPPDProxy: PPTP connected";
		public const string Disconnected = "PPPDProxy: PPTP disconnected";
	}
}
