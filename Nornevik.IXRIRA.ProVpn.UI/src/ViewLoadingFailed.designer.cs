using System.CodeDom.Compiler;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register ("ViewLoadingFailed")]
	partial class ViewLoadingFailed
	{
		
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
