using System.CodeDom.Compiler;
using MonoMac.Foundation;
using MonoMac.AppKit;


namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register ("ViewUpdateNotificationAccessory")]
	partial class ViewUpdateNotificationAccessory
	{

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
