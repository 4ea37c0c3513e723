using System.CodeDom.Compiler;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register ("ViewLoginReminder")]
	partial class ViewLoginReminder
	{
		
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
