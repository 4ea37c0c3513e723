/*
 * NSObject wrapper holding a two-element Server array, both slots initially null.
 */
namespace Nornevik.IXRIRA.ProVpn.UI
{
	using MonoMac.Foundation;
	using QUALAREN;

	public class ServerPair : NSObject
	{
		public Server[] servers = new Server[2];
	}
}
