using System.CodeDom.Compiler;
using MonoMac.Foundation;
using MonoMac.AppKit;


namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register ("ViewCountrySelectionMap")]
	partial class ViewCountrySelectionMap
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
